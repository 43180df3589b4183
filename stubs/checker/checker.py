#!/usr/bin/env python3
"""checker.py - a stand-in for the GARRALIA CHECKER device on a pseudo-terminal,
for runs and tests of MelviVik only (it is not device firmware).

It opens a pty in raw mode and links its slave (/dev/pts/N) to the fixed name
/dev/ttyUSB9 (env CHECKER_LINK), which MelviVik's RS232/SerialPort can
open at 9600 8N1. Mono 6.8 needs stubs/checker/ptyshim.so in LD_PRELOAD to open
a pty at all (see that file). It answers the serial protocol of
003_MelviVik/src/MelviVik/CheckerCommunication.cs:

  request  AA cmd len sumHi sumLo payload[len]   (sum = 16-bit sum of payload)
  reply    AA cmd len sumHi sumLo payload[len]   written in ONE write, at once:
           the host flushes (ReadExisting), sends, sleeps a FIXED 100/250/1000 ms
           and then does a single Read(buf,0,256) at fixed offsets.
           (On Mono each flush of an EMPTY buffer blocks for ReadTimeout = 1 s,
           so every request costs 1 s more than the code suggests.)

  01 unique id        -> AA 01 10 .. + 4 x uint32 LE (CHECKER_UID, 32 hex digits)
  02 build number     -> AA 02 04 .. + int32 BIG-endian
  BE / BF major/minor -> AA BE|BF 01 .. + 1 byte
  10 EEPROM read  (n, addr)        -> AA 10 n+2 .. n addr data[n]  (data at offset 7)
  11 EEPROM write (n, addr, data)  -> stored in eeprom.bin, no reply (host reads none)
  45 debug on/off, 12 ext-EEPROM on/off -> no reply (host only flushes)
  B2 RMS, B4/B5/BC/BD, B7, B8/B9 period, BA/BB compensation -> plausible replies
  text "1"    -> "SUCCESS\\r\\n" (legacy identify; the host only sends it if 01 failed)
  text "boot" -> "ACK", then the download loop: 2-byte LE length -> "ACK",
                 exactly that many bytes -> "ACK", ... until length 0 (no reply).

Firmware version defaults to 1.2.500: UpdateCheckerConnection treats a build
below 480 as "3.1.<build>" and any concatenated version below 400 as OLD firmware
(old EEPROM map), so the requested build 5 would read as 3.1.5 = 315 = old.
Build 500 gives 1.2.500 -> 12500 -> new layout. Override with CHECKER_FW_MAJOR,
CHECKER_FW_MINOR, CHECKER_FW_BUILD. If the host would see old firmware, the
download expects three images (bootupdate.bin, bootloader.bin, then an extra
"ACK" and the firmware), as CheckerCommunication.Update does for old firmware.

State (env CHECKER_STATE, default /tmp/melvivik-standins/checker):
  eeprom.bin   256 bytes, created with the defaults below if missing; every
               0x11 write is written back (atomically) at once
  flashed.bin  the last complete firmware image, byte-identical to what was sent
               (written at length 0; flashed.bin.part holds the blocks so far)
  blocks.log   one line per received data block: its length (e.g. 512 512 276);
               appended across downloads (start.sh --reset clears it); in old-
               firmware mode the bootupdate/bootloader blocks come first and those
               images go to flashed-bootupdate.bin / flashed-bootloader.bin
  checker.log  one line per request/event: time, direction, hex, meaning

A download that stalls for CHECKER_BOOT_TIMEOUT seconds (default 5; the host
gave up) returns to command mode; an incomplete AA frame is dropped after 1 s.
The slave stays open in this process, so the host may close/reopen the port at
will; when this process ends (stop.sh) the link is removed and an open port
gets I/O errors, i.e. the CHECKER is unplugged.
"""

import errno
import os
import select
import signal
import struct
import time
import tty

STATE = os.environ.get("CHECKER_STATE", "/tmp/melvivik-standins/checker")
LINK = os.environ.get("CHECKER_LINK", "/dev/ttyUSB9")

FW_MAJOR = int(os.environ.get("CHECKER_FW_MAJOR", "1"))
FW_MINOR = int(os.environ.get("CHECKER_FW_MINOR", "2"))
FW_BUILD = int(os.environ.get("CHECKER_FW_BUILD", "500"))
# The host shows the id as the four words in "X8" format, concatenated.
UID_HEX = os.environ.get("CHECKER_UID", "4D56494B43484B52000010010000010E")

EEPROM_SIZE = 256
# A download that stalls this long (host gave up) returns to command mode.
BOOT_IDLE_TIMEOUT = float(os.environ.get("CHECKER_BOOT_TIMEOUT", "5.0"))

CMD_NAMES = {
    0x01: "readUniqueID", 0x02: "readFirmwareVersion(build)",
    0xBE: "readMajorFirmwareVersion", 0xBF: "readMinorFirmwareVersion",
    0x10: "readEEPROM", 0x11: "WriteEEPROM", 0x12: "EXT_EEPROM", 0x45: "Debug",
    0xB2: "GetRMS", 0xB4: "StartMeasure", 0xB5: "StopMeasure",
    0xB7: "SetAmplification", 0xB8: "GetPeriod", 0xB9: "setPeriod",
    0xBA: "SetCompensation", 0xBB: "GetCompensation",
    0xBC: "WriteCompensation", 0xBD: "LoadCompensation",
}


def host_sees_old_firmware(major, minor, build):
    """Mirror of UpdateCheckerConnection.CheckerFindPortCom (lines 72-98)."""
    smaj, smin = str(major), str(minor)
    if build < 480:                      # OLD_UPDATE_FIRMWARE_VERSION
        smaj, smin = "3", "1"
    try:
        v = int(smaj + smin + str(build))
        if v > 0x7FFFFFFF:
            v = 0                        # int.TryParse fails -> 0
    except ValueError:
        v = 0
    return v < 400                       # OLD_FIRMWARE_VERSION


OLD_FIRMWARE = host_sees_old_firmware(FW_MAJOR, FW_MINOR, FW_BUILD)


def default_eeprom():
    e = bytearray(EEPROM_SIZE)
    e[1:9] = struct.pack("<q", 1001)     # equipment number, int64 LE
    e[16:20] = struct.pack("<i", 270)    # PCB number, int32 LE
    e[32] = 5                            # issue
    e[48] = 1                            # device type (1 = GARRALIA270IDVC)
    e[64:67] = bytes([24, 6, 15])        # calibration date y/m/d
    e[80:83] = bytes([1, 24, 6])         # batch number / year / month
    return e


def hx(b):
    return " ".join("%02X" % x for x in b)


class Checker:
    def __init__(self):
        os.makedirs(STATE, exist_ok=True)
        self.eeprom_path = os.path.join(STATE, "eeprom.bin")
        self.log_f = open(os.path.join(STATE, "checker.log"), "a", buffering=1)
        self.eeprom = self.load_eeprom()
        uid = bytes.fromhex(UID_HEX)
        if len(uid) != 16:
            raise SystemExit("CHECKER_UID must be 32 hex digits")
        words = struct.unpack(">4I", uid)
        self.uid_payload = struct.pack("<4I", *words)
        self.period = 1000
        self.compensation = {}
        self.master = None
        self.slave = None
        self.slave_name = None
        # parser state
        self.mode = "cmd"            # cmd | boot_len | boot_data
        self.buf = bytearray()
        self.text = bytearray()
        self.boot_need = 0
        self.boot_image = bytearray()
        self.boot_blocks = []
        self.boot_index = 0          # image number within one "boot" session
        self.last_rx = time.monotonic()

    # ---------------------------------------------------------------- utils
    def log(self, msg):
        t = time.time()
        self.log_f.write("%s.%03d %s\n" % (time.strftime("%H:%M:%S", time.localtime(t)),
                                           int((t % 1) * 1000), msg))

    def load_eeprom(self):
        try:
            with open(self.eeprom_path, "rb") as f:
                data = bytearray(f.read())
        except FileNotFoundError:
            data = None
        if data is None or len(data) != EEPROM_SIZE:
            data = default_eeprom()
            self.save_bytes(self.eeprom_path, data)
            self.log("eeprom.bin created with defaults")
        return data

    @staticmethod
    def save_bytes(path, data):
        tmp = path + ".tmp"
        with open(tmp, "wb") as f:
            f.write(data)
        os.replace(tmp, path)

    def send(self, data, what):
        """One write, so the whole reply is in the host's buffer before it reads."""
        try:
            n = os.write(self.master, bytes(data))
            if n != len(data):
                self.log("!! short write %d/%d" % (n, len(data)))
        except BlockingIOError:
            self.log("!! reply dropped, pty buffer full (host not reading)")
            return
        self.log("   -> %s  [%s]" % (hx(data), what))

    def frame(self, cmd, payload):
        s = sum(payload) & 0xFFFF
        self.send(bytes([0xAA, cmd, len(payload) & 0xFF, s >> 8, s & 0xFF]) + bytes(payload),
                  "%02X %s" % (cmd, CMD_NAMES.get(cmd, "?")))

    # ---------------------------------------------------------------- pty
    def open_pty(self):
        self.master, self.slave = os.openpty()
        tty.setraw(self.slave)
        self.slave_name = os.ttyname(self.slave)
        try:
            os.chmod(self.slave_name, 0o666)
        except OSError:
            pass
        os.set_blocking(self.master, False)
        # Keep self.slave open: the master then never sees EIO/hang-up while the
        # host closes and reopens the port (it does so on every poll).
        tmp = LINK + ".tmp%d" % os.getpid()
        try:
            os.unlink(tmp)
        except FileNotFoundError:
            pass
        os.symlink(self.slave_name, tmp)
        os.replace(tmp, LINK)
        self.log("started pid %d: %s -> %s, firmware %d.%d.%d (%s EEPROM layout for the host), uid %s"
                 % (os.getpid(), LINK, self.slave_name, FW_MAJOR, FW_MINOR, FW_BUILD,
                    "OLD" if OLD_FIRMWARE else "new", UID_HEX))

    def remove_link(self):
        try:
            if os.readlink(LINK) == self.slave_name:
                os.unlink(LINK)
        except OSError:
            pass

    # ---------------------------------------------------------------- protocol
    def handle_frame(self, cmd, payload, raw):
        name = CMD_NAMES.get(cmd, "unknown")
        self.log("<- %s  [%02X %s]" % (hx(raw), cmd, name))
        p = payload
        if cmd == 0x01:
            self.frame(0x01, self.uid_payload)
        elif cmd == 0x02:
            self.frame(0x02, struct.pack(">i", FW_BUILD))
        elif cmd == 0xBE:
            self.frame(0xBE, bytes([FW_MAJOR & 0xFF]))
        elif cmd == 0xBF:
            self.frame(0xBF, bytes([FW_MINOR & 0xFF]))
        elif cmd == 0x10:
            n = p[0] if len(p) > 0 else 0
            addr = p[1] if len(p) > 1 else 0
            data = bytes(self.eeprom[addr:addr + n]).ljust(n, b"\0")
            self.log("   EEPROM read  addr %d len %d = %s" % (addr, n, hx(data)))
            self.frame(0x10, bytes([n, addr]) + data)
        elif cmd == 0x11:
            n = p[0] if len(p) > 0 else 0
            addr = p[1] if len(p) > 1 else 0
            data = bytes(p[2:2 + n])
            end = min(EEPROM_SIZE, addr + len(data))
            self.eeprom[addr:end] = data[:end - addr]
            self.save_bytes(self.eeprom_path, self.eeprom)
            self.log("   EEPROM write addr %d len %d = %s (saved)" % (addr, n, hx(data)))
        elif cmd in (0x45, 0x12):
            self.log("   %s %s (no reply)" % (name, "on" if p[:1] == b"\x01" else "off"))
        elif cmd == 0xB2:
            self.frame(0xB2, struct.pack("<f", 0.5))
        elif cmd == 0xB8:
            self.frame(0xB8, struct.pack(">i", self.period))
        elif cmd == 0xB9:
            if len(p) >= 4:
                self.period = struct.unpack(">i", bytes(p[:4]))[0]
            self.frame(0xB9, bytes([0]))
        elif cmd == 0xBA:
            if len(p) >= 5:
                self.compensation[p[0]] = struct.unpack("<f", bytes(p[1:5]))[0]
            self.frame(0xBA, bytes([0]))
        elif cmd == 0xBB:
            g = p[0] if p else 0
            self.frame(0xBB, bytes([g]) + struct.pack("<f", self.compensation.get(g, 1.0)))
        elif cmd in (0xB4, 0xB5, 0xB7, 0xBC, 0xBD):
            self.frame(cmd, bytes(p[:1]) or b"\0")
        else:
            self.log("   unknown command, no reply")

    def handle_text(self, b):
        self.text.append(b)
        del self.text[:-8]
        if self.text.endswith(b"boot"):
            self.text.clear()
            self.log("<- 'boot'  [enter download, %s]" %
                     ("old firmware: expects bootupdate, bootloader, firmware" if OLD_FIRMWARE
                      else "expects one firmware image"))
            self.send(b"ACK", "boot ACK")
            self.mode = "boot_len"
            self.buf.clear()
            self.boot_index = 0
            self.start_image()
        elif self.text.endswith(b"1"):
            self.text.clear()
            self.log("<- '1'  [legacy identify]")
            self.send(b"SUCCESS\r\n", "legacy identify")

    def start_image(self):
        self.boot_image = bytearray()
        self.boot_blocks = []

    def image_name(self):
        if OLD_FIRMWARE and self.boot_index == 0:
            return "flashed-bootupdate.bin"
        if OLD_FIRMWARE and self.boot_index == 1:
            return "flashed-bootloader.bin"
        return "flashed.bin"

    def finish_image(self):
        name = self.image_name()
        path = os.path.join(STATE, name)
        self.save_bytes(path, self.boot_image)
        try:
            os.unlink(os.path.join(STATE, "flashed.bin.part"))
        except FileNotFoundError:
            pass
        self.log("<- 00 00  [end of image: %d bytes in %d blocks %s -> %s]"
                 % (len(self.boot_image), len(self.boot_blocks), self.boot_blocks, name))
        self.boot_index += 1
        if OLD_FIRMWARE and self.boot_index < 3:
            if self.boot_index == 2:
                # the new bootloader "starts" and the host waits for a fresh ACK
                self.send(b"ACK", "bootloader ready")
            self.start_image()
            self.mode = "boot_len"
        else:
            self.mode = "cmd"

    def feed(self, data):
        i = 0
        while i < len(data):
            if self.mode == "cmd":
                b = data[i]
                if self.buf or b == 0xAA:
                    self.buf.append(b)
                    i += 1
                    if len(self.buf) >= 5 and len(self.buf) == 5 + self.buf[2]:
                        raw = bytes(self.buf)
                        self.buf.clear()
                        self.handle_frame(raw[1], raw[5:], raw)
                else:
                    i += 1
                    self.handle_text(b)
            elif self.mode == "boot_len":
                self.buf.append(data[i])
                i += 1
                if len(self.buf) == 2:
                    n = self.buf[0] | (self.buf[1] << 8)
                    self.buf.clear()
                    if n == 0:
                        self.finish_image()
                    else:
                        self.log("<- %02X %02X  [block length %d]" % (n & 0xFF, n >> 8, n))
                        self.send(b"ACK", "length ACK")
                        self.boot_need = n
                        self.mode = "boot_data"
            elif self.mode == "boot_data":
                take = min(self.boot_need - len(self.buf), len(data) - i)
                self.buf += data[i:i + take]
                i += take
                if len(self.buf) == self.boot_need:
                    block = bytes(self.buf)
                    self.buf.clear()
                    self.boot_image += block
                    self.boot_blocks.append(len(block))
                    with open(os.path.join(STATE, "blocks.log"), "a") as f:
                        f.write("%d\n" % len(block))
                    with open(os.path.join(STATE, "flashed.bin.part"), "wb") as f:
                        f.write(self.boot_image)
                    self.log("<- [%d data bytes, block %d]" % (len(block), len(self.boot_blocks)))
                    self.send(b"ACK", "block ACK")
                    self.mode = "boot_len"

    def check_timeouts(self):
        idle = time.monotonic() - self.last_rx
        if self.mode != "cmd" and idle > BOOT_IDLE_TIMEOUT:
            self.log("!! download idle %.1f s in %s with %d bytes pending; back to command mode"
                     % (idle, self.mode, len(self.buf)))
            self.mode = "cmd"
            self.buf.clear()
        elif self.mode == "cmd" and self.buf and idle > 1.0:
            self.log("!! incomplete frame dropped: %s" % hx(self.buf))
            self.buf.clear()

    # ---------------------------------------------------------------- main
    def run(self):
        self.open_pty()
        stop = []

        def on_signal(signum, _frame):
            stop.append(signum)

        signal.signal(signal.SIGTERM, on_signal)
        signal.signal(signal.SIGINT, on_signal)
        signal.signal(signal.SIGHUP, on_signal)
        try:
            while not stop:
                try:
                    r, _, _ = select.select([self.master], [], [], 0.2)
                except InterruptedError:
                    continue
                if r:
                    try:
                        data = os.read(self.master, 4096)
                    except BlockingIOError:
                        continue
                    except OSError as e:
                        if e.errno == errno.EIO:
                            time.sleep(0.05)
                            continue
                        raise
                    if data:
                        self.last_rx = time.monotonic()
                        self.feed(data)
                self.check_timeouts()
        finally:
            self.remove_link()
            self.log("stopped (signal %s)" % (stop[0] if stop else "-"))


if __name__ == "__main__":
    Checker().run()
