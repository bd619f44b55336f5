# A stand-in for a PD16 field device: answers PD16 parameter reads and writes (the frame format
# PD16Protocol.cs defines) from its own parameter table. Serial: host bytes on stdin, replies on
# stdout (run through socat on a pty). Args: [bus address] [device id] [firmware id].
import os
import sys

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


buf = b""
while True:
    data = os.read(0, 256)
    if not data:
        break
    buf += data
    while True:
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
        if par not in table:
            reply = frame(NACK, par, 0)
        else:
            if req[2] == ord("W"):
                table[par] = value
            reply = frame(ACK, par, table[par])
        os.write(1, reply)
