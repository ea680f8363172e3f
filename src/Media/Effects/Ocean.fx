// Ocean.fx: placeholder for the stand-in renderer, which draws no 3D: the parameters and techniques the game sets.
float4x4 worldMatrix;
float4x4 viewInverseMatrix;
float time;
texture normalMap;
texture cubeMap;
float4x4 wvpMatrix;

technique Ocean
{
    pass P0
    {
    }
}
