#!/usr/bin/env python3
# Writes the blank placeholder art of the wizard's data folder (no art ships with the code):
# one-colour PNG step images and the window icon. Run once; the small files are committed.
import os, struct, zlib

def png(path, w, h, rgb=(255, 255, 255)):
    raw = b"".join(b"\x00" + bytes(rgb) * w for _ in range(h))
    def chunk(t, d):
        return struct.pack(">I", len(d)) + t + d + struct.pack(">I", zlib.crc32(t + d) & 0xffffffff)
    data = b"\x89PNG\r\n\x1a\n" + chunk(b"IHDR", struct.pack(">IIBBBBB", w, h, 8, 2, 0, 0, 0)) \
        + chunk(b"IDAT", zlib.compress(raw, 9)) + chunk(b"IEND", b"")
    open(path, "wb").write(data)
    return data

here = os.path.join(os.path.dirname(os.path.abspath(__file__)), "data")
png(os.path.join(here, "background_main.png"), 720, 400, (240, 244, 248))
for name in ["software1", "software_wait", "software_done", "hardware1", "hardware2", "hardware3",
             "hardware_wait", "hardware_done", "testscan1", "testscan2", "testscan_wait",
             "completed", "failed"]:
    png(os.path.join(here, name + ".png"), 400, 260)
# an .ico holding one 32x32 32-bit bitmap image (colour rows bottom-up, then the AND mask)
w = h = 32
bmp = struct.pack("<IiiHHIIiiII", 40, w, h * 2, 1, 32, 0, 0, 0, 0, 0, 0) + bytes((204, 102, 0, 255)) * (w * h) + bytes(4 * h)
open(os.path.join(here, "setupwizard.ico"), "wb").write(
    struct.pack("<HHH", 0, 1, 1) + struct.pack("<BBBBHHII", w, h, 0, 0, 1, 32, len(bmp), 22) + bmp)
