// Placeholder glow combine shader of the engine, built by mgcb through the effect compiler
// stand-in (stubs/EffectCompiler). Drawn with SpriteBatch: the blurred glow is on sampler 0,
// the original scene on sampler 1.

sampler GlowSampler : register(s0);
sampler BaseSampler : register(s1);

float GlowIntensity = 1;
float BaseIntensity = 1;
float GlowSaturation = 1;
float BaseSaturation = 1;

float4 AdjustSaturation(float4 a_color, float a_saturation)
{
    float grey = dot(a_color.rgb, float3(0.3, 0.59, 0.11));
    return lerp(grey, a_color, a_saturation);
}

float4 CombinePS(float2 a_tex_coord : TEXCOORD0) : COLOR0
{
    float4 glow = AdjustSaturation(tex2D(GlowSampler, a_tex_coord), GlowSaturation) * GlowIntensity;
    float4 base = AdjustSaturation(tex2D(BaseSampler, a_tex_coord), BaseSaturation) * BaseIntensity;
    return base * (1 - saturate(glow)) + glow;
}

technique CombineGlow
{
    pass P0
    {
        PixelShader = compile ps_2_0 CombinePS();
    }
}
