# Sourced by the stand-ins' stop.sh (runs and tests of MelviVik only).
# stop_pid PIDFILE PATTERN NAME: ends the process recorded in PIDFILE, but only if its command
# line matches PATTERN (guards against a reused pid): TERM, up to 5 s, then KILL. Removes PIDFILE.
stop_pid() {
    local pid
    [ -f "$1" ] || return 0
    pid="$(tr -dc '0-9' <"$1")"
    if [ -n "$pid" ] && kill -0 "$pid" 2>/dev/null &&
       tr '\0' ' ' <"/proc/$pid/cmdline" 2>/dev/null | grep -q "$2"; then
        kill -TERM "$pid" 2>/dev/null || true
        for _ in $(seq 1 50); do
            kill -0 "$pid" 2>/dev/null || break
            sleep 0.1
        done
        if kill -0 "$pid" 2>/dev/null; then
            kill -KILL "$pid" 2>/dev/null || true
            sleep 0.1
        fi
        echo "$3: stopped pid $pid"
    fi
    rm -f "$1"
}
