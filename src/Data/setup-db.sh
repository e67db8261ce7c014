#!/usr/bin/env bash
# Creates the PostgreSQL role and database that hibernate.cfg.xml names, and loads the user roles.
# Run as root with PostgreSQL started (service postgresql start).
set -e
here=$(cd "$(dirname "$0")" && pwd)
cd /tmp
if ! su postgres -c "psql -tAc \"SELECT 1 FROM pg_roles WHERE rolname = 'jalvator'\"" | grep -q 1; then
    su postgres -c "psql -qc \"CREATE ROLE jalvator LOGIN PASSWORD 'jalvator'\""
fi
if ! su postgres -c "psql -tAc \"SELECT 1 FROM pg_database WHERE datname = 'jalvator'\"" | grep -q 1; then
    su postgres -c "createdb -O jalvator jalvator"
fi
PGPASSWORD=jalvator PGOPTIONS="--client-min-messages=warning" psql -q -v ON_ERROR_STOP=1 -h localhost -U jalvator -d jalvator -f "$here/roles.sql"
