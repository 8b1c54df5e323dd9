#!/bin/bash
# Builds the configuration manager stand-in into out/stubs/cfgmgr/kacfgmgr.exe.
set -e
cd "$(dirname "$0")/../.."
mkdir -p out/stubs/cfgmgr
mcs -nologo -out:out/stubs/cfgmgr/kacfgmgr.exe stubs/cfgmgr/kacfgmgr.cs
