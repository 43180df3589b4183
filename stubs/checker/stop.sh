#!/usr/bin/env bash
# Stops the stand-in for the GARRALIA CHECKER device (checker.py), for runs and
# tests of MelviVik only. Idempotent. Only the pid recorded in $STATE/pid is
# signalled, and only if that process really is checker.py (guards against a
# reused pid). The symlink $CHECKER_LINK (default /dev/ttyUSB9) is
# removed in any case (and the one recorded in $STATE/link by start.sh), so the program sees the CHECKER as unplugged: reads on an
# already open port fail, reopening fails. State files are kept.
set -uo pipefail

STATE="${CHECKER_STATE:-/tmp/melvivik-standins/checker}"
LINK="${CHECKER_LINK:-/dev/ttyUSB9}"
. "$(dirname "$0")/../stop-pid.sh"

stop_pid "$STATE/pid" 'checker\.py' checker

for link in "$LINK" $(cat "$STATE/link" 2>/dev/null); do
    [ -L "$link" ] && rm -f "$link"
done
rm -f "$STATE/link"
exit 0
