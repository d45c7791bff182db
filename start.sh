#!/usr/bin/env bash
# Starts QUAROREX on this machine: installs what is missing, builds, starts PostgreSQL,
# fastcgi-mono-server4 and nginx, and prints the address. `./start.sh stop` stops the site.
# Settings: PORT (8080), FCGI_PORT (9001); the database is Web.config's connection string.
set -e
cd "$(dirname "$0")"
ROOT=$PWD
PORT=${PORT:-8080}
FCGI_PORT=${FCGI_PORT:-9001}
SITE=$ROOT/003_QUAROREXWebSite/src/QUAROREX.WebSite
RUN=$ROOT/run
mkdir -p "$RUN"

stop() {
    [ -f "$RUN/nginx.pid" ] && kill "$(cat "$RUN/nginx.pid")" 2>/dev/null || true
    pkill -f "fastcgi-mono-server4.exe.*tcp:127.0.0.1:$FCGI_PORT" 2>/dev/null || true
    rm -f "$RUN/nginx.pid"
}
if [ "$1" = stop ]; then stop; echo "QUAROREX stopped"; exit 0; fi

missing=""
for p in mono-complete mono-fastcgi-server4 nginx-light postgresql; do
    dpkg -s "$p" >/dev/null 2>&1 || missing="$missing $p"
done
if [ -n "$missing" ]; then
    apt-get update -q && DEBIAN_FRONTEND=noninteractive apt-get install -y -q $missing
fi

dotnet build QUAROREX.slnx -nologo -v q
stop

pg_ctlcluster "$(ls /etc/postgresql | sort -n | tail -1)" main start 2>/dev/null || true  # already running is fine
sql() { su postgres -c "psql -qtAc \"$1\""; }
[ "$(sql "SELECT 1 FROM pg_roles WHERE rolname='quarorex'")" = 1 ] || sql "CREATE ROLE quarorex LOGIN PASSWORD 'quarorex'"
if [ "$FRESH_DB" = 1 ]; then sql "DROP DATABASE IF EXISTS quarorex"; fi
[ "$(sql "SELECT 1 FROM pg_database WHERE datname='quarorex'")" = 1 ] || sql "CREATE DATABASE quarorex OWNER quarorex"
PGPASSWORD=quarorex psql -q -h 127.0.0.1 -U quarorex quarorex -f 001_Dao/postgresql.sql

sed "s|PORT|$PORT|; s|FCGI|$FCGI_PORT|; s|SITE|$SITE|; s|RUN|$RUN|g" > "$RUN/nginx.conf" <<'CONF'
daemon on; pid RUN/nginx.pid; error_log RUN/nginx-error.log;
events {}
http {
    access_log off; charset utf-8; client_body_temp_path RUN; fastcgi_temp_path RUN; client_max_body_size 20m;
    include /etc/nginx/mime.types;
    server {
        listen 127.0.0.1:PORT; root SITE;
        location ~* \.(css|js|png|jpg|gif|xlsx|doc)$ { try_files $uri @site; }
        location / { try_files /nonexistent @site; }
        location @site {
            fastcgi_pass 127.0.0.1:FCGI; include /etc/nginx/fastcgi_params;
            fastcgi_param PATH_INFO ""; fastcgi_param SCRIPT_FILENAME $document_root$fastcgi_script_name;
        }
    }
}
CONF
nohup fastcgi-mono-server4 /applications=/:"$SITE" /socket=tcp:127.0.0.1:$FCGI_PORT > "$RUN/fastcgi.log" 2>&1 &
nginx -c "$RUN/nginx.conf"
for i in $(seq 1 120); do
    curl -fs -o /dev/null "http://127.0.0.1:$PORT/Login.aspx" && break
    sleep 1
done
echo "QUAROREX: http://127.0.0.1:$PORT/Login.aspx (first run: http://127.0.0.1:$PORT/Login/InitData)"
