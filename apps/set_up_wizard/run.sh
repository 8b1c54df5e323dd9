#!/bin/bash
# Lays out the setup media that set_up_wizard expects, from the build (./test.sh or dotnet build +
# the stubs' build.sh) and the data, then starts the wizard under Xvfb:
#     apps/set_up_wizard/run.sh [wizard arguments]      e.g. -s, -hn, -hi -pg "Velneto\LorsaTix"
# MEDIA=<folder> lays it out there (default out/media); TYPE=<Auto|Drvlet|GenericApp> sets the install
# type in the laid-out data; NORUN=1 only lays it out. The exit code is the wizard's.
# Media:  wizard/net4/ (the program)  wizard/data/ (setupwizard.xml, .ico, step images)
#         wizard/setupwizard.ini  helper64.exe (PC-inspection helper)  drivers/setup.exe (driver
#         installer, its setup.ini, driver folders and lib/driver.dll, the scanner's native driver)
#         drvlets/<name>/ (driverlet + its installer, and in install/ the helper its uninstaller runs)
#         apps/<app>/setup.exe  docs/  unwizard/net4, unwizard/data (the uninstaller the wizard
#         installs, when out/set_up_unwizard is built)
# The PC's folders lie under $LORSATIX_ROOT; when missing, the configuration manager stand-in is put
# into its System/velneto/kacfgmgr folder and a .NET 6 runtime folder into its Program Files (the
# driverlets need one); the address opener (explorer.exe) goes on PATH.
set -e
repo="$(cd "$(dirname "$0")/../.." && pwd)"
app="$repo/apps/set_up_wizard"
out="$repo/out"
media="${MEDIA:-$out/media}"
rm -rf "$media"
mkdir -p "$media/wizard/net4" "$media/wizard/data" "$media/unwizard/net4"
cp -r "$out/set_up_wizard/." "$media/wizard/net4/"
cp "$app/data/"* "$media/wizard/data/"
mv "$media/wizard/data/setupwizard.ini" "$media/wizard/"
cp -r "$app/media/." "$media/"
cp "$out/helper/helper64.exe" "$media/"
cp "$out/stubs/driversetup/setup.exe" "$media/drivers/"
mkdir -p "$media/drivers/lib" && cp "$out/stubs/device.dll" "$media/drivers/lib/driver.dll"
cp "$out/stubs/drvletinstall/drvletinstall.exe" "$media/drvlets/lorsatix/"
mkdir -p "$media/drvlets/lorsatix/install" && cp "$out/helper/helper64.exe" "$media/drvlets/lorsatix/install/"
for a in "$media"/apps/*/; do cp "$out/stubs/appsetup/appsetup.exe" "$a/setup.exe"; done
[ -d "$out/set_up_unwizard" ] && cp -r "$out/set_up_unwizard/." "$media/unwizard/net4/"
[ -n "$TYPE" ] && sed -i "s|<type>.*</type>|<type>$TYPE</type>|" "$media/wizard/data/setupwizard.xml"
root="${LORSATIX_ROOT:-$HOME/.local/share/lorsatix}"
if [ ! -f "$root/System/velneto/kacfgmgr/kacfgmgr.exe" ]; then
  mkdir -p "$root/System/velneto/kacfgmgr"
  cp "$out/stubs/cfgmgr/kacfgmgr.exe" "$root/System/velneto/kacfgmgr/"
  echo running > "$root/System/velneto/kacfgmgr/kacfgmgr.state"
fi
mkdir -p "$root/ProgramFiles/dotnet/shared/Microsoft.NETCore.App/6.0.36"
[ -n "$NORUN" ] && exit 0
export PATH="$out/stubs/urlopen:$PATH"
[ -n "$DISPLAY" ] && exec mono "$media/wizard/net4/set_up_wizard.exe" "$@"
exec xvfb-run -a -s "-screen 0 1024x768x24" mono "$media/wizard/net4/set_up_wizard.exe" "$@"
