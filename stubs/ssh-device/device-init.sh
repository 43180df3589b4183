#!/bin/sh
# Stand-in for the GARRALIA2xx device's SSH side, for runs and tests only (MelviVik):
# the first process of the stand-in's private mount + PID namespace (started by
# start.sh through `unshare --mount --pid --fork --mount-proc`; never run it directly).
# It mounts the device's root file system as an overlay (lower: a read-only view of
# the real /, upper: $STATE/upper, so every write of the device lands there), gives it
# a fresh /proc and a minimal /dev, pivots into it, drops the old root and runs the
# device's sshd. It stays PID 1 of the namespace: when it ends, every device process ends.
# Usage: device-init.sh STATE_DIR
set -eu

STATE=$1
M=$STATE/merged

if [ "$$" != 1 ]; then
    echo "device-init.sh: must run as PID 1 of a new PID namespace (use start.sh)" >&2
    exit 1
fi

# Nothing mounted here may propagate back to the real machine.
mount -n --make-rprivate /

mount -n -t overlay overlay -o "lowerdir=/,upperdir=$STATE/upper,workdir=$STATE/work" "$M"

# A /proc of this PID namespace only.
mount -n -t proc -o nosuid,nodev,noexec proc "$M/proc"

# A minimal /dev of its own (no disks or other real devices).
mount -n -t tmpfs -o nosuid,noexec,mode=0755,size=1m devtmp "$M/dev"
mknod -m 0666 "$M/dev/null" c 1 3
mknod -m 0666 "$M/dev/zero" c 1 5
mknod -m 0666 "$M/dev/full" c 1 7
mknod -m 0666 "$M/dev/random" c 1 8
mknod -m 0666 "$M/dev/urandom" c 1 9
mknod -m 0666 "$M/dev/tty" c 5 0
mkdir -m 0755 "$M/dev/pts"
mount -n -t devpts -o newinstance,nosuid,noexec,ptmxmode=0666,mode=0620,gid=5 devpts "$M/dev/pts"
ln -s pts/ptmx "$M/dev/ptmx"
mkdir -m 1777 "$M/dev/shm"
mount -n -t tmpfs -o nosuid,nodev,mode=1777,size=16m shm "$M/dev/shm"
ln -s /proc/self/fd "$M/dev/fd"
ln -s /proc/self/fd/0 "$M/dev/stdin"
ln -s /proc/self/fd/1 "$M/dev/stdout"
ln -s /proc/self/fd/2 "$M/dev/stderr"

# Pivot into the device's root and drop every view of the real machine's mounts.
mkdir -p "$M/.oldroot"
cd "$M"
pivot_root . .oldroot
cd /
umount -n -l /.oldroot
rmdir /.oldroot

# This shell stays PID 1 (sshd rewrites its own environment for its process title,
# and stop.sh finds this process by MELVIVIK_STANDIN in its environment): it reaps
# orphaned device processes and forwards TERM/INT/HUP to sshd.
/usr/sbin/sshd -D -e -f /etc/ssh/sshd_config &
sshd_pid=$!
trap 'kill -TERM "$sshd_pid" 2>/dev/null' TERM INT HUP
while kill -0 "$sshd_pid" 2>/dev/null; do
    wait "$sshd_pid" || true
done
echo "device-init.sh: sshd ended; the device's namespace ends now"
