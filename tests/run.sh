#!/bin/bash
# Builds everything and runs every test: starts the site with its stand-ins (002_BelribexWebNetServis/start.sh)
# and an SMTP server on 127.0.0.1:587 under the host name that Tools.SendMail names, then stops them all.
set -e
root=$(cd "$(dirname "$0")/.." && pwd)
run=${BELRIBEX_RUN:-/tmp/belribex-run}
dpkg -s python3-aiosmtpd >/dev/null 2>&1 || { apt-get update -qq && DEBIAN_FRONTEND=noninteractive apt-get install -y -qq python3-aiosmtpd >/dev/null; }
smtp_host=mail.mailhost.example
finish() {
    "$root/002_BelribexWebNetServis/stop.sh" smtp
    grep -v " $smtp_host # belribex-tests$" /etc/hosts > "$run/hosts" && cat "$run/hosts" > /etc/hosts
}
trap finish EXIT
"$root/002_BelribexWebNetServis/start.sh"
grep -q " $smtp_host # belribex-tests$" /etc/hosts || echo "127.0.0.1 $smtp_host # belribex-tests" >> /etc/hosts
rm -rf "$run/mail"
nohup /usr/bin/python3 -m aiosmtpd -n -l 127.0.0.1:587 -c aiosmtpd.handlers.Mailbox "$run/mail" > "$run/smtp.log" 2>&1 &
echo $! > "$run/smtp.pid"
for i in $(seq 50); do (echo > /dev/tcp/127.0.0.1/587) 2>/dev/null && break; sleep 0.2; done
dotnet test "$root/tests/Belribex.Tests" -nologo
