#!/bin/sh
# Builds the device stand-in library: build.sh [OUTPUT] (default out/stubs/device.dll)
set -e
out=${1:-$(dirname "$0")/../../out/stubs/device.dll}
mkdir -p "$(dirname "$out")"
gcc -shared -fPIC -O2 -Wall -o "$out" "$(dirname "$0")/device.c" -lpthread
