#!/usr/bin/env bash
# Starts the stand-in for the GARRALIA CHECKER device (checker.py) on a
# pseudo-terminal, for runs and tests of MelviVik only; it is not device firmware.
#
# Idempotent: stops a previous instance first (stop.sh), compiles the LD_PRELOAD
# shim for Mono's SerialPort (ptyshim.c -> $STATE/ptyshim.so) if it is missing or
# older than its source, starts checker.py in the background with its pid in
# $STATE/pid, and returns only once $CHECKER_LINK (default /dev/ttyUSB9)
# is a symlink to the new /dev/pts/N (exit 1 with the log tail otherwise).
#
#   stubs/checker/start.sh            keep existing state (eeprom.bin persists)
#   stubs/checker/start.sh --reset    fresh EEPROM, no flashed.bin/blocks.log/logs
#
# Env: CHECKER_STATE (default /tmp/melvivik-standins/checker), CHECKER_LINK,
#      CHECKER_FW_MAJOR/MINOR/BUILD (default 1/2/500), CHECKER_UID (32 hex digits).
# Mono processes that open the port need
#      LD_PRELOAD=/tmp/melvivik-standins/checker/ptyshim.so   (i.e. $STATE/ptyshim.so)
set -euo pipefail

HERE="$(cd "$(dirname "${BASH_SOURCE[0]}")" && pwd)"
STATE="${CHECKER_STATE:-/tmp/melvivik-standins/checker}"
LINK="${CHECKER_LINK:-/dev/ttyUSB9}"
export CHECKER_STATE="$STATE" CHECKER_LINK="$LINK"

"$HERE/stop.sh"

mkdir -p "$STATE"
if [ "${1:-}" = "--reset" ]; then
    rm -f "$STATE/eeprom.bin" "$STATE"/flashed*.bin "$STATE/flashed.bin.part" \
          "$STATE/blocks.log" "$STATE/checker.log" "$STATE/checker.out"
fi

for tool in python3 gcc; do
    if ! command -v "$tool" >/dev/null 2>&1; then
        echo "checker: $tool is required (Debian: apt-get install python3 gcc)" >&2
        exit 1
    fi
done

SO="$STATE/ptyshim.so"
if [ ! -s "$SO" ] || [ "$HERE/ptyshim.c" -nt "$SO" ]; then
    gcc -shared -fPIC -O2 -Wall -o "$SO.tmp" "$HERE/ptyshim.c" -ldl
    mv -f "$SO.tmp" "$SO"
fi

# stdin/stdout/stderr detached from the caller so CI steps do not wait on it
echo "$LINK" >"$STATE/link"   # stop.sh removes this link even if called without CHECKER_LINK
nohup python3 "$HERE/checker.py" </dev/null >"$STATE/checker.out" 2>&1 &
PID=$!
echo "$PID" >"$STATE/pid"

for _ in $(seq 1 100); do
    if ! kill -0 "$PID" 2>/dev/null; then
        echo "checker: checker.py exited during start-up:" >&2
        tail -n 20 "$STATE/checker.out" "$STATE/checker.log" >&2 2>/dev/null || true
        rm -f "$STATE/pid"
        exit 1
    fi
    if [ -L "$LINK" ] && [ -c "$LINK" ] &&
       grep -q "started pid $PID: " "$STATE/checker.log" 2>/dev/null; then
        echo "checker: $LINK -> $(readlink "$LINK") (pid $PID, state $STATE, LD_PRELOAD=$SO)"
        exit 0
    fi
    sleep 0.1
done

echo "checker: $LINK did not appear within 10 s" >&2
tail -n 20 "$STATE/checker.out" "$STATE/checker.log" >&2 2>/dev/null || true
"$HERE/stop.sh" || true
exit 1
