#!/bin/bash
# Stops the FTP stand-in started by start.sh.
PIDFILE=/tmp/melvivik-standins/ftp/pid
[ -f "$PIDFILE" ] && kill "$(cat "$PIDFILE")" 2>/dev/null; rm -f "$PIDFILE"; exit 0
