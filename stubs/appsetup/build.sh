#!/bin/bash
# Builds the application installer stand-in into out/stubs/appsetup/appsetup.exe.
set -e
cd "$(dirname "$0")/../.."
mkdir -p out/stubs/appsetup
mcs -nologo -out:out/stubs/appsetup/appsetup.exe stubs/appsetup/appsetup.cs
