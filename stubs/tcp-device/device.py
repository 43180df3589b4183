#!/usr/bin/env python3
# Stand-in for the GARRALIA device's TCP 3491 protocol side, for runs and tests
# of MelviVik only. It is NOT the device firmware and must not be shipped.
#
# Standard library only. Listens on 127.0.0.2:3491 (nothing else) and answers
# the socket protocol used by
#   MelviVik/TALLALIN/Synchronisation/Base/FileTransfer.cs   (message class
#       MelviVik/TALLALIN/Synchronisation/Base/Messages.cs)
#   MisaRel/Communication/TALLALIN/DigitalMessageTransfer.cs (message class
#       WeldeTor/Synchronisation/Base/Messages/DigitalMessages.cs)
# One thread per connection: DigitalMessageTransfer.ReadKeyBitInformation opens a
# connection, leaves it idle and opens a second one for the actual EEPROM read.
#
# Framing (both directions): 02 | lenHi | lenLo | type | payload | 03, where len
# is the length of the whole frame (payload + 5). No checksum. The program parses
# every reply from ONE Receive() and checks exact sizes (timeouts 100 ms..5 s),
# so each reply below is written with a single send. Type numbers are decimal
# in the C# code; hex here.
#
#   request (client -> device)              reply (device -> client)
#   08 upload request                       09 00
#   10 <remote name>                        11 00
#   12 <8-byte LITTLE-endian size>          13 00, then <size> raw bytes arrive
#                                           (no frame, no final ack) -> file
#   40 download request                     41 00
#   42 <remote name>                        43 01   (1 = OK! anything else fails)
#   44 size request                         45 <4-byte BIG-endian size> 00
#   46 start transfer                       <size> raw bytes, no frame
#   30 is-process-running                   31 00   (0 = running; else job fails)
#   32 <process name>                       33 00   (logged: "stop <name>")
#   06 copy request                         07 00
#   18 <source>                             19 00
#   16 <target>                             17 00
#   20 start copy                           21 <code> (0 = copied, 2 = no source)
#   50 run-command request                  51 00
#   52 <command>                            53 00   (logged: "run <command>")
#   7A <HHMMSS int32 BE> <DDMMYY int32 BE>  7B 00   (logged: "settime ...")
#   76 <keylen+5 as uint16 BE>              77 00
#   78 <key bytes>                          79 <code> <ASCII text>
#   60 EEPROM read request                  61 00
#   62 <addr16 BE> <len16 BE> 00            63 <len data bytes> <1 extra byte>
#   70 EEPROM write request                 71 00
#   72 <addr16> <len16> <data> 00           73 00   (01 if out of range or <len16> is not
#                                                    the count of <data>)
#   74 DS2431 id read                       75 00 <8-byte BE id>       (14 bytes)
#   54 DS18B20 read                         55 00 <float32 LE>         (10 bytes)
#   7C <page>  DS2438 page read             7D 00 <8 bytes>            (14 bytes)
#   7E <page> <8 bytes> DS2438 page write   7F 00
#   anything else                           <type|1> FF  (and logged)
#
# State folder STATE=/tmp/melvivik-standins/tcp-device (override: --state):
#   key.bin       the exact key bytes of the last accepted key upload (overwritten)
#   eeprom.bin    512-byte EEPROM image; created with zeros at start if missing,
#                 read fresh on every request (tests may edit it between
#                 requests), rewritten (atomically) by EEPROM writes.
#   files/        the device file system: remote path "/sbin/x" <-> files/sbin/x
#                 (".." cannot leave files/). Upload, download and copy act here.
#   commands.log  one line per device action: "<ISO time> stop <process>",
#                 "<ISO time> run <command>", "<ISO time> settime <...>".
#   ds2431_id     optional: hex 64-bit id returned for 74 (default below)
#   temperature   optional: float returned for 54 (default 21.5)
#   ds2438.bin    DS2438 pages (8 x 8 bytes), created on first write
#   pid, device.log  written by start.sh (pid of device.py, its stdout/stderr)
#
# Key bits (OnlineMode "Webservice key enabled" shows key bit 20):
#   LoadKeyBitInformation reads ParameterInfo(143, 15) and does, for i = 1..15,
#   new BitArray(new byte[]{p_data[i]}).CopyTo(p_KeyBit, (i-1)*8). BitArray puts
#   bit j (LSB = 0) of a byte at index j, and p_data[i] is EEPROM byte 143+i. So
#       key bit n  =  bit (n % 8) of EEPROM byte 144 + n/8      (n = 0..119)
#   e.g. key bit 20 = bit 4 (mask 0x10) of byte 146. p_data[15] (bits 112..119)
#   is the "extra byte" of the read reply (see below); this stand-in fills it
#   with the next EEPROM byte (158), so the formula holds up to n = 119.
#   Bits 120..127 exist in p_KeyBit but are always False. EEPROM byte 143 itself
#   is read but not used.
#
# The extra byte in the 63 reply: HandleEepromReadDataReplyMessage copies
# everything between the type byte and the ETX, i.e. it expects len+1 bytes; with
# exactly len bytes LoadKeyBitInformation indexes p_data[15] out of range. What
# the firmware puts there is unknown; here it is EEPROM[addr+len] (0 past the end).
#
# Usage: device.py [--host 127.0.0.2] [--port 3491] [--state DIR]
# Normally started/stopped by start.sh / stop.sh next to this file.

import argparse
import datetime
import os
import posixpath
import signal
import socket
import socketserver
import struct
import sys
import threading

DEFAULT_HOST = "127.0.0.2"
DEFAULT_PORT = 3491
DEFAULT_STATE = "/tmp/melvivik-standins/tcp-device"

EEPROM_SIZE = 512
DEFAULT_DS2431_ID = 0x5A0000001234562D   # CRC | 48-bit serial | family 0x2D
DEFAULT_TEMPERATURE = 21.5
IDLE_TIMEOUT = 600.0                     # seconds; leaked client sockets end here

STX = 0x02
ETX = 0x03

STATE = DEFAULT_STATE
_state_lock = threading.Lock()           # guards eeprom.bin, key.bin, logs
_conn_counter = 0


# ---------------------------------------------------------------- helpers

def now_iso():
    return datetime.datetime.now().isoformat(timespec="milliseconds")


def log(msg):
    sys.stdout.write("%s %s\n" % (now_iso(), msg))
    sys.stdout.flush()


def state_path(*parts):
    return os.path.join(STATE, *parts)


def atomic_write(path, data):
    tmp = "%s.tmp.%d.%d" % (path, os.getpid(), threading.get_ident())
    with open(tmp, "wb") as f:
        f.write(data)
    os.replace(tmp, path)


def command_log(kind, text):
    with _state_lock:
        with open(state_path("commands.log"), "a", encoding="utf-8") as f:
            f.write("%s %s %s\n" % (now_iso(), kind, text))


def frame(msg_type, payload=b""):
    length = len(payload) + 5
    return bytes([STX, (length >> 8) & 0xFF, length & 0xFF, msg_type]) + payload + bytes([ETX])


def ack(msg_type, status=0):
    return frame(msg_type, bytes([status & 0xFF]))


def decode_name(payload):
    # The client casts each UTF-16 char to a byte: latin-1 is the exact inverse.
    return payload.decode("latin-1")


def remote_to_local(remote):
    """Map a device path onto STATE/files, never leaving that folder."""
    if not remote:
        raise ValueError("empty remote path")
    clean = posixpath.normpath("/" + remote.replace("\\", "/"))   # drops leading ..
    root = os.path.realpath(state_path("files"))
    local = os.path.realpath(os.path.join(root, clean.lstrip("/")))
    if local != root and not local.startswith(root + os.sep):
        raise ValueError("remote path %r leaves the files folder" % remote)
    if local == root:
        raise ValueError("remote path %r is the root folder" % remote)
    return local


def read_eeprom():
    try:
        with open(state_path("eeprom.bin"), "rb") as f:
            data = f.read()
    except FileNotFoundError:
        data = b""
    if len(data) < EEPROM_SIZE:
        data = data + bytes(EEPROM_SIZE - len(data))
    return data


def read_text_setting(name, default):
    try:
        with open(state_path(name), "r", encoding="ascii") as f:
            text = f.read().strip()
        return text if text else default
    except (FileNotFoundError, UnicodeDecodeError):
        return default


# ---------------------------------------------------------------- connection

class ConnectionClosed(Exception):
    pass


class DeviceHandler(socketserver.BaseRequestHandler):

    def setup(self):
        global _conn_counter
        with _state_lock:
            _conn_counter += 1
            self.cid = _conn_counter
        self.sock = self.request
        self.sock.settimeout(IDLE_TIMEOUT)
        try:
            self.sock.setsockopt(socket.IPPROTO_TCP, socket.TCP_NODELAY, 1)
        except OSError:
            pass
        self.buf = bytearray()
        # per-connection protocol state
        self.upload_name = None
        self.download_name = None
        self.download_data = None
        self.copy_src = None
        self.copy_dst = None
        self.key_frame_len = None
        self.info("connected from %s:%d" % self.client_address)

    def info(self, msg):
        log("[conn %d] %s" % (self.cid, msg))

    # -- low level I/O

    def read_exact(self, n):
        while len(self.buf) < n:
            chunk = self.sock.recv(max(65536, n - len(self.buf)))
            if not chunk:
                raise ConnectionClosed()
            self.buf.extend(chunk)
        out = bytes(self.buf[:n])
        del self.buf[:n]
        return out

    def send(self, data):
        # one send call per reply (the client parses one Receive per reply)
        self.sock.sendall(data)

    def read_frame(self):
        head = self.read_exact(3)
        if head[0] != STX:
            raise ValueError("bad STX 0x%02x (stream out of sync)" % head[0])
        length = (head[1] << 8) | head[2]
        if length < 5:
            raise ValueError("frame length %d < 5" % length)
        rest = self.read_exact(length - 3)
        if rest[-1] != ETX:
            raise ValueError("bad ETX 0x%02x in frame type 0x%02x length %d"
                             % (rest[-1], rest[0], length))
        return rest[0], rest[1:-1], length

    # -- main loop

    def handle(self):
        try:
            while True:
                msg_type, payload, length = self.read_frame()
                handler = HANDLERS.get(msg_type)
                if handler is None:
                    self.info("unknown frame type 0x%02x length %d payload %s -> error reply"
                              % (msg_type, length, payload.hex()))
                    self.send(ack((msg_type | 1) & 0xFF, 0xFF))
                    continue
                handler(self, payload, length)
        except ConnectionClosed:
            self.info("closed by client")
        except socket.timeout:
            self.info("idle for %d s, closing" % IDLE_TIMEOUT)
        except (ConnectionResetError, BrokenPipeError) as e:
            self.info("connection lost: %s" % e)
        except ValueError as e:
            self.info("protocol error: %s; closing" % e)
        except Exception as e:  # keep the server alive whatever happens
            self.info("internal error %s: %s; closing" % (type(e).__name__, e))

    # -- file upload (FileTransfer.UploadFile)

    def on_upload_request(self, payload, length):
        self.info("upload request")
        self.upload_name = None
        self.send(ack(0x09))

    def on_upload_name(self, payload, length):
        self.upload_name = decode_name(payload)
        self.info("upload name %r" % self.upload_name)
        self.send(ack(0x11))

    def on_upload_size(self, payload, length):
        if len(payload) != 8:
            self.info("upload size frame has %d size bytes, not 8 -> error" % len(payload))
            self.send(ack(0x13, 1))
            return
        size = struct.unpack("<Q", payload)[0]
        try:
            local = remote_to_local(self.upload_name or "")
        except ValueError as e:
            self.info("upload refused: %s" % e)
            self.send(ack(0x13, 1))
            return
        self.info("upload size %d for %r" % (size, self.upload_name))
        self.send(ack(0x13))
        # raw file bytes follow, no framing and no final ack
        received = bytearray()
        try:
            while len(received) < size:
                if self.buf:
                    take = min(len(self.buf), size - len(received))
                    received.extend(self.buf[:take])
                    del self.buf[:take]
                    continue
                chunk = self.sock.recv(min(65536, size - len(received)))
                if not chunk:
                    break
                received.extend(chunk)
        finally:
            if len(received) == size:
                os.makedirs(os.path.dirname(local), exist_ok=True)
                atomic_write(local, bytes(received))
                self.info("upload of %r complete: %d bytes -> %s" % (self.upload_name, size, local))
            else:
                self.info("upload of %r INCOMPLETE: %d of %d bytes, file not written"
                          % (self.upload_name, len(received), size))
        self.upload_name = None

    # -- file download (FileTransfer.DownloadFile)

    def on_download_request(self, payload, length):
        self.info("download request")
        self.download_name = None
        self.download_data = None
        self.send(ack(0x41))

    def on_download_name(self, payload, length):
        name = decode_name(payload)
        self.download_name = name
        self.download_data = None
        try:
            local = remote_to_local(name)
            with open(local, "rb") as f:
                self.download_data = f.read()
        except (ValueError, OSError) as e:
            self.info("download name %r: not available (%s) -> status 0" % (name, e))
            self.send(ack(0x43, 0))
            return
        self.info("download name %r: %d bytes -> status 1" % (name, len(self.download_data)))
        self.send(ack(0x43, 1))      # 1 means OK for this reply

    def on_download_size(self, payload, length):
        if self.download_data is None:
            self.info("download size asked without a valid file -> error")
            self.send(frame(0x45, bytes(4) + b"\x01"))
            return
        size = len(self.download_data)
        self.info("download size %d" % size)
        self.send(frame(0x45, struct.pack(">I", size & 0xFFFFFFFF) + b"\x00"))

    def on_download_start(self, payload, length):
        data = self.download_data or b""
        self.info("download start: sending %d raw bytes of %r" % (len(data), self.download_name))
        if data:
            self.send(data)
        self.download_data = None

    # -- process stop (FileTransfer.StopProcess)

    def on_process_request(self, payload, length):
        self.info("is-process-running request -> 0 (running)")
        self.send(ack(0x31, 0))

    def on_process_stop(self, payload, length):
        name = decode_name(payload)
        self.info("stop process %r" % name)
        command_log("stop", name)
        self.send(ack(0x33))

    # -- copy (FileTransfer.CopyFile)

    def on_copy_request(self, payload, length):
        self.info("copy request")
        self.copy_src = self.copy_dst = None
        self.send(ack(0x07))

    def on_copy_source(self, payload, length):
        self.copy_src = decode_name(payload)
        self.info("copy source %r" % self.copy_src)
        self.send(ack(0x19))

    def on_copy_target(self, payload, length):
        self.copy_dst = decode_name(payload)
        self.info("copy target %r" % self.copy_dst)
        self.send(ack(0x17))

    def on_copy_start(self, payload, length):
        code = 0
        try:
            src = remote_to_local(self.copy_src or "")
            dst = remote_to_local(self.copy_dst or "")
            with open(src, "rb") as f:
                data = f.read()
            os.makedirs(os.path.dirname(dst), exist_ok=True)
            atomic_write(dst, data)
            self.info("copied %r -> %r (%d bytes)" % (self.copy_src, self.copy_dst, len(data)))
        except FileNotFoundError as e:
            code = 2
            self.info("copy %r -> %r failed: %s -> code %d" % (self.copy_src, self.copy_dst, e, code))
        except (ValueError, OSError) as e:
            code = 1
            self.info("copy %r -> %r failed: %s -> code %d" % (self.copy_src, self.copy_dst, e, code))
        self.send(ack(0x21, code))

    # -- run command (FileTransfer.RunCommand)

    def on_runcmd_request(self, payload, length):
        self.info("run-command request")
        self.send(ack(0x51))

    def on_runcmd(self, payload, length):
        cmd = decode_name(payload)
        self.info("run command %r (logged only)" % cmd)
        command_log("run", cmd)
        self.send(ack(0x53))

    # -- set time (FileTransfer.SetTimeDate)

    def on_settime(self, payload, length):
        if len(payload) != 8:
            self.info("set time frame with %d payload bytes -> error" % len(payload))
            self.send(ack(0x7B, 1))
            return
        hhmmss, ddmmyy = struct.unpack(">ii", payload)
        text = "%02d:%02d:%02d %02d-%02d-20%02d (raw %d %d)" % (
            hhmmss // 10000, hhmmss // 100 % 100, hhmmss % 100,
            ddmmyy // 10000, ddmmyy // 100 % 100, ddmmyy % 100, hhmmss, ddmmyy)
        self.info("set time %s" % text)
        command_log("settime", text)
        self.send(ack(0x7B))

    # -- key upload (FileTransfer.UploadKey / DigitalMessageTransfer.UploadKey)

    def on_key_size(self, payload, length):
        if len(payload) != 2:
            self.info("key size frame with %d payload bytes -> error" % len(payload))
            self.key_frame_len = None
            self.send(ack(0x77, 1))
            return
        self.key_frame_len = (payload[0] << 8) | payload[1]
        self.info("key size: key frame will be %d bytes (key %d bytes)"
                  % (self.key_frame_len, self.key_frame_len - 5))
        self.send(ack(0x77))

    def on_key(self, payload, length):
        announced = self.key_frame_len
        self.key_frame_len = None
        if announced is None:
            code, text = 3, "Key size not announced"
        elif announced != length:
            code, text = 1, "Key size mismatch"
        elif len(payload) == 0:
            code, text = 2, "Key empty"
        else:
            with _state_lock:
                atomic_write(state_path("key.bin"), payload)
            code, text = 0, "Key accepted"
        self.info("key frame %d bytes (announced %s): code %d %r"
                  % (length, announced, code, text))
        self.send(frame(0x79, bytes([code]) + text.encode("ascii")))

    # -- EEPROM (DigitalMessageTransfer.ReadParameters / WriteParameters)

    def on_eeprom_read_request(self, payload, length):
        self.info("EEPROM read request")
        self.send(ack(0x61))

    def on_eeprom_read_data(self, payload, length):
        if len(payload) < 4:
            self.info("EEPROM read data frame too short -> empty reply")
            self.send(frame(0x63, b"\x00"))
            return
        addr = (payload[0] << 8) | payload[1]
        n = (payload[2] << 8) | payload[3]
        with _state_lock:
            ee = read_eeprom()
        # len data bytes plus one extra byte (next EEPROM byte) before the ETX
        wanted = range(addr, addr + n + 1)
        data = bytes(ee[a] if a < EEPROM_SIZE else 0 for a in wanted)
        if addr + n > EEPROM_SIZE:
            self.info("EEPROM read %d+%d goes past %d bytes, padded with 0"
                      % (addr, n, EEPROM_SIZE))
        self.info("EEPROM read addr %d len %d -> %s (+extra %02x)"
                  % (addr, n, data[:-1].hex(), data[-1]))
        self.send(frame(0x63, data))

    def on_eeprom_write_request(self, payload, length):
        self.info("EEPROM write request")
        self.send(ack(0x71))

    def on_eeprom_write_data(self, payload, length):
        # payload = addr16 len16 data[n] 00   (frame length = 10 + n)
        if len(payload) < 5:
            self.info("EEPROM write data frame too short -> error")
            self.send(ack(0x73, 1))
            return
        addr = (payload[0] << 8) | payload[1]
        announced = (payload[2] << 8) | payload[3]
        data = payload[4:-1]
        if announced != len(data):
            self.info("EEPROM write: header says %d bytes, frame carries %d -> error" % (announced, len(data)))
            self.send(ack(0x73, 1))
            return
        if addr + len(data) > EEPROM_SIZE:
            self.info("EEPROM write addr %d len %d past %d bytes -> error" % (addr, len(data), EEPROM_SIZE))
            self.send(ack(0x73, 1))
            return
        with _state_lock:
            ee = bytearray(read_eeprom())
            ee[addr:addr + len(data)] = data
            atomic_write(state_path("eeprom.bin"), bytes(ee))
        self.info("eewrite %d %d %d: %s" % (addr, announced, len(data), data.hex()))
        self.send(ack(0x73))

    # -- 1-wire chips

    def on_ds2431_id(self, payload, length):
        text = read_text_setting("ds2431_id", None)
        try:
            ident = int(text, 16) if text else DEFAULT_DS2431_ID
        except ValueError:
            ident = DEFAULT_DS2431_ID
        ident &= 0xFFFFFFFFFFFFFFFF
        self.info("DS2431 id -> %016x" % ident)
        self.send(frame(0x75, b"\x00" + struct.pack(">Q", ident)))

    def on_ds18b20(self, payload, length):
        text = read_text_setting("temperature", None)
        try:
            temp = float(text) if text else DEFAULT_TEMPERATURE
        except ValueError:
            temp = DEFAULT_TEMPERATURE
        self.info("DS18B20 -> %s" % temp)
        self.send(frame(0x55, b"\x00" + struct.pack("<f", temp)))

    def _ds2438_pages(self):
        try:
            with open(state_path("ds2438.bin"), "rb") as f:
                data = f.read()
        except FileNotFoundError:
            data = b""
        return bytearray(data[:64] + bytes(max(0, 64 - len(data))))

    def on_ds2438_read(self, payload, length):
        page = payload[0] if payload else 0
        if page > 7:
            self.info("DS2438 read page %d -> error" % page)
            self.send(frame(0x7D, b"\x01" + bytes(8)))
            return
        with _state_lock:
            pages = self._ds2438_pages()
        data = bytes(pages[page * 8:page * 8 + 8])
        self.info("DS2438 read page %d -> %s" % (page, data.hex()))
        self.send(frame(0x7D, b"\x00" + data))

    def on_ds2438_write(self, payload, length):
        if len(payload) != 9 or payload[0] > 7:
            self.info("DS2438 write with bad payload %s -> error" % payload.hex())
            self.send(ack(0x7F, 1))
            return
        page = payload[0]
        with _state_lock:
            pages = self._ds2438_pages()
            pages[page * 8:page * 8 + 8] = payload[1:9]
            atomic_write(state_path("ds2438.bin"), bytes(pages))
        self.info("DS2438 write page %d: %s" % (page, payload[1:9].hex()))
        self.send(ack(0x7F))


HANDLERS = {
    0x08: DeviceHandler.on_upload_request,
    0x10: DeviceHandler.on_upload_name,
    0x12: DeviceHandler.on_upload_size,
    0x40: DeviceHandler.on_download_request,
    0x42: DeviceHandler.on_download_name,
    0x44: DeviceHandler.on_download_size,
    0x46: DeviceHandler.on_download_start,
    0x30: DeviceHandler.on_process_request,
    0x32: DeviceHandler.on_process_stop,
    0x06: DeviceHandler.on_copy_request,
    0x18: DeviceHandler.on_copy_source,
    0x16: DeviceHandler.on_copy_target,
    0x20: DeviceHandler.on_copy_start,
    0x50: DeviceHandler.on_runcmd_request,
    0x52: DeviceHandler.on_runcmd,
    0x7A: DeviceHandler.on_settime,
    0x76: DeviceHandler.on_key_size,
    0x78: DeviceHandler.on_key,
    0x60: DeviceHandler.on_eeprom_read_request,
    0x62: DeviceHandler.on_eeprom_read_data,
    0x70: DeviceHandler.on_eeprom_write_request,
    0x72: DeviceHandler.on_eeprom_write_data,
    0x74: DeviceHandler.on_ds2431_id,
    0x54: DeviceHandler.on_ds18b20,
    0x7C: DeviceHandler.on_ds2438_read,
    0x7E: DeviceHandler.on_ds2438_write,
}


class Server(socketserver.ThreadingTCPServer):
    allow_reuse_address = True
    daemon_threads = True
    request_queue_size = 16


def main():
    global STATE
    ap = argparse.ArgumentParser(description="GARRALIA TCP 3491 device stand-in (tests only)")
    ap.add_argument("--host", default=DEFAULT_HOST)
    ap.add_argument("--port", type=int, default=DEFAULT_PORT)
    ap.add_argument("--state", default=DEFAULT_STATE)
    args = ap.parse_args()

    STATE = os.path.abspath(args.state)
    os.makedirs(state_path("files"), exist_ok=True)
    ee = state_path("eeprom.bin")
    if not os.path.exists(ee):
        atomic_write(ee, bytes(EEPROM_SIZE))
        log("created %s (%d zero bytes)" % (ee, EEPROM_SIZE))

    server = Server((args.host, args.port), DeviceHandler)

    def on_term(signum, _frame):
        log("signal %d, stopping" % signum)
        threading.Thread(target=server.shutdown, daemon=True).start()

    signal.signal(signal.SIGTERM, on_term)
    signal.signal(signal.SIGINT, on_term)
    log("device stand-in pid %d listening on %s:%d, state %s"
        % (os.getpid(), args.host, args.port, STATE))
    try:
        server.serve_forever(poll_interval=0.2)
    finally:
        server.server_close()
        log("stopped")


if __name__ == "__main__":
    main()
