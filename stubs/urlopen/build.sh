#!/bin/bash
# Puts the address opener stand-in at out/stubs/urlopen/explorer.exe (a shell script).
set -e
cd "$(dirname "$0")/../.."
mkdir -p out/stubs/urlopen
cp stubs/urlopen/explorer.sh out/stubs/urlopen/explorer.exe
chmod +x out/stubs/urlopen/explorer.exe
