// The cube's vertex shader. Silverlight's build compiles it (vs_2_0); the stand-in renderer
// loads it as it is.

// Cube.Draw puts world * view * projection in c0 to c3, one row a register.
row_major float4x4 WorldViewProj : register(c0);

struct VertexOutput
{
    float4 Position : POSITION;
    float2 UV : TEXCOORD0;
};

VertexOutput main(float3 position : POSITION, float2 uv : TEXCOORD0)
{
    VertexOutput output;
    output.Position = mul(float4(position, 1), WorldViewProj);
    output.UV = uv;
    return output;
}
