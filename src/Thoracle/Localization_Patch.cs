/*
 * Adds the mod's translations to the game's Localization as a Harmony postfix that runs after
 * SetupLanguage. Postfix picks an embedded JSON resource for the language stored in PlayerPrefs,
 * falling back to English. LoadEmbeddedJson reads that resource as UTF-8 and hands it to
 * JsonHelper. Each resulting pair is passed to Localization's AddWord through a delegate built
 * once.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.Reflection;
using HarmonyLib;
using System.Text.RegularExpressions;
using UnityEngine;



namespace Thoracle
{
    [HarmonyPatch(typeof(Localization), "SetupLanguage")]
    public static class Localization_Patch
    {
        /// <summary>
        /// Binds AddWord(string, string) as an open delegate, so it is called with the Localization
        /// instance as its first argument; it is built once when the class is initialized.
        /// </summary>
        private static readonly Action<Localization, string, string> AddWordDelegate =
            AccessTools.MethodDelegate<Action<Localization, string, string>>(
                AccessTools.Method(typeof(Localization), "AddWord", new Type[] { typeof(string), typeof(string) }));

        [HarmonyPostfix]
        static void Postfix(Localization __instance)
        {
            Assembly thisAssembly = typeof(ThoracleMod).Assembly;

            // Reads the player's chosen language, or English when none is stored; the name goes
            // into the resource path, so German gives Thoracle.Languages.German.json.
            string lang = PlayerPrefs.GetString("language", "English");

            string targetResource = $"Thoracle.Languages.{lang}.json";
            string fallbackResource = "Thoracle.Languages.English.json";

            string[] resources = thisAssembly.GetManifestResourceNames();

            string resourceToLoad = null;

            // Aktuelle Sprache prüfen
            if (Array.Exists(resources, r => r.Equals(targetResource, StringComparison.OrdinalIgnoreCase)))
            {
                resourceToLoad = targetResource;
            }
            else if (Array.Exists(resources, r => r.Equals(fallbackResource, StringComparison.OrdinalIgnoreCase)))
            {
                UnityEngine.Debug.LogWarning($"[Thoracle] Language '{lang}' not found. Use Fallback (English).");
                resourceToLoad = fallbackResource;
            }

            if (resourceToLoad != null)
            {
                UnityEngine.Debug.Log($"Loading data {lang}");
                try
                {
                    var translations = LoadEmbeddedJson(resourceToLoad);
                    // Entries are added in dictionary order; because the loop is inside the try,
                    // an exception from one AddWord call stops the remaining entries and only its
                    // message is logged.
                    foreach (var entry in translations)
                    {
                        AddWordDelegate(__instance, entry.Key, entry.Value);
                    }
                }
                catch (Exception ex)
                {
                    UnityEngine.Debug.LogError($"[Thoracle] Error reading language resource '{resourceToLoad}': {ex.Message}");
                }
            }
            else
            {
                UnityEngine.Debug.LogError($"[Thoracle] Neither '{targetResource}' nor fallback '{fallbackResource}' were found in assembly!");
            }
        }

        public static Dictionary<string, string> LoadEmbeddedJson(string resourceName)
        {
            // When the named resource is absent, this logs an error and returns an empty
            // dictionary, so the caller gets no entries instead of an exception.
            using (Stream stream = Assembly.GetExecutingAssembly()
                           .GetManifestResourceStream(resourceName))
            {
                if (stream == null)
                {
                    UnityEngine.Debug.LogError($"[Thoracle] Resource '{resourceName}' nicht gefunden!");
                    return new Dictionary<string, string>();
                }
                using (var reader = new StreamReader(stream, System.Text.Encoding.UTF8))
                {
                    string jsonContent = reader.ReadToEnd();
                    return JsonHelper.ParseFullTextContent(jsonContent);
                }
            }
        }

        private static Dictionary<string, string> ReadJson(string jsonContent)
        {
            Dictionary<string, string> translations = new Dictionary<string, string>();
            string pattern = "\"([^\"]+)\"\\s*:\\s*\"([^\"]+)\"";
            MatchCollection matches = Regex.Matches(jsonContent, pattern);

            foreach (Match match in matches)
            {
                if (match.Success)
                {
                    string key = match.Groups[1].Value;
                    string value = match.Groups[2].Value.Replace("\\n", "\n").Replace("\\r", "\r");
                    translations[key] = value;
                }
            }

            return translations;
        }
    }
}
