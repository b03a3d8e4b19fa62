#!/usr/bin/env bash
# Bulk Order Entry site: ./site.sh start | stop | test
#   start: PostgreSQL (role, database and schema made when missing), the FT.dll build, fastcgi-mono-server4 behind nginx
#   stop:  stops, by pid, what start started
#   test:  start, the xunit tests, then stop what it started
# Settings come from the environment: SITE_ADDR (nginx), FCGI_ADDR (mono), PG_CLUSTER; the database from Web.config's "OF" connection string.
set -euo pipefail
ROOT=$(cd "$(dirname "$0")" && pwd)
WEB="$ROOT/src/Web"
RUN="$ROOT/run"
export SITE_ADDR=${SITE_ADDR:-127.0.0.1:8080}
FCGI_ADDR=${FCGI_ADDR:-127.0.0.1:9000}
PG_CLUSTER=${PG_CLUSTER:-15 main}
CONN=$(grep -o 'name="OF" connectionString="[^"]*"' "$WEB/Web.config")
conn_part() { echo "$CONN" | sed -n "s/.*$1=\([^;\"]*\).*/\1/p"; }
DB_HOST=$(conn_part Host) DB=$(conn_part Database) DB_USER=$(conn_part Username)
export PGPASSWORD=$(conn_part Password)

running() { [ -f "$RUN/$1.pid" ] && kill -0 "$(cat "$RUN/$1.pid")" 2>/dev/null; }
as_postgres() { (cd /tmp && runuser -u postgres -- psql -v ON_ERROR_STOP=1 -tAc "$1"); }

start_db() {
  if ! pg_ctlcluster $PG_CLUSTER status >/dev/null 2>&1; then
    pg_ctlcluster $PG_CLUSTER start
    cat "/var/run/postgresql/${PG_CLUSTER// /-}.pid" > "$RUN/postgres.pid"
  fi
  [ "$(as_postgres "SELECT 1 FROM pg_roles WHERE rolname = '$DB_USER'")" = 1 ] || as_postgres "CREATE ROLE $DB_USER LOGIN PASSWORD '$PGPASSWORD'"
  [ "$(as_postgres "SELECT 1 FROM pg_database WHERE datname = '$DB'")" = 1 ] || as_postgres "CREATE DATABASE $DB OWNER $DB_USER"
  local db=(psql -v ON_ERROR_STOP=1 -q -h "$DB_HOST" -U "$DB_USER" -d "$DB")
  [ -n "$("${db[@]}" -tAc "SELECT to_regclass('scripmaster')")" ] || "${db[@]}" -f "$ROOT/src/Database/OF.sql"
}

start() {
  mkdir -p "$RUN/nginx-temp"
  start_db
  dotnet build "$ROOT/src/FT/FT.csproj" -c Release -nologo -v q
  if ! running mono; then
    MONO_IOMAP=all setsid fastcgi-mono-server4 "/applications=/:$WEB/" "/socket=tcp:$FCGI_ADDR" > "$RUN/mono.log" 2>&1 &
    echo $! > "$RUN/mono.pid"
  fi
  if ! running nginx; then
    cat > "$RUN/nginx.conf" <<CONF
daemon off;
pid $RUN/nginx.pid;
error_log $RUN/nginx-error.log;
events { worker_connections 64; }
http {
    access_log $RUN/nginx-access.log;
    client_body_temp_path $RUN/nginx-temp/body;
    fastcgi_temp_path $RUN/nginx-temp/fastcgi;
    proxy_temp_path $RUN/nginx-temp/proxy;
    uwsgi_temp_path $RUN/nginx-temp/uwsgi;
    scgi_temp_path $RUN/nginx-temp/scgi;
    client_max_body_size 10m;
    server {
        listen $SITE_ADDR;
        root $WEB;
        location /Files/ { return 404; }
        location / {
            include /etc/nginx/fastcgi_params;
            fastcgi_param PATH_INFO "";
            fastcgi_param SCRIPT_FILENAME \$document_root\$fastcgi_script_name;
            fastcgi_pass $FCGI_ADDR;
        }
    }
}
CONF
    setsid nginx -c "$RUN/nginx.conf" > "$RUN/nginx.log" 2>&1 &
  fi
  for _ in $(seq 180); do
    [ "$(curl -s -o /dev/null -w '%{http_code}' "http://$SITE_ADDR/Trading/BulkOrderEntry.aspx")" = 200 ] && { echo "site up: http://$SITE_ADDR/Trading/BulkOrderEntry.aspx"; return 0; }
    sleep 1
  done
  echo "site did not answer; see $RUN" >&2
  return 1
}

stop() {
  for name in nginx mono postgres; do
    if running $name; then
      pkill -P "$(cat "$RUN/$name.pid")" 2>/dev/null || true
      kill "$(cat "$RUN/$name.pid")"
    fi
    rm -f "$RUN/$name.pid"
  done
}

case "${1:-}" in
  start) start ;;
  stop) stop ;;
  test)
    was_running=$(running mono && echo yes || true)
    start
    rc=0
    dotnet test "$ROOT/tests/FT.Tests/FT.Tests.csproj" -c Release -nologo || rc=$?
    [ -n "$was_running" ] || stop
    exit $rc ;;
  *) echo "usage: $0 start|stop|test" >&2; exit 2 ;;
esac
