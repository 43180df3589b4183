#!/bin/bash
# Stand-in for the update server's FTP side, for runs and tests only: Debian's pyftpdlib on
# 127.0.0.1:21, serving a copy of stubs/ftp/root in /tmp/melvivik-standins/ftp (tests add their
# own images there). One login: the user and password that the catalogue and Ctrl+T name.
set -e
STATE=/tmp/melvivik-standins/ftp
"$(dirname "$0")/stop.sh"
rm -rf "$STATE" && mkdir -p "$STATE/root"
cp -r "$(dirname "$0")/root/." "$STATE/root/"
/usr/bin/python3 -m pyftpdlib -i 127.0.0.1 -p 21 -d "$STATE/root" -u '<FTP_USER>' -P '<FTP_PASSWORD>' >"$STATE/ftp.log" 2>&1 &
echo $! > "$STATE/pid"
for i in $(seq 50); do
    kill -0 "$(cat "$STATE/pid")" 2>/dev/null || break
    if /usr/bin/python3 -c 'import socket; socket.create_connection(("127.0.0.1", 21), 1)' 2>/dev/null; then exit 0; fi
    sleep 0.1
done
echo "FTP stand-in did not start:" >&2; cat "$STATE/ftp.log" >&2; exit 1
