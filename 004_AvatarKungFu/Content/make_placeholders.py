#!/usr/bin/env python3
# Writes Avatar Kung Fu's blank placeholder content (see README): the weapon and hazard models (in centimetres,
# because MainShaderModelProcessor scales models by 0.01), the NPC avatar descriptions, the particle systems, the
# spawn waves of levels 0-14, the avatar clips of BaseGame.ANIMATIONS_NAME with their events, and AvatarKungFu.mgcb
# that builds them all. The program's build runs it before the content build (AvatarKungFu.csproj); by hand:
# python3 make_placeholders.py
import math
import os
import random

HERE = os.path.dirname(os.path.abspath(__file__))
CM = 100.0
# The particles' and models' texture (EvParticlesProcessor takes it from Textures/particles); the 2D textures are
# the engine's blank PNG.
BLANK = "Textures/particles/blank.png"
ENGINE_BLANK = "../../007_Calvovio/Content/blank.png"


def write(path, text):
    full = os.path.join(HERE, path)
    # An unchanged file keeps its time, so the content build does not rebuild it.
    if os.path.exists(full) and open(full).read() == text:
        return
    os.makedirs(os.path.dirname(full), exist_ok=True)
    with open(full, "w") as f:
        f.write(text)


# ---------------------------------------------------------------- models
def box(x0, x1, y0, y1, z0, z1):
    """A box; every triangle corner has its own texture index (the importer needs that)."""
    v = [(x, y, z) for x in (x0, x1) for y in (y0, y1) for z in (z0, z1)]
    quads = [(0, 1, 3, 2), (4, 6, 7, 5), (0, 4, 5, 1), (2, 3, 7, 6), (0, 2, 6, 4), (1, 5, 7, 3)]
    lines = ["mtllib blank.mtl"]
    lines += ["v %.4f %.4f %.4f" % (x * CM, y * CM, z * CM) for (x, y, z) in v]
    lines += ["vt 0 0", "vt 1 0", "vt 1 1", "vn 0 1 0", "usemtl blank"]
    for a, b, c, d in quads:
        lines += ["f %d/1/1 %d/2/1 %d/3/1" % (a + 1, b + 1, c + 1), "f %d/1/1 %d/2/1 %d/3/1" % (a + 1, c + 1, d + 1)]
    return "\n".join(lines) + "\n"


# Sizes in metres: hand-held weapons along Y from the hand, the saw a disc-like slab, the pipe a post.
MODELS = {
    "knife": box(-0.01, 0.01, -0.02, 0.2, -0.02, 0.02),
    "boomerang": box(-0.15, 0.15, -0.01, 0.01, -0.04, 0.04),
    "bate": box(-0.03, 0.03, -0.05, 0.8, -0.03, 0.03),
    "mannette": box(-0.05, 0.05, -0.02, 0.3, -0.02, 0.02),
    "plane": box(-0.08, 0.08, -0.01, 0.01, -0.1, 0.1),
    "scie": box(-0.02, 0.02, 0.0, 0.6, -0.3, 0.3),
    "pipe_standart": box(-0.1, 0.1, 0.0, 0.2, -0.1, 0.1),
}
for name, text in MODELS.items():
    write("Models/%s.obj" % name, text)
write("Models/blank.mtl", "# placeholder material: the blank texture\nnewmtl blank\nKd 1 1 1\nmap_Kd ../%s\n" % BLANK)

# ---------------------------------------------------------------- avatar descriptions (byte[] read by AvatarDescription)
AVATARS = ["BasicGuy_%d" % i for i in range(5)] + ["girl_0%d" % i for i in range(4)] + \
          ["KnifeThrower_0%d" % i for i in range(3)] + ["BatGuy", "Boomerang", "BlackGuy", "NirdGuy"]
rng = random.Random(4)
for name in AVATARS:
    data = [rng.randrange(256) for _ in range(1021)]
    data[0] = 1 if name.startswith("girl") else 0
    write("Avatars/%s.xml" % name, """<?xml version="1.0" encoding="utf-8"?>
<XnaContent>
  <Asset Type="byte[]">%s</Asset>
</XnaContent>
""" % " ".join("%d" % b for b in data))

# ---------------------------------------------------------------- particle systems
PARTICLES = {"hit_hero": False, "trail_blow": True, "hit_impact": False, "hit_guarde": False, "sparks_saw": True,
             "vapeur_repos": True, "vapeur_prepa": True, "vapeur_explosion": True}
for name, looping in PARTICLES.items():
    write("particles/%s.xml" % name, """<?xml version="1.0" encoding="utf-8"?>
<XnaContent>
  <Asset Type="EvPipeline.EvParticlesSettingsContent">
    <TEXTURE_NAME>blank</TEXTURE_NAME>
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
    <MIN_SPEED>0.5</MIN_SPEED>
    <MAX_SPEED>1</MAX_SPEED>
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
    <PARTICLE_PERIOD>0.05</PARTICLE_PERIOD>
    <EMMISION_DURATION>0.3</EMMISION_DURATION>
    <EMMITER_LIFE_TIME>0.3</EMMITER_LIFE_TIME>
    <LOOPING_EMMITER>%s</LOOPING_EMMITER>
  </Asset>
</XnaContent>
""" % ("true" if looping else "false"))

# ---------------------------------------------------------------- spawn waves (SpwanConfigSettings, levels 0-14)
# TypePercentages are cumulative thresholds by NPCType index (Basic, Basic B, Saw, Pipe, Knife, Bat, Boomerang,
# Bully, Geek, BigBoss); SidePercentages give each type's chance (%) to come from behind. A level is 40 m long;
# three bands by distance walked, spawning faster further in and in later rounds. The boss of level n is the
# (n % 5)th of Bat, Boomerang, Bully, Geek, BigBoss.
BOSSES = ["Bat_NPC", "Boomerang_NPC", "Bully_NPC", "Geek_NPC", "BigBoss_NPC"]


def wave(max_dist, period, types):
    return """      <Item>
        <MaxDist>%g</MaxDist>
        <SpawnPeriod>%g</SpawnPeriod>
        <TypePercentages>%s</TypePercentages>
        <SidePercentages>%s</SidePercentages>
      </Item>
""" % (max_dist, period, " ".join("%g" % t for t in types), " ".join(["30"] * 10))


for level in range(15):
    rnd = level // 5
    if level % 5 < 2:
        types = [60, 90, 95, 100, 100, 100, 100, 100, 100, 100]
    else:
        types = [45, 75, 82, 90, 100, 100, 100, 100, 100, 100]
    waves = wave(12, 3.0 - 0.5 * rnd, types) + wave(24, 2.5 - 0.5 * rnd, types) + wave(1000, 2.0 - 0.5 * rnd, types)
    write("Settings/level_%d.xml" % level, """<?xml version="1.0" encoding="utf-8"?>
<XnaContent xmlns:Ev="EvSharedStruct">
  <Asset Type="Ev:SpwanConfigSettings">
    <m_level_config>
%s    </m_level_config>
    <m_boss_type>%s</m_boss_type>
  </Asset>
</XnaContent>
""" % (waves, BOSSES[level % 5]))

# ---------------------------------------------------------------- avatar clips (BaseGame.ANIMATIONS_NAME, index = id)
NAMES = [
    "npc_idle", "npc_jump_upward", "npc_jump_level_off", "npc_jump_kick", "npc_run",
    "unused_05", "unused_06", "unused_07", "unused_08", "npc_dead_normal",
    "unused_10", "npc_high_kick", "npc_crouch_punch", "npc_crouch_kick", "knife_throw_high",
    "knife_throw_low", "npc_hit_crouched", "npc_dead_nearby", "npc_dead_fly", "npc_high_punch",
    "npc_hit_up", "npc_hit_down", "npc_hit_back", "bat_swing_high", "bat_swing_low",
    "bat_guard", "bat_idle", "knife_idle", "npc_dead_front", "npc_dead_back",
    "boomerang_throw_high", "boomerang_throw_low", "boomerang_catch_high", "boomerang_catch_low", "geek_cast",
    "boomerang_wait", "npc_taunt", "npc_guard", "unused_38", "unused_39",
    "hero_idle", "hero_walk", "hero_crouch", "hero_punch", "hero_kick",
    "hero_crouched_punch", "hero_crouched_kick", "hero_jump_upward", "hero_jump_level_off", "hero_jump_punch",
    "hero_jump_kick", "hero_hit_up", "hero_hit_down", "hero_hit_crouched", "hero_ko",
    "hero_ko_high_punch", "hero_ko_high_kick", "hero_ko_crouch_punch", "hero_ko_crouch_kick",
]
ATTACKS = {"npc_jump_kick", "npc_high_kick", "npc_crouch_punch", "npc_crouch_kick", "knife_throw_high",
           "knife_throw_low", "npc_high_punch", "bat_swing_high", "bat_swing_low", "boomerang_throw_high",
           "boomerang_throw_low", "geek_cast", "hero_punch", "hero_kick", "hero_crouched_punch", "hero_crouched_kick",
           "hero_jump_punch", "hero_jump_kick"}
# Both shoulders and both hips: their limbs swing from 45 degrees to straight ahead (the avatar's facing, local -Z).
LIMBS = {20, 22, 2, 3}
# The rules read bones (collision spheres; blows from a bone at one event to the same bone at another) of the
# stand-in skeleton (stubs/Xbox360/Avatar.cs). A key is a bone's transform before its bind-pose offset: a turned
# shoulder or hip swings its arm or leg, a moved lower back (bone 1) moves the body, as Avatar Hurdle's hurdle_jump
# lifts it. A crouch lowers the body under a high bat swing; a jump raises the ankles over a low one.
CROUCH, JUMP = -0.4, 0.7
# The hero's blows reach out with the hand or foot that hits (HERO_*_BONE in Hero.cs): its shoulder or hip (x, height
# in JOINTS) turns the limb from 45 degrees towards the point given, the body stepping in LUNGE, so that they reach
# the bat, which keeps 1.18-1.3 m away (NPCBat.cs).
LUNGE = -0.75
JOINTS = {20: (0.17, 1.2), 22: (-0.17, 1.2), 2: (0.09, 0.75), 3: (-0.09, 0.75)}
HERO_BLOWS = {"hero_punch": (20, (0, 1.05, -1.25)), "hero_kick": (2, (0, 0.75, -1.5)),
              "hero_crouched_punch": (22, (0, 0.75, -1.25)), "hero_crouched_kick": (3, (0, 0.3, -1.5)),
              "hero_jump_punch": (20, (0, 1.46, -1.25)), "hero_jump_kick": (2, (0, 1.05, -1.4))}
# The bat's swings (the club in the right hand, along the hand bone's +Z: NPCBat.cs): the arm drawn back from the
# start, the club held level from 0.5 s to 1 s, over the strike (events at 0.75 s and 0.9 s), then at rest: high at
# head height, or low at knee height from a crouch. Lower back, hand drawn back, hand and club at the strike.
BAT_SWINGS = {"bat_swing_high": ((0, 0, -0.15), (-0.25, 1.7, 0.25), (-0.1, 1.6, -0.55), (0.08, 0, -1)),
              "bat_swing_low": ((0, -0.4, -0.15), (-0.3, 0.45, 0.3), (-0.1, 0.4, -0.45), (0.08, 0, -1))}


def length_of(name):
    if name in BAT_SWINGS:
        return 1.8
    if name in ATTACKS:
        return 0.6
    if "hit" in name or "jump" in name:
        return 0.5
    if "dead" in name or "_ko" in name or "taunt" in name or "catch" in name:
        return 1.0
    return 1.0


def unit(v):
    n = math.sqrt(sum(x * x for x in v))
    return [x / n for x in v]


def turn(a, b):
    """The rotation (rows, as XNA's Matrix) that turns direction a to direction b."""
    a, b = unit(a), unit(b)
    x, y, z = a[1] * b[2] - a[2] * b[1], a[2] * b[0] - a[0] * b[2], a[0] * b[1] - a[1] * b[0]
    c = sum(a[i] * b[i] for i in range(3))
    k = 1 / (1 + c)
    return [[c + k * x * x, k * x * y + z, k * x * z - y], [k * x * y - z, c + k * y * y, k * y * z + x],
            [k * x * z + y, k * y * z - x, c + k * z * z]]


def rotation_x(angle):
    c, s = math.cos(angle), math.sin(angle)
    return [[1, 0, 0], [0, c, s], [0, -s, c]]


def matrix(rows=((1, 0, 0), (0, 1, 0), (0, 0, 1)), move=(0, 0, 0)):
    return " ".join("%g" % v for v in list(rows[0]) + [0] + list(rows[1]) + [0] + list(rows[2]) + [0] + list(move) + [1])


def reach(joint, body, target):
    """The rotation of a shoulder or hip that points its limb from where the body puts it towards target."""
    x, height = JOINTS[joint]
    return turn((0, -1, 0), (target[0] - x - body[0], target[1] - height - body[1], target[2] - body[2]))


def frame(time, body, limbs):
    """Keys of every bone at time: the lower back moved by body, the bones of limbs turned, the others at rest."""
    items = []
    for bone in range(71):
        transform = matrix(limbs[bone]) if bone in limbs else matrix(move=body) if bone == 1 else matrix()
        items.append("      <Item><Bone>%d</Bone><Time>PT%gS</Time><Transform>%s</Transform></Item>" % (bone, time, transform))
    return "\n".join(items) + "\n"


for name in NAMES:
    length = length_of(name)
    body = (0, CROUCH if "crouch" in name else JUMP if "jump" in name else 0, 0)
    if name in BAT_SWINGS:
        body, back, hand, club = BAT_SWINGS[name]
        arm = reach(22, body, hand)
        # The hand bone turned so that the club (its +Z) points along club, whatever way the arm points.
        keys = frame(0, body, {22: reach(22, body, back)}) + \
            frame(0.5, body, {22: arm, 49: turn((0, 0, 1), [sum(club[i] * row[i] for i in range(3)) for row in arm])}) + \
            frame(1, (0, 0, 0), {})
        events = (length, 0.75, 0.9, 0.9)
    elif name in HERO_BLOWS:
        joint, target = HERO_BLOWS[name]
        lunge = (0, body[1], LUNGE)
        keys = frame(0, body, {joint: rotation_x(math.pi / 4)}) + frame(0.2, lunge, {joint: reach(joint, lunge, target)})
        events = (length, 0.1, 0.3, 0.3)
    elif name in ATTACKS:
        # Keys: 45 degrees from the start, straight ahead from 0.2 s; strike from 0.1 s to 0.3 s.
        keys = frame(0, body, dict((bone, rotation_x(math.pi / 4)) for bone in LIMBS)) + \
            frame(0.2, body, dict((bone, rotation_x(math.pi / 2)) for bone in LIMBS))
        events = (length, 0.1, 0.3, 0.3)
    else:
        keys = frame(0, body, {})
        events = (length,) * 4
    write("Animations/%s.xml" % name, """<?xml version="1.0" encoding="utf-8"?>
<XnaContent xmlns:Ev="EvSharedStruct">
  <Asset Type="Ev:EvCustomAvatarAnimationData">
    <Name>%s</Name>
    <Length>PT%gS</Length>
    <Keyframes>
%s    </Keyframes>
  </Asset>
</XnaContent>
""" % (name, length, keys))
    # Events: end, strike start, strike end, throw (seconds).
    write("Animations/Events/%s_events.xml" % name, """<?xml version="1.0" encoding="utf-8"?>
<XnaContent xmlns:Ev="EvSharedStruct">
  <Asset Type="Ev:EvAnimationEventData">
    <EventTime>%g %g %g %g</EventTime>
  </Asset>
</XnaContent>
""" % events)

# ---------------------------------------------------------------- the content project
TEXTURES = ["BGmainMenu", "sousmenu", "menuCursor", "BGplayerSelect", "BGhighScores", "BGpubScreen",
            # The code asks for both Hud/ and HUD/ (Linux file names are case-sensitive); HUD\barreson is
            # found as HUD/barreson once the engine has turned the separator.
            "HUD/barreson", "HUD/boss0", "HUD/boss1", "HUD/boss2", "HUD/boss3", "HUD/boss4",
            "Hud/NPC_life_bar", "Hud/NPC_life_bar_font", "Hud/Hero_life_bar", "Hud/Hero_life_bar_fond", "Hud/life_icon"]
out = ["# Avatar Kung Fu content: blank placeholders, written by make_placeholders.py (see README).",
       "/outputDir:bin/$(Platform)", "/intermediateDir:obj/$(Platform)", "/platform:DesktopGL", "/config:",
       "/profile:Reach", "/compress:False", "",
       "# Content-pipeline extension (built before the content by AvatarKungFu.csproj).",
       "/reference:../../008_EvPipeline/bin/Debug/net10.0/EvPipeline.dll", ""]
for t in TEXTURES:
    out += ["/importer:TextureImporter", "/processor:TextureProcessor", "/build:%s;Textures/2D/%s" % (ENGINE_BLANK, t), ""]
for name in sorted(MODELS):
    out += ["/importer:OpenAssetImporter", "/processor:MainShaderModelProcessor", "/build:Models/%s.obj" % name, ""]
for xml in ["Avatars/%s" % n for n in AVATARS] + ["Settings/level_%d" % i for i in range(15)] + \
           ["Animations/%s" % n for n in NAMES] + ["Animations/Events/%s_events" % n for n in NAMES]:
    out += ["/importer:XmlImporter", "/processor:PassThroughProcessor", "/build:%s.xml" % xml, ""]
for p in PARTICLES:
    out += ["/importer:XmlImporter", "/processor:EvParticlesProcessor", "/build:particles/%s.xml" % p, ""]
write("AvatarKungFu.mgcb", "\n".join(out))
