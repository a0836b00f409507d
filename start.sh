#!/bin/bash
# Builds the site, then serves src/ at http://127.0.0.1:8080 until stopped:
# MariaDB on 127.0.0.1:3306 with src/App_Data/schema.sql, fastcgi-mono-server4 on 127.0.0.1:9000, nginx in front.
# Data and server logs go to $RUN_DIR (default run/).
set -e
cd "$(dirname "$0")"
RUN_DIR=${RUN_DIR:-$PWD/run}
mkdir -p "$RUN_DIR"
dotnet build src > "$RUN_DIR/build.log" || { cat "$RUN_DIR/build.log"; exit 1; }
trap 'kill $(jobs -p) 2>/dev/null; wait' EXIT
trap exit INT TERM
[ -d "$RUN_DIR/db" ] || mariadb-install-db --datadir="$RUN_DIR/db" --user=root --auth-root-authentication-method=normal > "$RUN_DIR/db-install.log" 2>&1
mariadbd --datadir="$RUN_DIR/db" --user=root --bind-address=127.0.0.1 --port=3306 --socket="$RUN_DIR/db.sock" > "$RUN_DIR/db.log" 2>&1 &
until mariadb -S "$RUN_DIR/db.sock" -uroot -e '' 2> /dev/null; do sleep 1; done
mariadb -S "$RUN_DIR/db.sock" -uroot < src/App_Data/schema.sql
fastcgi-mono-server4 /socket=tcp:127.0.0.1:9000 /applications=/:"$PWD/src" > "$RUN_DIR/fastcgi.log" 2>&1 &
nginx -p "$PWD" -c nginx.conf -g "daemon off; pid $RUN_DIR/nginx.pid;" > "$RUN_DIR/nginx.log" 2>&1 &
echo "Serving http://127.0.0.1:8080/Inventory/DataXML/importexportmacdata.aspx"
wait
