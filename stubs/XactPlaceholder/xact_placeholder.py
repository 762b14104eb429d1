#!/usr/bin/env python3
# Stand-in for the XACT authoring tool (Windows only): writes placeholder XACT files that MonoGame's
# AudioEngine, SoundBank and WaveBank load: a global settings file (.xgs) with the audio categories
# and the cue variables Apply3D reads, a sound bank (.xsb) with one simple cue per name, an
# in-memory wave bank (.xwb) with one short silent 16-bit PCM wave per cue, and, when asked, a
# streamed wave bank (.xwb, sector-aligned) holding the waves of the Music category's cues.
# Every cue plays from the in-memory bank: MonoGame DesktopGL cannot play from a streamed bank
# (its WaveBank.PlatformCreateStream throws NotImplementedException), so the streamed bank only
# has to load. Layouts follow the readers of MonoGame 3.8 (Audio/Xact/AudioEngine.cs,
# AudioCategory.cs, SoundBank.cs, XactSound.cs, WaveBank.cs).
#
# Usage: xact_placeholder.py OUT_DIR SETTINGS SOUND_BANK WAVE_BANK STREAMED_WAVE_BANK CUE...
#   names are file base names without extension (also the bank names inside the files);
#   STREAMED_WAVE_BANK may be "" for none; a CUE is "name" or "name|Category" (default Default).
import os
import struct
import sys

RATE = 22050
SAMPLES = RATE // 4                # a quarter second of silence
VOLUME_0DB = 0xB4                  # XACT's volume byte for 0 dB
BASE_CATEGORIES = ["Global", "Default", "Music"]


def write(a_path, a_data):
    os.makedirs(os.path.dirname(a_path), exist_ok=True)
    with open(a_path, "wb") as f:
        f.write(a_data)


def settings(a_categories):
    """The .xgs: categories, then the cue-instance variables Cue.Apply3D sets."""
    variables = [("Distance", 0x0D, 0.0, 0.0, 3.4e38), ("OrientationAngle", 0x0D, 0.0, 0.0, 180.0)]
    header_size = 77
    cats_offset = header_size
    vars_offset = cats_offset + 10 * len(a_categories)
    cat_names = b"".join(n.encode() + b"\0" for n in a_categories)
    var_names = b"".join(v[0].encode() + b"\0" for v in variables)
    cat_names_offset = vars_offset + 13 * len(variables)
    var_names_offset = cat_names_offset + len(cat_names)
    out = b"XGSF" + struct.pack("<HHHIIB", 46, 42, 0, 0, 0, 1)
    out += struct.pack("<HHHHHHH", len(a_categories), len(variables), 0, 0, 0, 0, 0)
    out += struct.pack("<11I", cats_offset, vars_offset, 0, 0, 0, 0,
                       cat_names_offset, var_names_offset, 0, 0, 0)
    for i, name in enumerate(a_categories):
        # no instance limit, no fades, parent, 0 dB, public (Music: background music too)
        visibility = 0x03 if name == "Music" else 0x02
        out += struct.pack("<BHHBHBB", 0xFF, 0, 0, 0, 0xFFFF if i == 0 else 0, VOLUME_0DB, visibility)
    for name, flags, init, low, high in variables:
        out += struct.pack("<Bfff", flags, init, low, high)
    return out + cat_names + var_names


def sound_bank(a_wave_bank, a_cues, a_categories):
    """The .xsb: one simple cue per name, each a simple sound on its own track of the wave bank."""
    header_size = 74
    bank_names_offset = header_size
    names = b"".join(c.encode() + b"\0" for c, _ in a_cues)
    names_offset = bank_names_offset + 64
    cues_offset = names_offset + len(names)
    sounds_offset = cues_offset + 5 * len(a_cues)
    out = b"SDBK" + struct.pack("<HHHIIB", 46, 43, 0, 0, 0, 1)
    out += struct.pack("<HHHHBHHH", len(a_cues), 0, 0, len(a_cues), 1, len(a_cues), len(names), 0)
    out += struct.pack("<10I", cues_offset, 0, names_offset, 0, 0, 0, bank_names_offset, 0, 0, sounds_offset)
    out += a_wave_bank.encode().ljust(64, b"\0") + names
    for i in range(len(a_cues)):
        out += struct.pack("<BI", 0, sounds_offset + 12 * i)
    for i, (_, category) in enumerate(a_cues):
        # simple sound: flags, category, volume, pitch, priority, filter, track, wave bank 0
        out += struct.pack("<BHBhBHHB", 0, a_categories.index(category), VOLUME_0DB, 0, 0, 0, i, 0)
    return out


def wave_bank(a_name, a_count, a_streamed):
    """The .xwb (version 46): a_count entries sharing one silent wave."""
    alignment = 2048 if a_streamed else 4
    data_len = SAMPLES * 2
    meta_offset = 52 + 96
    play_offset = -(-(meta_offset + 24 * a_count) // alignment) * alignment
    out = b"WBND" + struct.pack("<II", 46, 44)
    out += struct.pack("<10I", 52, 96, meta_offset, 24 * a_count, 0, 0, 0, 0, play_offset, data_len)
    out += struct.pack("<II", 1 if a_streamed else 0, a_count) + a_name.encode().ljust(64, b"\0")
    out += struct.pack("<IIIIQ", 24, 0, alignment, 0, 0)
    # PCM, 1 channel, RATE Hz, block align 2, 16 bits
    wave_format = 0 | (1 << 2) | (RATE << 5) | (2 << 23) | (1 << 31)
    for _ in range(a_count):
        out += struct.pack("<6I", SAMPLES << 4, wave_format, 0, data_len, 0, 0)
    return out.ljust(play_offset, b"\0") + bytes(data_len)


def main(a_args):
    out_dir, settings_name, sound_name, wave_name, stream_name = a_args[:5]
    cues = []
    for arg in a_args[5:]:
        name, _, category = arg.partition("|")
        if name:
            cues.append((name, category or "Default"))
    categories = BASE_CATEGORIES + sorted({c for _, c in cues} - set(BASE_CATEGORIES))
    write(os.path.join(out_dir, settings_name + ".xgs"), settings(categories))
    write(os.path.join(out_dir, sound_name + ".xsb"), sound_bank(wave_name, cues, categories))
    write(os.path.join(out_dir, wave_name + ".xwb"), wave_bank(wave_name, len(cues), False))
    if stream_name:
        music = [c for c in cues if c[1] == "Music"] or cues
        write(os.path.join(out_dir, stream_name + ".xwb"), wave_bank(stream_name, len(music), True))


if __name__ == "__main__":
    main(sys.argv[1:])
