/*
 * BepInEx plugin that, on startup, binds two settings, clamps them into range, saves the config
 * and applies Harmony patches. Static getters then hand the vision length, course offset and two
 * fixed sacrifice rules to the rest of the mod. It also declares the interfaces that vision parts
 * implement, plus field accessors into the game's private localization caches.
 */
using System;
using System.Collections.Generic;
using BepInEx;
using BepInEx.Bootstrap;
using BepInEx.Configuration;
using HarmonyLib;
using UnityEngine;
using Logger = UnityEngine.Logger;
using Object = System.Object;

namespace Thoracle
{
    [BepInPlugin("Eldevia.Thoracle", "Thor Oracle Mod", "1.0.0")]  
    public class ThoracleMod : BaseUnityPlugin
    {
        /// <summary>
        /// PatchAll applies every Harmony patch class in this assembly under this id.
        /// </summary>
        private readonly Harmony harmony = new Harmony("Thoracle");
        public static ConfigEntry<int> visionLength;
        public static ConfigEntry<int> karveCourseOffset;

        private int minSeconds = 1; 
        private int maxSeconds = 5;
        private int defaultSeconds = 2 ;
        
        private int lowerBoundCourseOffset = -60;
        private int upperBoundCourseOffset = 60;
        /// <summary>
        /// Never assigned, so the bound default is 0, meaning she sails directly with the wind.
        /// </summary>
        private int defaultCourseOffset;

        void Awake()
        {
            Logger.LogInfo("Config-Pfad laut BepInEx: " + this.Config.ConfigFilePath);
            this.InitConfig();
            // Saving after InitConfig writes newly bound entries and any clamped values to the
            // file.
            this.Config.Save();
            // Patching comes last so patched code that reads the static entries finds them already
            // bound instead of null.
            harmony.PatchAll();
        }

        public void InitConfig()
        {
            visionLength = this.Config.Bind(
                new ConfigDefinition("General", "visionLength"),
                this.defaultSeconds,
                new ConfigDescription("The vision is time-lapsed. One hour of gameplay is condensed into a few seconds. " + 
                                      "Allowed value range : [" + minSeconds + ", "  + maxSeconds + "] seconds"));
            // Out-of-range values from the file are overwritten: for example, 9 becomes 5 and 0
            // becomes 1.
            if (visionLength.Value < minSeconds)
            {
                visionLength.Value = minSeconds;
            }
            else if(visionLength.Value > maxSeconds)
            {
                visionLength.Value = maxSeconds;
            }
            karveCourseOffset = this.Config.Bind(new ConfigDefinition("General","courseOffset"), this.defaultCourseOffset,
                new ConfigDescription("With 0 offset the karve tries to sail directly with the wind " +
                                       "Typically the wind direction changes so fast she never will do so. " +
                                       "You can adjust if you want her to sail at an angle. " +
                                       "Allowed value range [" + lowerBoundCourseOffset + ", " + upperBoundCourseOffset +  "] degrees" ));
            // Same clamping as for the vision length: for example, -90 becomes -60.
            if (karveCourseOffset.Value < lowerBoundCourseOffset)
            {
                karveCourseOffset.Value = lowerBoundCourseOffset;
            }else if(karveCourseOffset.Value > upperBoundCourseOffset)
            {
                karveCourseOffset.Value = upperBoundCourseOffset;
            }
        }
        public static int getMinimalNumberOfSacrifices()
        {
            return 3 ;
        }
        
        public static int getGrantedHoursPerSacrifice()
        {
            return 3 ;
        }
        
        /// <summary>
        /// This is seconds of vision per in-game hour, not a real hour.
        /// </summary>
        public static int getHourLength()
        {
            return visionLength.Value;
        }

        public static int GetCourseOffset()
        {
            return ThoracleMod.karveCourseOffset.Value;
        }
        
      public interface IThoracleController
        {
            GameObject GetMainObject();
        }
        
        /// <summary>
        /// Each component gets the controller at setup and again when a vision starts and ends.
        /// </summary>
        public interface IThoracleComponent
        {
            void Initialize(IThoracleController controller);

            void StartVision(IThoracleController controller);
            void EndVision(IThoracleController controller);
        }

        public static string MOD_NAME = "Thoracle";

        /// <summary>
        /// Cached field accessors let the private m_cache field be read and written without a
        /// reflection lookup on each access.
        /// </summary>
        static readonly AccessTools.FieldRef<Localization, LRUCache<string>> localization_m_cache =
            AccessTools.FieldRefAccess<Localization, LRUCache<string>>("m_cache");

        /// <summary>
        /// Reaches the map inside LRUCache, keyed by string, holding each entry's list node and
        /// cached value.
        /// </summary>
        static readonly AccessTools.FieldRef<LRUCache<string>,
            Dictionary<string, (LinkedListNode<string>, string)>> LRUMap_m_cache
                = AccessTools.FieldRefAccess<LRUCache<string>, Dictionary<string, (LinkedListNode<string>, string)>>(
                    "m_cache");

        static readonly AccessTools.FieldRef<Localization, Dictionary<UnityEngine.UI.Text, string>> textStrings =
            AccessTools.FieldRefAccess<Localization, Dictionary<UnityEngine.UI.Text, string>>("textStrings");
    }
}
