#!/usr/bin/env bash
# Stops the stand-in for the GARRALIA device's TCP 3491 protocol (device.py),
# for runs and tests of MelviVik only. Idempotent: does nothing if it is not
# running. Only the pid recorded in $STATE/pid is signalled, and only if that
# process is really device.py (guards against a reused pid).
set -uo pipefail

STATE="${TCP_DEVICE_STATE:-/tmp/melvivik-standins/tcp-device}"
PIDFILE="$STATE/pid"

[ -f "$PIDFILE" ] || exit 0
PID="$(tr -dc '0-9' <"$PIDFILE")"
if [ -z "$PID" ]; then
    rm -f "$PIDFILE"
    exit 0
fi

if kill -0 "$PID" 2>/dev/null && tr '\0' ' ' <"/proc/$PID/cmdline" 2>/dev/null | grep -q 'device\.py'; then
    kill -TERM "$PID" 2>/dev/null || true
    for _ in $(seq 1 50); do
        kill -0 "$PID" 2>/dev/null || break
        sleep 0.1
    done
    if kill -0 "$PID" 2>/dev/null; then
        kill -KILL "$PID" 2>/dev/null || true
        sleep 0.1
    fi
    echo "tcp-device: stopped pid $PID"
fi
rm -f "$PIDFILE"
exit 0
