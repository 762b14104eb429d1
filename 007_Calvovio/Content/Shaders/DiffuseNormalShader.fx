// Placeholder model shader of the engine: materials with diffuse, ambient and normal maps.
// EvPipeline's MainShaderMaterialProcessor picks it; mgcb builds it through the effect
// compiler stand-in (stubs/EffectCompiler). EvModel sets the first nine parameters by index
// (EvEffectParameterIndex): keep them first and in this order.

float4x4 World;
float4x4 View;
float4x4 Projection;
float3 EyePosition;
float3 DirLight0Direction;
float3 DirLight0DiffuseColor;
float3 HemiDirection;
float4 SkyColor;
float4 GroundColor;

texture diffuseMap;
sampler diffuseMapSampler = sampler_state { Texture = <diffuseMap>; MinFilter = Linear; MagFilter = Linear; MipFilter = Linear; };
texture Ambient;
sampler AmbientSampler = sampler_state { Texture = <Ambient>; MinFilter = Linear; MagFilter = Linear; MipFilter = Linear; };
texture NormalMap;
sampler NormalMapSampler = sampler_state { Texture = <NormalMap>; MinFilter = Linear; MagFilter = Linear; MipFilter = Linear; };

struct VertexOutput
{
    float4 Position : POSITION0;
    float2 TexCoord : TEXCOORD0;
    float3 Normal : TEXCOORD1;
    float3 ToEye : TEXCOORD2;
};

VertexOutput MainVS(float4 a_position : POSITION0, float3 a_normal : NORMAL0, float2 a_tex_coord : TEXCOORD0)
{
    VertexOutput output;
    float4 world_position = mul(a_position, World);
    output.Position = mul(mul(world_position, View), Projection);
    output.TexCoord = a_tex_coord;
    output.Normal = mul(a_normal, (float3x3)World);
    output.ToEye = EyePosition - world_position.xyz;
    return output;
}

float4 MainPS(float2 a_tex_coord : TEXCOORD0, float3 a_normal : TEXCOORD1, float3 a_to_eye : TEXCOORD2) : COLOR0
{
    float3 normal = normalize(a_normal + tex2D(NormalMapSampler, a_tex_coord).xyz * 2 - 1);
    float3 hemi = lerp(GroundColor.rgb, SkyColor.rgb, dot(normal, HemiDirection) * 0.5 + 0.5);
    float3 light = hemi + DirLight0DiffuseColor * saturate(dot(normal, -DirLight0Direction));
    float4 diffuse = tex2D(diffuseMapSampler, a_tex_coord);
    float3 color = diffuse.rgb * light + tex2D(AmbientSampler, a_tex_coord).rgb;
    return float4(color, diffuse.a);
}

technique Standard
{
    pass P0
    {
        VertexShader = compile vs_2_0 MainVS();
        PixelShader = compile ps_2_0 MainPS();
    }
}
