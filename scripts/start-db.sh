#!/bin/bash
# Starts PostgreSQL (the machine's cluster) with the program's role and database, and the SQL
# Server stand-in (stubs/SqlServer) in front of it, in the background.
set -e
cd "$(dirname "$0")/.."
mkdir -p .run
service postgresql start > /dev/null 2>&1 || pg_ctlcluster $(pg_lsclusters -h | head -1 | cut -d' ' -f1,2) start
for i in $(seq 30); do su postgres -c "psql -qAtc 'select 1'" > /dev/null 2>&1 && break; sleep 1; done
su postgres -c "psql -qAtc \"select 1 from pg_roles where rolname = 'oblevo'\"" | grep -q 1 ||
    su postgres -c "psql -qc \"create role oblevo login superuser password 'oblevo'\""
su postgres -c "psql -qAtc \"select 1 from pg_database where datname = 'oblevo'\"" | grep -q 1 ||
    su postgres -c "createdb -O oblevo oblevo"
if ! (exec 3<>/dev/tcp/127.0.0.1/14330) 2>/dev/null; then
    dotnet build -nologo -v q stubs/SqlServer/SqlServer.csproj > .run/sqlserver-build.log
    nohup dotnet stubs/SqlServer/bin/Debug/net10.0/SqlServer.dll > .run/sqlserver.log 2>&1 &
    echo $! > .run/sqlserver.pid
    for i in $(seq 60); do (exec 3<>/dev/tcp/127.0.0.1/14330) 2>/dev/null && break; sleep 1; done
fi
