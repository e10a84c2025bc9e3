// Direct3D 9 effect for the 3D view: a lit colour (pass 0) and the hover highlight drawn over it
// (pass 1), in two techniques.

float4x4 matWorld;
float4x4 matView;
float4x4 matProjection;
float4 vColor;
float4 vViewPosition;
float fTime;

textureCUBE texEnvironment;
textureCUBE texCubemap;

samplerCUBE sampEnvironment = sampler_state
{
    Texture = <texEnvironment>;
    MinFilter = Linear;
    MagFilter = Linear;
};

samplerCUBE sampCubemap = sampler_state
{
    Texture = <texCubemap>;
    MinFilter = Linear;
    MagFilter = Linear;
};

struct VS_OUTPUT
{
    float4 Position : POSITION;
    float3 Normal : TEXCOORD0;
    float3 View : TEXCOORD1;
};

VS_OUTPUT VS(float4 position : POSITION, float3 normal : NORMAL)
{
    VS_OUTPUT o;
    float4 world = mul(position, matWorld);
    o.Position = mul(mul(world, matView), matProjection);
    o.Normal = normalize(mul(normal, (float3x3)matWorld));
    o.View = normalize(world.xyz - vViewPosition.xyz);
    return o;
}

float4 PS_Lit(VS_OUTPUT i) : COLOR
{
    float light = saturate(dot(normalize(i.Normal), -i.View));
    return float4(vColor.rgb * (0.3 + 0.7 * light), vColor.a);
}

float4 PS_Reflect(VS_OUTPUT i) : COLOR
{
    float3 r = reflect(i.View, normalize(i.Normal));
    return PS_Lit(i) * 0.6 + texCUBE(sampEnvironment, r) * 0.2 + texCUBE(sampCubemap, i.Normal) * 0.2;
}

float4 PS_Hover(VS_OUTPUT i) : COLOR
{
    return float4(1, 1, 1, 0.25 + 0.15 * sin(fTime * 6.2832));
}

technique Plain < string label = "Plain"; >
{
    pass P0
    {
        VertexShader = compile vs_2_0 VS();
        PixelShader = compile ps_2_0 PS_Lit();
    }
    pass P1
    {
        AlphaBlendEnable = true;
        SrcBlend = SrcAlpha;
        DestBlend = One;
        VertexShader = compile vs_2_0 VS();
        PixelShader = compile ps_2_0 PS_Hover();
    }
}

technique Reflective < string label = "Reflective"; >
{
    pass P0
    {
        VertexShader = compile vs_2_0 VS();
        PixelShader = compile ps_2_0 PS_Reflect();
    }
    pass P1
    {
        AlphaBlendEnable = true;
        SrcBlend = SrcAlpha;
        DestBlend = One;
        VertexShader = compile vs_2_0 VS();
        PixelShader = compile ps_2_0 PS_Hover();
    }
}
