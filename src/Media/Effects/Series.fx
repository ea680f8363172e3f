// Series.fx: placeholder for the stand-in renderer, which draws no 3D: the parameters and techniques the game sets.
float4x4 xProjection;
float4x4 xLightViewProjection;
float4 xColor;
int xScreenWidth;
texture xTexture;
texture xShadowMap;
float4x4 world;
float4x4 worldInverseTranspose;
float4x4 worldViewProjection;
float4 diffuseColor;
float4 lightDir;
float4 lightColor;

technique Textured
{
    pass P0
    {
    }
}

technique TexturedColor
{
    pass P0
    {
    }
}

technique PointSprites
{
    pass P0
    {
    }
}

technique Phong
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

technique ShadowedTerrain
{
    pass P0
    {
    }
}
