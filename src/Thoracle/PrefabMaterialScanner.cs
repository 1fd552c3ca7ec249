using System.Linq;
using UnityEngine;

namespace Thoracle
{
    /// <summary>
    /// Looks up materials among loaded game assets and prefabs; nothing here walks the scene
    /// hierarchy.
    /// </summary>
    public static class PrefabMaterialScanner
    {
        // Diese Methode scannt NICHT die Szene, sondern klont das echte Material direkt aus Valheim's Ressourcen!
        public static Material GetRealOceanMaterial()
        {
            // Wir suchen im gesamten Spiel-Speicher nach dem echten Original-Wasser-Material!
            Material original = Resources.FindObjectsOfTypeAll<Material>()
                .FirstOrDefault(m => m.shader != null && m.shader.name == "Custom/Water");

            // FindObjectsOfTypeAll only sees materials already in memory, so this can be null
            // early on, and callers must handle that.
            if (original != null)
            {
                // Wir erstellen eine Kopie (Instanz), damit wir daran rumschrauben können, ohne den See zu zerstören
                Material clone = new Material(original);

                // Stellen wir sicher, dass die Textur-Skalierung für das kleine Display passt
                clone.SetTextureScale("_FoamTex", new Vector2(15, 15));

                UnityEngine.Debug.Log("[Thoracle] Perfekt! Echtes Ozean-Material für das Diorama kloniert.");
                // Every call makes a new Material, so the caller owns it and should reuse or
                // destroy it.
                return clone;
            }

            return null;
        }

        // Sucht nach Prefabs und Child-Objekten, die ein spezifisches Material benutzen
        public static void FindPrefabsUsingMaterial(string name)
        {
            // ZNetScene only exists once a world is loaded, so the scan bails out in the menu.
            if (ZNetScene.instance == null)
            {
                UnityEngine.Debug.LogWarning("[Thoracle] ZNetScene ist noch nicht bereit. Warte, bis du im Spiel bist!");
                return;
            }

            UnityEngine.Debug.Log("--- [Thoracle] Starte globale Prefab-Suche nach Wasser/Teer-Materialien ---");

            // Hole alle registrierten Prefabs aus dem ZNetScene
            System.Collections.Generic.List<GameObject> prefabs = ZNetScene.instance.m_prefabs;
            int foundCount = 0;
            // Both sides are lowercased, so matching ignores case; a null name throws here.
            string nameLower = name.ToLower();

            foreach (GameObject prefab in prefabs)
            {
                if (prefab == null) continue;

                // Wir durchsuchen das Prefab und alle Kind-Objekte (Child Renderers)
                Renderer[] renderers = prefab.GetComponentsInChildren<Renderer>(true);
                foreach (Renderer rend in renderers)
                {
                    if (rend == null || rend.sharedMaterial == null) continue;

                    // sharedMaterial avoids creating a per-renderer copy and only covers the first
                    // material slot.
                    Material mat = rend.sharedMaterial;
                    string matNameLower = mat.name.ToLower();
                    string shaderNameLower = (mat.shader != null ? mat.shader.name.ToLower() : "");

                    // Filter auf unsere Suchbegriffe
                    if (matNameLower.Contains(nameLower) ||
                        matNameLower.Contains(nameLower) ||
                        shaderNameLower.Contains(nameLower))
                    {
                        UnityEngine.Debug.Log($"[Match] Prefab: '{prefab.name}' -> Kind-Objekt: '{rend.gameObject.name}' verwendet Material: '{mat.name}' (Shader: {mat.shader.name})");
                        // The break below makes this count prefabs, not renderers.
                        foundCount++;
                        // Nur den ersten relevanten Renderer pro Prefab loggen
                        break;
                    }
                }
            }

            UnityEngine.Debug.Log($"--- [Thoracle] Suche beendet. {foundCount} Prefabs gefunden. ---");
        }
    }
}
