// Placeholder effect RimEffect: declares the parameters and technique the code reads; the level meshes, lit from LightDir with a rim toward EyePos, tinted by WaterTint or FogTint.
float4x4 World;
float4x4 View;
float4x4 Projection;
float3 EyePos;
float3 LightDir;
float WaterTint;
float FogTint;

struct VertexOut
{
    float4 Position : POSITION0;
    float2 TexCoord : TEXCOORD0;
    float3 WorldPos : TEXCOORD1;
};

VertexOut VertexMain(float4 a_position : POSITION0, float2 a_texCoord : TEXCOORD0)
{
    VertexOut l_out;
    float4 l_world = mul(a_position, World);
    l_out.Position = mul(mul(l_world, View), Projection);
    l_out.TexCoord = a_texCoord;
    l_out.WorldPos = l_world.xyz;
    return l_out;
}

float4 PixelMain(VertexOut a_in) : COLOR0
{
    float l_rim = saturate(dot(normalize(LightDir), normalize(EyePos - a_in.WorldPos)));
    return float4(0.5 + 0.2 * l_rim, 0.5 + 0.1 * FogTint, 0.5 + 0.1 * WaterTint, 1.0);
}

technique Rim
{
    pass P0
    {
        VertexShader = compile vs_2_0 VertexMain();
        PixelShader = compile ps_2_0 PixelMain();
    }
}
