using System;
using System.Linq;
using UnityEngine;

namespace Thoracle
{
    public static class ValheimAssetThief
    {
        // Diese Methode sucht das echte Ozean-Look heraus und kopiert es als Textur
        public static void CopyOceanTextureToDiorama(Material dioramaMaterial)
        {
            if (dioramaMaterial == null) return;

            // Suche im gesamten Speicher nach dem ersten Material-Instanz mit dem Custom/Water-Shader
            Material realOceanMat = Resources.FindObjectsOfTypeAll<Material>()
                .FirstOrDefault(m => m.shader != null && m.shader.name.Contains("Custom/Water"));

            if (realOceanMat != null)
            {
                // Greife auf die Textur-Slots zu, die nach der DLL-Analyse Schaum (_FoamTex) oder Wellen (_WaveNoise) halten
                Texture realOceanTexture = realOceanMat.GetTexture("_FoamTex") ?? realOceanMat.GetTexture("_WaveNoise");

                if (realOceanTexture != null)
                {
                    // Weise diese Textur dem Diorama-Material zu (sowohl auf _MainTex als auch falls nötig auf den Normal-Slot)
                    dioramaMaterial.SetTexture("_MainTex", realOceanTexture);

                    // Falls das Ozean-Material auch eine Normal-Map (_BumpMap) im Speicher hat, diese ebenfalls klauen!
                    Texture realOceanBump = realOceanMat.GetTexture("_BumpMap");
                    if (realOceanBump != null)
                    {
                        dioramaMaterial.SetTexture("_BumpMap", realOceanBump);
                    }

                    UnityEngine.Debug.Log($"[Thoracle] Originale Ozean-Textur ({realOceanTexture.name}) erfolgreich stebitzt! BumpMap {realOceanBump != null}");
                    return;
                }
            }

            // Falls in diesem Moment kein Wasser-Material im Speicher geladen ist (z.B. im Haupmenü):
            UnityEngine.Debug.LogWarning("[Thoracle] Konnte das originale Ozean-Material im Speicher nicht finden. Verwende Fallback.");
        }
    }
}
