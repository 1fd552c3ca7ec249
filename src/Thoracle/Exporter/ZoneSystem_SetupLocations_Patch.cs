/*
 * After ZoneSystem.SetupLocations runs, extracts objects from the zone system and tries to
 * register them with ZNetScene and ObjectDB.
 */
using HarmonyLib;
using UnityEngine;

namespace Thoracle {

[HarmonyPatch(typeof(ZoneSystem), "SetupLocations")]
public static class ZoneSystem_SetupLocations_Patch {
  public static void Postfix(ZoneSystem __instance) {
    PieceMaker.ExtractObjects(ZoneSystem.instance, "SetupLocations");
    PieceMaker.TryRegisterToZNetScene("SetupLocations");
    PieceMaker.TryRegisterToObjectDB("SetupLocations");
  }
}

}
