#!/usr/bin/env bash
# Starts the stand-in for the GARRALIA device's TCP 3491 protocol (device.py),
# for runs and tests of MelviVik only; it is not device firmware.
#
# Idempotent: stops a previous instance first (stop.sh), then runs device.py in
# the background on 127.0.0.2:3491 with its pid in $STATE/pid and its output in
# $STATE/device.log, and returns only once the port accepts connections
# (exit 1 with the log tail if it does not within ~15 s, e.g. port taken).
# STATE defaults to /tmp/melvivik-standins/tcp-device (env TCP_DEVICE_STATE).
# Existing state (eeprom.bin, key.bin, files/) is kept; eeprom.bin is created
# with 512 zero bytes if missing.
set -euo pipefail

HERE="$(cd "$(dirname "${BASH_SOURCE[0]}")" && pwd)"
STATE="${TCP_DEVICE_STATE:-/tmp/melvivik-standins/tcp-device}"
HOST=127.0.0.2
PORT=3491

"$HERE/stop.sh"

if ! command -v python3 >/dev/null 2>&1; then
    if [ "$(id -u)" = 0 ] && command -v apt-get >/dev/null 2>&1; then
        echo "tcp-device: python3 missing, installing it with apt-get" >&2
        DEBIAN_FRONTEND=noninteractive apt-get update -qq
        DEBIAN_FRONTEND=noninteractive apt-get install -y -qq --no-install-recommends python3 >/dev/null
    else
        echo "tcp-device: python3 is required" >&2
        exit 1
    fi
fi

mkdir -p "$STATE/files"
# stdin/stdout/stderr detached from the caller so CI steps do not wait on it
nohup python3 "$HERE/device.py" --host "$HOST" --port "$PORT" --state "$STATE" \
    </dev/null >"$STATE/device.log" 2>&1 &
PID=$!
echo "$PID" >"$STATE/pid"

for _ in $(seq 1 150); do
    if ! kill -0 "$PID" 2>/dev/null; then
        echo "tcp-device: device.py exited during start-up:" >&2
        tail -n 20 "$STATE/device.log" >&2 || true
        rm -f "$STATE/pid"
        exit 1
    fi
    # ready = our process logged that it bound the port AND the port answers
    # (the log line alone could be stale, a connect alone could reach an intruder)
    if grep -q "device stand-in pid $PID listening" "$STATE/device.log" 2>/dev/null &&
       python3 - "$HOST" "$PORT" <<'PY' 2>/dev/null
import socket, sys
s = socket.create_connection((sys.argv[1], int(sys.argv[2])), timeout=0.5)
s.close()
PY
    then
        echo "tcp-device: listening on $HOST:$PORT (pid $PID, state $STATE)"
        exit 0
    fi
    sleep 0.1
done

echo "tcp-device: port $HOST:$PORT not accepting connections after 15 s" >&2
tail -n 20 "$STATE/device.log" >&2 || true
"$HERE/stop.sh" || true
exit 1
