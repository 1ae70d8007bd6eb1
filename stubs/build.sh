#!/usr/bin/env bash
# Builds the native stand-ins into each folder given, beside ADSConfig.exe.
set -euo pipefail
here=$(cd "$(dirname "$0")" && pwd)
for dir in "$@"; do
    gcc -shared -fPIC -Wall -o "$dir/kernel32.so" "$here/kernel32.c" -ldl
    gcc -shared -fPIC -Wall -o "$dir/TcAdsDll.dll" "$here/TcAdsDll.c"
    gcc -shared -fPIC -Wall -o "$dir/ADSSymbol.dll" "$here/ADSSymbol.c"
done
