#!/bin/bash
# Ends what start.sh started (and, given names, those processes of the caller's run folder too).
run=${BELRIBEX_RUN:-/tmp/belribex-run}
for name in "$@" bank tds; do
    if [ -f "$run/$name.pid" ]; then
        pid=$(cat "$run/$name.pid")
        # An ended process that nothing reaps stays a zombie: it counts as gone.
        kill "$pid" 2>/dev/null && while kill -0 "$pid" 2>/dev/null && ! grep -qs zombie "/proc/$pid/status"; do sleep 0.1; done
        rm -f "$run/$name.pid"
    fi
done
[ -d "$run/pg/data" ] && su postgres -c "$(ls -d /usr/lib/postgresql/*/bin | tail -1)/pg_ctl -D $run/pg/data -m fast -w stop" >/dev/null
exit 0
