#!/usr/bin/env python3
# Writes the placeholder avatar clips Run, Jump, FallDown, Freefall, Mugshot and Roll as .xnb files
# in the layout AvatarRun.AvatarAnimationReader reads (no pipeline writer exists for them):
# frame count, bone count (71), then per bone a stored-frame count and that many matrices. Every
# bone holds one identity frame, which the reader pads to the clip length: a still pose.
import struct

READER = "AvatarRun.AvatarAnimationReader, AvatarRun"
BONES = 71
CLIPS = {"Run": 30, "Jump": 20, "FallDown": 30, "Freefall": 30, "Mugshot": 10, "Roll": 20}
IDENTITY = struct.pack("<16f", 1, 0, 0, 0, 0, 1, 0, 0, 0, 0, 1, 0, 0, 0, 0, 1)


def varint(a_value):
    out = b""
    while a_value >= 0x80:
        out += bytes([(a_value & 0x7F) | 0x80])
        a_value >>= 7
    return out + bytes([a_value])


def xnb(a_duration):
    name = READER.encode()
    body = varint(1) + varint(len(name)) + name + struct.pack("<i", 0) + varint(0) + varint(1)
    body += struct.pack("<ii", a_duration, BONES)
    body += (struct.pack("<i", 1) + IDENTITY) * BONES
    header = b"XNBd" + bytes([5, 0])
    return header + struct.pack("<I", len(header) + 4 + len(body)) + body


for clip, duration in CLIPS.items():
    with open(clip + ".xnb", "wb") as f:
        f.write(xnb(duration))
