#!/bin/bash
# Installs what a new Debian 12 machine needs to build, test and run the program.
set -e
cd "$(dirname "$0")/.."
export DEBIAN_FRONTEND=noninteractive
apt-get update -q
apt-get install -y -q mono-complete mono-fastcgi-server4 nginx libgdiplus postgresql
dotnet restore tests/OBLEVO.Tests/OBLEVO.Tests.csproj
dotnet restore stubs/SqlServer/SqlServer.csproj
