#!/usr/bin/env bash
# Builds the program and the native stand-ins beside it, then starts it; under Xvfb where there
# is no display.
set -euo pipefail
cd "$(dirname "$0")"
dotnet build src/ADSConfig.csproj
stubs/build.sh src/bin/Debug/net48
if [ -n "${DISPLAY:-}" ]; then
    exec mono src/bin/Debug/net48/ADSConfig.exe
fi
exec xvfb-run -a mono src/bin/Debug/net48/ADSConfig.exe
