# A stand-in for a field device: a Modbus RTU device for CYBERA's MODBUS scan, panel and diagnostics.
# Run on a pty: socat PTY,link=/dev/ttyUSB40,raw,echo=0 "EXEC:python3 stubs/devices/modbus.py [address]"
# It reads the host's bytes on stdin and writes its replies to stdout. A frame ends with a pause
# (RTU silence); bytes without a valid CRC and frames for another address get no reply. It answers 43/14
# identification, the vendor functions 100 (parameter properties) and 101 (string parameter) in
# the layout ModbusProtocol.cs defines, 03 reads, 23 write-and-read-back, 07, 08 diagnostics
# counters and 0B from its own parameter table, and any other function with exception 01.
# Function 102 (no reply) restarts it into the TALMERO bootloader of talmero.py at 0xE0 on the same
# line, which takes a firmware image for the device named by its product code and then starts the
# Modbus application again.
import os
import select
import struct
import sys

import talmero

ADR = int(sys.argv[1]) if len(sys.argv) > 1 else 1
GAP = 0.03

# DType and CElement numbers of CTypeDefs.cs and the access rights, as talmero.py holds them
from talmero import U32, BOOL, ENUM, STRING, HEADLINE, LABEL, TEXTBOX, DROPDOWN, CHECKBOX, RW_ALL as RW, READ_ALL as RO
HEX32 = 10


def par(adr, dtype, ctrl, name, value=0, unit="", acc=RW, polled=0, lo=0, hi=0, enums=None):
    return dict(adr=adr, dtype=dtype, ctrl=ctrl, name=name, value=value, unit=unit, acc=acc, polled=polled,
                default=value, lo=lo, hi=hi, enums=enums or {})


PARAMS = [
    par(0, HEADLINE, LABEL, "Drive", acc=RO),
    par(1, U32, TEXTBOX, "Speed setpoint", 1500, "rpm", lo=0, hi=3000),
    par(2, ENUM, DROPDOWN, "Mode", 2, enums={0: "Off", 1: "Manual", 2: "Auto"}),
    par(3, BOOL, CHECKBOX, "Enable", 1, lo=0, hi=1),
    par(4, U32, LABEL, "Actual speed", 0, "rpm", acc=RO, polled=1),
    par(10, HEADLINE, LABEL, "Identification", acc=RO),
    par(11, STRING, TEXTBOX, "Device tag", "Pump 1"),
    par(12, HEX32, LABEL, "Status", 0, acc=RO, polled=1),
]
BY_ADR = {p["adr"]: p for p in PARAMS}
IDENT = {0: "Stand-in devices", 1: "MB-STANDIN", 2: "1.0", 4: "Modbus device stand-in", 5: "MB-1"}

# diagnostics counters, sub-functions 11..18
counters = dict.fromkeys(range(11, 19), 0)
events = 0


class ModbusError(Exception):
    pass


def crc_step(crc, b):
    crc ^= b
    for _ in range(8):
        crc = (crc >> 1) ^ 0xA001 if crc & 1 else crc >> 1
    return crc


def crc16(data):
    crc = 0xFFFF
    for b in data:
        crc = crc_step(crc, b)
    return crc


def frames(chunk):
    """The frames with a valid CRC in the bytes up to a pause: the program's scan of other protocols
    on this port may send its bytes into the same pause."""
    found, i = [], 0
    while i + 4 <= len(chunk):
        crc, end = 0xFFFF, 0
        for k in range(i, len(chunk) - 2):
            crc = crc_step(crc, chunk[k])
            if k > i and crc == chunk[k + 1] | chunk[k + 2] << 8:
                end = k + 3
                break
        if end:
            found.append(chunk[i:end])
            i = end
        else:
            i += 1
    return found


def register(adr):
    """The value of a register: stored, or computed from the others for the read-only ones."""
    p = BY_ADR.get(adr)
    if p is None or p["dtype"] in (HEADLINE, STRING):
        raise ModbusError(2)
    enabled = BY_ADR[3]["value"] and BY_ADR[2]["value"] != 0
    if adr == 4:
        return BY_ADR[1]["value"] if enabled else 0
    if adr == 12:
        return 1 if enabled else 0
    return p["value"]


def write(adr, value):
    p = BY_ADR.get(adr)
    if p is None or p["acc"] != RW or p["dtype"] in (HEADLINE, STRING):
        raise ModbusError(2)
    if (p["enums"] and value not in p["enums"]) or (not p["enums"] and not p["lo"] <= value <= p["hi"]):
        raise ModbusError(3)
    p["value"] = value


def text(s):
    b = s.encode("utf-8")
    return bytes([len(b)]) + b


def properties(idx):
    if idx >= len(PARAMS):
        raise ModbusError(2)
    p = PARAMS[idx]
    data = struct.pack(">HBHBBHHIII", idx, idx < len(PARAMS) - 1, p["adr"], p["dtype"], p["ctrl"], p["acc"], p["polled"],
                       p["default"] if p["dtype"] != STRING else 0, p["lo"], p["hi"])
    data += text(p["name"]) + text(p["unit"]) + bytes([len(p["enums"])])
    for key, value in p["enums"].items():
        data += struct.pack(">H", key) + text(value)
    return data


def answer(fc, pdu):
    """The reply data for a request to this device."""
    global events
    if fc == 0x03:
        start, qty = struct.unpack(">HH", pdu[:4])
        values = [register(a) for a in range(start, start + qty)]
        return bytes([2 * qty]) + b"".join(struct.pack(">H", v & 0xFFFF) for v in values)
    if fc == 0x17:
        rd, rq, wr, wq, _ = struct.unpack(">HHHHB", pdu[:9])
        for i in range(wq):
            write(wr + i, struct.unpack(">H", pdu[9 + 2 * i:11 + 2 * i])[0])
        return bytes([2 * rq]) + b"".join(struct.pack(">H", register(a) & 0xFFFF) for a in range(rd, rd + rq))
    if fc == 0x07:
        return bytes([register(12) & 0xFF])
    if fc == 0x08:
        sub, _ = struct.unpack(">HH", pdu[:4])
        if sub == 0:
            return pdu[:4]
        if sub == 10:
            for k in counters:
                counters[k] = 0
            events = 0
            return pdu[:4]
        if sub in counters:
            return struct.pack(">HH", sub, counters[sub])
        raise ModbusError(3)
    if fc == 0x0B:
        return struct.pack(">HH", 0, events)
    if fc == 0x2B and pdu[0] == 0x0E:
        ids = [i for i in sorted(IDENT) if i <= (2 if pdu[1] == 1 else 6)]
        return bytes([0x0E, pdu[1], 0x02, 0, 0, len(ids)]) + b"".join(bytes([i]) + text(IDENT[i]) for i in ids)
    if fc == 100:
        data = properties(struct.unpack(">H", pdu[:2])[0])
        return bytes([len(data)]) + data
    if fc == 101:
        mode, adr = struct.unpack(">BH", pdu[1:4])
        p = BY_ADR.get(adr)
        if p is None or p["dtype"] != STRING:
            raise ModbusError(2)
        if mode == 1:
            p["value"] = pdu[4:].decode("utf-8")
        data = struct.pack(">BH", mode, adr) + p["value"].encode("utf-8")
        return bytes([len(data)]) + data
    raise ModbusError(1)


def handle(frame):
    """Takes one frame and returns the reply or None."""
    global events
    counters[11] += 1
    if frame[0] != ADR:
        return None
    counters[14] += 1
    fc = frame[1]
    if fc == 102:
        return btl_start()
    try:
        reply = bytes([ADR, fc]) + answer(fc, frame[2:-2])
        if fc not in (0x0B, 0x08):
            events += 1
    except (ModbusError, struct.error, IndexError, UnicodeDecodeError) as e:
        counters[13] += 1
        code = e.args[0] if isinstance(e, ModbusError) else 3
        reply = bytes([ADR, fc | 0x80, code])
    return reply + struct.pack("<H", crc16(reply))


BTL = talmero.Bootloader(0xE0, IDENT[1])
BTL_FRAMES = talmero.Deframer()


def btl_start():
    """Function 102: the device restarts into its TALMERO bootloader and gives no reply."""
    BTL.start()
    return None


def btl_serve(data):
    """While the bootloader runs, the line carries TALMERO frames."""
    for body in BTL_FRAMES.feed(data):
        os.write(1, BTL.serve(body))


def main():
    buf = b""
    while True:
        ready, _, _ = select.select([0], [], [], GAP if buf else None)
        if ready:
            data = os.read(0, 1024)
            if not data:
                return
            if BTL.active:
                btl_serve(data)
                continue
            buf += data
            continue
        found = frames(buf)
        if not found:
            counters[12] += 1
        for frame in found:
            reply = handle(frame)
            if reply:
                os.write(1, reply)
        buf = b""


if __name__ == "__main__":
    main()
