#!/bin/bash
# Builds the program and its tests, then runs them with xunit's console runner under Mono.
set -e
cd "$(dirname "$0")/.."
dotnet build tests/torteDor.Tests/torteDor.Tests.csproj -nologo -v quiet
RUNNER="$(dotnet nuget locals global-packages -l | sed 's/^global-packages: //')xunit.runner.console/2.9.3/tools/net48/xunit.console.exe"
XVFB=""
[ -z "$DISPLAY" ] && XVFB="xvfb-run -a"
MONO_IOMAP=all $XVFB mono "$RUNNER" tests/torteDor.Tests/bin/Debug/net48/torteDor.Tests.dll -noappdomain "$@"
