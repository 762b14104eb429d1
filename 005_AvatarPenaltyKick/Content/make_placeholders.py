#!/usr/bin/env python3
"""Writes the placeholder content of Avatar Penalty Kick that is easier generated than typed:
the soccer ball mesh (Models/Soccer_ball.obj, a UV sphere of radius 0.11 m, the size the goal test
reads from the model's bounds, written in centimetres because MainShaderModelProcessor scales models
by 0.01) and the 20 avatar animations with their events (Animations/*.xml,
Animations/Events/*_events.xml). Keeper dives move the root bone (bone 0) in the avatar's own frame,
so the keeper's physics box follows the dive. The build runs it (AvatarPenaltyKick.csproj); the
outputs are not kept in the tree."""
import math, os

HEADER = '<?xml version="1.0" encoding="utf-8"?>\n'

def sphere(path, radius=0.11, rings=8, segments=12):
    lines = ["# placeholder mesh: soccer ball, UV sphere of radius %g m, in centimetres" % radius, "mtllib blank.mtl"]
    verts = []
    for r in range(rings + 1):
        theta = math.pi * r / rings
        for s in range(segments):
            phi = 2 * math.pi * s / segments
            verts.append((radius * math.sin(theta) * math.cos(phi), radius * math.cos(theta), radius * math.sin(theta) * math.sin(phi)))
    for v in verts:
        lines.append("v %.5f %.5f %.5f" % tuple(c * 100 for c in v))
    for v in verts:
        n = math.sqrt(sum(c * c for c in v)) or 1
        lines.append("vn %.5f %.5f %.5f" % tuple(c / n for c in v))
    faces = []
    for r in range(rings):
        for s in range(segments):
            a = r * segments + s + 1
            b = r * segments + (s + 1) % segments + 1
            c = a + segments
            d = b + segments
            faces.append((a, c, d))
            faces.append((a, d, b))
    lines.append("usemtl blank")
    t = 0
    for f in faces:
        # every corner gets its own texture coordinate (the importer needs distinct ones)
        idx = []
        for v in f:
            t += 1
            lines.append("vt %.4f %.4f" % ((t % 7) / 7.0, (t % 5) / 5.0))
            idx.append("%d/%d/%d" % (v, t, v))
        lines.append("f " + " ".join(idx))
    open(path, "w").write("\n".join(lines) + "\n")

def matrix(x, y, z):
    return "1 0 0 0 0 1 0 0 0 0 1 0 %g %g %g 1" % (x, y, z)

# name -> (length in seconds, root-bone end offset in the avatar's frame)
SIDE, LONG_SIDE, UP, LONG_UP = 1.2, 2.0, 0.5, 0.8
ANIMATIONS = {
    "shoot": (1.8, (0, 0, 0)),
    "idle_shoot_1": (1.0, (0, 0, 0)),
    "idle_shoot_2": (1.0, (0, 0, 0)),
    "gardien_idle": (1.0, (0, 0, 0)),
    "gardien_m": (1.0, (0, 0, 0)),
    "gardien_m_h_1": (1.0, (0, UP, 0)),
    "gardien_m_h_2": (1.0, (0, LONG_UP, 0)),
    "gardien_g_1": (1.0, (SIDE, 0, 0)),
    "gardien_g_2": (1.0, (LONG_SIDE, 0, 0)),
    "gardien_d_1": (1.0, (-SIDE, 0, 0)),
    "gardien_d_2": (1.0, (-LONG_SIDE, 0, 0)),
    "gardien_g_h_1": (1.0, (SIDE, UP, 0)),
    "gardien_g_h_2": (1.0, (LONG_SIDE, LONG_UP, 0)),
    "gardien_d_h_1": (1.0, (-SIDE, UP, 0)),
    "gardien_d_h_2": (1.0, (-LONG_SIDE, LONG_UP, 0)),
    "gardien_d_b_1": (1.0, (-SIDE, 0, 0)),
    "gardien_d_b_2": (1.0, (-LONG_SIDE, 0, 0)),
    "gardien_g_b_1": (1.0, (SIDE, 0, 0)),
    "gardien_g_b_2": (1.0, (LONG_SIDE, 0, 0)),
    "gardien_m_b": (1.0, (0, 0, 0)),
}

def animations():
    os.makedirs("Animations/Events", exist_ok=True)
    for name, (length, (x, y, z)) in ANIMATIONS.items():
        keys = []
        for i in range(5):
            f = i / 4.0
            keys.append("      <Item>\n        <Bone>0</Bone>\n        <Time>PT%gS</Time>\n        <Transform>%s</Transform>\n      </Item>"
                        % (length * f, matrix(x * f, y * f, z * f)))
        open("Animations/%s.xml" % name, "w").write(
            HEADER + "<!-- Placeholder avatar animation %s: %g s, the root bone only. -->\n" % (name, length) +
            '<XnaContent xmlns:Ev="EvSharedStruct">\n  <Asset Type="Ev:EvCustomAvatarAnimationData">\n'
            "    <Name>%s</Name>\n    <Length>PT%gS</Length>\n    <Keyframes>\n%s\n    </Keyframes>\n  </Asset>\n</XnaContent>\n"
            % (name, length, "\n".join(keys)))
        open("Animations/Events/%s_events.xml" % name, "w").write(
            HEADER + "<!-- Events of %s: end, start strike, end strike, throw (float.MaxValue = never). -->\n" % name +
            '<XnaContent xmlns:Ev="EvSharedStruct">\n  <Asset Type="Ev:EvAnimationEventData">\n'
            "    <EventTime>%g 3.4028235E+38 3.4028235E+38 3.4028235E+38</EventTime>\n  </Asset>\n</XnaContent>\n" % length)

if __name__ == "__main__":
    os.chdir(os.path.dirname(os.path.abspath(__file__)))
    os.makedirs("Models", exist_ok=True)
    sphere("Models/Soccer_ball.obj")
    open("Models/blank.mtl", "w").write("# placeholder material: the blank texture\nnewmtl blank\nKd 1 1 1\nmap_Kd ../../../007_Calvovio/Content/blank.png\n")
    animations()
