#!/bin/bash
# Stops what scripts/start.sh started (PostgreSQL, the machine's service, stays up).
cd "$(dirname "$0")/.."
[ -f .run/nginx.pid ] && nginx -p "$PWD/.run/" -c "$PWD/scripts/nginx.conf" -s stop
[ -f .run/fastcgi.pid ] && kill "$(cat .run/fastcgi.pid)" 2>/dev/null
rm -f .run/fastcgi.pid
[ -f .run/sqlserver.pid ] && kill "$(cat .run/sqlserver.pid)" 2>/dev/null
rm -f .run/sqlserver.pid
exit 0
