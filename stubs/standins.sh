#!/bin/bash
# Starts or stops every stand-in of stubs/ (runs and tests only, all on 127.0.0.x):
#   ssh-device  the GARRALIA2xx device's SSH/SCP side    127.0.0.2:22
#   tcp-device  the device's TCP protocol                127.0.0.2:3491
#   checker     the CHECKER on a pseudo-terminal         /dev/ttyUSB9
#   ftp         the update server's FTP side             127.0.0.1:21
# Usage: stubs/standins.sh start|stop
set -e
cd "$(dirname "$0")"
for part in ssh-device tcp-device checker ftp; do
    [ -x "$part/$1.sh" ] && "$part/$1.sh"
done
