#!/usr/bin/env bash
# Builds the program and the tests, then runs the tests under Xvfb.
set -euo pipefail
cd "$(dirname "$0")"
export DOTNET_CLI_TELEMETRY_OPTOUT=1 DOTNET_NOLOGO=1
dotnet build src/ADSConfig.csproj
dotnet build tests/ADSConfig.Tests
xvfb-run -a dotnet test --no-build tests/ADSConfig.Tests
