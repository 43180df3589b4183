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
PIDFILE="$STATE/pid"

if [ -f "$PIDFILE" ]; then
    PID="$(tr -dc '0-9' <"$PIDFILE")"
    if [ -n "$PID" ] && kill -0 "$PID" 2>/dev/null &&
       tr '\0' ' ' <"/proc/$PID/cmdline" 2>/dev/null | grep -q 'checker\.py'; then
        kill -TERM "$PID" 2>/dev/null || true
        for _ in $(seq 1 50); do
            kill -0 "$PID" 2>/dev/null || break
            sleep 0.1
        done
        if kill -0 "$PID" 2>/dev/null; then
            kill -KILL "$PID" 2>/dev/null || true
            sleep 0.1
        fi
        echo "checker: stopped pid $PID"
    fi
    rm -f "$PIDFILE"
fi

for link in "$LINK" $(cat "$STATE/link" 2>/dev/null); do
    [ -L "$link" ] && rm -f "$link"
done
rm -f "$STATE/link"
exit 0
