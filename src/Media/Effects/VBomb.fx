// VBomb.fx: placeholder for the stand-in renderer, which draws no 3D: the parameters and techniques the game sets.
float Timer;
float TurbDensity;
float Alpha;
texture xTexture;
float4x4 WorldViewProj;

technique VBomb
{
    pass P0
    {
    }
}

technique ShadowMap
{
    pass P0
    {
    }
}
