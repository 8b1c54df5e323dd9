#!/bin/sh
# Stand-in for the Windows shell (explorer.exe <address>) that the setup wizard starts to open a web
# address or a document. There is no browser here: the address is written, one line per call, to
# explorer.log in $LORSATIX_ROOT (default ~/.local/share/lorsatix), the root of the PC's folders.
# A shell script: Mono starts a program it finds on PATH by its bare name, which works for a script
# but not for an assembly.
[ $# -eq 0 ] && { echo "usage: explorer.exe <address>" >&2; exit 1; }
root="${LORSATIX_ROOT:-$HOME/.local/share/lorsatix}"
mkdir -p "$root"
echo "$*" >> "$root/explorer.log"
