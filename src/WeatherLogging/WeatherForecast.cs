/*
 * Predicts the game's environment and wind for a biome and world position at a future time by
 * reusing EnvMan's own selection and wind logic. The hourly list is built by turning each day and
 * hour into seconds and calling the per-second GetForecast. That method picks an environment with
 * GetEnvironmentAtTime and applies four seeded wind octaves. Near the world edge it pushes the
 * wind outward. Both seeded steps save UnityEngine.Random.state and restore it afterwards, so the
 * game's global random sequence is left as it was.
 */
using System;
using System.Collections.Generic;
using UnityEngine;
using static Heightmap;

namespace Thoracle
{
    public static class WeatherForecast
    {

        public const long DAY_LENGTH = 1800;
        public const long INTRO_TIME = 2040;

        /// <summary>
        /// Returns one condition per hour starting at the given day and hour. Hours past 23 are
        /// allowed because the hour overload works in plain seconds.
        /// </summary>
        public static List<WeatherCondition> GetForecast(int startDay, int startHour, int noOfHours, Biome biome, Vector3 position)
        {

            List<WeatherCondition> result = new List<WeatherCondition>();

            for (int i = 0; i < noOfHours; i++)
            {
                var w = GetForecast(startDay, startHour + i, biome, position);

                // The hour is wrapped into [0, 1) for the time of day; startHour 20 with i=6 gives
                // 26/24≈1.083, which becomes ≈0.083.
                float dayFraction = (startHour + i) / 24f;
                while (dayFraction >= 1)
                    dayFraction -= 1;
                w.simulatedDayFraction = dayFraction;
                result.Add(w);

            }

            return result;
        }

        private static WeatherCondition GetForecast(int startDay, int startHour, Biome biome, Vector3 position)
        {

            // Integer division gives exactly 75 seconds per hour. Day 3, hour 26 gives
            // 5400+1950=7350, and any result below 2040 is raised to it.
            var sec = Math.Max(INTRO_TIME, startDay * DAY_LENGTH + startHour * (DAY_LENGTH / 24));

            return GetForecast(sec, biome, position);
        }


        /// <summary>
        /// Filled by the per-second GetForecast; fields keep their defaults when EnvMan or the
        /// environment is missing.
        /// </summary>
        public class WeatherCondition
        {
            /// <summary>
            /// Unit vector in the XZ plane.
            /// </summary>
            public Vector3 WindDirection;
            public float WindIntensity;
            /// <summary>
            /// A clone of the predicted environment, so changes here leave the game's shared setup
            /// alone.
            /// </summary>
            public EnvSetup setup;
            //simulated date in day 0...1
            public float simulatedDayFraction = -1;
            /// <summary>
            /// Stays Unknown unless the environment name matches one of five exact names.
            /// </summary>
            public WeatherConditionType weatherConditionType = WeatherConditionType.Unknown;
        }

        public enum WeatherConditionType
        {
            Clear,
            LightRain,
            Rain,
            Misty,
            Thunderstorm,
            Unknown
        }


        /// <summary>
        /// Matching is exact and case-sensitive; any other environment name, such as a swamp or
        /// snow weather, is logged and gives Unknown.
        /// </summary>
        private static WeatherConditionType MapNameToType(string name)
        {
            if (name.Equals("Clear"))
                return WeatherConditionType.Clear;
            if (name.Equals("LightRain"))
                return WeatherConditionType.LightRain;
            if (name.Equals("Rain"))
                return WeatherConditionType.Rain;
            if (name.Equals("Misty"))
                return WeatherConditionType.Misty;
            if (name.Equals("ThunderStorm"))
                return WeatherConditionType.Thunderstorm;

            Debug.Log("Unknown Weather condition name " + name);
            return WeatherConditionType.Unknown;
        }


        /// <summary>
        /// Returns a default condition when EnvMan is missing and one with only a null setup when
        /// no environment is found. Otherwise it fills in the type, wind and setup.
        /// </summary>
        public static WeatherCondition GetForecast(long sec, Biome biome, Vector3 position)
        {
            WeatherCondition weatherCondition = new WeatherCondition();

            if (EnvMan.instance == null)
                return weatherCondition;



            EnvSetup predictedEnv = GetEnvironmentAtTime(sec, biome, position);

            // The null-conditional leaves setup null when no environment was found, before the
            // check below.
            weatherCondition.setup = predictedEnv?.Clone();

            if (predictedEnv == null)
            {

                Debug.Log("GetForecase, WeatherCondition, predictedEnv == null");

                return weatherCondition;
            }



            weatherCondition.weatherConditionType = MapNameToType(predictedEnv.m_name);


            // The octaves reseed Unity's global generator, so its state is saved here and restored
            // afterwards.
            UnityEngine.Random.State state = UnityEngine.Random.state;
            float angle = 0f;
            float intensity = 0.5f;
            float windPeriodDuration = EnvMan.instance.m_windPeriodDuration;
            AddWindOctaveLocal(sec, 1, windPeriodDuration, ref angle, ref intensity);
            AddWindOctaveLocal(sec, 2, windPeriodDuration, ref angle, ref intensity);
            AddWindOctaveLocal(sec, 4, windPeriodDuration, ref angle, ref intensity);
            AddWindOctaveLocal(sec, 8, windPeriodDuration, ref angle, ref intensity);
            UnityEngine.Random.state = state;
            // Angle 0 points along +Z and π/2 along +X.
            weatherCondition.WindDirection = new Vector3(Mathf.Sin(angle), 0f, Mathf.Cos(angle));
            // Intensity after four octaves can fall outside [0, 1]; Mathf.Lerp clamps its factor,
            // so the result stays between m_windMin and m_windMax.
            weatherCondition.WindIntensity = Mathf.Lerp(predictedEnv.m_windMin, predictedEnv.m_windMax, intensity);
            float distanceFromCenter = Utils.LengthXZ(position);
            float worldRadius = 10500f;
            float edgeWidth = EnvMan.instance.m_edgeOfWorldWidth;
            // Inside the edge band the wind is overridden toward the edge of the world.
            if (distanceFromCenter > worldRadius - edgeWidth)
            {
                float edgeFactor = Utils.LerpStep(worldRadius - edgeWidth, worldRadius, distanceFromCenter);
                // Eases the factor so it rises fast at first: a step value of 0.5 becomes
                // 1-0.25=0.75.
                edgeFactor = (1f - Mathf.Pow(1f - edgeFactor, 2f));
                // Points the wind away from the world centre, along the position's direction.
                weatherCondition.WindDirection = position.normalized;
                weatherCondition.WindIntensity = Mathf.Lerp(weatherCondition.WindIntensity, 1f, edgeFactor);
            }


            return weatherCondition;


        }

        /// <summary>
        /// Picks the environment for the period that contains sec, or returns null when EnvMan is
        /// missing or the biome offers no environments.
        /// </summary>
        private static EnvSetup GetEnvironmentAtTime(long sec, Biome biome, Vector3 position)
        {

            if (EnvMan.instance == null)
            {
                Debug.Log("GetEnvironmentAtTime, EnvMan.instance == null ");
                return null;
            }


            // Integer period index; the cast truncates a fractional duration before dividing.
            long time = sec / (long)EnvMan.instance.m_environmentDuration;

            bool isAshlands = WorldGenerator.IsAshlands(position.x, position.z);
            bool isDeepnorth = WorldGenerator.IsDeepnorth(position.x, position.z);

            UnityEngine.Random.State state = UnityEngine.Random.state;
            // Seeding with the period index makes the weighted pick below the same for every
            // second in one period.
            UnityEngine.Random.InitState((int)time);
            EnvSetup predictedEnv = null;

            BiomeSector biomeSector = new BiomeSector(null, biome);
            // Harmony Traverse calls EnvMan's own methods by name through reflection, so the pick
            // follows the game's rules.
            var envMan = HarmonyLib.Traverse.Create(EnvMan.instance);
            var availableEnvironments = envMan.Method("GetAvailableEnvironments", biomeSector).GetValue<List<EnvEntry>>();

            if (availableEnvironments != null && availableEnvironments.Count > 0)
            {

                predictedEnv = envMan.Method("SelectWeightedEnvironment", availableEnvironments).GetValue<EnvSetup>();


                // Every matching override replaces the weighted pick, so the last matching entry
                // in the list wins.
                foreach (var environment in availableEnvironments)
                {
                    if (environment.m_ashlandsOverride && isAshlands)
                    {
                        predictedEnv = environment.m_env;
                    }
                    if (environment.m_deepnorthOverride && isDeepnorth)
                    {
                        predictedEnv = environment.m_env;
                    }
                }

            }

            UnityEngine.Random.state = state;


            return predictedEnv;

        }


        /// <summary>
        /// Chooses a factor of 1.5 for thunderstorms, 1.08 for rain, 1.07 for light rain and 1
        /// otherwise. It passes that factor with each of five fog colours to
        /// ColorHelper.ShiftValue. setup must not be null.
        /// </summary>
        private static void ManualAdjustments(WeatherCondition weatherCondition)
        {
            float brightness = 1;
            switch (weatherCondition.weatherConditionType)
            {
                case WeatherConditionType.Thunderstorm:
                    brightness = 1.5f;
                    break;
                case WeatherConditionType.Rain:
                    brightness = 1.08f;
                    break;
                case WeatherConditionType.LightRain:
                    brightness = 1.07f;
                    break;
            }

            weatherCondition.setup.m_fogColorDay = ColorHelper.ShiftValue(weatherCondition.setup.m_fogColorDay, brightness);
            weatherCondition.setup.m_fogColorSunDay = ColorHelper.ShiftValue(weatherCondition.setup.m_fogColorSunDay, brightness);
            weatherCondition.setup.m_fogColorSunMorning = ColorHelper.ShiftValue(weatherCondition.setup.m_fogColorSunMorning, brightness);
            weatherCondition.setup.m_fogColorSunEvening = ColorHelper.ShiftValue(weatherCondition.setup.m_fogColorSunEvening, brightness);
            weatherCondition.setup.m_fogColorSunNight = ColorHelper.ShiftValue(weatherCondition.setup.m_fogColorSunNight, brightness);

        }



        /// <summary>
        /// Writes the type and the ambient, fog, sun and light values of the setup to the log;
        /// setup must not be null.
        /// </summary>
        private static void Log(WeatherCondition w)
        {
            Debug.Log("Weather condition " + w.weatherConditionType);
            Debug.Log("  ambColorNight " + w.setup.m_ambColorNight);
            Debug.Log("  m_ambColorDay " + w.setup.m_ambColorDay);
            Debug.Log("  m_fogColorNight " + w.setup.m_fogColorNight);
            Debug.Log("  m_fogColorMorning " + w.setup.m_fogColorMorning);
            Debug.Log("  m_fogColorDay " + w.setup.m_fogColorDay);
            Debug.Log("  m_fogColorEvening " + w.setup.m_fogColorEvening);
            Debug.Log("  m_fogColorSunNight " + w.setup.m_fogColorSunNight);
            Debug.Log("  m_fogColorSunMorning " + w.setup.m_fogColorSunMorning);
            Debug.Log("  m_fogColorSunDay " + w.setup.m_fogColorSunDay);
            Debug.Log("  m_fogColorSunEvening " + w.setup.m_fogColorSunEvening);
            Debug.Log("  m_fogDensityNight " + w.setup.m_fogDensityNight);
            Debug.Log("  m_fogDensityMorning " + w.setup.m_fogDensityMorning);
            Debug.Log("  m_fogDensityDay " + w.setup.m_fogDensityDay);
            Debug.Log("  m_fogDensityEvening " + w.setup.m_fogDensityEvening);
            Debug.Log("  m_sunColorMorning " + w.setup.m_sunColorMorning);
            Debug.Log("  m_sunColorNight " + w.setup.m_sunColorNight);
            Debug.Log("  m_sunColorDay " + w.setup.m_sunColorDay);
            Debug.Log("  m_sunColorEvening " + w.setup.m_sunColorEvening);
            Debug.Log("  m_lightIntensityDay " + w.setup.m_lightIntensityDay);
            Debug.Log("  m_lightIntensityNight " + w.setup.m_lightIntensityNight);
        }

        private static void AddWindOctaveLocal(long timeSec, int octave, float windPeriodDuration, ref float angle, ref float intensity)
        {
            // The seed changes every windPeriodDuration/octave seconds, so octave 8 changes eight
            // times as often as octave 1. For non-negative times the int cast works as a floor.
            UnityEngine.Random.InitState((int)((float)timeSec / (windPeriodDuration / octave)));
            angle += UnityEngine.Random.value * (Mathf.PI * 2f) / octave;
            // Adds a value in [-0.5/octave, 0.5/octave].
            intensity += -0.5f / octave + UnityEngine.Random.value / octave;
        }


    }
}
