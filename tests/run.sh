#!/bin/bash
# Builds everything and runs every test: starts the site with its stand-ins (002_BelribexWebNetServis/start.sh)
# and a mail server (smtp_server.py: STARTTLS and a login with the tests' MailPassword) on 127.0.0.1:587 under the host
# name that Tools.SendMail names, with a certificate made for this run, then stops them all.
set -e
root=$(cd "$(dirname "$0")/.." && pwd)
run=${BELRIBEX_RUN:-/tmp/belribex-run}
dpkg -s python3-aiosmtpd openssl >/dev/null 2>&1 || { apt-get update -qq && DEBIAN_FRONTEND=noninteractive apt-get install -y -qq python3-aiosmtpd openssl >/dev/null; }
smtp_host=mail.mailhost.example
finish() {
    "$root/002_BelribexWebNetServis/stop.sh" smtp
    grep -v " $smtp_host # belribex-tests$" /etc/hosts > "$run/hosts" && cat "$run/hosts" > /etc/hosts
}
trap finish EXIT
"$root/002_BelribexWebNetServis/start.sh"
grep -q " $smtp_host # belribex-tests$" /etc/hosts || echo "127.0.0.1 $smtp_host # belribex-tests" >> /etc/hosts
rm -rf "$run/mail"
openssl req -x509 -newkey rsa:2048 -nodes -days 1 -subj "/CN=$smtp_host" -addext "subjectAltName=DNS:$smtp_host" \
    -keyout "$run/smtp.key" -out "$run/smtp.crt" 2>/dev/null
password=$(sed -n 's/.*key="MailPassword" value="\([^"]*\)".*/\1/p' "$root/tests/Belribex.Tests/App.config")
nohup /usr/bin/python3 "$root/tests/smtp_server.py" "$run/mail" "$run/smtp.crt" "$run/smtp.key" noreply@mailhost.example "$password" \
    > "$run/smtp.log" 2>&1 &
echo $! > "$run/smtp.pid"
for i in $(seq 50); do (echo > /dev/tcp/127.0.0.1/587) 2>/dev/null && break; sleep 0.2; done
dotnet test "$root/tests/Belribex.Tests" -nologo
