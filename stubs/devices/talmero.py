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
# writes are stored as sent and read back.
import argparse
import os
import socket
import struct
import sys
import threading

SOF, EOF, DBE, EOS = 0xF0, 0xF1, 0xF2, 0xF3

ADDRESS_PING, R_PROTOCOL_VERSION, R_DEVICE_INFO, R_PARA_COUNT = 0x00, 0x01, 0x02, 0x03
R_ENUM_COUNT, R_PARA_STR_MAX_LENGTH, R_ENUM_STRINGS, X_PROTOCOL_VERSION = 0x04, 0x06, 0x07, 0x08
R_PARA_PROP_GROUP, R_PARA_VAL, W_PARA_VAL, R_CYCLIC_PGROUP_IDX, ERROR = 0x11, 0x20, 0x21, 0x32, 0x90

# ERROR codes of TalmeroProtocol.ERROR
FTYPE_INVALID, LENGTH_INVALID, PARA_INDEX_INVALID, PARA_ADDR_INVALID = 1, 2, 3, 4
DATA_TYPE_INVALID, ENUM_INDEX_INVALID, ENUM_STRING_INVALID = 6, 10, 11

# DType and CElement values
U32, I32, F32, BOOL, ENUM, STRING, HEADLINE = 1, 2, 3, 4, 5, 6, 7
LABEL, TEXTBOX, DROPDOWN, CHECKBOX = 0, 1, 2, 3

MODE_USE_ADDR, MODE_USE_ENUMSTR = 0x01, 0x02
CYCLIC = 0x01
RW_ALL, READ_ALL = 0xFFFF, 0x5555     # two access bits per user level: 1 read, 2 write
MAX_STRING = 32
MAX_PAYLOAD = 200                     # multi-entry replies are cut to this many bytes

ENUM_STRINGS = ['Off', 'Manual', 'Auto']
VERSION = (3, 1)                      # from 3.00 on, property records carry a default value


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
        p(U32, 'Frequency', 100, TEXTBOX, unit='Hz', value=20000, default=20000, min=18000, max=22000),
        p(I32, 'Offset', 101, TEXTBOX, unit='mm', value=-5, default=0, min=-100, max=100),
        p(F32, 'Gain', 102, TEXTBOX, unit='%', dec=2, value=1.5, default=1.0, min=0.0, max=10.0),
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


def value_bytes(p, value):
    t = p['dtype']
    if t == U32:
        return struct.pack('<I', value)
    if t == I32:
        return struct.pack('<i', value)
    if t == F32:
        return struct.pack('<f', value)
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
        return struct.unpack({U32: '<I', I32: '<i', F32: '<f'}[t], data[:4])[0] if len(data) >= 4 else None
    if t == BOOL:
        return data[0] != 0 if data else None
    if t == ENUM:
        return struct.unpack('<H', data[:2])[0] if len(data) >= 2 else None
    if t == STRING:
        return data.decode('utf-8', 'replace')
    return None


class Device:
    def __init__(self, adr, name):
        self.adr, self.name = adr, name
        self.table = new_table()

    def properties(self, p):
        """One property record as TalmeroProtocol.ReadParaProperties reads it."""
        rec = struct.pack('<BBHBBH', p['dtype'], p['cel'], p['access'], p['nvm'], p['flags'], p['adr'])
        t = p['dtype']
        if t in (U32, I32, F32):
            fmt = {U32: '<I', I32: '<i', F32: '<f'}[t]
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
            return [(ftype, bytes(VERSION) + b'TALMERO')]
        if ftype == R_DEVICE_INFO:
            mode = pl[0] if pl else 0
            info = self.name if mode == 0 else 'name=' + self.name
            return [(R_DEVICE_INFO, bytes([mode, 0]) + info.encode('utf-8'))]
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
            out = b''
            for i in range(idx, len(ENUM_STRINGS)):
                s = ENUM_STRINGS[i].encode('utf-8')
                entry = struct.pack('<HB', i, len(s)) + s
                if out and len(out) + len(entry) > MAX_PAYLOAD:
                    break
                out += entry
            return [(ftype, out)]
        if ftype == R_PARA_PROP_GROUP:
            if len(pl) < 2:
                return [(ERROR, bytes([LENGTH_INVALID]))]
            idx = pl[0] | (pl[1] << 8)
            if idx >= len(self.table):
                return [(ERROR, bytes([PARA_INDEX_INVALID]))]
            out = b''
            for p in self.table[idx:]:
                rec = self.properties(p)
                if out and len(out) + len(rec) > MAX_PAYLOAD:
                    break
                out += rec
            return [(ftype, pl[:2] + out)]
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
        return [(ERROR, bytes([FTYPE_INVALID]))]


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
            replies = [(d.adr, t, p) for d in targets for t, p in d.answer(ftype, pl)]
            return b''.join(frame(bytes([src, adr, t]) + p) for adr, t, p in replies)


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
    args = ap.parse_args()
    bus = Bus([Device(a, args.name) for a in args.adr])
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
