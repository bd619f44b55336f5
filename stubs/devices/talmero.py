# A stand-in for a TALMERO field device (serial TALMERO / TALMERO_PLC, or TALMERO over TCP).
#
# Serial: the host's bytes arrive on stdin and replies go to stdout, run under socat:
#   socat PTY,link=/dev/ttyUSB10,raw,echo=0 "EXEC:python3 stubs/devices/talmero.py --adr 1"
# TCP: python3 stubs/devices/talmero.py --tcp [--port 27102] listens on 127.0.0.1.
#
# Frames as TalmeroProtocol builds them: F0 [dst][src][ftype][payload][crc lo][crc hi] F1, where
# F0/F1/F2 inside are preceded by F2 and the CRC (CRC-16, polynomial 0x1021, initial value 0) covers
# the unescaped bytes. Anything outside a frame (other protocols' scan bytes, the TCP keep-alive
# 55 AA) and frames with a bad CRC are ignored. Each bus address holds its own parameter table;
# writes are stored as sent and read back. Its data recorder (the scope) samples a sine per
# recorded parameter in real time (see Recorder). Its bootloader (see Bootloader) takes a firmware
# image; --btl starts the device in it (no application yet).
import argparse
import math
import os
import socket
import struct
import sys
import threading
import time

SOF, EOF, DBE, EOS = 0xF0, 0xF1, 0xF2, 0xF3

ADDRESS_PING, R_PROTOCOL_VERSION, R_DEVICE_INFO, R_PARA_COUNT = 0x00, 0x01, 0x02, 0x03
R_ENUM_COUNT, R_PARA_STR_MAX_LENGTH, R_ENUM_STRINGS, X_PROTOCOL_VERSION = 0x04, 0x06, 0x07, 0x08
R_PARA_PROP_GROUP, R_PARA_VAL, W_PARA_VAL, R_CYCLIC_PGROUP_IDX, ERROR = 0x11, 0x20, 0x21, 0x32, 0x90
REC_CFG, REC_DATA = 0x40, 0x41

# ERROR codes of TalmeroProtocol.ERROR
FTYPE_INVALID, LENGTH_INVALID, PARA_INDEX_INVALID, PARA_ADDR_INVALID = 1, 2, 3, 4
DATA_TYPE_INVALID, ENUM_INDEX_INVALID, ENUM_STRING_INVALID = 6, 10, 11

# DType and CElement values
U32, I32, F32, BOOL, ENUM, STRING, HEADLINE = 1, 2, 3, 4, 5, 6, 7
LABEL, TEXTBOX, DROPDOWN, CHECKBOX = 0, 1, 2, 3

MODE_USE_ADDR, MODE_USE_ENUMSTR = 0x01, 0x02
CYCLIC, DEFAULT_IMPORT = 0x01, 0x02   # property flags: polled, a factory default (the factory import writes it)
RW_ALL, READ_ALL = 0xFFFF, 0x5555     # two access bits per user level: 1 read, 2 write
MAX_STRING = 32
MAX_PAYLOAD = 200                     # multi-entry replies are cut to this many bytes

ENUM_STRINGS = ['Off', 'Manual', 'Auto']
SUPPORT_DATAREC = 0x08                # device-info state bit: the device has a data recorder

# DATA_REC_MODE and TRIGGER_STATE of CTypeDefs.cs
STOP, AUTO, NORMAL, SINGLE, ROLL = 0, 1, 2, 3, 4
TRG_AUTO, TRG_ARMED, TRG_TRIGGERED, TRG_STOP, TRG_WAIT_REARM = 0, 1, 2, 3, 4
TRIGGER_FLAG = 0x80000000             # in the time word of the samples from the trigger on
REC_BUFFER = 2000                     # samples the recorder holds until they are read out
MAX_REC_PAYLOAD = 2000
VERSION = (3, 1)                      # from 3.00 on, property records carry a default value
VERSION_REPLY = bytes(VERSION) + b'TALMERO'
NUM_FMT = {U32: '<I', I32: '<i', F32: '<f'}   # struct formats of the 32-bit number types


def crc16(data):
    crc = 0
    for b in data:
        for _ in range(8):
            bit = ((crc >> 15) ^ (b >> 7)) & 1
            crc = ((crc << 1) & 0xFFFF) ^ (0x1021 if bit else 0)
            b = (b << 1) & 0xFF
    return crc


def frame(body):
    crc = crc16(body)
    out = bytearray([SOF])
    for b in bytes(body) + bytes([crc & 0xFF, crc >> 8]):
        if b in (SOF, EOF, DBE):
            out.append(DBE)
        out.append(b)
    out.append(EOF)
    return bytes(out)


class Deframer:
    def __init__(self):
        self.buf = None
        self.escaped = False

    def feed(self, data):
        """Yields the unescaped frames (without CRC) whose CRC is right."""
        for b in data:
            if self.escaped:
                if self.buf is not None:
                    self.buf.append(b)
                self.escaped = False
            elif b == SOF:
                self.buf = bytearray()
            elif b == DBE:
                self.escaped = True
            elif b == EOF:
                body, self.buf = self.buf, None
                if body is not None and len(body) >= 5 and crc16(body[:-2]) == body[-2] | (body[-1] << 8):
                    yield bytes(body[:-2])
            elif self.buf is not None:
                self.buf.append(b)


def new_table():
    """Parameter table: dict per parameter, in parameter index order."""
    def p(dtype, name, adr, cel, access=RW_ALL, flags=CYCLIC, **kw):
        d = dict(dtype=dtype, name=name, adr=adr, cel=cel, access=access, flags=flags, nvm=1,
                 unit='', dec=0, value=0, default=0, min=0, max=0, enums=[])
        d.update(kw)
        return d
    return [
        p(HEADLINE, 'Setup', 1, LABEL, READ_ALL, 0),
        p(U32, 'Frequency', 100, TEXTBOX, flags=CYCLIC | DEFAULT_IMPORT, unit='Hz', value=20000, default=20000, min=18000, max=22000),
        p(I32, 'Offset', 101, TEXTBOX, unit='mm', value=-5, default=0, min=-100, max=100),
        p(F32, 'Gain', 102, TEXTBOX, flags=CYCLIC | DEFAULT_IMPORT, unit='%', dec=2, value=1.5, default=1.0, min=0.0, max=10.0),
        p(ENUM, 'Mode', 103, DROPDOWN, value=1, default=0, enums=[0, 1, 2]),
        p(BOOL, 'Enable', 104, CHECKBOX, value=True, default=False),
        p(HEADLINE, 'Info', 2, LABEL, READ_ALL, 0),
        p(STRING, 'Comment', 0x40, TEXTBOX, value='stand-in'),
        # the identity the factory import writes: RS485 id, serial number and device id
        p(STRING, 'RS485 id', 32, TEXTBOX, value='1'),
        p(U32, 'Serial number', 33, TEXTBOX, value=0, default=0, min=0, max=9999),
        p(U32, 'Device id', 48, TEXTBOX, value=0, default=0, min=0, max=0xFFFFFFFF),
        p(U32, 'Operating hours', 105, LABEL, READ_ALL, unit='h', value=1234, default=0, min=0, max=100000),
    ]


def fit(records):
    """The records joined, as many as fit into MAX_PAYLOAD (at least the first)."""
    out = b''
    for rec in records:
        if out and len(out) + len(rec) > MAX_PAYLOAD:
            break
        out += rec
    return out


def value_bytes(p, value):
    t = p['dtype']
    if t in NUM_FMT:
        return struct.pack(NUM_FMT[t], value)
    if t == BOOL:
        return bytes([1 if value else 0])
    if t == ENUM:
        return struct.pack('<H', value)
    if t == STRING:
        return value.encode('utf-8')
    return b''


def parse_value(p, data):
    t = p['dtype']
    if t in (U32, I32, F32):
        return struct.unpack(NUM_FMT[t], data[:4])[0] if len(data) >= 4 else None
    if t == BOOL:
        return data[0] != 0 if data else None
    if t == ENUM:
        return struct.unpack('<H', data[:2])[0] if len(data) >= 2 else None
    if t == STRING:
        return data.decode('utf-8', 'replace')
    return None


class Recorder:
    """The data recorder: up to 8 channels, each the index of the parameter it records, sampled
    every period ms from the configuration on. Parameter idx records a sine of amplitude 10*idx
    and frequency idx/2 Hz, in its own data type (lifted by the amplitude for the unsigned types,
    its sign for Bool). AUTO and ROLL keep every sample; NORMAL and SINGLE keep pre samples, arm,
    and on the trigger parameter crossing the level (edge > 0 rising, else falling) keep those and
    the next post samples, flagged; then NORMAL waits again and SINGLE stops."""

    def __init__(self, table):
        self.table = table
        self.mode, self.state, self.slots, self.queue = STOP, TRG_AUTO, [0] * 8, []

    def value(self, idx, t):
        if not 0 < idx < len(self.table):
            return 0
        v, dtype = 10 * idx * math.sin(math.pi * idx * t), self.table[idx]['dtype']
        if dtype == F32:
            return v
        if dtype == I32:
            return round(v)
        if dtype == BOOL:
            return int(v > 0)
        return round(v + 10 * idx)

    def configure(self, pl):
        if len(pl) < 33:
            return [(ERROR, bytes([LENGTH_INVALID]))]
        cfg = struct.unpack('<BH8HHhHHHf', pl[:33])
        self.mode, self.period = cfg[0], max(cfg[1], 1)
        self.slots = [i if 0 < i < len(self.table) else 0 for i in cfg[2:10]]
        self.trigger, self.edge, self.pre, self.post, self.level = cfg[10], cfg[11], cfg[12], cfg[13], cfg[15]
        self.state = TRG_WAIT_REARM if self.mode in (NORMAL, SINGLE) else TRG_AUTO
        self.start, self.n, self.queue, self.history, self.left = time.monotonic(), 0, [], [], 0
        self.last = self.value(self.trigger, 0)
        return [(REC_CFG, struct.pack('<BH', self.mode, REC_BUFFER))]

    def sample(self):
        t = self.n * self.period / 1000
        s = ((self.n * self.period) & 0x7FFFFFFF, [self.value(i, t) for i in self.slots if i])
        self.n += 1
        if self.mode in (AUTO, ROLL):
            self.queue.append(s)
            return
        level, now = self.level, self.value(self.trigger, t)
        crossed = self.last < level <= now if self.edge > 0 else self.last > level >= now
        self.last = now
        if self.state == TRG_ARMED and crossed:
            self.queue += self.history
            self.history, self.left, self.state = [], self.post, TRG_TRIGGERED
        if self.state == TRG_TRIGGERED:
            self.queue.append((s[0] | TRIGGER_FLAG, s[1]))
            self.left -= 1
            if self.left <= 0:
                if self.mode == NORMAL:
                    self.state = TRG_WAIT_REARM
                else:
                    self.mode, self.state = STOP, TRG_STOP
            return
        self.history = (self.history + [s])[-self.pre:] if self.pre else []
        if len(self.history) >= self.pre:
            self.state = TRG_ARMED

    def read_out(self):
        """The samples kept so far, as many as fit into one reply; sample count in words."""
        if self.mode != STOP:
            due = int((time.monotonic() - self.start) * 1000 / self.period)
            while self.n < due and self.mode != STOP and len(self.queue) < REC_BUFFER:
                self.sample()
        types = [(ch, self.table[i]['dtype']) for ch, i in enumerate(self.slots) if i]
        n = min(len(self.queue), (MAX_REC_PAYLOAD - 13) // (4 + 4 * len(types)))
        out = b''
        for word, values in self.queue[:n]:
            out += struct.pack('<I', word)
            out += b''.join(struct.pack(NUM_FMT.get(t, '<I'), v) for (_, t), v in zip(types, values))
        del self.queue[:n]
        head = struct.pack('<BBBHHHI', self.mode, self.state, 0, len(types), REC_BUFFER - len(self.queue),
                           n * (1 + len(types)), sum(t << 4 * ch for ch, t in types))
        return [(REC_DATA, head + out)]


class Device:
    def __init__(self, adr, name, btl_adr=0xE0, btl=False):
        self.adr, self.name = adr, name
        self.table = new_table()
        self.recorder = Recorder(self.table)
        self.btl = Bootloader(btl_adr, name, btl)

    def properties(self, p):
        """One property record as TalmeroProtocol.ReadParaProperties reads it."""
        rec = struct.pack('<BBHBBH', p['dtype'], p['cel'], p['access'], p['nvm'], p['flags'], p['adr'])
        t = p['dtype']
        if t in (U32, I32, F32):
            fmt = NUM_FMT[t]
            rec += bytes([p['dec']]) + struct.pack(fmt, p['value']) + struct.pack(fmt, p['default'])
            unit = p['unit'].encode('utf-8')
            rec += struct.pack(fmt, p['min']) + struct.pack(fmt, p['max']) + bytes([len(unit)]) + unit
        elif t == BOOL:
            rec += bytes([1 if p['value'] else 0, 1 if p['default'] else 0])
        elif t == ENUM:
            rec += struct.pack('<HHB', p['value'], p['default'], len(p['enums']))
            rec += b''.join(struct.pack('<H', e) for e in p['enums'])
        elif t == STRING:
            s = p['value'].encode('utf-8')
            rec += bytes([len(s)]) + s
        return rec + p['name'].encode('utf-8') + bytes([EOS])

    def cyclic_value(self, p):
        v = value_bytes(p, p['value'])
        return bytes([len(v)]) + v if p['dtype'] == STRING else v

    def find(self, mode, idx):
        if mode & MODE_USE_ADDR:
            return next((p for p in self.table if p['adr'] == idx), None), PARA_ADDR_INVALID
        return (self.table[idx] if idx < len(self.table) else None), PARA_INDEX_INVALID

    def answer(self, ftype, pl):
        """Returns the list of (ftype, payload) replies to one request."""
        if ftype == ADDRESS_PING:
            return [(ADDRESS_PING, b'')]
        if ftype in (R_PROTOCOL_VERSION, X_PROTOCOL_VERSION):
            return [(ftype, VERSION_REPLY)]
        if ftype == R_DEVICE_INFO:
            mode = pl[0] if pl else 0
            info = self.name if mode == 0 else self.btl.info()
            return [(R_DEVICE_INFO, bytes([mode, SUPPORT_DATAREC]) + info.encode('utf-8'))]
        if ftype == R_PARA_COUNT:
            return [(ftype, struct.pack('<H', len(self.table)))]
        if ftype == R_ENUM_COUNT:
            return [(ftype, struct.pack('<H', len(ENUM_STRINGS)))]
        if ftype == R_PARA_STR_MAX_LENGTH:
            return [(ftype, bytes([MAX_STRING]))]
        if ftype == R_ENUM_STRINGS:
            if len(pl) < 2:
                return [(ERROR, bytes([LENGTH_INVALID]))]
            idx = pl[0] | (pl[1] << 8)
            if idx >= len(ENUM_STRINGS):
                return [(ERROR, bytes([ENUM_INDEX_INVALID]))]
            texts = ((i, ENUM_STRINGS[i].encode('utf-8')) for i in range(idx, len(ENUM_STRINGS)))
            return [(ftype, fit(struct.pack('<HB', i, len(s)) + s for i, s in texts))]
        if ftype == R_PARA_PROP_GROUP:
            if len(pl) < 2:
                return [(ERROR, bytes([LENGTH_INVALID]))]
            idx = pl[0] | (pl[1] << 8)
            if idx >= len(self.table):
                return [(ERROR, bytes([PARA_INDEX_INVALID]))]
            return [(ftype, pl[:2] + fit(self.properties(p) for p in self.table[idx:]))]
        if ftype == R_CYCLIC_PGROUP_IDX:
            if len(pl) < 3:
                return [(ERROR, bytes([LENGTH_INVALID]))]
            grp = pl[0] | (pl[1] << 8)
            out, nxt = b'', 0
            for i in range(grp, len(self.table)):
                p = self.table[i]
                if pl[2] and i > grp and p['dtype'] == HEADLINE:
                    break
                if not p['flags'] & CYCLIC:
                    continue
                v = self.cyclic_value(p)
                if out and len(out) + len(v) > MAX_PAYLOAD:
                    nxt = i
                    break
                out += v
            return [(ftype, struct.pack('<HH', grp, nxt) + out)]
        if ftype in (R_PARA_VAL, W_PARA_VAL):
            if len(pl) < (3 if ftype == R_PARA_VAL else 4):
                return [(ERROR, bytes([LENGTH_INVALID]))]
            mode, idx = pl[0], pl[1] | (pl[2] << 8)
            p, err = self.find(mode, idx)
            if p is None:
                return [(ERROR, bytes([err]))]
            if ftype == W_PARA_VAL:
                if pl[3] != p['dtype']:
                    return [(ERROR, bytes([DATA_TYPE_INVALID]))]
                if p['dtype'] == ENUM and mode & MODE_USE_ENUMSTR:
                    text = pl[4:].decode('utf-8', 'replace')
                    value = next((e for e in p['enums'] if ENUM_STRINGS[e] == text), None)
                    if value is None:
                        return [(ERROR, bytes([ENUM_STRING_INVALID]))]
                else:
                    value = parse_value(p, pl[4:])
                    if value is None:
                        return [(ERROR, bytes([LENGTH_INVALID]))]
                p['value'] = value
            if p['dtype'] == ENUM and mode & MODE_USE_ENUMSTR:
                data = ENUM_STRINGS[p['value']].encode('utf-8')
            else:
                data = value_bytes(p, p['value'])
            return [(ftype, pl[:3] + bytes([p['dtype']]) + data)]
        if ftype == REC_CFG:
            return self.recorder.configure(pl)
        if ftype == REC_DATA:
            return self.recorder.read_out()
        if ftype == BTL_START:
            return self.btl.start()
        return [(ERROR, bytes([FTYPE_INVALID]))]


# The bootloader's frame types and reply codes (TalmeroProtocol FTYPE.BTL_*, BTL_*)
BTL_START, BTL_PING, BTL_VERSION, BTL_DEVICE_NAME = 0xE0, 0xE1, 0xE2, 0xE3
BTL_FLASH_ERASE, BTL_FLASH_WRITE, BTL_FLASH_COMPLETE, BTL_FLASH_ERASE_STEP = 0xE4, 0xE5, 0xE6, 0xE7
BTL_OK, BTL_WRONG_DEVICE, BTL_NO_DEVICE_CHECK, BTL_NOT_ERASED = 0, 20, 30, 40
BTL_WRONG_WR_SEQ_NR, BTL_HEX_CRC_ERR, BTL_HEX_LEN_ERR, BTL_WRONG_SEQ_NR = 41, 42, 43, 50
ERASE_STEPS = 3
NAME_KEY = 'StringSlot2058'           # the key the program's bootloader form reads the device name by


class Bootloader:
    """The TALMERO bootloader: BTL_START restarts the device into it, at its own address (0xE0..);
    it checks the device name the firmware declares, erases (in ERASE_STEPS steps), stores the
    Intel-HEX records (length, address, type, data, checksum) of each numbered block, and on
    BTL_FLASH_COMPLETE with the right block count starts the application again. Its version reply
    and the application's key=value device info report the stored image (bytes and CRC-16)."""

    def __init__(self, adr, name, active=False):
        self.adr, self.name, self.active = adr, name, active
        self.image, self.checked, self.erased, self.blocks = {}, False, False, 0

    def info(self):
        data = bytes(self.image[a] for a in sorted(self.image))
        return '%s=%s;firmware=%d bytes CRC %04X' % (NAME_KEY, self.name, len(data), crc16(data))

    def start(self):
        self.active, self.checked, self.erased = True, False, False
        return [(BTL_START, bytes([self.adr]))]

    def serve(self, body):
        """The framed replies to one frame body, when it is for the running bootloader."""
        if not self.active or body[0] != self.adr:
            return b''
        return b''.join(frame(bytes([body[1], self.adr, t]) + p) for t, p in self.answer(body[2], body[3:]))

    def answer(self, ftype, pl):
        if ftype == BTL_PING:
            return [(BTL_PING, b'')]
        if ftype == BTL_VERSION:
            return [(BTL_VERSION, bytes([pl[0] if pl else 0, 0]) + self.info().encode('utf-8'))]
        if ftype in (R_PROTOCOL_VERSION, X_PROTOCOL_VERSION):
            return [(ftype, VERSION_REPLY)]
        if ftype == BTL_DEVICE_NAME:
            self.checked = pl.decode('utf-8', 'replace') == self.name
            return [(ftype, bytes([BTL_OK if self.checked else BTL_WRONG_DEVICE]))]
        if ftype == BTL_FLASH_ERASE:
            if not self.checked:
                return [(ftype, bytes([BTL_NO_DEVICE_CHECK]))]
            self.image, self.erased, self.blocks = {}, True, 0
            return [(BTL_FLASH_ERASE_STEP, bytes([n])) for n in range(ERASE_STEPS - 1, -1, -1)] + [(ftype, bytes([BTL_OK]))]
        if ftype == BTL_FLASH_WRITE:
            return [(ftype, bytes([self.write(pl)]))]
        if ftype == BTL_FLASH_COMPLETE:
            if len(pl) < 4 or struct.unpack('<I', pl[:4])[0] != self.blocks or not self.erased:
                return [(ftype, bytes([BTL_WRONG_SEQ_NR]))]
            self.active = self.erased = False
            return [(ftype, bytes([BTL_OK]))]
        return [(ERROR, bytes([FTYPE_INVALID]))]

    def write(self, pl):
        """Stores one block [number u32][records]; returns the reply code."""
        if not self.erased:
            return BTL_NOT_ERASED
        if len(pl) < 4 or struct.unpack('<I', pl[:4])[0] != self.blocks:
            return BTL_WRONG_WR_SEQ_NR
        pos, base, data = 4, 0, {}
        while pos < len(pl):
            rec = pl[pos:pos + 5 + pl[pos]]
            if len(rec) < 5 + pl[pos]:
                return BTL_HEX_LEN_ERR
            if sum(rec) & 0xFF:
                return BTL_HEX_CRC_ERR
            adr, rtype, payload = (rec[1] << 8) | rec[2], rec[3], rec[4:-1]
            if rtype == 0:
                data.update((base + adr + i, b) for i, b in enumerate(payload))
            elif rtype in (2, 4) and len(payload) == 2:
                base = ((payload[0] << 8) | payload[1]) << (4 if rtype == 2 else 16)
            pos += len(rec)
        self.image.update(data)
        self.blocks += 1
        return BTL_OK


class Bus:
    def __init__(self, devices):
        self.devices = {d.adr: d for d in devices}
        self.lock = threading.Lock()

    def handle(self, body):
        """Replies (framed bytes) to one received frame body [dst][src][ftype][payload]."""
        dst, src, ftype, pl = body[0], body[1], body[2], body[3:]
        with self.lock:
            if dst == 0 and ftype == ADDRESS_PING:
                targets = list(self.devices.values())[:1]    # a broadcast ping gets one answer
            else:
                targets = [self.devices[dst]] if dst in self.devices else []
            replies = [(d.adr, t, p) for d in targets if not d.btl.active for t, p in d.answer(ftype, pl)]
            return b''.join(frame(bytes([src, adr, t]) + p) for adr, t, p in replies) + \
                b''.join(d.btl.serve(body) for d in self.devices.values())


def serve_stream(bus, read, write):
    deframer = Deframer()
    try:
        while True:
            data = read()
            if not data:
                return
            for body in deframer.feed(data):
                reply = bus.handle(body)
                if reply:
                    write(reply)
    except OSError:
        return


def main():
    ap = argparse.ArgumentParser(description='TALMERO device stand-in')
    ap.add_argument('--adr', type=int, nargs='+', default=[1], help='bus address(es), e.g. 1 or 1 2')
    ap.add_argument('--name', default='TALMERO stand-in', help='device name')
    ap.add_argument('--tcp', action='store_true', help='listen on 127.0.0.1 instead of stdin/stdout')
    ap.add_argument('--port', type=int, default=27102)
    ap.add_argument('--btl', action='store_true', help='start in the bootloader (no application yet)')
    args = ap.parse_args()
    bus = Bus([Device(a, args.name, 0xE0 + i, args.btl) for i, a in enumerate(args.adr)])
    if not args.tcp:
        serve_stream(bus, lambda: os.read(0, 4096), lambda b: os.write(1, b))
        return
    srv = socket.socket(socket.AF_INET, socket.SOCK_STREAM)
    srv.setsockopt(socket.SOL_SOCKET, socket.SO_REUSEADDR, 1)
    srv.bind(('127.0.0.1', args.port))
    srv.listen(5)
    while True:
        conn, _ = srv.accept()
        serve = lambda c=conn: serve_stream(bus, lambda: c.recv(4096), c.sendall)
        threading.Thread(target=serve, daemon=True).start()


if __name__ == '__main__':
    try:
        main()
    except KeyboardInterrupt:
        sys.exit(0)
