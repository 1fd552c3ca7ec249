/*
 * Runs before ZNetScene.RemoveObjects as a Harmony prefix, reads its private m_instances map
 * through reflection, and drops entries whose view or GameObject is null or destroyed, logging
 * each one.
 */
using HarmonyLib;
using System.Collections.Generic;
using System.Reflection;
using UnityEngine;

namespace Thoracle {
    [HarmonyPatch(typeof(ZNetScene), "RemoveObjects")]
    public class ZNetScene_Fix_Patch {
        [HarmonyPrefix]
        public static bool Prefix(ZNetScene __instance) {
            try {
                FieldInfo instancesField = typeof(ZNetScene).GetField("m_instances", BindingFlags.Instance | BindingFlags.NonPublic);
                // If the field is missing or the value is not the expected dictionary, the
                // original method runs untouched.
                if(instancesField == null) return true;

                var instances = instancesField.GetValue(__instance) as Dictionary<ZDO, ZNetView>;
                if(instances == null) return true;

                m_deadKeys.Clear();

                foreach(var kvp in instances) {
                    // Unity's overloaded == also treats destroyed objects as null.
                    if(kvp.Value == null || kvp.Value.gameObject == null) {
                        ZDO problematicZDO = kvp.Key;
                        if(problematicZDO != null) {
                        Debug.Log($"[Thoracle Debug] Orphand ZDO found! PrefabID: {problematicZDO.GetPrefab()}, Position: {problematicZDO.GetPosition()}");
                        }
                        // Keys are removed after the loop, since changing a Dictionary during
                        // foreach throws.
                        m_deadKeys.Add(kvp.Key);
                    }
                }

                if(m_deadKeys.Count > 0) {
                    Debug.Log($"[Thoracle] Cleaning up {m_deadKeys.Count} orphaned ZNetViews from ZNetScene.");
                    for(int i = 0; i < m_deadKeys.Count; i++) {
                        instances.Remove(m_deadKeys[i]);
                    }
                }
            }
            catch(System.Exception ex) {
                Debug.LogError($"[Thoracle] Error while cleaning up ZNetScence: {ex.Message}");
            }

            // Returning true in every case lets the original RemoveObjects still run on the
            // cleaned map.
            return true;
        }
        
        /// <summary>
        /// A shared buffer, cleared at the start of each call, so no new list is allocated per
        /// call.
        /// </summary>
        private static readonly List<ZDO> m_deadKeys = new List<ZDO>();
    }
}
