#!/usr/bin/env bash
# Builds the native stand-in for the case-file host: one lib<name>.so per DLL into OUTDIR
# (Mono maps dvphanfoko001.dll to libdvphanfoko001.so beside the exe, user32 to libuser32.so).
# Usage: bash stubs/native/build.sh OUTDIR
set -euo pipefail
out=${1:?usage: build.sh OUTDIR}
here=$(cd "$(dirname "$0")" && pwd)
mkdir -p "$out"
for name in dvphandlg001 dvphantext001 dvphanparam001 dvphandb002 dvphanfoko001 user32; do
    gcc -shared -fPIC -O2 -Wall -fvisibility=hidden -o "$out/lib$name.so" "$here/$name.c" "$here/standin.c"
done
