// Placeholder glow extract shader of the engine, built by mgcb through the effect compiler
// stand-in (stubs/EffectCompiler). Drawn with SpriteBatch: the scene is on sampler 0.
// Technique 0 keeps the bright parts, technique 1 (white effect) turns them white.

sampler SceneSampler : register(s0);

float Threshold = 0.25;

float4 ExtractPS(float2 a_tex_coord : TEXCOORD0) : COLOR0
{
    float4 color = tex2D(SceneSampler, a_tex_coord);
    return saturate((color - Threshold) / (1 - Threshold));
}

float4 ExtractWhitePS(float2 a_tex_coord : TEXCOORD0) : COLOR0
{
    float4 color = tex2D(SceneSampler, a_tex_coord);
    return step(Threshold, dot(color.rgb, float3(0.3, 0.59, 0.11)));
}

technique ExtractGlow
{
    pass P0
    {
        PixelShader = compile ps_2_0 ExtractPS();
    }
}

technique ExtractWhiteGlow
{
    pass P0
    {
        PixelShader = compile ps_2_0 ExtractWhitePS();
    }
}
