#!/bin/bash
# Stand-in for the GARRALIA2xx device's SSH side, for runs and tests only (MelviVik):
# stop.sh ends the stand-in started by start.sh (the sshd in its private mount + PID
# namespace; every device process ends with it, and its overlay goes away with the
# namespace). The device's files stay in /tmp/melvivik-standins/ssh-device/upper for
# inspection until the next start.sh. Safe to call when nothing runs. Run as root.
set -u
export PATH=/usr/sbin:/usr/bin:/sbin:/bin

BASE=/tmp/melvivik-standins
STATE=$BASE/ssh-device
MARK=MELVIVIK_STANDIN=ssh-device

if [ "$(id -u)" != 0 ]; then
    echo "stop.sh: must run as root" >&2
    exit 1
fi

# start.sh holds the lock already when it calls us.
if [ "${MELVIVIK_SSH_DEVICE_HAVE_LOCK:-}" != 1 ]; then
    mkdir -p "$BASE"
    exec 9>"$BASE/ssh-device.lock"
    if ! flock -w 60 9; then
        echo "stop.sh: another start.sh/stop.sh of the SSH device stand-in is still busy" >&2
        exit 1
    fi
fi

# Our processes carry $MARK in their environment (set by start.sh): the unshare
# process (outer, in this PID namespace) and the namespace's PID 1 (device-init.sh,
# the parent of the device's sshd).
# Prints "init PID" / "outer PID" lines.
list_ours() {
    local f p ns
    for f in $(grep -lzxF "$MARK" /proc/[0-9]*/environ 2>/dev/null); do
        p=${f#/proc/}; p=${p%/environ}
        ns=$(sed -n 's/^NSpid:[[:space:]]*//p' "/proc/$p/status" 2>/dev/null) || continue
        set -- $ns
        if [ $# -eq 2 ] && [ "$2" = 1 ]; then
            echo "init $p"
        elif [ $# -eq 1 ]; then
            echo "outer $p"
        fi
    done
}

ours=$(list_ours)
if [ -z "$ours" ]; then
    rm -f "$STATE/pid"
    echo "stop.sh: SSH device stand-in is not running"
    exit 0
fi

inits=$(echo "$ours" | awk '$1 == "init" { print $2 }')
outers=$(echo "$ours" | awk '$1 == "outer" { print $2 }')
all="$inits $outers"

for p in $inits; do kill -TERM "$p" 2>/dev/null; done

alive() {
    local p
    for p in $all; do
        # a pid that now belongs to someone else (no mark) counts as gone
        if grep -qzxF "$MARK" "/proc/$p/environ" 2>/dev/null; then
            echo "$p"
        fi
    done
}

for _ in $(seq 100); do
    [ -z "$(alive)" ] && break
    sleep 0.1
done
left=$(alive)
if [ -n "$left" ]; then
    for p in $inits $outers; do
        case " $left " in *" $p "*) kill -KILL "$p" 2>/dev/null ;; esac
    done
    for _ in $(seq 50); do
        [ -z "$(alive)" ] && break
        sleep 0.1
    done
fi
left=$(alive)
if [ -n "$left" ]; then
    echo "stop.sh: SSH device stand-in processes did not end: $left" >&2
    exit 1
fi
rm -f "$STATE/pid"
echo "stop.sh: SSH device stand-in stopped"
exit 0
