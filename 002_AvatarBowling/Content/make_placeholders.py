#!/usr/bin/env python3
# Writes Avatar Bowling's blank placeholder content (see README): the models (in centimetres, because
# MainShaderModelProcessor scales models by 0.01), the world settings, the curves, the particle
# systems, the avatar clips with their events, and AvatarBowling.mgcb that builds them all.
# Run from anywhere: python3 make_placeholders.py
import math
import os

HERE = os.path.dirname(os.path.abspath(__file__))
CM = 100.0

# Lane layout (metres): the lane runs along -Z, its top at y = 0, centred on x = -1.35 (the middle of the
# avatar's strafing range, BaseGame MIN/MAX_AVATAR_X_POS); the head pin stands at z = -13, the lane ends
# at z = -14 (BaseGame END_OF_TRACK_POS) and the pit behind it is 0.6 m deep.
LANE_X = -1.35
HEAD_PIN_Z = -13.0
THROW_SPOT_Z = 1.5

def write(path, text):
    full = os.path.join(HERE, path)
    os.makedirs(os.path.dirname(full), exist_ok=True)
    with open(full, "w") as f:
        f.write(text)

def obj(vertices, triangles):
    """One mesh; every triangle corner has its own texture index (the importer needs that)."""
    lines = ["mtllib blank.mtl"]
    lines += ["v %.4f %.4f %.4f" % (x * CM, y * CM, z * CM) for (x, y, z) in vertices]
    lines += ["vt 0 0", "vt 1 0", "vt 1 1", "vn 0 1 0", "usemtl blank"]
    lines += ["f %d/1/1 %d/2/1 %d/3/1" % (a + 1, b + 1, c + 1) for (a, b, c) in triangles]
    return "\n".join(lines) + "\n"

def box(x0, x1, y0, y1, z0, z1):
    v = [(x, y, z) for x in (x0, x1) for y in (y0, y1) for z in (z0, z1)]
    # index = 4*ix + 2*iy + iz
    quads = [(0, 1, 3, 2), (4, 6, 7, 5), (0, 4, 5, 1), (2, 3, 7, 6), (0, 2, 6, 4), (1, 5, 7, 3)]
    t = []
    for a, b, c, d in quads:
        t += [(a, b, c), (a, c, d)]
    return obj(v, t)

def lathe(profile, segments=16):
    """A solid of revolution around Y from (radius, y) pairs, closed at both ends."""
    v = []
    for r, y in profile:
        for s in range(segments):
            a = 2 * math.pi * s / segments
            v.append((r * math.cos(a), y, r * math.sin(a)))
    t = []
    rings = len(profile)
    for i in range(rings - 1):
        for s in range(segments):
            a = i * segments + s
            b = i * segments + (s + 1) % segments
            c = a + segments
            d = b + segments
            t += [(a, c, d), (a, d, b)]
    bottom = len(v); v.append((0, profile[0][1], 0))
    top = len(v); v.append((0, profile[-1][1], 0))
    for s in range(segments):
        t.append((bottom, (s + 1) % segments, s))
        o = (rings - 1) * segments
        t.append((top, o + s, o + (s + 1) % segments))
    return obj(v, t)

def sphere(radius, rings=8, segments=16):
    profile = [(radius * math.sin(math.pi * i / rings), radius - radius * math.cos(math.pi * i / rings) - radius)
               for i in range(1, rings)]
    return lathe(profile, segments)

# ---------------------------------------------------------------- models
MODELS = {}
# A pin about 0.38 m high and 0.12 m across at its widest, so pins 0.15 m apart (BaseGame PIN_INTERVAL)
# do not overlap; its origin is at its foot. Eight-sided: the foot's corners are 2.3 cm apart, so Jitter2 (which
# merges contact points closer than 2 cm) keeps two of them on the floor and a pin leaning on a wall comes to rest.
MODELS["quille"] = lathe([(0.03, 0.0), (0.05, 0.05), (0.06, 0.12), (0.045, 0.20), (0.025, 0.26),
                          (0.03, 0.32), (0.025, 0.37), (0.01, 0.38)], 8)
# Balls: 0.108 m radius, origin at the centre.
for i in range(1, 7):
    MODELS["boule_%02d" % i] = sphere(0.108)
# The five collision parts of the room (EvBowlingRoom): lane, pit floor, side walls, back wall, each 1 m thick
# so that a knocked pin cannot pass through one in a physics step; the lane reaches below the pit floor's top,
# so nothing slides under it from the pit.
MODELS["col_test_piste"] = box(LANE_X - 0.95, LANE_X + 0.95, -1.0, 0.0, -14.0, 4.0)
MODELS["col_test_gauche"] = box(LANE_X - 1.95, LANE_X - 0.95, -1.6, 0.6, -16.2, 4.0)
MODELS["col_test_droite"] = box(LANE_X + 0.95, LANE_X + 1.95, -1.6, 0.6, -16.2, 4.0)
MODELS["col_test_dessous"] = box(LANE_X - 0.95, LANE_X + 0.95, -1.6, -0.6, -16.2, -14.0)
MODELS["col_test_fond"] = box(LANE_X - 1.95, LANE_X + 1.95, -1.6, 1.2, -17.2, -16.2)
for name, text in MODELS.items():
    write("Models/%s.obj" % name, text)
write("Models/blank.mtl", "# placeholder material: the blank texture\nnewmtl blank\nKd 1 1 1\nmap_Kd ../blank.png\n")

# ---------------------------------------------------------------- world
def block(kind, entity, x, y, z):
    return ("      <Item>\n        <TYPE>%s</TYPE>\n        <ENTITY_ID>%s</ENTITY_ID>\n"
            "        <WORLD_MATRIX>1 0 0 0 0 1 0 0 0 0 1 0 %g %g %g 1</WORLD_MATRIX>\n"
            "        <HIDDEN>true</HIDDEN>\n      </Item>\n") % (kind, entity, x, y, z)

blocks = block("PILES", "NONE", LANE_X, 0, HEAD_PIN_Z)
blocks += block("AVATARS_POSITION", "NONE", LANE_X, 0, THROW_SPOT_Z)
for i in range(4):
    # Waiting players stand beside the lane start; the podium is beside them.
    blocks += block("AVATARS_POSITION", "PLAYER_%s" % ["ONE", "TWO", "THREE", "FOUR"][i], LANE_X + 1.8 + 0.8 * i, 0, 3.0)
    blocks += block("STADIUM_PODIUM", "PLAYER_%s" % ["ONE", "TWO", "THREE", "FOUR"][i], LANE_X - 0.8 + 0.8 * i, 0.5 if i == 0 else 0, -2.0)
write("Settings/Bowling.xml", """<?xml version="1.0" encoding="utf-8"?>
<!-- Placeholder bowling world: hidden starting blocks only (the lane is the col_test_* models). -->
<XnaContent xmlns:Ev="EvSharedStruct">
  <Asset Type="Ev:EvGraphicWorldSettings">
    <DIRECTIONAL_COLOR>0.8 0.75 0.65</DIRECTIONAL_COLOR>
    <DIRECTIONAL_DIRECTION>0 -0.707 -0.707</DIRECTIONAL_DIRECTION>
    <SKY_COLOR>0.35 0.3 0.25 0</SKY_COLOR>
    <GROUND_COLOR>0.1 0.15 0.25 0</GROUND_COLOR>
    <HEMI_DIRECTION>0 -1 0</HEMI_DIRECTION>
    <LIGHT_POSITION>0 10 0</LIGHT_POSITION>
    <SKY_BOX_NAME></SKY_BOX_NAME>
    <ASTEROIDS_LIST />
    <BACKGROUND_OBJECTS_LIST />
    <PLANETS_LIST />
    <AI_SHIP_LIST />
    <STARTING_BLOCK_OBJECTS_LIST>
%s    </STARTING_BLOCK_OBJECTS_LIST>
  </Asset>
</XnaContent>
""" % blocks)

# ---------------------------------------------------------------- curves (MonoGame Curve XML)
def curve(keys):
    text = " ".join("%g %g 0 0 Smooth" % k for k in keys)
    return ("""<?xml version="1.0" encoding="utf-8"?>
<XnaContent xmlns:Framework="Microsoft.Xna.Framework">
  <Asset Type="Framework:Curve">
    <PreLoop>Constant</PreLoop>
    <PostLoop>Constant</PostLoop>
    <Keys>%s</Keys>
  </Asset>
</XnaContent>
""" % text)
write("ElasticCurve.xml", curve([(0, 0), (0.6, 1.15), (0.8, 0.95), (1, 1)]))
write("BackCurve.xml", curve([(0, 0), (0.3, -0.1), (1, 1)]))

# ---------------------------------------------------------------- particle systems
def particles(looping, period, duration):
    # TEXTURE_NAME is taken relative to Textures\particles by EvParticlesProcessor: "../blank" is this folder's blank.png.
    return """<?xml version="1.0" encoding="utf-8"?>
<XnaContent>
  <Asset Type="EvPipeline.EvParticlesSettingsContent">
    <TEXTURE_NAME>../blank</TEXTURE_NAME>
    <MAX_PARTICLES>50</MAX_PARTICLES>
    <LIFE_TIME>1</LIFE_TIME>
    <LIFE_TIME_RANDOMNESS>0.1</LIFE_TIME_RANDOMNESS>
    <KEY_1_TIME>0.3</KEY_1_TIME>
    <KEY_2_TIME>0.7</KEY_2_TIME>
    <EMITTER_VELOCITY_FACTOR>0</EMITTER_VELOCITY_FACTOR>
    <MIN_YAW>0</MIN_YAW>
    <MAX_YAW>360</MAX_YAW>
    <MIN_PITCH>0</MIN_PITCH>
    <MAX_PITCH>360</MAX_PITCH>
    <DISTANCE_FROM_EMITER_CENTER>0</DISTANCE_FROM_EMITER_CENTER>
    <MIN_SPEED>0.2</MIN_SPEED>
    <MAX_SPEED>0.5</MAX_SPEED>
    <ACCELERATION>0 0 0</ACCELERATION>
    <START_COLOR>1 1 1 1</START_COLOR>
    <KEY_ONE_COLOR>1 1 1 0.8</KEY_ONE_COLOR>
    <KEY_TWO_COLOR>1 1 1 0.4</KEY_TWO_COLOR>
    <END_COLOR>1 1 1 0</END_COLOR>
    <END_VELOCITY_FACTOR>0.5</END_VELOCITY_FACTOR>
    <MIN_START_SIZE>0.05</MIN_START_SIZE>
    <MAX_START_SIZE>0.1</MAX_START_SIZE>
    <MIN_END_SIZE>0.1</MIN_END_SIZE>
    <MAX_END_SIZE>0.2</MAX_END_SIZE>
    <MIN_ROTATE_SPEED>0</MIN_ROTATE_SPEED>
    <MAX_ROTATE_SPEED>0</MAX_ROTATE_SPEED>
    <SOURCE_BLEND>SourceAlpha</SOURCE_BLEND>
    <DESTINATION_BLEND>InverseSourceAlpha</DESTINATION_BLEND>
    <PARTICLE_PERIOD>%g</PARTICLE_PERIOD>
    <EMMISION_DURATION>%g</EMMISION_DURATION>
    <EMMITER_LIFE_TIME>%g</EMMITER_LIFE_TIME>
    <LOOPING_EMMITER>%s</LOOPING_EMMITER>
  </Asset>
</XnaContent>
""" % (period, duration, duration, "true" if looping else "false")
write("particles/ball_trail.xml", particles(True, 0.05, 1))
write("particles/bowl_pin_impact.xml", particles(False, 0.05, 0.3))

# ---------------------------------------------------------------- avatar clips (BaseGame.ANIMATIONS_NAME)
ANIMATIONS = {"idle_cool": 2, "idle_throw1": 2, "idle_throw2": 2, "straff_g": 1, "straff_d": 1, "throw": 1.5,
              "strike": 1.5, "spare": 1.5, "simple": 1, "loser": 1, "siege_idle": 2}
for name, length in ANIMATIONS.items():
    # One identity key on the root: the avatar keeps its rest pose for the clip's length.
    write("Animations/%s.xml" % name, """<?xml version="1.0" encoding="utf-8"?>
<XnaContent xmlns:Ev="EvSharedStruct">
  <Asset Type="Ev:EvCustomAvatarAnimationData">
    <Name>%s</Name>
    <Length>PT%gS</Length>
    <Keyframes>
      <Item>
        <Bone>0</Bone>
        <Time>PT0S</Time>
        <Transform>1 0 0 0 0 1 0 0 0 0 1 0 0 0 0 1</Transform>
      </Item>
    </Keyframes>
  </Asset>
</XnaContent>
""" % (name, length))
    # The four events (end, strike start, strike end, throw) all at the clip's end.
    write("Animations/Events/%s_events.xml" % name, """<?xml version="1.0" encoding="utf-8"?>
<XnaContent xmlns:Ev="EvSharedStruct">
  <Asset Type="Ev:EvAnimationEventData">
    <EventTime>%g %g %g %g</EventTime>
  </Asset>
</XnaContent>
""" % ((length,) * 4))

# ---------------------------------------------------------------- the content project
TEXTURES = ["BGmainMenu", "sousmenu", "menuCursor", "BGhighScores", "BGplayerSelect", "BGloading",
            "radar_base", "UI_points", "blackBG"] + ["quille_%02d" % i for i in range(1, 11)] + \
           ["flags/flag_" + c for c in "USA ENG CAN FRA GER ITA JAP SIN SPA SWE".split()]
out = ["# Avatar Bowling content: blank placeholders, written by make_placeholders.py (see README).",
       "/outputDir:bin/$(Platform)", "/intermediateDir:obj/$(Platform)", "/platform:DesktopGL",
       "/profile:Reach", "/compress:False", "",
       "# Content-pipeline extensions, built before the content by AvatarBowling.csproj (which hands mgcb /config).",
       "/reference:../../008_EvPipeline/bin/$(Configuration)/net10.0/EvSharedStruct.dll",
       "/reference:../../008_EvPipeline/bin/$(Configuration)/net10.0/EvPipeline.dll",
       "/reference:../../stubs/Henge3D/Pipeline/bin/$(Configuration)/net10.0/Henge3D.Pipeline.dll", ""]
for t in TEXTURES:
    out += ["/importer:TextureImporter", "/processor:TextureProcessor", "/build:blank.png;Textures/2D/%s" % t, ""]
# Bodies: the ball and the pin are dynamic, the five room parts are collision-only.
PHYSICS = {"boule_01": ["DefaultShape=Sphere", "DefaultDensity=1300"],
           "quille": ["DefaultShape=Polyhedron", "DefaultDensity=800"]}
for part in ["piste", "gauche", "droite", "dessous", "fond"]:
    PHYSICS["col_test_" + part] = ["DefaultShape=Polyhedron", "Visible=False"]
for name in sorted(MODELS):
    out += ["/importer:OpenAssetImporter"]
    if name in PHYSICS:
        out += ["/processor:RigidBodyModelProcessor", "/processorParam:ModelProcessorName=MainShaderModelProcessor"]
        out += ["/processorParam:" + p for p in PHYSICS[name]]
    else:
        out += ["/processor:MainShaderModelProcessor"]
    out += ["/build:Models/%s.obj" % name, ""]
for xml in ["Settings/Bowling", "ElasticCurve", "BackCurve"] + \
           ["Animations/%s" % n for n in ANIMATIONS] + ["Animations/Events/%s_events" % n for n in ANIMATIONS]:
    out += ["/importer:XmlImporter", "/processor:PassThroughProcessor", "/build:%s.xml" % xml, ""]
for p in ["ball_trail", "bowl_pin_impact"]:
    out += ["/importer:XmlImporter", "/processor:EvParticlesProcessor", "/build:particles/%s.xml" % p, ""]
write("AvatarBowling.mgcb", "\n".join(out))
