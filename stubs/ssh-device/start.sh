#!/bin/bash
# Stand-in for the GARRALIA2xx device's SSH side, for runs and tests only (MelviVik):
# start.sh (re)starts Debian's openssh-server as the device, listening on
# 127.0.0.2:22 only, inside a private mount + PID namespace whose root file system
# is an overlay (lower: read-only view of the real /, upper: $STATE/upper), so
# everything the device writes lands in $STATE/upper and the real machine is not
# touched. root logs in with the password '<GARRALIA2XX_SSH_PASSWORD>'.
#
# Usage (as root):  stubs/ssh-device/start.sh     then later  stubs/ssh-device/stop.sh
# Idempotent: stops a previous instance, resets $STATE, starts in the background,
# writes the namespace's PID 1 (as seen from the host) to $STATE/pid and returns only
# once a password login as root on 127.0.0.2:22 works; exits non-zero otherwise.
# Needs: openssh-server (with openssh-client), python3, util-linux, procps.
set -euo pipefail
export PATH=/usr/sbin:/usr/bin:/sbin:/bin
umask 022

HERE=$(cd "$(dirname "${BASH_SOURCE[0]}")" && pwd)
BASE=/tmp/melvivik-standins
STATE=$BASE/ssh-device
U=$STATE/upper
ADDR=127.0.0.2
PORT=22
PASSWORD='<GARRALIA2XX_SSH_PASSWORD>'
MARK_NAME=MELVIVIK_STANDIN
MARK_VALUE=ssh-device
DEVICE_PATH=/usr/local/sbin:/usr/local/bin:/usr/sbin:/usr/bin:/sbin:/bin

die() {
    echo "start.sh: ERROR: $*" >&2
    if [ -s "$STATE/device.log" ]; then
        echo "start.sh: last lines of $STATE/device.log:" >&2
        tail -n 20 "$STATE/device.log" >&2
    fi
    exit 1
}

[ "$(id -u)" = 0 ] || die "must run as root (it mounts and unshares)"
for c in /usr/sbin/sshd ssh ssh-keygen unshare pivot_root mount mknod setsid flock python3 pgrep pkill install; do
    command -v "$c" >/dev/null 2>&1 || die "missing command '$c' (Debian packages: openssh-server openssh-client python3 util-linux procps)"
done
getent passwd sshd >/dev/null || die "user 'sshd' missing (is Debian's openssh-server installed?)"
python3 -c 'import sqlite3' 2>/dev/null || die "python3 lacks the sqlite3 module"

mkdir -p "$BASE"
exec 9>"$BASE/ssh-device.lock"
flock -w 60 9 || die "another start.sh/stop.sh of the SSH device stand-in is still busy"

MELVIVIK_SSH_DEVICE_HAVE_LOCK=1 "$HERE/stop.sh" >/dev/null || die "could not stop the previous instance"

# ---- fresh state ----------------------------------------------------------
if mountpoint -q "$STATE"; then
    umount -n "$STATE" || die "cannot unmount the old $STATE"
fi
rm -rf "$STATE"
mkdir -p "$STATE"
# overlayfs cannot use a directory on overlayfs as its upper layer (e.g. in a
# container); then keep the state on a tmpfs of its own.
if [ "$(stat -f -c %T "$BASE")" = overlayfs ]; then
    mount -n -t tmpfs -o mode=0755 melvivik-ssh-device "$STATE"
fi
mkdir -p "$STATE/work" "$STATE/merged" "$U"

# Directories the device has to itself (opaque: nothing of the real machine shows
# through): root's home, /home, /tmp, /run (so /var/lock = /run/lock) and /etc/ssh.
mkdir -p "$U/root" "$U/home" "$U/tmp" "$U/run" "$U/etc/ssh"
chmod 0700 "$U/root"
chmod 1777 "$U/tmp"
chmod 0755 "$U/home" "$U/run" "$U/etc/ssh"
python3 -c 'import os, sys
for p in sys.argv[1:]:
    os.setxattr(p, "trusted.overlay.opaque", b"y")' "$U/root" "$U/home" "$U/tmp" "$U/run" "$U/etc/ssh" \
    || die "cannot set overlay xattrs under $U"
chmod --reference=/etc "$U/etc"
mkdir -p "$U/run/lock" "$U/run/sshd"
chmod 1777 "$U/run/lock"
chmod 0755 "$U/run/sshd"

# Where a device path lands in the upper layer (follows usr-merge symlinks such as
# /sbin -> usr/sbin and /var/lock -> /run/lock, as the device itself sees them).
upper_path() {
    local dir real
    dir=$(dirname "$1")
    real=$(readlink -m "$dir")
    echo "$U$real/$(basename "$1")"
}
# Make the parent directories of an upper path, copying mode/owner from the real /.
make_parents() {
    local up=$1 rel d=""
    rel=$(dirname "${up#"$U"}")
    local IFS=/
    for part in $rel; do
        [ -n "$part" ] || continue
        d="$d/$part"
        if [ ! -d "$U$d" ]; then
            mkdir "$U$d"
            if [ -d "$d" ]; then chmod --reference="$d" "$U$d"; chown --reference="$d" "$U$d"; fi
        fi
    done
}
put() {  # put MODE SOURCE DEVICE_PATH
    local dst
    dst=$(upper_path "$3")
    make_parents "$dst"
    install -m "$1" -o root -g root "$2" "$dst"
}

# ---- sshd: own config, own host keys, own shadow ----------------------------
install -m 0644 "$HERE/sshd_config" "$U/etc/ssh/sshd_config"
for f in moduli ssh_config; do
    [ -f "/etc/ssh/$f" ] && install -m 0644 "/etc/ssh/$f" "$U/etc/ssh/$f"
done
for t in ed25519 ecdsa rsa; do
    ssh-keygen -q -t "$t" -N '' -C "garralia2xx-standin" -f "$U/etc/ssh/ssh_host_${t}_key" \
        || die "ssh-keygen $t failed"
done

# /etc/shadow: every account of the (real) /etc/passwd locked, except root, whose
# password is the literal string $PASSWORD.
DEVICE_PASSWORD=$PASSWORD python3 - "$U/etc/shadow" <<'PY' || die "cannot write the device's /etc/shadow"
import os, subprocess, sys, time, warnings
password = os.environ["DEVICE_PASSWORD"]
try:
    with warnings.catch_warnings():
        warnings.simplefilter("ignore")
        import crypt
    hashed = crypt.crypt(password, crypt.mksalt(crypt.METHOD_SHA512))
except Exception:
    hashed = subprocess.run(["openssl", "passwd", "-6", "-stdin"], input=password,
                            capture_output=True, text=True, check=True).stdout.strip()
if not hashed.startswith("$6$"):
    sys.exit("no SHA-512 crypt available")
days = int(time.time() // 86400)
lines = []
with open("/etc/passwd") as f:
    for line in f:
        name = line.split(":", 1)[0].strip()
        if not name:
            continue
        lines.append("%s:%s:%d:0:99999:7:::\n" % (name, hashed if name == "root" else "*", days))
with open(sys.argv[1], "w") as f:
    f.writelines(lines)
PY
chown root:shadow "$U/etc/shadow" 2>/dev/null || chown root:root "$U/etc/shadow"
chmod 0640 "$U/etc/shadow"

# ---- device files -----------------------------------------------------------
put 0644 "$HERE/device/garralia270appInfo.xml" /var/lock/garralia270appInfo.xml
put 0755 "$HERE/device/garralia270app"         /sbin/garralia270app
put 0755 "$HERE/device/garralia270stop"        /sbin/garralia270stop
put 0755 "$HERE/device/reboot"                 /sbin/reboot
put 0755 "$HERE/device/poweroff"               /sbin/poweroff
python3 "$HERE/make-static-db.py" "$STATE/static.db.tmp" || die "cannot make static.db"
put 0644 "$STATE/static.db.tmp" /home/static.db
rm -f "$STATE/static.db.tmp"

install -m 0755 "$HERE/askpass.sh" "$STATE/askpass.sh"

# ---- start the namespace ----------------------------------------------------
RUN=$(date +%s%N)-$$
: > "$STATE/device.log"
(
    exec 9>&-
    env "$MARK_NAME=$MARK_VALUE" "MELVIVIK_STANDIN_RUN=$RUN" \
        setsid unshare --mount --pid --fork --mount-proc --propagation private \
        env -i "$MARK_NAME=$MARK_VALUE" "MELVIVIK_STANDIN_RUN=$RUN" "PATH=$DEVICE_PATH" LANG=C.UTF-8 \
        /bin/sh "$HERE/device-init.sh" "$STATE"
) < /dev/null >> "$STATE/device.log" 2>&1 &

# Find the namespace's PID 1 (host pid) by its run token.
NSPID=""
for _ in $(seq 100); do
    for f in $(grep -lzxF "MELVIVIK_STANDIN_RUN=$RUN" /proc/[0-9]*/environ 2>/dev/null); do
        p=${f#/proc/}; p=${p%/environ}
        ns=$(sed -n 's/^NSpid:[[:space:]]*//p' "/proc/$p/status" 2>/dev/null) || continue
        set -- $ns
        if [ $# -eq 2 ] && [ "$2" = 1 ]; then NSPID=$p; break; fi
    done
    [ -n "$NSPID" ] && break
    sleep 0.1
done
[ -n "$NSPID" ] || { MELVIVIK_SSH_DEVICE_HAVE_LOCK=1 "$HERE/stop.sh" >/dev/null 2>&1; die "the namespace did not start"; }
echo "$NSPID" > "$STATE/pid"

# ---- wait until root can log in --------------------------------------------
ready=""
for _ in $(seq 150); do
    if [ ! -d "/proc/$NSPID" ]; then
        break
    fi
    out=$(SSH_ASKPASS="$STATE/askpass.sh" SSH_ASKPASS_REQUIRE=force DISPLAY=:0 \
        ssh -F /dev/null -p "$PORT" \
            -o StrictHostKeyChecking=no -o UserKnownHostsFile=/dev/null -o GlobalKnownHostsFile=/dev/null \
            -o PreferredAuthentications=password -o PubkeyAuthentication=no -o NumberOfPasswordPrompts=1 \
            -o ConnectTimeout=2 -o LogLevel=ERROR \
            "root@$ADDR" 'test -f /var/lock/garralia270appInfo.xml && echo device-ready' \
            < /dev/null 2>/dev/null) || true
    if [ "$out" = device-ready ]; then ready=1; break; fi
    sleep 0.2
done
if [ -z "$ready" ]; then
    MELVIVIK_SSH_DEVICE_HAVE_LOCK=1 "$HERE/stop.sh" >/dev/null 2>&1 || true
    hint=""
    if grep -q 'Address already in use' "$STATE/device.log" 2>/dev/null; then
        hint=" (port $PORT is taken: is the machine's own sshd listening on 0.0.0.0:$PORT or $ADDR:$PORT?)"
    fi
    die "root login on $ADDR:$PORT did not work$hint"
fi

echo "start.sh: SSH device stand-in ready on $ADDR:$PORT (namespace pid $NSPID)"
echo "start.sh: device files on the host: $U (/home -> $U/home, /sbin -> $U/usr/sbin, /var/lock -> $U/run/lock)"
exit 0
