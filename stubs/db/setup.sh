#!/usr/bin/env bash
# Stand-in for the ERP's database: starts the local PostgreSQL (Debian's cluster) when it is not
# running, creates the role and database named by the settings below and loads every script in
# stubs/db in name order, anew each time (the schemas are dropped first).
# Settings: ERP_DB_HOST (127.0.0.1), ERP_DB_PORT (5432), ERP_DB_NAME (erp), ERP_DB_USER (erp), ERP_DB_PASSWORD (erp).
set -euo pipefail
shopt -s nullglob
export PGOPTIONS="-c client_min_messages=warning"
cd "$(dirname "$0")"
HOST=${ERP_DB_HOST:-127.0.0.1}; PORT=${ERP_DB_PORT:-5432}
NAME=${ERP_DB_NAME:-erp}; USER_=${ERP_DB_USER:-erp}; PASS=${ERP_DB_PASSWORD:-erp}
if ! pg_isready -q -h "$HOST" -p "$PORT"; then
  ver=$(ls /usr/lib/postgresql | sort -n | tail -1)
  pg_lsclusters -h | grep -q "^$ver main" || pg_createcluster "$ver" main >/dev/null
  pg_ctlcluster "$ver" main start
  for i in $(seq 30); do pg_isready -q -h "$HOST" -p "$PORT" && break; sleep 1; done
fi
su postgres -c "psql -q -v ON_ERROR_STOP=1" <<SQL
DO \$\$ BEGIN
  IF NOT EXISTS (SELECT 1 FROM pg_roles WHERE rolname = '$USER_') THEN CREATE ROLE "$USER_" LOGIN SUPERUSER PASSWORD '$PASS'; END IF;
END \$\$;
SQL
su postgres -c "psql -tAc \"SELECT 1 FROM pg_database WHERE datname = '$NAME'\"" | grep -q 1 || su postgres -c "createdb -O '$USER_' '$NAME'"
export PGPASSWORD="$PASS"
psql -q -h "$HOST" -p "$PORT" -U "$USER_" -d "$NAME" -v ON_ERROR_STOP=1 -c "DROP SCHEMA IF EXISTS calrebex CASCADE; DROP SCHEMA IF EXISTS cdn CASCADE; CREATE SCHEMA cdn; CREATE SCHEMA calrebex;"
for f in [0-9]*.sql; do
  psql -q -h "$HOST" -p "$PORT" -U "$USER_" -d "$NAME" -v ON_ERROR_STOP=1 -f "$f" >/dev/null
done
echo "stand-in database $NAME loaded on $HOST:$PORT"
