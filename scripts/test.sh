#!/bin/bash
# Starts the database the tests need, builds everything and runs all tests under Mono.
set -e
cd "$(dirname "$0")/.."
bash scripts/start-db.sh
dotnet build -nologo -v q OBLEVO.Web/OBLEVO.Web.csproj
dotnet build -nologo -v q tests/OBLEVO.Tests/OBLEVO.Tests.csproj
set -o pipefail
mono "${NUGET_PACKAGES:-$HOME/.nuget/packages}/xunit.runner.console/2.9.3/tools/net472/xunit.console.exe" \
    tests/OBLEVO.Tests/bin/Debug/net48/OBLEVO.Tests.dll -noshadow | tee .run/xunit.log
# The summary again as "N passed, N failed, N skipped".
sed -n 's/.*Total: \([0-9]*\), Errors: \([0-9]*\), Failed: \([0-9]*\), Skipped: \([0-9]*\).*/\1 \2 \3 \4/p' .run/xunit.log |
    while read total errors failed skipped; do
        echo "$((total - errors - failed - skipped)) passed, $((errors + failed)) failed, $skipped skipped"
    done
