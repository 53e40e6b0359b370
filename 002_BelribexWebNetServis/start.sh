#!/bin/bash
# Builds the site and serves it at http://127.0.0.1:8080/ with the stand-ins from stubs/:
# Mono's FastCGI server behind nginx. stop.sh ends it all.
set -e
here=$(cd "$(dirname "$0")" && pwd)
run=${BELRIBEX_RUN:-/tmp/belribex-run}
need=""
for p in mono-complete mono-fastcgi-server4 nginx-light; do dpkg -s $p >/dev/null 2>&1 || need="$need $p"; done
[ -z "$need" ] || { apt-get update -qq && DEBIAN_FRONTEND=noninteractive apt-get install -y -qq $need >/dev/null; }
dotnet build "$here/../Belribex.slnx" -nologo -v q
"$here/stop.sh" >/dev/null 2>&1 || true
"$here/../stubs/start.sh"
nohup fastcgi-mono-server4 /socket=tcp:127.0.0.1:9000 /applications=/:"$here/src" > "$run/fastcgi.log" 2>&1 &
echo $! > "$run/fastcgi.pid"
sed "s#@SITE@#$here/src#g; s#@RUN@#$run#g" "$here/nginx.conf" > "$run/nginx.conf"
nginx -c "$run/nginx.conf"
# The site is up once the users page answers a visitor who is not signed in: 403.
for i in $(seq 120); do
    [ "$(curl -s -o /dev/null -w '%{http_code}' http://127.0.0.1:8080/UserOp/Index)" = 403 ] && break
    sleep 1
done
echo "The site is at http://127.0.0.1:8080/ (sign in: /TahsilatModulu/reLoginVeli?pOgrenciId=1); stop it with $(basename "$here")/stop.sh"
