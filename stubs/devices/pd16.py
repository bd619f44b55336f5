# A stand-in for a PD16 field device: answers PD16 parameter reads and writes (the frame format
# PD16Protocol.cs defines) from its own parameter table. Serial: host bytes on stdin, replies on
# stdout (run through socat on a pty). Args: [bus address] [device id] [firmware id].
# Its Freescale bootloader: writing 1 to parameter 99 (the bootloader start parameter of the
# program's PD16 device table) restarts the device into it. It then reads text lines: S-records
# ("S<type><count><address><data><checksum>"), each answered "<adr>:0", or refused with the event
# flags "<adr>:0 StringSlot433<flags>" (0001 count or checksum wrong, 0002 unknown record type);
# S0 starts a new image, the end record (S7-S9) starts the application again. Any other line (the
# program's read-back) is answered "<adr>:1 <device id> <bytes> <CRC-16>" from the stored image.
# Its MBTL01 side (the ASCII and 'B' commands as PD16Protocol.cs defines them) answers at unit
# address 1, where Form_Bootloader addresses every PD16 device, and 0 (all): the name is
# "PD16 <device id>", the version text the read-back text above without its state; the bootloader
# restart command restarts it into the MBTL bootloader, other commands get no answer. The 'B'
# commands are served by the TALMERO stand-in's bootloader (talmero.Bootloader: name check, erase,
# Intel-HEX blocks; complete starts the application again); the ping answers the version text.
# Baud rate changes are no-ops on a pty, so it answers at every rate.
import os
import re
import sys

from talmero import (BTL_DEVICE_NAME, BTL_FLASH_COMPLETE, BTL_FLASH_ERASE, BTL_FLASH_WRITE, BTL_OK,
                     Bootloader, crc16)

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
btl = {"active": False}

UNIT = 1                                   # the MBTL unit address (0 reaches every device)
INFO, NAME, VERSION = "StringSlot111", "StringSlot112", "StringSlot113"
BTL, BTL_ENTER, BTL_OK_TEXT = "StringSlot392", "StringSlot2385", "StringSlot444"
BTL_FTYPES = {2: BTL_DEVICE_NAME, 3: BTL_FLASH_ERASE, 4: BTL_FLASH_WRITE, 5: BTL_FLASH_COMPLETE}
mbtl = Bootloader(UNIT, "PD16 %d" % dev_id)
LINE = re.compile(rb"(\d{1,3}):([ -~]*)\n")
PART = re.compile(rb"\d{1,3}(:[ -~]*)?")


def image():
    data = bytes(mbtl.image[a] for a in sorted(mbtl.image))
    return "%d %d %04X" % (dev_id, len(data), crc16(data))


def srecord(line):
    """The bootloader's reply text to one line."""
    if not line.startswith("S"):
        return "1 " + image()
    try:
        rec = bytes.fromhex(line[2:])
    except ValueError:
        rec = b""
    if len(rec) < 3 or rec[0] != len(rec) - 1 or sum(rec) & 0xFF != 0xFF:
        return "0 %s0001" % EVENT_FLAGS
    kind = line[1]
    if kind == "0":
        mbtl.image = {}
    elif kind in "123":
        n = int(kind) + 1
        start = int.from_bytes(rec[1:1 + n], "big")
        mbtl.image.update((start + i, b) for i, b in enumerate(rec[1 + n:-1]))
    elif kind in "789":
        btl["active"] = False
    elif kind not in "56":
        return "0 %s0002" % EVENT_FLAGS
    return "0"


def ascii_command(text):
    """The application's answer to an ASCII command line (None: it answers nothing)."""
    cmd, _, arg = text.partition(" ")
    if cmd == INFO:
        return {NAME: mbtl.name, VERSION: image()}.get(arg)
    if (cmd, arg) == (BTL, BTL_ENTER):
        mbtl.start()
    return None


def btl_command(cmd, data):
    """The MBTL bootloader's reply text to 'B' command cmd: the image on a ping, else its result."""
    if cmd == 1:
        return image()
    code = mbtl.answer(BTL_FTYPES.get(cmd, 0), data)[-1][1][0]
    return BTL_OK_TEXT if code == BTL_OK else "Error: %d" % code


def request(buf):
    """Answers the first request in buf; returns the rest, or None when it waits for more bytes."""
    if btl["active"]:
        if b"\n" not in buf:
            return None
        line, buf = buf.split(b"\n", 1)
        os.write(1, ("%d:%s\n" % (adr, srecord(line.decode("ascii", "replace").strip()))).encode("ascii"))
        return buf
    m = LINE.match(buf)
    if m:
        if int(m.group(1)) in (0, UNIT) and not mbtl.active:
            reply = ascii_command(m.group(2).decode("ascii"))
            if reply is not None:
                os.write(1, ("%d:%s\n" % (UNIT, reply)).encode("ascii"))
        return buf[m.end():]
    if PART.fullmatch(buf) or (buf[0] == STX and len(buf) < 6):
        return None
    n = 7 + ((buf[4] << 8) | buf[5]) if (buf[0] == STX and buf[2] == ord("B")) else 8
    if buf[0] == STX and len(buf) < n:
        return None
    if buf[0] != STX or sum(buf[1:n]) & 0xFF:
        return buf[1:]
    req, buf = buf[:n], buf[n:]
    if req[2] == ord("B"):
        if mbtl.active and req[1] == UNIT:
            os.write(1, ("%d:%d %s\n" % (UNIT, req[3], btl_command(req[3], req[6:-1]))).encode("ascii"))
        return buf
    if mbtl.active or req[1] != adr or req[2] not in b"RW":
        return buf
    par, value = (req[3] << 8) | req[4], (req[5] << 8) | req[6]
    if req[2] == ord("W") and par == BTL_START_PAR and value == 1:
        os.write(1, frame(ACK, par, value))
        btl["active"] = True
    elif par not in table:
        os.write(1, frame(NACK, par, 0))
    else:
        if req[2] == ord("W"):
            table[par] = value
        os.write(1, frame(ACK, par, table[par]))
    return buf


buf = b""
while True:
    data = os.read(0, 256)
    if not data:
        break
    buf += data
    while buf:
        rest = request(buf)
        if rest is None:
            break
        buf = rest
