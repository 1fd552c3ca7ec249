/*
 * Harmony prefix on WearNTear.UpdateWear. For objects whose name contains "Thoracle", it removes
 * broken renderers from the component's private list and logs objects missing a renderer, material
 * or mesh. It always returns true, so the game's method still runs afterwards, and any exception
 * is logged instead of propagating.
 */
using HarmonyLib;
using UnityEngine;
using System.Collections.Generic;
using System.Reflection;

namespace Thoracle
{
    // Entfernt null-Renderer aus WearNTear und protokolliert fehlerhafte Objekte.
    [HarmonyPatch(typeof(WearNTear), "UpdateWear")]
    public static class WearNTearDebugPatch
    {
        static bool Prefix(WearNTear __instance, float time)
        {
            try 
            {
                // Prüfen, ob der Objektname unseren Prefix enthält
                if (!__instance.gameObject.name.Contains("Thoracle"))
                {
                    return true;
                }

                // m_renderers ist in WearNTear der private Membervariable-Name für die Renderer.
                ReadValue("m_renderers", __instance, out List<Renderer> renderers);
                // The list read by reflection is the one the WearNTear holds, so RemoveAll edits
                // it in place. If the field cannot be read, ReadValue supplies a new empty list
                // and nothing changes.
                renderers.RemoveAll(r => r == null || r.sharedMaterial == null);

                // Only the first renderer and mesh filter found among the children are checked for
                // the warnings.
                Renderer rend = __instance.GetComponentInChildren<Renderer>();
                MeshFilter mf = __instance.GetComponentInChildren<MeshFilter>();

                if (rend == null) 
                {
                    Debug.LogWarning("[Thoracle Debug] WearNTear Object WITHOUT Renderer found: " + GetHierarchyPath(__instance.transform));
                }
                else if (rend.sharedMaterial == null || (mf != null && mf.sharedMesh == null)) 
                {
                    Debug.LogWarning("[Thoracle Debug] WearNTear Object with NULL Material/Mesh found: " + GetHierarchyPath(__instance.transform) + " (Renderer: " + rend.name + ", MeshFilter: " + (mf != null ? mf.name : "none") + ")");
                }
            } 
            catch(System.Exception e) 
            {
                Debug.LogError("[Thoracle Debug] Exception caught in WearNTear on object: " + (__instance != null ? __instance.gameObject.name : "null") + ". Error: " + e.Message);
            }
            
            return true; // Original-Methode ausführen
        }

        static string GetHierarchyPath(Transform t)
        {
            // Walks up to the root and puts each parent's name in front, so Leaf under Child under
            // Root gives "Root/Child/Leaf".
            string path = t.name;
            while (t.parent != null)
            {
                t = t.parent;
                path = t.name + "/" + path;
            }
            return path;
        }

        static bool ReadValue(string fieldName, WearNTear wnt, out List<Renderer> value)
        {
            try
            {
                // If the field is missing, GetField returns null and GetValue throws. The catch
                // turns that into an empty list and false.
                FieldInfo field = typeof(WearNTear).GetField(fieldName, BindingFlags.NonPublic | BindingFlags.Instance);
                value = (List<Renderer>)field.GetValue(wnt);
                return true;
            }
            catch (System.Exception)
            {
                value = new List<Renderer>();
                return false;
            }
        }
    }   
}
