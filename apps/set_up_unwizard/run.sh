#!/bin/bash
# Starts the uninstaller the way the setup wizard registers it:
#   "<install>/unwizard/net4/set_up_unwizard.exe" -uil "<install>/install.log" -64 [options]
# Usage: apps/set_up_unwizard/run.sh <install folder> [options: -s, -uie <exe>, ...]
# What a setup-wizard install holds is laid out when missing: the program (out/set_up_unwizard) in
# <install>/unwizard/net4/, its data <install>/unwizard/data/setupunwizard.xml, the PC-inspection
# helper stand-in (stubs/helper, out/helper) as <install>/helper64.exe; the folders and files laid out here are
# added to <install>/install.log as the setup wizard logs them. Runs under Xvfb without a DISPLAY.
set -e
top="$(cd "$(dirname "$0")/../.." && pwd)"
install="${1:?usage: run.sh <install folder> [options]}"
shift
mkdir -p "$install"
install="$(cd "$install" && pwd)"
net="$install/unwizard/net4"
data="$install/unwizard/data"
made=()
for d in "$install/unwizard" "$net" "$data"; do
  [ -d "$d" ] || { mkdir -p "$d"; made+=("$d"); }
done
copied=()
if [ ! -f "$net/set_up_unwizard.exe" ]; then
  for f in "$top"/out/set_up_unwizard/*.exe "$top"/out/set_up_unwizard/*.dll "$top"/out/set_up_unwizard/*.config; do
    cp "$f" "$net/"; copied+=("$net/$(basename "$f")")
  done
fi
if [ ! -f "$data/setupunwizard.xml" ]; then
  cat > "$data/setupunwizard.xml" <<'XML'
<?xml version="1.0" encoding="utf-8"?>
<setupunwizard>
  <settings>
    <title>Velneto Scanner</title>
    <type>Drivers</type>
  </settings>
</setupunwizard>
XML
  copied+=("$data/setupunwizard.xml")
fi
if [ ! -f "$install/helper64.exe" ] && [ ! -f "$install/helper.exe" ]; then
  cp "$top/out/helper/helper64.exe" "$install/helper64.exe"; copied+=("$install/helper64.exe")
fi
{ for d in "${made[@]}"; do printf 'Made Dir: %s\r\n' "$d"; done
  for f in "${copied[@]}"; do printf 'File Copy: %s\r\n' "$f"; done; } >> "$install/install.log"
cmd=(mono "$net/set_up_unwizard.exe" -uil "$install/install.log" -64 "$@")
if [ -n "$DISPLAY" ]; then exec "${cmd[@]}"; else exec xvfb-run -a "${cmd[@]}"; fi
