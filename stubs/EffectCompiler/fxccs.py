#!/usr/bin/env python3
"""Stand-in for the Windows D3D shader compiler that MonoGame's effect processor runs under Wine.

MonoGame 3.8.6 compiles an .fx on Linux by calling, for every shader function of every pass,
    wine64 dotnet c:\\fxccs.dll <src> <function> <profile> <flags> <display path> <dst>
and reads <dst> as Direct3D 9 shader bytecode (vs_2_0/ps_2_0/vs_3_0/ps_3_0 token stream). It then
translates that bytecode with MojoShader and takes the effect's parameters from the bytecode's
constant table (CTAB comment). The `wine64` script beside this file hands the call to this program.

This program does not compile HLSL. It reads the (preprocessed) placeholder source, collects its
global uniforms (float, floatN, floatRxC, bool, int, arrays of them) and samplers, and writes
bytecode with:
  - a CTAB listing every uniform (register set float4) and, in pixel shaders, every sampler;
    uniforms that are arrays come first, then the others, each in the order the source declares
    them, so the effect's parameter list keeps that order (textures come after all of them);
  - a flat body. Vertex shader: input position (and texture coordinate 0) through the matrices
    WorldViewProjection, or World, View, Projection (those declared), texture coordinate passed on.
    Pixel shader: the colour, at texture coordinate 0, of the first sampler that the function (or a
    function it calls) names, or plain white.
    Every other uniform register is read once, so MojoShader keeps the registers MonoGame expects.
"""

import re
import struct
import sys

# Register types of the D3D9 token format.
TEMP, INPUT, CONST, TEXTURE, RASTOUT, OUTPUT, COLOROUT, SAMPLER = 0, 1, 2, 3, 4, 6, 8, 10
# Opcodes.
MOV, DP4, DCL, TEXLD, DEF = 0x01, 0x09, 0x1F, 0x42, 0x51
# CTAB classes, types and register sets.
CLASS_SCALAR, CLASS_VECTOR, CLASS_MATRIX_COLUMNS, CLASS_OBJECT = 0, 1, 3, 4
TYPE_BOOL, TYPE_INT, TYPE_FLOAT = 1, 2, 3
SAMPLER_TYPES = {"sampler": 10, "sampler1d": 11, "sampler2d": 12, "sampler3d": 13, "samplercube": 14}
DCL_TEXTURE_TYPES = {10: 2, 11: 2, 12: 2, 13: 4, 14: 3}  # D3DSAMPLER_TEXTURE_TYPE: 2D, cube, volume
REGSET_FLOAT4, REGSET_SAMPLER = 2, 3
MODIFIERS = {"uniform", "extern", "shared", "const", "row_major", "column_major", "volatile", "nointerpolation"}


class Uniform:
    """A global numeric uniform: name, CTAB class and type, rows, columns, array size."""

    def __init__(self, a_name, a_class, a_type, a_rows, a_columns, a_elements):
        self.m_name = a_name
        self.m_cls = a_class
        self.m_type = a_type
        self.m_rows = a_rows
        self.m_columns = a_columns
        self.m_elements = a_elements
        self.m_register = 0

    def register_count(self):
        per_element = self.m_columns if self.m_cls == CLASS_MATRIX_COLUMNS else 1
        return per_element * max(self.m_elements, 1)


class Sampler:
    """A global sampler: name, CTAB sampler type, sampler register."""

    def __init__(self, a_name, a_type, a_register):
        self.m_name = a_name
        self.m_type = a_type
        self.m_register = a_register


def fail(a_message):
    sys.stderr.write("error X3000: " + a_message + "\n")
    sys.exit(1)


def top_level_statements(a_source):
    """Global declarations of the source: function and struct bodies are skipped."""
    source = re.sub(r"/\*.*?\*/", " ", a_source, flags=re.S)
    source = re.sub(r"//[^\n]*", " ", source)
    source = re.sub(r"^\s*#[^\n]*", " ", source, flags=re.M)
    statements, current, i = [], "", 0
    while i < len(source):
        c = source[i]
        if c == "{" and "=" not in current:
            depth, i = 1, i + 1
            while i < len(source) and depth > 0:
                depth += {"{": 1, "}": -1}.get(source[i], 0)
                i += 1
            # A function ends with its body; a struct or cbuffer body is followed by ';'.
            current = "" if "(" in current else "struct "
            continue
        if c == ";":
            statements.append(current.strip())
            current = ""
        else:
            current += c
        i += 1
    return [s for s in statements if s and not s.startswith(("struct", "typedef", "cbuffer"))]


def samplers_used_by(a_function, a_source, a_samplers):
    """The samplers that a_function, or a function it calls, names in its body."""
    bodies = {}
    for match in re.finditer(r"(\w+)\s*\([^;{}]*\)\s*(?::\s*\w+\s*)?\{", a_source):
        depth, end = 1, match.end()
        while end < len(a_source) and depth > 0:
            depth += {"{": 1, "}": -1}.get(a_source[end], 0)
            end += 1
        bodies[match.group(1)] = a_source[match.end():end]
    reached, pending = set(), [a_function]
    while pending:
        name = pending.pop()
        if name in bodies and name not in reached:
            reached.add(name)
            pending += re.findall(r"\w+", bodies[name])
    words = set(re.findall(r"\w+", " ".join(bodies[n] for n in reached)))
    return [s for s in a_samplers if s.m_name in words]


def parse_declarations(a_source):
    """Numeric uniforms and samplers declared at global scope, in source order."""
    uniforms, samplers = [], []
    for statement in top_level_statements(a_source):
        statement = re.sub(r"=\s*sampler_state.*$", "", statement, flags=re.S | re.I)
        words = statement.split()
        while words and words[0].lower() in MODIFIERS:
            words.pop(0)
        if not words or "static" in statement.split():
            continue
        type_name, rest = words[0], " ".join(words[1:])
        for declarator in rest.split(","):
            match = re.match(r"\s*(\w+)\s*(?:\[\s*(\d+)\s*\])?\s*(?::\s*register\s*\(\s*s(\d+)\s*\))?", declarator)
            if not match:
                continue
            name, elements, sampler_register = match.group(1), int(match.group(2) or 0), match.group(3)
            lower = type_name.lower()
            if lower in SAMPLER_TYPES:
                samplers.append(Sampler(name, SAMPLER_TYPES[lower], None if sampler_register is None else int(sampler_register)))
                continue
            lower = {"matrix": "float4x4", "vector": "float4"}.get(lower, lower)
            numeric = re.fullmatch(r"(float|half|double|int|uint|bool)([1-4])?(?:x([1-4]))?", lower)
            if not numeric:
                continue  # textures and anything that is no constant
            base, first, second = numeric.groups()
            value_type = {"bool": TYPE_BOOL, "int": TYPE_INT, "uint": TYPE_INT}.get(base, TYPE_FLOAT)
            if second:
                uniforms.append(Uniform(name, CLASS_MATRIX_COLUMNS, value_type, int(first), int(second), elements))
            elif first and first != "1":
                uniforms.append(Uniform(name, CLASS_VECTOR, value_type, 1, int(first), elements))
            else:
                uniforms.append(Uniform(name, CLASS_SCALAR, value_type, 1, 1, elements))
    # Arrays take the first registers: MonoGame lists array parameters before the others.
    register = 0
    for uniform in [u for u in uniforms if u.m_elements > 1] + [u for u in uniforms if u.m_elements <= 1]:
        uniform.m_register = register
        register += uniform.register_count()
    free = sorted({s.m_register for s in samplers if s.m_register is not None})
    next_free = 0
    for sampler in samplers:
        if sampler.m_register is None:
            while next_free in free:
                next_free += 1
            sampler.m_register = next_free
            free.append(next_free)
    return uniforms, samplers, register


def ctab_comment(a_version, a_target, a_uniforms, a_samplers):
    """The CTAB comment token block (D3DXSHADER_CONSTANTTABLE) for the given constants."""
    entries = [(u.m_name, REGSET_FLOAT4, u.m_register, u.register_count(), u.m_cls, u.m_type, u.m_rows, u.m_columns, max(u.m_elements, 1)) for u in a_uniforms]
    entries += [(s.m_name, REGSET_SAMPLER, s.m_register, 1, CLASS_OBJECT, s.m_type, 1, 1, 1) for s in a_samplers]
    header_size, info_size, type_size = 28, 20, 16
    type_base = header_size + info_size * len(entries)
    strings = bytearray()
    string_base = type_base + type_size * len(entries)

    def add_string(a_text):
        offset = string_base + len(strings)
        strings.extend(a_text.encode("ascii") + b"\0")
        return offset

    creator, target = add_string("Effect compiler stand-in"), add_string(a_target)
    infos, types = bytearray(), bytearray()
    for index, (name, regset, register, count, cls, value_type, rows, columns, elements) in enumerate(entries):
        infos += struct.pack("<IHHHHII", add_string(name), regset, register, count, 0, type_base + type_size * index, 0)
        types += struct.pack("<HHHHHHI", cls, value_type, rows, columns, elements, 0, 0)
    data = struct.pack("<7I", header_size, creator, a_version, len(entries), header_size, 0, target) + infos + types + strings
    data += b"\0" * (-len(data) % 4)
    body = b"CTAB" + data
    return [0xFFFE | ((len(body) // 4) << 16)] + list(struct.unpack("<%dI" % (len(body) // 4), body))


def dst(a_type, a_number, a_mask=0xF):
    return 0x80000000 | ((a_type & 7) << 28) | ((a_type & 0x18) << 8) | (a_mask << 16) | a_number


def src(a_type, a_number):
    return 0x80000000 | ((a_type & 7) << 28) | ((a_type & 0x18) << 8) | (0xE4 << 16) | a_number


def instruction(a_opcode, *a_operands):
    return [a_opcode | (len(a_operands) << 24)] + list(a_operands)


def dcl(a_usage_token, a_register_token):
    return instruction(DCL, 0x80000000 | a_usage_token, a_register_token)


def vertex_body(a_major, a_uniforms):
    """Position through the declared matrices, texture coordinate 0 passed on."""
    code = dcl(0, dst(INPUT, 0)) + dcl(5, dst(INPUT, 1))
    position_out, texcoord_out = (dst(RASTOUT, 0), dst(OUTPUT, 0)) if a_major < 3 else (dst(OUTPUT, 0), dst(OUTPUT, 1))
    if a_major >= 3:
        code += dcl(0, dst(OUTPUT, 0)) + dcl(5, dst(OUTPUT, 1))
    by_name = {u.m_name.lower(): u for u in a_uniforms if u.m_cls == CLASS_MATRIX_COLUMNS and u.m_rows == 4 and u.m_columns == 4 and u.m_elements <= 1}
    chain = [by_name[n] for n in ("worldviewprojection", "worldviewproj", "wvp") if n in by_name][:1]
    if not chain:
        chain = [by_name[n] for n in ("world", "view", "projection") if n in by_name]
    used = set()
    code += instruction(MOV, dst(TEMP, 0), src(INPUT, 0))
    for matrix in chain:
        for column in range(4):
            code += instruction(DP4, dst(TEMP, 1, 1 << column), src(TEMP, 0), src(CONST, matrix.m_register + column))
            used.add(matrix.m_register + column)
        code += instruction(MOV, dst(TEMP, 0), src(TEMP, 1))
    code += read_other_registers(a_uniforms, used, 2)
    return code + instruction(MOV, position_out, src(TEMP, 0)) + instruction(MOV, texcoord_out, src(INPUT, 1))


def pixel_body(a_major, a_uniforms, a_samplers, a_used_samplers, a_register_count):
    """Colour of the first sampler the function uses, at texture coordinate 0, or white. Every
    sampler of the source is declared, so each texture parameter exists."""
    texcoord = src(TEXTURE, 0) if a_major < 3 else src(INPUT, 0)
    code = []
    if a_samplers:
        code += dcl(0, dst(TEXTURE, 0)) if a_major < 3 else dcl(5, dst(INPUT, 0))
    for sampler in a_samplers:
        code += dcl(DCL_TEXTURE_TYPES[sampler.m_type] << 27, dst(SAMPLER, sampler.m_register))
    colour = src(CONST, a_register_count)
    if a_used_samplers:
        colour = src(TEMP, a_samplers.index(min(a_used_samplers, key=lambda s: s.m_register)) + 1)
    else:
        code += instruction(DEF, dst(CONST, a_register_count), *struct.unpack("<4I", struct.pack("<4f", 1, 1, 1, 1)))
    for index, sampler in enumerate(a_samplers):
        code += instruction(TEXLD, dst(TEMP, index + 1), texcoord, src(SAMPLER, sampler.m_register))
    code += read_other_registers(a_uniforms, set(), 0)
    return code + instruction(MOV, dst(COLOROUT, 0), colour)


def read_other_registers(a_uniforms, a_used, a_temp):
    """One read into temp a_temp of every uniform register the body does not use (dropped)."""
    code = []
    for uniform in a_uniforms:
        for register in range(uniform.m_register, uniform.m_register + uniform.register_count()):
            if register not in a_used:
                code += instruction(MOV, dst(TEMP, a_temp), src(CONST, register))
    return code


def windows_to_local(a_path):
    """Undoes the stand-in winepath: Z:\\dir\\file (backslashes possibly doubled) -> /dir/file."""
    path = a_path.strip().strip('"')
    if re.match(r"^[A-Za-z]:", path):
        path = re.sub(r"\\+", "/", path[2:])
    return path


def main(a_args):
    # a_args: <src> <function> <profile> <flags...> <display path> <dst>; flags may hold spaces.
    if len(a_args) < 4:
        fail("usage: fxccs <src> <function> <profile> <flags> <display path> <dst>")
    source_path, function, profile, output_path = windows_to_local(a_args[0]), a_args[1], a_args[2], windows_to_local(a_args[-1])
    match = re.fullmatch(r"(vs|ps)_([23])_0", profile)
    if not match:
        fail("profile '%s' is not supported by the stand-in (vs_2_0, ps_2_0, vs_3_0, ps_3_0)" % profile)
    with open(source_path, encoding="utf-8", errors="replace") as source_file:
        source = source_file.read()
    if not re.search(r"\b%s\s*\(" % re.escape(function), source):
        fail("'%s': entrypoint not found" % function)
    uniforms, samplers, register_count = parse_declarations(source)
    is_vertex, major = match.group(1) == "vs", int(match.group(2))
    version = (0xFFFE0000 if is_vertex else 0xFFFF0000) | (major << 8)
    tokens = [version] + ctab_comment(version, profile, uniforms, [] if is_vertex else samplers)
    tokens += vertex_body(major, uniforms) if is_vertex else pixel_body(major, uniforms, samplers, samplers_used_by(function, source, samplers), register_count)
    tokens.append(0x0000FFFF)
    with open(output_path, "wb") as output_file:
        output_file.write(struct.pack("<%dI" % len(tokens), *tokens))


if __name__ == "__main__":
    main(sys.argv[1:])
