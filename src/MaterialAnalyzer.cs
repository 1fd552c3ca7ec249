/*
 * Writes diagnostic descriptions of game objects and materials to the Unity console. One entry
 * point rebuilds an object's scene path by walking parent transforms and, when a ZNetView with a
 * ZDO sits on the object or an ancestor, logs the name of the prefab registered under that ZDO's
 * prefab hash. The GameObject overload of the material logger takes the object's Renderer, reads
 * its shared material and passes it to the Material overload. That overload logs shader, render
 * queue, keywords, tags, pass names and the current value of each color, vector, float, range or
 * texture property. The class keeps no state, and null input gives an error message and an early
 * return.
 */
using UnityEngine;
using UnityEngine.Rendering;

namespace Thoracle
{
    public static class MaterialAnalyzer
    {
        /// <summary>
        /// Logs the path from the scene root down to the object, then the prefab name if one can be
        /// resolved; for example an object Water under Ocean under World is logged as "World -&gt;
        /// Ocean -&gt; Water".
        /// </summary>
        public static void LogPrefabHierarchy(GameObject waterObject)
        {
            if (waterObject == null)
            {
                Debug.LogError("[Thoracle] Objekt is null!");
                return;
            }

            // 1. Pfad im Scene-Baum aufbauen
            string totalPath = waterObject.name;
            // Starts at the parent because the object's own name already seeds the path; each step
            // prepends, so the root ends up leftmost.
            Transform current = waterObject.transform.parent;
            while (current != null)
            {
                totalPath = current.name + " -> " + totalPath;
                current = current.parent;
            }

            Debug.Log("--- [Thoracle] Hierarchy-Analysis ---");
            Debug.Log("path: " + totalPath);

            // 2. Prüfen, ob das Objekt von einem Valheim-Prefab (ZNetView) stammt
            ZNetView znet = waterObject.GetComponentInParent<ZNetView>();
            // GetComponentInParent also checks the object itself; without a ZDO there is no prefab
            // hash, so the prefab line is skipped without a message.
            if (znet != null && znet.GetZDO() != null)
            {
                int prefabHash = znet.GetZDO().GetPrefab();
                // If the scene instance or the prefab lookup yields null, no prefab line is
                // written, but the closing separator below still is.
                if (ZNetScene.instance != null)
                {
                    GameObject originalPrefab = ZNetScene.instance.GetPrefab(prefabHash);
                    if (originalPrefab != null)
                    {
                        Debug.Log("[Thoracle] original Valheim-Prefab: " + originalPrefab.name);
                    }
                }
            }

            Debug.Log("---------------------------------------");
        }

        /// <summary>
        /// Reads sharedMaterial, so the logged values are those of the material shared by all
        /// renderers using it, and no per-renderer copy is created as Renderer.material would do.
        /// </summary>
        public static void LogMaterialProperties(GameObject waterObject)
        {
            if (waterObject == null)
            {
                Debug.LogError("[DioramaMod] Wasser-GameObject ist null!");
                return;
            }

            // GetComponent looks only on this object, not its children, so a renderer on a child
            // leads to this error branch.
            Renderer renderer = waterObject.GetComponent<Renderer>();
            if (renderer == null)
            {
                Debug.LogError("[DioramaMod] Kein Renderer auf dem Wasser-Objekt gefunden!");
                return;
            }
            LogMaterialProperties(renderer.sharedMaterial);
        }

        /// <summary>
        /// The property list comes from the shader, while each value is read from the material by
        /// property name.
        /// </summary>
        public static void LogMaterialProperties(Material mat)
        {
            if (mat == null || mat.shader == null)
            {
                Debug.LogError("[Thoracle] Kein Material oder Shader vorhanden!");
                return;
            }

            Shader shader = mat.shader;
            int count = shader.GetPropertyCount();

            Debug.Log($"=== ANALYSE FÜR MATERIAL: {mat.name} ===");
            Debug.Log($"Shader: {shader.name}");
            // Logging the material's queue next to the shader default makes a queue assigned by
            // code, such as the Registry values in MaterialCreator, easy to spot.
            Debug.Log($"Render Queue: {mat.renderQueue} (Shader Default: {shader.renderQueue})");
            Debug.Log($"Pass Count: {mat.passCount}");

            // --- ANALYSE DER KEYWORDS ---
            string[] keywords = mat.shaderKeywords;
            if (keywords != null && keywords.Length > 0)
            {
                Debug.Log("[Keywords] Active: " + string.Join(", ", keywords));
            }
            else
            {
                Debug.Log("[Keywords] Keine aktiven Keywords");
            }

            // --- ANALYSE DER TAGS ---
            string renderType = mat.GetTag("RenderType", false, "Not Set");
            // With searchFallbacks set to false, only this shader's own tags are searched; a
            // missing tag shows as "Not Set".
            string queueTag = mat.GetTag("Queue", false, "Not Set");
            Debug.Log($"[Tags] RenderType = '{renderType}', QueueTag = '{queueTag}'");

            // --- ANALYSE DER PASSES ---
            for (int i = 0; i < mat.passCount; i++)
            {
                string passName = mat.GetPassName(i);

                // Passes without a name get a placeholder, so the index still identifies them.
                Debug.Log($"[Pass {i}] Name: '{(string.IsNullOrEmpty(passName) ? "Unconfigured Pass" : passName)}'");
            }

            Debug.Log($"--- Properties ({count}) ---");

            // A property whose type has no case in the switch below produces no line at all.
            for (int i = 0; i < count; i++)
            {
                string name = shader.GetPropertyName(i);
                string description = shader.GetPropertyDescription(i);
                ShaderPropertyType type = shader.GetPropertyType(i);

                // The Hidden prefix is put on every logged line, while the longer flag string
                // built below is included only in texture lines.
                string prefix = shader.GetPropertyFlags(i).HasFlag(ShaderPropertyFlags.HideInInspector)
                                ? "[Hidden] " : "";

                // Liest die Engine-Flags aus
                ShaderPropertyFlags flags = shader.GetPropertyFlags(i);

                // Baut dir einen schönen Indikator-String zusammen
                string flagInfo = "";
                if (flags.HasFlag(ShaderPropertyFlags.HideInInspector)) flagInfo += "[Hidden] ";
                if (flags.HasFlag(ShaderPropertyFlags.HDR)) flagInfo += "[HDR] ";
                if (flags.HasFlag(ShaderPropertyFlags.MainTexture)) flagInfo += "[MainTex] ";
                if (flags.HasFlag(ShaderPropertyFlags.MainColor)) flagInfo += "[MainColor] ";

                switch (type)
                {
                    case ShaderPropertyType.Color:
                        Color c = mat.GetColor(name);
                        Debug.Log($"{prefix}[Color] {name} (\"{description}\") = {c}");
                        break;

                    case ShaderPropertyType.Vector:
                        Vector4 v = mat.GetVector(name);
                        Debug.Log($"{prefix}[Vector] {name} (\"{description}\") = {v}");
                        break;

                    case ShaderPropertyType.Float:
                    // Range properties are floats with bounds, so both types are read with
                    // GetFloat.
                    case ShaderPropertyType.Range:
                        float f = mat.GetFloat(name);
                        Debug.Log($"{prefix}[Float/Range] {name} (\"{description}\") = {f}");
                        break;

                    case ShaderPropertyType.Texture:
                        Texture tex = mat.GetTexture(name);
                        // An empty texture slot logs "None"; tiling and offset are still read
                        // because they belong to the slot, not to the texture.
                        string texName = tex != null ? tex.name : "None";
                        Vector2 scale = mat.GetTextureScale(name);
                        Vector2 offset = mat.GetTextureOffset(name);
                        Debug.Log($"{prefix}[Texture] {name} (\"{description}\") = {texName} (Tiling: {scale}, Offset: {offset}), Detail: {flagInfo})");
                        break;
                }
            }
            Debug.Log("===========================================");
        }
    }
}
