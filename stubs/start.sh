#!/bin/bash
# Starts the stand-ins that the project's runs and tests need, each on 127.0.0.1:
# PostgreSQL (a fresh database in a folder of its own, run as the postgres user),
# the SQL Server stand-in (tds_stub.py, port 14330) and the bank's stand-in (bank_stub.py, port 8081).
# Installs what is missing. stop.sh ends them.
set -e
here=$(cd "$(dirname "$0")" && pwd)
run=${BELRIBEX_RUN:-/tmp/belribex-run}
need=""
for p in postgresql python3-psycopg2; do dpkg -s $p >/dev/null 2>&1 || need="$need $p"; done
[ -z "$need" ] || { apt-get update -qq && DEBIAN_FRONTEND=noninteractive apt-get install -y -qq $need >/dev/null; }
"$here/stop.sh" >/dev/null 2>&1 || true
rm -rf "$run/pg" && mkdir -p "$run" && install -d -o postgres "$run/pg"
bin=$(ls -d /usr/lib/postgresql/*/bin | tail -1)
su postgres -c "$bin/initdb -D $run/pg/data -A trust -E UTF8 --locale=C.UTF-8" >/dev/null
su postgres -c "$bin/pg_ctl -D $run/pg/data -l $run/pg/log -o '-p 5433 -k $run/pg -c listen_addresses=127.0.0.1' -w start" >/dev/null
su postgres -c "$bin/createdb -h 127.0.0.1 -p 5433 belribex"
wait_port() { for i in $(seq 100); do (echo > /dev/tcp/127.0.0.1/$1) 2>/dev/null && return 0; sleep 0.2; done; echo "port $1 did not open" >&2; return 1; }
nohup /usr/bin/python3 "$here/tds_stub.py" 14330 "host=127.0.0.1 port=5433 dbname=belribex user=postgres" \
    "$here/../002_BelribexWebNetServis/Database/Schema.sql" > "$run/tds.log" 2>&1 &
echo $! > "$run/tds.pid"
wait_port 14330
psql -q -h 127.0.0.1 -p 5433 -U postgres belribex -c "UPDATE dbo.APP_PARAMETERS SET DEV_VALUE = CASE DEV_NAME
    WHEN 'PostAdres' THEN 'http://127.0.0.1:8081/fim/est3dgate' WHEN 'PostAdresiOnay' THEN 'http://127.0.0.1:8081/fim/api'
    ELSE 'http://127.0.0.1:8080' END WHERE DEV_NAME IN ('PostAdres', 'PostAdresiOnay', 'VELI_PANELI_SAYFA_ADRESI')"
key=$(psql -At -h 127.0.0.1 -p 5433 -U postgres belribex -c "SELECT DEV_VALUE FROM dbo.APP_PARAMETERS WHERE DEV_NAME = 'StoreKey'")
nohup /usr/bin/python3 "$here/bank_stub.py" 8081 "$key" > "$run/bank.log" 2>&1 &
echo $! > "$run/bank.pid"
wait_port 8081
