/*
 * Moves an assigned transform's local position in fixed steps on numeric keypad presses and, on
 * Enter, writes the position to the log as a C# dictionary entry keyed by fishPrefabName.
 */
using BepInEx.Configuration;
using HarmonyLib;
using UnityEngine;

namespace Thoracle {
  public class FishOffsetAdjuster : MonoBehaviour {
    public Transform targetFishTransform;
    public string fishPrefabName = "Fish1";
    public float stepSize = 0.001f;

    /// <summary>
    /// GetKeyDown fires once per press, so each press moves by exactly stepSize; with no target
    /// assigned nothing happens.
    /// </summary>
    private void Update() {
      if (targetFishTransform == null) {
        return;
      }

      Vector3 pos = targetFishTransform.localPosition;

      if (Input.GetKeyDown(KeyCode.Keypad4)) {
        pos.x -= stepSize;
      }

      if (Input.GetKeyDown(KeyCode.Keypad6)) {
        pos.x += stepSize;
      }

      if (Input.GetKeyDown(KeyCode.Keypad2)) {
        pos.y -= stepSize;
      }

      if (Input.GetKeyDown(KeyCode.Keypad8)) {
        pos.y += stepSize;
      }

      if (Input.GetKeyDown(KeyCode.Keypad1)) {
        pos.z -= stepSize;
      }

      if (Input.GetKeyDown(KeyCode.Keypad3)) {
        pos.z += stepSize;
      }

      targetFishTransform.localPosition = pos;

      if (Input.GetKeyDown(KeyCode.KeypadEnter) || Input.GetKeyDown(KeyCode.Return)) {
        // Values are rounded to three decimals, so x 0.1236 prints as 0.124f.
        string codeZeile = $"{{ \"{fishPrefabName}\", new Vector3({pos.x:F3}f, {pos.y:F3}f, {pos.z:F3}f) }},";
        Debug.Log($"[Thoracle Offset] {codeZeile}");
        // The centre message appears only when the HUD exists; the log line is written either way.
        if (MessageHud.instance != null) {
          MessageHud.instance.ShowMessage(MessageHud.MessageType.Center, "Offset in Log kopiert!", 0, null);
        }
      }
    }
  }
}
