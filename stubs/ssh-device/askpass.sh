#!/bin/sh
# Stand-in for the GARRALIA2xx device's SSH side, for runs and tests only (MelviVik):
# SSH_ASKPASS helper used by start.sh to prove that root can log in with the device
# password (so start.sh needs no sshpass). It prints the password the program uses.
printf '%s\n' '<GARRALIA2XX_SSH_PASSWORD>'
