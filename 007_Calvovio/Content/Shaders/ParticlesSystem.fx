// Placeholder particle shader of the engine, built by mgcb through the effect compiler stand-in
// (stubs/EffectCompiler) when EvPipeline's particle processor compiles a particle system.
// The processor stores the particle shape values below as material data; the engine's particle
// system reads them back, builds camera-facing quads (position, colour, texture coordinate) and
// draws them with World, View and Projection. Technique DoesRotate or DoesNotRotate is chosen by
// the processor from the rotate speeds.

float4x4 World;
float4x4 View;
float4x4 Projection;

float KeyOneTime;
float KeyTwoTime;
float Life;
float LifeRandomness;
float3 Acceleration;
float EndVelocity;
float4 StartColor;
float4 KeyOneColor;
float4 KeyTwoColor;
float4 EndColor;
float2 RotateSpeedMinMax;
float2 StartSizeMinMax;
float2 EndSizeMinMax;

texture ParticleTexture;
sampler ParticleSampler = sampler_state
{
    Texture = <ParticleTexture>;
    MinFilter = Linear;
    MagFilter = Linear;
    MipFilter = Point;
    AddressU = Clamp;
    AddressV = Clamp;
};

struct VertexOutput
{
    float4 Position : POSITION0;
    float4 Color : COLOR0;
    float2 TexCoord : TEXCOORD0;
};

VertexOutput ParticleVS(float4 a_position : POSITION0, float4 a_color : COLOR0, float2 a_tex_coord : TEXCOORD0)
{
    VertexOutput output;
    output.Position = mul(mul(mul(a_position, World), View), Projection);
    output.Color = a_color;
    output.TexCoord = a_tex_coord;
    return output;
}

float4 ParticlePS(float4 a_color : COLOR0, float2 a_tex_coord : TEXCOORD0) : COLOR0
{
    return tex2D(ParticleSampler, a_tex_coord) * a_color;
}

technique DoesRotate
{
    pass P0
    {
        VertexShader = compile vs_2_0 ParticleVS();
        PixelShader = compile ps_2_0 ParticlePS();
    }
}

technique DoesNotRotate
{
    pass P0
    {
        VertexShader = compile vs_2_0 ParticleVS();
        PixelShader = compile ps_2_0 ParticlePS();
    }
}
