#!/usr/bin/env bash
# Builds the native stand-ins for the Windows libraries that the code calls by DllImport.
set -euo pipefail
here=$(cd "$(dirname "$0")" && pwd)
out=${1:-$here/bin}
mkdir -p "$out"
gcc -shared -fPIC -O2 -o "$out/libshlwapi.so" "$here/shlwapi.c"
gcc -shared -fPIC -O2 -o "$out/libwinspool.drv.so" "$here/winspool.c"
