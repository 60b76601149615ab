#!/usr/bin/env bash
# Starts a private PostgreSQL cluster on 127.0.0.1 for the tests or the example host, creates
# its database and applies the SQL file given second, if any. Port and database come from the first connection string (Host=...) in the
# settings file given, tests/appsettings.json by default. Installs PostgreSQL with apt-get when
# its binaries are missing. The server runs as user postgres in its own data folder.
set -euo pipefail
settings=${1:-tests/appsettings.json}
conn=$(grep -o 'Host=[^"]*' "$settings" | head -n 1)
port=$(echo "$conn" | grep -o 'Port=[0-9]*' | cut -d= -f2)
db=$(echo "$conn" | grep -o 'Database=[^;]*' | cut -d= -f2)

bin=$(ls -d /usr/lib/postgresql/*/bin 2>/dev/null | sort -V | tail -n 1 || true)
if [ -z "$bin" ]; then
    apt-get update -q
    DEBIAN_FRONTEND=noninteractive apt-get install -y -q postgresql
    bin=$(ls -d /usr/lib/postgresql/*/bin | sort -V | tail -n 1)
fi

data=/tmp/base-libraries-pg-$port
pg() { runuser -u postgres -- "$@"; }
if [ ! -s "$data/PG_VERSION" ]; then
    mkdir -p "$data"
    chown postgres:postgres "$data"
    chmod 700 "$data"
    pg "$bin/initdb" -D "$data" -U postgres -A trust >/dev/null
fi
if ! pg "$bin/pg_ctl" -D "$data" status >/dev/null 2>&1; then
    pg "$bin/pg_ctl" -D "$data" -w -l "$data/server.log" \
        -o "-c listen_addresses=127.0.0.1 -p $port -k $data" start >/dev/null
fi
psql() { PGOPTIONS="-c client_min_messages=warning" "$bin/psql" -h 127.0.0.1 -p "$port" -U postgres -v ON_ERROR_STOP=1 -qtA "$@"; }
if [ "$(psql -c "select 1 from pg_database where datname = '$db'")" != "1" ]; then
    psql -c "create database \"$db\""
fi
if [ -n "${2:-}" ]; then
    psql -d "$db" -f "$2"
fi
echo "PostgreSQL on 127.0.0.1:$port, database $db"
