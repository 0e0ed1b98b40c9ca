#!/usr/bin/env bash
# Starts a PostgreSQL server of its own on 127.0.0.1:5433 for the SQL Server stand-in (stubs/SqlServer),
# or stops it with "stop": a cluster in $PGDIR (default /tmp/quavinia-pg), trust authentication, user
# postgres; run as the postgres user when started as root. Used by README's example and the tests.
set -euo pipefail
dir=${PGDIR:-/tmp/quavinia-pg}; port=5433
bin=$(ls -d /usr/lib/postgresql/*/bin | sort -V | tail -1)
as() { if [ "$(id -u)" = 0 ]; then runuser -u postgres -- "$@"; else "$@"; fi; }
if [ "${1:-start}" = stop ]; then as "$bin/pg_ctl" -D "$dir" -m fast -w stop >/dev/null; exit; fi
pg_isready -q -h 127.0.0.1 -p $port && exit 0
if [ ! -f "$dir/PG_VERSION" ]; then
  mkdir -p "$dir"; if [ "$(id -u)" = 0 ]; then chown postgres "$dir"; fi
  as "$bin/initdb" -A trust -U postgres -D "$dir" >/dev/null
fi
as "$bin/pg_ctl" -D "$dir" -l "$dir/log" -w -o "-p $port -c listen_addresses=127.0.0.1 -k $dir" start >/dev/null
