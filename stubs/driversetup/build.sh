#!/bin/bash
# Builds the driver installer stand-in into out/stubs/driversetup/setup.exe.
set -e
cd "$(dirname "$0")/../.."
mkdir -p out/stubs/driversetup
mcs -nologo -out:out/stubs/driversetup/setup.exe stubs/driversetup/setup.cs
