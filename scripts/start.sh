#!/bin/bash
# Starts the program in the background: PostgreSQL, the SQL Server stand-in, Mono's FastCGI
# server and nginx. Stop it with scripts/stop.sh.
set -e
cd "$(dirname "$0")/.."
mkdir -p .run
bash scripts/start-db.sh
dotnet build -nologo -v q OBLEVO.Web/OBLEVO.Web.csproj
fastcgi-mono-server4 /applications=/:"$PWD/OBLEVO.Web/" /socket=tcp:127.0.0.1:9000 \
    > .run/fastcgi.log 2>&1 &
echo $! > .run/fastcgi.pid
nginx -p "$PWD/.run/" -c "$PWD/scripts/nginx.conf"
for i in $(seq 60); do curl -sf -o /dev/null http://127.0.0.1:8080/ && break; sleep 1; done
echo "OBLEVO: http://127.0.0.1:8080/"
