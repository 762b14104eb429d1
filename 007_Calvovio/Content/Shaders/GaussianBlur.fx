// Placeholder horizontal gaussian blur shader of the engine, built by mgcb through the effect
// compiler stand-in (stubs/EffectCompiler). Drawn with SpriteBatch: the image is on sampler 0.
// The engine sizes its kernel from SampleWeights' element count and fills the offsets along
// the blur direction itself.

#define SAMPLE_COUNT 15

sampler TextureSampler : register(s0);

float SampleWeights[SAMPLE_COUNT];
float2 SampleOffsets[SAMPLE_COUNT];

float4 BlurPS(float2 a_tex_coord : TEXCOORD0) : COLOR0
{
    float4 color = 0;
    for (int i = 0; i < SAMPLE_COUNT; i++)
    {
        color += tex2D(TextureSampler, a_tex_coord + SampleOffsets[i]) * SampleWeights[i];
    }
    return color;
}

technique HorizontalGaussianBlur
{
    pass P0
    {
        PixelShader = compile ps_2_0 BlurPS();
    }
}
