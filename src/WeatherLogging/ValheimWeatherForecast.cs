/*
 * Prints a one-day weather and wind forecast to the Unity log, computed offline from the game time
 * without asking the running game. GenerateWeatherVision walks forward from the start second and
 * stops at every wind or weather period boundary. At each step it rolls the weather from the
 * period index through UnityRNG and picks an ocean weather by weight. GetGlobalWind builds wind
 * from four seeded octaves, and the weather's wind range then rescales that intensity. All lookups
 * use the two static tables, and only the UnityRNG instances keep state.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using UnityEngine;
using static EnvMan;


namespace Thoracle
{

    public class ValheimWeatherForecast
    {
        // --- Valheim Konstanten ---
        public const double WIND_PERIOD = 125.0;
        /// <summary>
        /// Seconds per weather roll; every second in the same 666-second block gets the same
        /// weather.
        /// </summary>
        public const int WEATHER_PERIOD = 666;
        /// <summary>
        /// Seconds per game day, also used to turn seconds into a 24-hour clock.
        /// </summary>
        public const int DAY_LENGTH = 1800;
        /// <summary>
        /// Earliest second that is forecast; earlier start times are raised to it.
        /// </summary>
        public const int INTRO_TIME = 2040;

        // Wetter-Profile (Min/Max Wind)
        private static readonly Dictionary<string, WeatherConfig> Weathers = new Dictionary<string, WeatherConfig>
    {
        { "Clear", new WeatherConfig { WindMin = 0.1, WindMax = 0.6 } },
        { "Rain", new WeatherConfig { WindMin = 0.5, WindMax = 1.0 } },
        { "Misty", new WeatherConfig { WindMin = 0.1, WindMax = 0.3 } },
        { "ThunderStorm", new WeatherConfig { WindMin = 0.8, WindMax = 1.0 } },
        { "LightRain", new WeatherConfig { WindMin = 0.1, WindMax = 0.6 } },
        { "DeepForest Mist", new WeatherConfig { WindMin = 0.1, WindMax = 0.6 } },
        { "SwampRain", new WeatherConfig { WindMin = 0.1, WindMax = 0.3 } },
        { "SnowStorm", new WeatherConfig { WindMin = 0.8, WindMax = 1.0 } },
        { "Snow", new WeatherConfig { WindMin = 0.1, WindMax = 0.6 } },
        { "Heath clear", new WeatherConfig { WindMin = 0.4, WindMax = 0.8 } },
        { "Twilight Snowstorm", new WeatherConfig { WindMin = 0.7, WindMax = 1.0 } },
        { "Twilight Snow", new WeatherConfig { WindMin = 0.3, WindMax = 0.6 } },
        { "Twilight Clear", new WeatherConfig { WindMin = 0.2, WindMax = 0.6 } },
        { "Ashrain", new WeatherConfig { WindMin = 0.1, WindMax = 0.5 } },
        { "Darklands dark", new WeatherConfig { WindMin = 0.1, WindMax = 0.6 } }
    };

        // Biom-Zuweisung
        private static readonly Dictionary<string, List<BiomeOption>> BiomeData = new Dictionary<string, List<BiomeOption>>
    {
        { "intro", new List<BiomeOption> { new BiomeOption { Weight = 1.0, Name = "ThunderStorm" } } },
        { "meadows", new List<BiomeOption> { new BiomeOption { Weight = 5.0, Name = "Clear" }, new BiomeOption { Weight = 0.2, Name = "Rain" }, new BiomeOption { Weight = 0.2, Name = "Misty" },new BiomeOption { Weight = 0.2, Name = "ThunderStorm" }, new BiomeOption { Weight = 0.2, Name = "LightRain" } } },
        { "blackforest", new List<BiomeOption> { new BiomeOption { Weight = 2.0, Name = "DeepForest Mist" }, new BiomeOption { Weight = 0.1, Name = "Rain" }, new BiomeOption { Weight = 0.1, Name = "Misty" },new BiomeOption { Weight = 0.1, Name = "ThunderStorm" } } },
        { "swamp", new List<BiomeOption> { new BiomeOption { Weight = 1.0, Name = "SwampRain" } } },
        { "mountain", new List<BiomeOption> { new BiomeOption { Weight = 1.0, Name = "SnowStorm" }, new BiomeOption { Weight = 5.0, Name = "Snow" } } },
        { "plains", new List<BiomeOption> { new BiomeOption { Weight = 2.0, Name = "Heath clear" }, new BiomeOption { Weight = 0.4, Name = "Misty" }, new BiomeOption { Weight = 0.4, Name = "LightRain" } } },
        { "ocean", new List<BiomeOption> { new BiomeOption { Weight = 0.1, Name = "Rain" }, new BiomeOption { Weight = 0.1, Name = "LightRain" }, new BiomeOption { Weight = 0.1, Name = "Misty" }, new BiomeOption { Weight = 1.0, Name = "Clear" }, new BiomeOption { Weight = 0.1, Name = "ThunderStorm" } } },
        { "deepnorth", new List<BiomeOption> { new BiomeOption { Weight = 0.5, Name = "Twilight Snowstorm" }, new BiomeOption { Weight = 1.0, Name = "Twilight Snow" },new BiomeOption { Weight = 1.0, Name = "Twilight Clear" } } },
        { "ashlands", new List<BiomeOption> { new BiomeOption { Weight = 1.0, Name = "Ashrain" } } },
        { "mistlands", new List<BiomeOption> { new BiomeOption { Weight = 1.0, Name = "Darklands dark" } } }
    };

        // --- Hauptmethode ---
        public void GenerateWeatherVision(int startDay, int startHour)
        {
            // The hour is scaled to 75 seconds (1800/24); for example day 2, hour 6 gives
            // 3600+450=4050, while day 1, hour 0 gives 1800 and is raised to 2040.
            double startSec = Math.Max(INTRO_TIME, startDay * DAY_LENGTH + startHour * (DAY_LENGTH / 24.0));
            // The forecast covers exactly one game day of seconds from the start.
            double endSec = startSec + DAY_LENGTH;


            UnityEngine.Debug.Log($"--- Wetter-Vision für Tag {startDay} beginnt ---");

            double currentSec = startSec;
            while (currentSec < endSec)
            {
                // Valheim Weather Roll (deterministisch basierend auf 666s Zyklus)
                double weatherSeed = Math.Floor(currentSec / WEATHER_PERIOD);
                // Seeding with the period index makes the roll repeatable: seconds 4050 and 4600
                // both give index 6 and the same weather.
                double weatherRoll = new UnityRNG((int)weatherSeed).RandomRange(); // Range [0, 1]

                WindState globalWind = GetGlobalWind(currentSec);

                // Wetter für Ozean-Spawn
                string currentWeather = GetWeather(BiomeData["ocean"], weatherRoll);
                // The global intensity is rescaled into the chosen weather's own wind range.
                double adjWind = GetBiomespecificWind(currentWeather, globalWind.Intensity);



                // Log-Ausgabe
                double globalAngle = globalWind.Angle;

                UnityEngine.Debug.Log($"[{SecondsToTime(currentSec)}] Wetter: {currentWeather} | Wind: {GetDirectionName(globalWind.From)} ({globalAngle}) ({globalWind.Intensity:P0}) ({adjWind:P0})");

                // The returned environment is not used.
                EnvMan.instance.GetCurrentEnvironment();

                // Nächsten Zeitschritt berechnen (Wind-Zyklus oder Wetter-Zyklus)
                double nextWindUpdate = (Math.Floor(currentSec / WIND_PERIOD) + 1) * WIND_PERIOD;
                // The loop jumps to whichever boundary comes first; from 4050 the next wind
                // boundary is 33*125=4125 and the next weather boundary is 7*666=4662, so it moves
                // to 4125.
                double nextWeatherUpdate = (Math.Floor(currentSec / WEATHER_PERIOD) + 1) * WEATHER_PERIOD;
                currentSec = Math.Min(nextWindUpdate, nextWeatherUpdate);
            }
            UnityEngine.Debug.Log($"--- Ende der Vision ---");
        }

        /// <summary>
        /// Picks a name by cumulative weight. For the ocean list the total is 1.4, and a roll of
        /// 0.5 gives target 0.7. The running sums 0.1, 0.2, 0.3 and 1.3 reach it at "Clear".
        /// </summary>
        private static string GetWeather(List<BiomeOption> options, double roll)
        {
            double totalWeight = options.Sum(o => o.Weight);
            double target = totalWeight * roll;
            double currentWeight = 0;

            foreach (var opt in options)
            {
                currentWeight += opt.Weight;
                if (target < currentWeight) return opt.Name;
            }
            // Reached when the roll is exactly 1, because the target then equals the total and
            // never falls below it. An empty list throws here from Last().
            return options.Last().Name;
        }

        private static void AddOctave(double time, int octave, WindState wind)
        {
            // The octave's seed changes every 1000/octave seconds; at time 4050, octave 2 gives
            // floor(4050/500)=8.
            var rng = new UnityRNG((int)Math.Floor(time / (1000.0 / octave)));
            // Higher octaves add smaller turns, up to 2π/octave radians.
            wind.Angle += rng.Random() * 2.0 * Math.PI / octave;
            // Adds a value in [-0.5/octave, 0.5/octave], so finer octaves shift intensity less.
            wind.Intensity += (rng.Random() - 0.5) / octave;
        }

        /// <summary>
        /// Sums octaves 1, 2, 4 and 8 starting from angle 0 and intensity 0.5, then clamps the
        /// intensity and turns the angle into degrees in (-180, 180].
        /// </summary>
        private static WindState GetGlobalWind(double time)
        {
            var wind = new WindState { Angle = 0, Intensity = 0.5, From = 0 };
            AddOctave(time, 1, wind);
            AddOctave(time, 2, wind);
            AddOctave(time, 4, wind);
            AddOctave(time, 8, wind);

            // The four octaves can move intensity by up to ±0.9375, so it is clamped to [0, 1].
            wind.Intensity = Math.Max(0, Math.Min(1, wind.Intensity));
            wind.Angle = (wind.Angle * 180) / Math.PI;

            while (wind.Angle > 180) wind.Angle -= 360;
            // From is the opposite bearing; an angle of 40° gives 220, which wraps to -140.
            wind.From = wind.Angle + 180;
            while (wind.From > 180) wind.From -= 360;

            return wind;
        }

        /// <summary>
        /// Maps intensity linearly into the weather's range: Clear (0.1 to 0.6) at 0.5 gives 0.35.
        /// A name missing from the table keeps the global intensity.
        /// </summary>
        private double GetBiomespecificWind(string weatherName, double globalIntensity)
        {
            if (Weathers.TryGetValue(weatherName, out WeatherConfig config))
            {
                return config.WindMin + (config.WindMax - config.WindMin) * globalIntensity;
            }
            return globalIntensity;
        }

        private static string SecondsToTime(double secs)
        {
            if (secs <= INTRO_TIME) return "Intro";
            // Seconds within the day are multiplied by 48 to get clock seconds: 4050 % 1800 = 450,
            // and 450*48 = 21600, which is 06:00.
            TimeSpan ts = TimeSpan.FromSeconds(secs % DAY_LENGTH * 24 * 3600 / DAY_LENGTH);
            return $"{ts.Hours:D2}:{ts.Minutes:D2}";
        }

        private static string GetDirectionName(double value)
        {
            // Shifts angles so they lie in (-22.5, 337.5], which the eight 45° sectors cover. For
            // example -140 becomes 220, which falls in SW (202.5, 247.5].
            if (value < -22.5) value += 360;
            string[] dirs = { "North", "NE", "East", "SE", "South", "SW", "West", "NW" };
            for (int i = 0; i < dirs.Length; i++)
            {
                double d1 = -22.5 + i * 45;
                double d2 = 22.5 + i * 45;
                if (value > d1 && value <= d2) return dirs[i];
            }
            // Reached only for exactly -22.5, which is neither below -22.5 nor above the first
            // sector's lower bound.
            return "North";
        }

        // --- Hilfsklassen ---

        private struct BiomeOption { public double Weight; public string Name; }
        /// <summary>
        /// The wind range that a weather's intensity is mapped into.
        /// </summary>
        private struct WeatherConfig { public double WindMin; public double WindMax; }

        /// <summary>
        /// Mutable reference type so each AddOctave call can add into the same instance.
        /// </summary>
        private class WindState
        {
            /// <summary>
            /// Radians while octaves are added, then degrees in (-180, 180] after GetGlobalWind.
            /// </summary>
            public double Angle;
            /// <summary>
            /// Ends clamped to [0, 1].
            /// </summary>
            public double Intensity;
            /// <summary>
            /// The bearing opposite Angle, in degrees in (-180, 180].
            /// </summary>
            public double From;
        }


        /// <summary>
        /// Four-word xorshift generator, so a given seed always yields the same sequence.
        /// </summary>
        class UnityRNG
        {
            private uint a, b, c, d;

            public UnityRNG(int seed)
            {
                a = (uint)seed;
                // Each state word comes from the previous one by multiplying and adding 1; int
                // multiplication wraps on overflow in the default unchecked context.
                b = (uint)(Imul((int)a, 1812433253) + 1);
                c = (uint)(Imul((int)b, 1812433253) + 1);
                d = (uint)(Imul((int)c, 1812433253) + 1);
            }

            private int Imul(int a, int b) => a * b;

            public uint Next()
            {
                uint t = a ^ (a << 11);
                uint tt = t ^ (t >> 8);
                a = b; b = c; c = d;
                // Shifts the state along and mixes the oldest word into the new last word, which
                // is returned.
                d = d ^ (d >> 19) ^ tt;
                return d;
            }

            /// <summary>
            /// The shift drops the top 9 bits in uint arithmetic, and dividing by 4294967295 puts
            /// the result in [0, 1].
            /// </summary>
            public double Random() => ((Next() << 9) / 4294967295.0);
            /// <summary>
            /// Same range as Random, but reversed.
            /// </summary>
            public double RandomRange() => 1.0 - Random();
        }
    }
}
