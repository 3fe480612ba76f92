#!/usr/bin/env bash
# Builds the library and runs all its tests: starts the throw-away database (db/server.sh) first.
set -e
cd "$(dirname "$0")"
export MONO_IOMAP=all
bash db/server.sh
xvfb-run -a dotnet test tests/AlraLix.Tests.csproj "$@"
