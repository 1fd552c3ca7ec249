/*
 * Turns embedded Base64 strings into Unity shaders. Each public loader pairs one Base64 field with
 * the asset path of its shader inside that bundle, and hands both to a shared routine. That
 * routine decodes the text, opens it as an AssetBundle in memory, pulls out the shader and
 * releases the bundle. Every failure ends in a null return, so callers must check the result.
 */
using System;
using UnityEngine;

namespace Thoracle;

public static partial class ThoracleShaderBridge
{
    // Name der CrystalGlass Assets gebundelt als Base64
    private static readonly string CrystalGlassBase64;

    // Name der ForceField Assets gebundelt als Base64
    private static readonly string ForceFieldBase64;

    // Name der NightSky Assets gebundelt als Base64
    private static readonly string NightSkyBase64;

    // Name der ValheimSky Assets gebundelt als Base64
    private static readonly string ValheimSkyBase64;

    // Name der ThoracleClouds Assets gebundelt als Base64
    private static readonly string ThoracleCloudsBase64;

    // Name der ThoracleFog Assets gebundelt als Base64
    private static readonly string ThoracleFogBase64;

    // Name der ThoracleWater Assets gebundelt als Base64
    private static readonly string ThoracleWaterBase64;

    // Name der ThoracleWaterMask Assets gebundelt als Base64
    private static readonly string ThoracleWaterMaskBase64;

    public static Shader LoadCrystalGlassShader()
    {
        return LoadShaderFromBase64(CrystalGlassBase64, "assets/scenes/thoraclecrystalglass.shader");
    }

    public static Shader LoadForceFieldShader()
    {
        return LoadShaderFromBase64(ForceFieldBase64, "assets/scenes/thoracleforcefield.shader");
    }
    
    public static Shader LoadAtmosphereShader()
    {
        return LoadShaderFromBase64(ValheimSkyBase64, "assets/scenes/thoraclevalheimsky.shader");
    }

    public static Shader LoadNightSkyShader()
    {
        return LoadShaderFromBase64(NightSkyBase64, "assets/scenes/thoracleskybox.shader");
    }
    
    public static Shader LoadCloudsShader()
    {
        return LoadShaderFromBase64(ThoracleCloudsBase64, "assets/scenes/thoracleclouds.shader");
    }

    public static Shader LoadFogShader()
    {
        return LoadShaderFromBase64(ThoracleFogBase64, "assets/scenes/thoraclefog.shader");
    }
    
    public static Shader LoadWaterShader()
    {
        return LoadShaderFromBase64(ThoracleWaterBase64, "assets/scenes/thoraclewater.shader");
    }

    public static Shader LoadWaterMaskShader()
    {
        return LoadShaderFromBase64(ThoracleWaterMaskBase64, "assets/scenes/thoraclewatermask.shader");
    }

    /// <summary>
    /// Returns null when the bundle cannot be built, when the path is not in the bundle, or when
    /// decoding throws.
    /// </summary>
    private static Shader LoadShaderFromBase64(string base64, string shaderName)
    {
        try
        {
            // A null or malformed string throws here, and the catch below turns that into a logged
            // error and a null result.
            byte[] raw = Convert.FromBase64String(base64);
            AssetBundle assetBundle = AssetBundle.LoadFromMemory(raw);
            if (assetBundle != null)
            {
                string[] allAssetNames = assetBundle.GetAllAssetNames();
                // The name must match the lowercase full asset path as it is stored in the bundle,
                // or Unity returns null.
                Shader shader = assetBundle.LoadAsset<Shader>(shaderName);
                // Passing false frees the bundle but keeps the loaded shader alive, so a later
                // call can load the same bundle again.
                assetBundle.Unload(false);
                return shader;
            }

            // With an empty list, only the header and the not-found line are logged.
            DebugLogs(shaderName, Array.Empty<string>(), false);
            return null;
        }
        catch (Exception ex)
        {
            Debug.LogError(" Fehler beim Laden des Shaders '" + shaderName + "': " + ex.Message);
            return null;
        }
    }

    private static void DebugLogs(string shaderName, string[] allAssetNames, bool found)
    {
        // A null name or list logs nothing at all.
        if (shaderName == null || allAssetNames == null) return;
        Debug.Log("Thoracle --- Inhalt des AssetBundles für " + shaderName + " ---");
        foreach (string item in allAssetNames)
        {
            Debug.Log("    Gefundenes Asset: '" + item + "'");
        }

        if (found)
        {
            Debug.Log("Shader mit Namen " + shaderName + " erfolgreich geladen.");
        }
        else
        {
            Debug.Log("Shader mit Namen " + shaderName + " nicht gefunden!!");
        }
    }
}
