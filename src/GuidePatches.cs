/*
 * Harmony patches that add a "thoracle_guide" entry to the Tutorial component's texts, show that
 * tutorial to the local player whenever any player learns a piece or recipe, and intercept the
 * console command "resetthoracle". That command removes every key containing "Thoracle" or
 * "thoracle" from the local player's known texts, known recipes and shown tutorials, then reports
 * the counts on screen. The key string must match in all three patches.
 */
using HarmonyLib;
using System;
using System.Reflection;
using System.Collections.Generic;
using UnityEngine;

namespace Thoracle {
  [HarmonyPatch(typeof(Tutorial), "Awake")]
  public static class Tutorial_Awake_Patch {
    static void Postfix(Tutorial __instance) {
      string tutorialKey = "thoracle_guide";

      // Skips adding when an entry with this name already exists, so repeated Awake calls don't
      // duplicate it.
      if (!__instance.m_texts.Exists(x => x.m_name == tutorialKey)) {
        var newEntry = new Tutorial.TutorialText {
          m_name = tutorialKey,
          m_topic = "$tutorial_thoracle_guide_topic",
          m_label = "$tutorial_thoracle_guide_label",
          m_text = "$tutorial_thoracle_guide_text",
          m_isMunin = false
        };
        __instance.m_texts.Add(newEntry);
      }
    }
  }

  [HarmonyPatch(typeof(Player), "AddKnownPiece")]
  public static class Player_AddKnownPiece_Patch {
    /// <summary>
    /// Runs after every AddKnownPiece; the field lookup only checks that the private field exists,
    /// and the tutorial is shown on Player.m_localPlayer, not on __instance.
    /// </summary>
    static void Postfix(Player __instance) {
      Debug.Log($"Patch AddKnownPiece");
      FieldInfo knownTextsField = typeof(Player).GetField("m_knownTexts", BindingFlags.NonPublic | BindingFlags.Instance);
      if (knownTextsField != null) {
        string tutorialKey = "thoracle_guide"; // Stelle sicher, dass der Key exakt stimmt!
        Player.m_localPlayer.ShowTutorial(tutorialKey, false);
      }
    }
  }

  [HarmonyPatch(typeof(Player), "AddKnownRecipe")]
  public static class Player_AddKnownRecipe_Patch {
    static void Postfix(Player __instance) {
      Debug.Log($"Patch AddKnownRecipe");
      FieldInfo knownTextsField = typeof(Player).GetField("m_knownTexts", BindingFlags.NonPublic | BindingFlags.Instance);
      if (knownTextsField != null) {
        string tutorialKey = "thoracle_guide"; // Stelle sicher, dass der Key exakt stimmt!
        Debug.Log($"Show tutorial {tutorialKey}");
        Player.m_localPlayer.ShowTutorial(tutorialKey, false);
      }
    }
  }

  [HarmonyPatch(typeof(Terminal), "TryRunCommand")]
  public static class Terminal_TryRunCommand_Patch {
    /// <summary>
    /// Matches only the whole text, case-insensitively; returning false makes Harmony skip the
    /// original TryRunCommand.
    /// </summary>
    static bool Prefix(string text) {
      if (text.ToLower() == "resetthoracle") {
        Player player = Player.m_localPlayer;
        if (player != null) {
          FieldInfo knownTextsField = typeof(Player).GetField("m_knownTexts", BindingFlags.NonPublic | BindingFlags.Instance);
          FieldInfo knownRecipesField = typeof(Player).GetField("m_knownRecipes", BindingFlags.NonPublic | BindingFlags.Instance);
          FieldInfo shownTutorialField = typeof(Player).GetField("m_shownTutorials", BindingFlags.NonPublic | BindingFlags.Instance);

          // A count of -1 means the field held null, and it appears as -1 in the message.
          int removedTexts = RemoveFromDictionary("knownText", (Dictionary<string, string>)knownTextsField.GetValue(player));
          int removedRecipes = RemoveFromHashSet("knownRecipe", (HashSet<string>)knownRecipesField.GetValue(player));
          int removedTutorials = RemoveFromHashSet("knownTutorial", (HashSet<string>)shownTutorialField.GetValue(player));

          player.Message(MessageHud.MessageType.Center, $"Removed:\n {removedTexts} known texts.\n {removedRecipes} known recipes\n {removedTutorials} known tutorials", 0, null);
        }

        return false; // Überspringen der ursprünglichen TryRunCommand-Methode
      }

      return true; // Ausführen des ursprünglichen TryRunCommand
    }

    /// <summary>
    /// Keys are collected first and removed afterwards because removing from a Dictionary while
    /// enumerating its keys throws. Matching is case-sensitive: "$thoracle_guide" and
    /// "piece_Thoracle" match, "THORACLE" does not.
    /// </summary>
    private static int RemoveFromDictionary(string comment, Dictionary<string, string> dictionary) {
      if (dictionary != null) {
        var matchingKeys = new List<string>();

        foreach (var key in dictionary.Keys) {
          if (key.Contains("Thoracle") || key.Contains("$Thoracle") || key.Contains("thoracle") || key.Contains("$thoracle")) {
            matchingKeys.Add(key);
          }
        }

        foreach (var key in matchingKeys) {
          dictionary.Remove(key);
        }

        return matchingKeys.Count;
      }

      // -1 separates a null dictionary from one with no matches, which returns 0.
      return -1;
    }

    /// <summary>
    /// Same two-pass removal and matching as RemoveFromDictionary, applied to a HashSet.
    /// </summary>
    private static int RemoveFromHashSet(string comment, HashSet<string> hashSet) {
      if (hashSet != null) {
        var matchingKeys = new List<string>();

        foreach (var key in hashSet) {
          if (key.Contains("Thoracle") || key.Contains("$Thoracle") || key.Contains("thoracle") || key.Contains("$thoracle")) {
            matchingKeys.Add(key);
          }
        }

        foreach (var key in matchingKeys) {
          hashSet.Remove(key);
        }

        return matchingKeys.Count;
      }

      return -1;
    }
  }
}
