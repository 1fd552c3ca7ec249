using System;
using System.Text;

namespace Thoracle;

// Blank placeholders for the mod's compiled shader bundles, which cannot be built here: each holds, in the
// stand-in AssetBundle's text format, the shader path that its Load...Shader method asks for.
public static partial class ThoracleShaderBridge
{
    static ThoracleShaderBridge()
    {
        CrystalGlassBase64 = PlaceholderBundle("assets/scenes/thoraclecrystalglass.shader", "Thoracle/CrystalGlass");
        ForceFieldBase64 = PlaceholderBundle("assets/scenes/thoracleforcefield.shader", "Thoracle/ForceField");
        NightSkyBase64 = PlaceholderBundle("assets/scenes/thoracleskybox.shader", "Thoracle/Skybox");
        ValheimSkyBase64 = PlaceholderBundle("assets/scenes/thoraclevalheimsky.shader", "Thoracle/ValheimSky");
        ThoracleCloudsBase64 = PlaceholderBundle("assets/scenes/thoracleclouds.shader", "Thoracle/Clouds");
        ThoracleFogBase64 = PlaceholderBundle("assets/scenes/thoraclefog.shader", "Thoracle/Fog");
        ThoracleWaterBase64 = PlaceholderBundle("assets/scenes/thoraclewater.shader", "Thoracle/Water");
        ThoracleWaterMaskBase64 = PlaceholderBundle("assets/scenes/thoraclewatermask.shader", "Thoracle/WaterMask");
    }

    private static string PlaceholderBundle(string assetPath, string shaderName)
    {
        return Convert.ToBase64String(Encoding.UTF8.GetBytes(assetPath + "\t" + shaderName));
    }
}
