#!/bin/bash
# Starts the database the tests need, builds everything and runs all tests under Mono.
set -e
cd "$(dirname "$0")/.."
bash scripts/start-db.sh
dotnet build -nologo -v q 003_OBLEVOWebAreasOBLEVOControllers/OBLEVO.Web.csproj
dotnet build -nologo -v q tests/OBLEVO.Tests/OBLEVO.Tests.csproj
mono "${NUGET_PACKAGES:-$HOME/.nuget/packages}/xunit.runner.console/2.9.3/tools/net472/xunit.console.exe" \
    tests/OBLEVO.Tests/bin/Debug/net48/OBLEVO.Tests.dll -noshadow
