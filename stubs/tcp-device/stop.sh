#!/usr/bin/env bash
# Stops the stand-in for the GARRALIA device's TCP 3491 protocol (device.py),
# for runs and tests of MelviVik only. Idempotent: does nothing if it is not
# running. Only the pid recorded in $STATE/pid is signalled, and only if that
# process is really device.py (guards against a reused pid).
set -uo pipefail

STATE="${TCP_DEVICE_STATE:-/tmp/melvivik-standins/tcp-device}"
. "$(dirname "$0")/../stop-pid.sh"

stop_pid "$STATE/pid" 'device\.py' tcp-device
exit 0
