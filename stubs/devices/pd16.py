# A stand-in for a PD16 field device: answers PD16 parameter reads and writes (the frame format
# PD16Protocol.cs defines) from its own parameter table. Serial: host bytes on stdin, replies on
# stdout (run through socat on a pty). Args: [bus address] [device id] [firmware id].
# Its Freescale bootloader: writing 1 to parameter 99 (the bootloader start parameter of the
# program's PD16 device table) restarts the device into it. It then reads text lines: S-records
# ("S<type><count><address><data><checksum>"), each answered "<adr>:0", or refused with the event
# flags "<adr>:0 StringSlot433<flags>" (0001 count or checksum wrong, 0002 unknown record type);
# S0 starts a new image, the end record (S7-S9) starts the application again. Any other line (the
# program's read-back) is answered "<adr>:1 <device id> <bytes> <CRC-16>" from the stored image.
import os
import sys

from talmero import crc16

STX, ACK, NACK = 0x02, 0x06, 0x15
adr = int(sys.argv[1]) if len(sys.argv) > 1 else 1
dev_id = int(sys.argv[2]) if len(sys.argv) > 2 else 129
fw_id = int(sys.argv[3]) if len(sys.argv) > 3 else 7

# 16-bit words by parameter address; a 32-bit parameter at A holds its high word at A and its
# low word at A + 1.
table = {1: dev_id, 2: fw_id, 3: 1, 10: 1500, 11: 250, 20: 0x0001, 21: 0x1170, 30: 1}


def frame(function, par, value):
    body = bytes([adr, function, par >> 8, par & 0xFF, value >> 8, value & 0xFF])
    return bytes([STX]) + body + bytes([-sum(body) & 0xFF])


BTL_START_PAR = 99
EVENT_FLAGS = "StringSlot433"              # the marker the program reads the event flags after
btl = {"active": False, "image": {}}


def srecord(line):
    """The bootloader's reply text to one line."""
    if not line.startswith("S"):
        data = bytes(btl["image"][a] for a in sorted(btl["image"]))
        return "1 %d %d %04X" % (dev_id, len(data), crc16(data))
    try:
        rec = bytes.fromhex(line[2:])
    except ValueError:
        rec = b""
    if len(rec) < 3 or rec[0] != len(rec) - 1 or sum(rec) & 0xFF != 0xFF:
        return "0 %s0001" % EVENT_FLAGS
    kind = line[1]
    if kind == "0":
        btl["image"] = {}
    elif kind in "123":
        n = int(kind) + 1
        start = int.from_bytes(rec[1:1 + n], "big")
        btl["image"].update((start + i, b) for i, b in enumerate(rec[1 + n:-1]))
    elif kind in "789":
        btl["active"] = False
    elif kind not in "56":
        return "0 %s0002" % EVENT_FLAGS
    return "0"


def freescale(buf):
    """Answers the complete lines in buf; returns the rest."""
    while btl["active"] and b"\n" in buf:
        line, buf = buf.split(b"\n", 1)
        os.write(1, ("%d:%s\n" % (adr, srecord(line.decode("ascii", "replace").strip()))).encode("ascii"))
    return buf


buf = b""
while True:
    data = os.read(0, 256)
    if not data:
        break
    buf += data
    if btl["active"]:
        buf = freescale(buf)
    while not btl["active"]:
        start = buf.find(bytes([STX]))
        if start < 0:
            buf = b""
            break
        buf = buf[start:]
        if len(buf) < 8:
            break
        req, buf = buf[:8], buf[8:]
        if sum(req[1:]) & 0xFF or req[1] != adr or req[2] not in b"RW":
            buf = req[1:] + buf
            continue
        par, value = (req[3] << 8) | req[4], (req[5] << 8) | req[6]
        if req[2] == ord("W") and par == BTL_START_PAR and value == 1:
            os.write(1, frame(ACK, par, value))
            btl["active"] = True
            buf = freescale(buf)
            break
        if par not in table:
            reply = frame(NACK, par, 0)
        else:
            if req[2] == ord("W"):
                table[par] = value
            reply = frame(ACK, par, table[par])
        os.write(1, reply)
