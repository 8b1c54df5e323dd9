#!/bin/bash
# Builds everything (the stand-ins under stubs/ too) and runs all tests under Mono and Xvfb.
set -e
cd "$(dirname "$0")"
export MONO_IOMAP=all
dotnet build LorsaTix.slnx -nologo -v q -clp:NoSummary
for s in stubs/*/build.sh; do [ -f "$s" ] && bash "$s"; done
packages="$(dotnet nuget locals global-packages -l | sed 's/^global-packages: //')"
set +e
xvfb-run -a mono "$packages/xunit.runner.console/2.9.3/tools/net48/xunit.console.exe" out/Tests/Tests.dll -noappdomain -parallel none | tee out/test.log
rc=${PIPESTATUS[0]}
set -e
line=$(grep -E "Total: [0-9]+, Errors: [0-9]+, Failed: [0-9]+" out/test.log | tail -1)
total=$(sed -E 's/.*Total: ([0-9]+).*/\1/' <<<"$line"); errors=$(sed -E 's/.*Errors: ([0-9]+).*/\1/' <<<"$line")
failed=$(sed -E 's/.*Failed: ([0-9]+).*/\1/' <<<"$line"); skipped=$(sed -E 's/.*Skipped: ([0-9]+).*/\1/' <<<"$line")
echo "$((total - failed - skipped)) passed, $((failed + errors)) failed, $skipped skipped"
exit $rc
