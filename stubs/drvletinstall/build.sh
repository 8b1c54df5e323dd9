#!/bin/bash
# Builds the driverlet installer stand-in into out/stubs/drvletinstall/drvletinstall.exe.
set -e
cd "$(dirname "$0")/../.."
mkdir -p out/stubs/drvletinstall
mcs -nologo -out:out/stubs/drvletinstall/drvletinstall.exe stubs/drvletinstall/drvletinstall.cs
