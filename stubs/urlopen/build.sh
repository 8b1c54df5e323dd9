#!/bin/bash
# Builds the address opener stand-in into out/stubs/urlopen/explorer.exe.
set -e
cd "$(dirname "$0")/../.."
mkdir -p out/stubs/urlopen
mcs -nologo -out:out/stubs/urlopen/explorer.exe stubs/urlopen/explorer.cs
