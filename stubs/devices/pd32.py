# PD32 device stand-in (a stand-in for a field device, not a device): a SONIXS-type device on a
# serial line that answers PD32 frames [svc][adr][len u16 LE][data][chk] on stdin/stdout: detection
# (config service), single and block parameter reads, writes (stored), the operation-unit service and
# the recorder service, computed from its own tables. Bytes of other protocols are ignored.
# Its bootloader (service 1, see bootloader()): config command 6 restarts the device into it; it
# erases, writes and verifies the application image (a header block of ":key=value" entries with
# its Adler-32 checksum, as the program's firmware file reader checks it) and starts it again. The
# image header (config command 8) is read from the stored image as "key=value" lines.
# Usage: pd32.py [bus address, default 30]
import math
import os
import select
import struct
import sys
import zlib

ADR = int(sys.argv[1]) if len(sys.argv) > 1 and sys.argv[1] else 30   # socat may pass an empty argument
SERVICES = 0x0004 | 0x0080 | 0x0400           # parameters, recorder, operation unit
DEV_TYPE_SONIXS = 2
OU_ECOB = 0x82

# (module, address) -> [value, description]; 0.000 and 0.001 give the MCG id 156, firmware 1
params = {
    (0, 0): [156, "Device ID"],
    (0, 1): [1, "Firmware ID"],
    (1, 0): [1500, "Speed"],
    (1, 1): [25, "Gain"],
    (1, 2): [1, "Mode"],
    (2, 0): [235, "Temperature"],
}

# operation unit state: keys held (DIM1), light switch mode (command 2), key LEDs lit (command 3, by
# number 1-12) and digital outputs set (command 5, by number 1-4); 0 as a number means all of them
ou = {"keys": 0x01, "light": 0x00, "leds": set(), "outputs": set()}
type_plate = [OU_ECOB, 4711, 3, 105, 12]
# the clock that set date and set time write (parameter module 0x0A, addresses 7 and 6), reported in
# the type plate's check date and check time fields (6 and 7)
clock = {(0x0A, 7): [20240101, "Check date"], (0x0A, 6): [1200, "Check time"]}

# recorder: two recorded channels of 16 bits each, samples computed (a ramp and a sine)
REC_SAMPLES = 50
REC_PER_FRAME = 20
REC_CHANNELS = [  # number, name, unit, signed, exponent
    (0, "Ramp", "mm", 0, 0),
    (1, "Sine", "V", 1, -2),
]


def sample(channel, i):
    if channel == 0:
        return i * 10
    return int(round(1000 * math.sin(2 * math.pi * i / 25)))


def frame(service, data):
    return bytes([0x00, service | 0x80, ADR]) + struct.pack("<H", len(data)) + bytes(data) + bytes([(-sum(data)) & 0xFF])


def config(data):
    if len(data) == 0:
        return bytes([1] if btl["active"] else [2, 7, 10])
    if data[0] == 1:                           # detect device
        services = SERVICES | (0x0002 if btl["active"] else 0)
        return bytes([2, 0, ADR, DEV_TYPE_SONIXS, 0, 0]) + struct.pack("<IHHII", 12345, 0x0100, services, 0, 0)
    return btl_config(data)


# bootloader: the application flash, its image header and the bootloader's info
APPL_START, APPL_SIZE = 0x4000, 0x40000
BLOCK_MAGIC, BLOCK_MARKER, BLOCK_SIZE = 1380926266, 15696, 512
NO_ERROR, E_WRONG_CHECKSUM, E_ADDRESS_ALIGNMENT, E_WRONG_RANGE, E_UNKNOWN_CMD, E_NO_APP = 0, 1, 2, 3, 9, 11
btl = {"active": False, "flash": b"",
       "header": {"StringSlot119": "119", "StringSlot175": "1100", "StringSlot1996": "1.0"}}


def image_header(image):
    """The key=value entries of the image's header block and whether its checksum (Adler-32 of the
    image without the block, the hexadecimal value of key QT) holds; None without a header block."""
    for i in range(0, len(image) - BLOCK_SIZE + 1, 16):
        if struct.unpack_from("<IH", image, i) == (BLOCK_MAGIC, BLOCK_MARKER):
            entries = [e.lstrip(b":").decode("utf-8", "replace") for e in image[i:i + BLOCK_SIZE - 4].split(b"\0")]
            header = dict(e.split("=", 1) for e in entries if "=" in e)
            checksum = zlib.adler32(image[i + BLOCK_SIZE:], zlib.adler32(image[:i]))
            return header, int(header.get("QT", "-1"), 16) == checksum
    return None, False


def btl_config(data):
    """Config commands 6 (enter the bootloader) and 8 (image header)."""
    if data[0] == 6:
        btl["active"] = True
        return bytes([6, 0])
    if data[0] == 8:
        return bytes([8, 0]) + "".join("%s=%s\n" % kv for kv in btl["header"].items()).encode("ascii")
    return None


def bootloader(data):
    """Service 1: [command, 0, 0, 0, ...] answered [command, error, ...]."""
    cmd = data[0]
    if not btl["active"]:
        return None
    if cmd == 1:                               # info: versions, date, time, registers, memory map
        return bytes([1, NO_ERROR, 1, 0]) + b"Jan 01 2024 " + b"12:00:00" + struct.pack(
            "<9I", 0x10010305, 0, 0x80000, 0, APPL_START, APPL_START, APPL_SIZE, APPL_START + APPL_SIZE, 0x2000)
    if cmd in (5, 6) and len(data) >= 8:       # erase [address, length], write [address, data]
        address = struct.unpack_from("<I", data, 4)[0]
        length = struct.unpack_from("<I", data, 8)[0] if cmd == 5 else len(data) - 8
        if address % 4:
            return bytes([cmd, E_ADDRESS_ALIGNMENT])
        if address < APPL_START or address + length > APPL_START + APPL_SIZE:
            return bytes([cmd, E_WRONG_RANGE])
        if cmd == 5:
            btl["flash"] = b"\xff" * length
        else:
            flash, at = btl["flash"], address - APPL_START
            btl["flash"] = flash[:at] + data[8:] + flash[at + length:]
        return bytes([cmd, NO_ERROR])
    if cmd in (7, 8):                          # verify, start the application
        header, valid = image_header(btl["flash"])
        if not valid:
            return bytes([cmd, E_WRONG_CHECKSUM if header else E_NO_APP])
        if cmd == 8:
            btl["active"], btl["header"] = False, header
        return bytes([cmd, NO_ERROR])
    return bytes([cmd, E_UNKNOWN_CMD])


def paradesk(data):
    if len(data) == 2 and (data[1] & 0xC0) == 0xC0:   # block read, 16 entries per block
        block = data[1] & 0x3F
        keys = sorted(params)[block * 16:block * 16 + 16]
        out = bytes([0, data[1]])
        for n, key in enumerate(keys):
            out += struct.pack("<HHHI", block * 16 + n, key[0], key[1], params[key][0])
            out += params[key][1].encode("ascii")[:24].ljust(24, b"\0")
        return out
    if len(data) >= 8:
        mod, adr = struct.unpack_from("<HH", data, 4)
        p = params.get((mod, adr)) or clock.get((mod, adr))
        if len(data) >= 12 and data[0] == 0x00 and p:    # write
            p[0] = struct.unpack_from("<I", data, 8)[0]
        error = 0 if p else 2
        value = p[0] if p else 0
        return bytes([data[0] | error, 0, 0, 0]) + struct.pack("<HHI", mod, adr, value)
    return None


def ecob_status():
    """The ECOB's 22 input bits: keys DIM1-7 (bits 0-6), the clock, court and coin indicators (7-9),
    court light inputs CLI4..CLI0 (10-14), coin inputs COI3..COI0 (15-18), start (19, 20), power on
    (21). The light switch mode k (0-4) is read back on court light input k, digital output n on
    coin input n-1; the indicators show a key LED lit, the light switch on, an output set."""
    mode = (ou["light"] >> 3) & 0x07
    status = ou["keys"] | (1 << (14 - mode)) | (1 << 21)
    for n in ou["outputs"]:
        status |= 1 << (19 - n)
    return status | (0x80 if ou["leds"] else 0) | (0x100 if mode else 0) | (0x200 if ou["outputs"] else 0)


def switch(which, number, on, count):
    """Command 3 or 5: one LED or output (or all, number 0) on or off."""
    numbers = set(range(1, count + 1)) if number == 0 else {number}
    ou[which] = (ou[which] | numbers) if on else (ou[which] - numbers)


def operation_unit(data):
    req = data[0]
    if req == 1:                               # cyclic: the ECOB status, 3 bytes
        return bytes([1, OU_ECOB]) + struct.pack("<I", ecob_status())[:3]
    if req == 2:
        ou["light"] = data[1]
    elif req == 3:                             # [LED number | mode 0x10-0x40]
        switch("leds", data[1] & 0x0F, data[1] & 0x70, 12)
    elif req == 5:                             # [output number | on 0x10]
        switch("outputs", data[1] & 0x0F, data[1] & 0x10, 4)
    elif req == 6:
        field = data[1]
        plate = type_plate + [clock[(0x0A, 7)][0], clock[(0x0A, 6)][0]]
        values = plate if field == 0 else [plate[field - 1]]
        return bytes([6, OU_ECOB, field]) + b"".join(struct.pack("<I", v) for v in values)
    elif req == 7:
        return bytes([7, 1])
    elif req not in (0, 4, 5):
        return None
    return bytes([req, OU_ECOB])


def recorder(data):
    cmd, block = data[0], (data[1] if len(data) > 1 else 0)
    if cmd == 4:                               # info: features, number of channels, base period
        return bytes([4, 0, 1, len(REC_CHANNELS)]) + struct.pack("<H", 10)
    if cmd == 5:                               # channel descriptions
        out = bytes([5, block]) + struct.pack("<H", len(REC_CHANNELS))
        for number, name, unit, signed, exponent in REC_CHANNELS:
            out += bytes([number, 0, 0, 0, 1, 0, 0, 16]) + struct.pack("<IHh", 0, 1, exponent)
            out += bytes([0, signed]) + name.encode("ascii").ljust(24, b"\0") + unit.encode("ascii").ljust(10, b"\0")
        return out
    if cmd == 7:                               # setup
        return bytes([7, 0, 0, 7]) + struct.pack("<H", 0) + bytes([0, 7]) + struct.pack("<HII", 0, 0, 1) + bytes([0, 1]) + struct.pack("<I", 3)
    if cmd == 6:                               # data blocks, REC_PER_FRAME samples per frame
        first = block * REC_PER_FRAME
        count = max(0, min(REC_PER_FRAME, REC_SAMPLES - first))
        out = bytes([6, block]) + struct.pack("<HHIIH", REC_SAMPLES, count, 1, 0, 4)
        for i in range(first, first + count):
            out += struct.pack("<Hh", sample(0, i), sample(1, i))
        return out
    if cmd in (1, 2, 3, 8):
        return bytes([cmd, 0])
    return None


HANDLERS = {0x00: config, 0x01: bootloader, 0x02: paradesk, 0x07: recorder, 0x0A: operation_unit}


def handle(buf):
    """Cuts the frames for this address out of buf; returns what is left."""
    while len(buf) >= 5:
        service, adr, length = buf[0], buf[1], buf[2] | (buf[3] << 8)
        if (service & 0x80) or adr != ADR or (service & 0x0F) not in HANDLERS or length > 600:
            buf = buf[1:]
            continue
        if len(buf) < 5 + length:
            break
        data = buf[4:4 + length]
        if (sum(data) + buf[4 + length]) & 0xFF:
            buf = buf[1:]
            continue
        buf = buf[5 + length:]
        reply = HANDLERS[service & 0x0F](data) if (length > 0 or service == 0) else None
        if reply is not None:
            os.write(1, frame(service & 0x0F, reply))
    return buf


def main():
    buf = b""
    while True:
        ready, _, _ = select.select([0], [], [], 0.05)
        if not ready:
            buf = b""                          # silence ends an unfinished frame
            continue
        chunk = os.read(0, 4096)
        if not chunk:
            return
        buf = handle(buf + chunk)


if __name__ == "__main__":
    main()
