// Placeholder effect Depth: declares the parameters and technique the code reads; loaded by Platform, not drawn with.
float4x4 World;
float4x4 View;
float4x4 Projection;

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
    return float4(a_in.WorldPos.zzz, 1.0);
}

technique Depth
{
    pass P0
    {
        VertexShader = compile vs_2_0 VertexMain();
        PixelShader = compile ps_2_0 PixelMain();
    }
}
