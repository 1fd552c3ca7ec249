/*
 * Derives sky, cloud, sun, fog, rain and wind colors for the current weather. GetValheimColors has
 * GetTimeWeights split the day fraction into morning, day, evening and night weights and blends
 * the interpolated EnvSetup colors with them. It then applies a daytime blue tint, rain and fog
 * desaturation, sunset warming and a brightness scale before filling a ValheimColors. The fog,
 * rain and wind helpers take the same four weights, so all results follow one time-of-day split.
 * GetValheimColors reads and writes none of the class's static fields.
 */
using System.Collections.Generic;
using System.Linq;
using UnityEngine;

namespace Thoracle
{
    public static class ColorHelper
    {
        public class ColorEntry
        {
            public Color top; public Color bottom;
        }



        private static ColorEntry
        stormColor, fogColor;


        private static Dictionary<int, ColorEntry> timeIndex2Color= new Dictionary<int, ColorEntry>();

        private static bool initialized = false;

        public static  float m_sunHorizonTransitionH = 0.08f;
        public static float m_sunHorizonTransitionL = 0.02f;

        public struct GradientColors
        {
            public Color ZenitColor;
            public Color HorizontColor;
        }



        public static ValheimColors GetValheimColors(Weather weather)
        {
            float currentDayFraction = weather.GetCurrentDayFraction();

            EnvSetup setup = weather.InterpolatedSetup;


            float morningWeight;
            float dayWeight;
            float eveningWeight;
            float nightWeight;
            GetTimeWeights(currentDayFraction, out morningWeight, out dayWeight, out eveningWeight, out nightWeight);


            ValheimColors returnColors = new ValheimColors();

            // rainBlend starts at ClearToRain 0.2 and reaches 1 near 0.87; ClearToRain 0.5 gives
            // 0.45. stormFactor starts at rainBlend 0.7 and peaks at 0.99, since 0.3 times 3.3 is
            // 0.99.
            returnColors.rainBlend = Mathf.Clamp01((weather.ClearToRain - 0.2f) * 1.5f);
            returnColors.stormFactor = Mathf.Clamp01((returnColors.rainBlend - 0.7f) * 3.3f);


            // Exposure is 2.5 at full night, 1.25 at the peak of morning or evening and 0 in full
            // day.
            float exposure = (nightWeight + 0.5f * morningWeight + 0.5f * eveningWeight) * 2.5f;


            /* Horizont colors per state */
            Color horizonColor = setup.m_fogColorDay * dayWeight +
                setup.m_fogColorMorning * morningWeight +
                setup.m_fogColorEvening * eveningWeight +
                setup.m_fogColorNight * nightWeight;
            /* Zenit colors per state */
            Color zenithColor = Color.Lerp(setup.m_fogColorDay * 0.7f, setup.m_fogColorSunDay, 0.3f) * dayWeight +
                setup.m_fogColorSunMorning * morningWeight +
                setup.m_fogColorSunEvening * eveningWeight +
                setup.m_fogColorSunNight * nightWeight;


            /* Sun colors per state */
            Color sunColor = setup.m_sunColorDay * dayWeight +
                setup.m_sunColorMorning * morningWeight +
                setup.m_sunColorEvening * eveningWeight +
                setup.m_sunColorNight * nightWeight;







            // Pushes the daytime zenith toward blue: red drops 10%, green is held at or below 85%
            // of blue and blue is raised to at least 0.6. Color.Lerp clamps its factor, so the
            // tint is complete once dayWeight reaches about 0.67.
            if (dayWeight > 0f)
            {


                float green = Mathf.Min(zenithColor.g, zenithColor.b * 0.85f);
                float blue = Mathf.Max(zenithColor.b, 0.6f);
                Color dayZenithTint = new Color(zenithColor.r * 0.9f, green, blue, zenithColor.a);
                zenithColor = Color.Lerp(zenithColor, dayZenithTint, dayWeight * 1.5f);
            }



            // Rain desaturates only once ClearToRain passes 0.2, yet the factor uses ClearToRain
            // itself, so 0.5 keeps 65% of saturation. Fog desaturates from any value above zero by
            // the same formula.
            if (returnColors.rainBlend > 0)
            {
                zenithColor = ShiftSaturation(zenithColor, 1f - weather.ClearToRain * 0.7f);
            }

            if (weather.ClearToFog > 0)
            {
                zenithColor = ShiftSaturation(zenithColor, 1f - weather.ClearToFog * 0.7f);
            }

            float morningEveningWeight = morningWeight + eveningWeight;

            if (morningEveningWeight > 0f)
            {
                Color sunsetOrange = new Color(0.95f, 0.45f, 0.1f, 1f);

                Color warmHorizon = horizonColor;

                // Raises red to at least 0.55 and green to at least 0.35 and cuts blue by 40%,
                // then moves 30% toward the fixed orange. At full morning or evening the horizon
                // ends 80% of the way to this warm color, and fog then removes up to 40% of its
                // saturation.
                warmHorizon.r = Mathf.Max(warmHorizon.r, 0.55f);
                warmHorizon.g = Mathf.Max(warmHorizon.g, 0.35f);
                warmHorizon.b *= 0.6f;

                warmHorizon = Color.Lerp(warmHorizon, sunsetOrange, 0.3f);

                horizonColor = Color.Lerp(horizonColor, warmHorizon, morningEveningWeight * 0.8f);
                horizonColor = ShiftSaturation(horizonColor, 1f - weather.ClearToFog * 0.4f);

            }

            // Morning and evening light count half toward day intensity and half toward night
            // intensity. Brightness is clamped to 0.15..1, so the sky never turns fully black and
            // is never scaled above the blended colors.
            float dayLightWeight = dayWeight + morningWeight * 0.5f + eveningWeight * 0.5f;
            float nightLightWeight = nightWeight + morningWeight * 0.5f + eveningWeight * 0.5f;

            float intensity = setup.m_lightIntensityDay * dayLightWeight + setup.m_lightIntensityNight * nightLightWeight;


            float brightness = Mathf.Clamp(intensity, 0.15f, 1);

            Color finalZenithColor = zenithColor * brightness;
            Color finalHorizonColor = horizonColor * brightness;



            returnColors.ZenithColor = finalZenithColor;
            returnColors.HorizonColor = finalHorizonColor;

            // Cloud colors are the brightened sky colors with HSV value raised by 40% and capped
            // at 1, then kept at 40% saturation at the zenith and 80% at the horizon.
            returnColors.CloudZenithColor = ShiftSaturation(ShiftValue(finalZenithColor, 1.4f), 0.4f);
            returnColors.CloudHorizonColor = ShiftSaturation( ShiftValue(finalHorizonColor,1.4f), 0.8f);

            returnColors.SunColor = sunColor;
            returnColors.Exposure = exposure;
            returnColors.rainDropColor = GetRainColor(setup, morningWeight, dayWeight, eveningWeight, nightWeight);
            returnColors.windStreakColor = GetWindStreakColor(setup, morningWeight, dayWeight, eveningWeight, nightWeight);
            returnColors.windStreakColor = returnColors.SunColor;
            returnColors.windStreakColor = GetWindColor(setup, morningWeight, dayWeight, eveningWeight, nightWeight);

            returnColors.fogColor = GetFogColor(setup, morningWeight, dayWeight, eveningWeight, nightWeight);

            // lightIntensity starts at zero in the new struct, so the result is 2 plus the sun's
            // grayscale weighted by morning, twice day, and evening. Full day with grayscale 0.8
            // gives 3.6.
            returnColors.lightIntensity += 2f + (morningWeight + 2f * dayWeight + eveningWeight) * returnColors.SunColor.grayscale;

            return returnColors;
        }

        public struct ValheimColors
        {
            public Color ZenithColor;
            public Color HorizonColor;
            public Color CloudZenithColor;
            public Color CloudHorizonColor;
            public Color SunColor;
            public float Exposure;
            public Color rainDropColor;
            public Color windStreakColor;
            public Color fogColor;

            public float rainBlend;
            public float stormFactor;
            public float lightIntensity;
        }


        static float GetGreyFactor(Weather weather, bool zenith)
        {
            float factor = 0.0f;

            float maxWeather = Mathf.Max(weather.ClearToFog, weather.ClearToRain);



            if (maxWeather < 0.5f)
            {
                factor = Mathf.Lerp(0.2f, 0.35f, maxWeather * 2);
            }
            else
            {
                factor = Mathf.Lerp(0.35f, 0.7f, (maxWeather - 0.5f) * 2f);
            }

            if (!zenith)
                factor -= 0.05f;

            return Mathf.Max(0, factor);
        }



        /// <summary>
        /// When the fog color's HSV value is below 0.6, it is lifted to 0.6 and its saturation
        /// halved. Alpha is then fixed at 0.6 whatever the input.
        /// </summary>
        static Color GetRainColor(EnvSetup setup, float morningWeight, float dayWeight, float eveningWeight, float  nightWeight)
        {
            Color fogColor = GetFogColor(setup, morningWeight, dayWeight, eveningWeight, nightWeight);

            float threshold = 0.6f;

            Color.RGBToHSV(fogColor, out float h, out float s, out float v);

            if (v < threshold)
            {

                v = threshold;
                s *= 0.5f;

                fogColor = Color.HSVToRGB(h, s, v);
            }

            fogColor.a = 0.6f;

            return fogColor;
        }

        static Color GetWindStreakColor(EnvSetup setup, float morningWeight, float dayWeight, float eveningWeight, float nightWeight)
        { 
            return ShiftSaturation(GetWindColor(setup, morningWeight, dayWeight, eveningWeight, nightWeight), 0.7f);
        }

        static Color GetWindLineColor(EnvSetup setup, float morningWeight, float dayWeight, float eveningWeight, float nightWeight)
        {
            Color windlineColor = MaterialCreator.GetWindLineMaterial().color;

            Color mixedColor = MixColor(GetFogColor(setup, morningWeight, dayWeight, eveningWeight, nightWeight), windlineColor, 0.8f);

            mixedColor.a = 1.0f;
            return mixedColor;
        }



        /// <summary>
        /// Starts from the night sun color. In morning or evening it blends toward the day sun
        /// color, by 0.5 plus half the day weight when day is present, or otherwise by 0.5 minus
        /// half the night weight; day 0.4 gives 0.7 and night 0.6 gives 0.2. Full day uses the day
        /// color. The result has half the saturation and 70% of the value.
        /// </summary>
        public static Color GetWindColor(EnvSetup setup, float morningWeight, float dayWeight, float eveningWeight, float nightWeight)
        {

            Color dayColor = setup.m_sunColorDay;
            Color windColor = setup.m_sunColorNight;

            


            if (morningWeight > 0f)
            {

                if (dayWeight > 0)
                {
                    windColor = Color.Lerp(windColor, dayColor, 0.5f + 0.5f * dayWeight);
                }
                else
                {
                    windColor = Color.Lerp(windColor, dayColor, 0.5f - 0.5f * nightWeight);
                }
            }
            else if (eveningWeight > 0f)
            {
                if (dayWeight > 0)
                {
                    windColor = Color.Lerp(windColor, dayColor, 0.5f + 0.5f * dayWeight);
                }
                else
                {
                    windColor = Color.Lerp(windColor, dayColor, 0.5f - 0.5f * nightWeight);
                }
            }
            else
            {
                if (dayWeight > 0f)
                {
                    windColor = dayColor;
                }
            }
            return ShiftValue(ShiftSaturation(windColor,0.5f),0.7f);
        }

        /// <summary>
        /// Blends at most two fog colors: day fog is the base when any day weight exists, otherwise
        /// night fog, and morning or evening fog is the transition. Since the active pair of
        /// weights sums to 1, lerping from transition to base by baseWeight gives each its share;
        /// at fraction 0.3, day and morning are 0.5 each and the result lies halfway. With no
        /// transition the base comes back unchanged.
        /// </summary>
        static Color GetFogColor(EnvSetup setup, float morningWeight, float dayWeight, float eveningWeight, float nightWeight)
        {
            

            Color baseColor = Color.white;
            Color transitionColor = Color.white;

            float baseWeight = -1;
            float transitionWeight = -1;

            if (dayWeight > 0f)
            {
                baseColor = setup.m_fogColorDay;
                baseWeight = dayWeight;
                if (morningWeight > 0f)
                {
                    transitionWeight = morningWeight;
                    transitionColor = setup.m_fogColorMorning;
                }
                else  if (eveningWeight > 0f)
                {
                    transitionWeight = eveningWeight;
                    transitionColor = setup.m_fogColorEvening;
                }
            }
            else
            {
                baseColor = setup.m_fogColorNight;
                baseWeight = nightWeight;
                if (morningWeight > 0f)
                {
                    transitionWeight = morningWeight;
                    transitionColor = setup.m_fogColorMorning;
                }
                else  if (eveningWeight > 0f)
                {
                    transitionWeight = eveningWeight;
                    transitionColor = setup.m_fogColorEvening;
                }
            }

            var mixedColor = baseColor;
            if (transitionWeight > 0f)
            {
                mixedColor = Color.Lerp(transitionColor, baseColor, baseWeight);
            }
            return mixedColor;




        }

        /// <summary>
        /// Scales HSV value and clamps it to 0..1 while keeping hue and saturation. Color.HSVToRGB
        /// returns alpha 1, so the input alpha is lost; ShiftSaturation does the same.
        /// </summary>
        public static Color ShiftValue(Color color, float value)
        {
            Color.RGBToHSV(color, out float h, out float s, out float v);
            return Color.HSVToRGB(h, s, Mathf.Clamp(v * value, 0f, 1f)); // Keine Änderung an Saturation oder Hue
        }


        public static Color ShiftSaturation(Color color, float saturation)
        {
            Color.RGBToHSV(color, out float h, out float s, out float v);
            return Color.HSVToRGB(h, s * saturation, v);
        }

        static Color Desaturate(Color color, float amount)
        {
            float luminance = color.r * 0.3f + color.g * 0.59f + color.b * 0.11f;
            Color gray = new Color(luminance, luminance, luminance, color.a);
            return Color.Lerp(color, gray, amount);
        }

        public static Color MixColor(Color colorA, Color colorB, float range)
        {
            return Color.Lerp(colorA, colorB, range);
        }

        /// <summary>
        /// Bands of the day fraction: night until 0.15, night to morning until 0.25, morning to day
        /// until 0.35, full day until 0.65, day to evening until 0.75, evening to night until 0.85,
        /// then night. Each transition band eases one weight in with SmoothStep and gives the other
        /// its complement, so at most two weights are nonzero. Fraction 0.2 gives morning 0.5 and
        /// night 0.5.
        /// </summary>
        private static void GetTimeWeights(float fraction, out float morning, out float day, out float evening, out float night)
        {
            morning = 0f;
            day = 0f;
            evening = 0f;
            night = 0f;

            // Morning
            if (fraction >= 0.15f && fraction < 0.25f)
            {

                morning = Mathf.SmoothStep(0f, 1f, (fraction - 0.15f) / 0.1f);
                night = 1 - morning;
            }
            // Übergang Morning -> Day
            else if (fraction >= 0.25f && fraction < 0.35f)
            {

                day = Mathf.SmoothStep(0f, 1f, (fraction - 0.25f) / 0.1f);
                morning = 1 - day;
            }
            // Day bleibt für längere Zeit
            else if (fraction >= 0.35f && fraction < 0.65f)
            {
                day = 1f;
            }
            // Übergang Day -> Evening
            else if (fraction >= 0.65f && fraction < 0.75f)
            {

                evening = Mathf.SmoothStep(0f, 1f, (fraction - 0.65f) / 0.1f);
                day = 1f - evening;
            }
            // Übergang Evening -> Night
            else if (fraction >= 0.75f && fraction < 0.85f)
            {
                night = Mathf.SmoothStep(0f, 1f, (fraction - 0.75f) / 0.1f);
                evening = 1f - night;
            }
            // Night bleibt für längere Zeit
            else
            {
                night = 1f;
            }

            // Normalisierung (damit alle zusammen = 1.0 ergeben)
            float sum = Mathf.Max(morning + day + evening + night, 0.1f);
            morning /= sum;
            day /= sum;
            evening /= sum;
            night /= sum;
        }

    }
}
