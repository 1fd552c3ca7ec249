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


            float m_sunGridColorTransitionMorning;
            float m_sunGridColorTransitionDay;
            float m_sunGridColorTransitionEvening;
            float m_sunGridColorTransitionNight;
            GetTimeWeights(currentDayFraction, out m_sunGridColorTransitionMorning, out m_sunGridColorTransitionDay, out m_sunGridColorTransitionEvening, out m_sunGridColorTransitionNight);


            ValheimColors returnColors = new ValheimColors();

            returnColors.rainBlend = Mathf.Clamp01((weather.ClearToRain - 0.2f) * 1.5f);
            returnColors.stormFactor = Mathf.Clamp01((returnColors.rainBlend - 0.7f) * 3.3f);


            float Exposure = (m_sunGridColorTransitionNight + 0.5f * m_sunGridColorTransitionMorning + 0.5f * m_sunGridColorTransitionEvening) * 2.5f;


            /* Horizont colors per state */
            Color cc03 = setup.m_fogColorDay * m_sunGridColorTransitionDay +
                setup.m_fogColorMorning * m_sunGridColorTransitionMorning +
                setup.m_fogColorEvening * m_sunGridColorTransitionEvening +
                setup.m_fogColorNight * m_sunGridColorTransitionNight;
            /* Zenit colors per state */
            Color cc = Color.Lerp(setup.m_fogColorDay * 0.7f, setup.m_fogColorSunDay, 0.3f) * m_sunGridColorTransitionDay +
                setup.m_fogColorSunMorning * m_sunGridColorTransitionMorning +
                setup.m_fogColorSunEvening * m_sunGridColorTransitionEvening +
                setup.m_fogColorSunNight * m_sunGridColorTransitionNight;


            /* Sun colors per state */
            Color cc9 = setup.m_sunColorDay * m_sunGridColorTransitionDay +
                setup.m_sunColorMorning * m_sunGridColorTransitionMorning +
                setup.m_sunColorEvening * m_sunGridColorTransitionEvening +
                setup.m_sunColorNight * m_sunGridColorTransitionNight;




            Color cc08 = setup.m_fogColorDay * m_sunGridColorTransitionDay + setup.m_fogColorMorning * m_sunGridColorTransitionMorning + setup.m_fogColorEvening * m_sunGridColorTransitionEvening + setup.m_fogColorNight * m_sunGridColorTransitionNight;



            if (m_sunGridColorTransitionDay > 0f)
            {


                float num5 = Mathf.Min(cc.g, cc.b * 0.85f);
                float num6 = Mathf.Max(cc.b, 0.6f);
                Color b2 = new Color(cc.r * 0.9f, num5, num6, cc.a);
                cc = Color.Lerp(cc, b2, m_sunGridColorTransitionDay * 1.5f);
            }



            if (returnColors.rainBlend > 0)
            {
                cc = ShiftSaturation(cc, 1f - weather.ClearToRain * 0.7f);
            }

            if (weather.ClearToFog > 0)
            {
                cc = ShiftSaturation(cc, 1f - weather.ClearToFog * 0.7f);
            }

            float mereningEvening = m_sunGridColorTransitionMorning + m_sunGridColorTransitionEvening;

            if (mereningEvening > 0f)
            {
                Color b = new Color(0.95f, 0.45f, 0.1f, 1f);

                Color a = cc03;

                a.r = Mathf.Max(a.r, 0.55f);
                a.g = Mathf.Max(a.g, 0.35f);
                a.b *= 0.6f;

                a = Color.Lerp(a, b, 0.3f);

                cc03 = Color.Lerp(cc03, a, mereningEvening * 0.8f);
                cc03 = ShiftSaturation(cc03, 1f - weather.ClearToFog * 0.4f);

            }

            float Money2 = m_sunGridColorTransitionDay + m_sunGridColorTransitionMorning * 0.5f + m_sunGridColorTransitionEvening * 0.5f;
            float Money3 = m_sunGridColorTransitionNight + m_sunGridColorTransitionMorning * 0.5f + m_sunGridColorTransitionEvening * 0.5f;

            float value5 = setup.m_lightIntensityDay * Money2 + setup.m_lightIntensityNight * Money3;
            float intensity = setup.m_lightIntensityDay * Money2 + setup.m_lightIntensityNight * Money3;


            float Money97 = Mathf.Clamp(value5, 0.15f, 1);
            float Money98 = Mathf.Clamp(intensity, 0.15f, 1);

            Color value9;
            Color value10;
            value9 = cc * Money97;
            value10 = cc03 * Money98;



            returnColors.ZenithColor = value9;
            returnColors.HorizonColor = value10;

            returnColors.CloudZenithColor = ShiftSaturation(ShiftValue(value9, 1.4f), 0.4f);
            returnColors.CloudHorizonColor = ShiftSaturation( ShiftValue(value10,1.4f), 0.8f);

            returnColors.SunColor = cc9;
            returnColors.Exposure = Exposure;
            returnColors.rainDropColor = GetRainColor(setup, m_sunGridColorTransitionMorning, m_sunGridColorTransitionDay, m_sunGridColorTransitionEvening, m_sunGridColorTransitionNight);
            returnColors.windStreakColor = GetWindStreakColor(setup, m_sunGridColorTransitionMorning, m_sunGridColorTransitionDay, m_sunGridColorTransitionEvening, m_sunGridColorTransitionNight);
            returnColors.windStreakColor = returnColors.SunColor;
            returnColors.windStreakColor = GetWindColor(setup, m_sunGridColorTransitionMorning, m_sunGridColorTransitionDay, m_sunGridColorTransitionEvening, m_sunGridColorTransitionNight);

            returnColors.fogColor = GetFogColor(setup, m_sunGridColorTransitionMorning, m_sunGridColorTransitionDay, m_sunGridColorTransitionEvening, m_sunGridColorTransitionNight);

            returnColors.lightIntensity += 2f + (m_sunGridColorTransitionMorning + 2f * m_sunGridColorTransitionDay + m_sunGridColorTransitionEvening) * returnColors.SunColor.grayscale;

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



        static Color GetRainColor(EnvSetup setup, float morningWeight, float dayWeight, float eveningWeight, float  nightWeight)
        {
            Color skyboxColor = GetFogColor(setup, morningWeight, dayWeight, eveningWeight, nightWeight);

            float threshold = 0.6f;

            Color.RGBToHSV(skyboxColor, out float h, out float s, out float v);

            if (v < threshold)
            {

                v = threshold;
                s *= 0.5f;

                skyboxColor = Color.HSVToRGB(h, s, v);
            }

            skyboxColor.a = 0.6f;

            return skyboxColor;
        }

        static Color GetWindStreakColor(EnvSetup setup, float morningWeight, float dayWeight, float eveningWeight, float nightWeight)
        { 
            Color skyboxColor = GetFogColor(setup, morningWeight, dayWeight, eveningWeight, nightWeight);

            var white = UnityEngine.Color.yellow;

            var mixedColor = MixColor(skyboxColor, white, 0.2f);

            return ShiftSaturation(GetWindColor(setup, morningWeight, dayWeight, eveningWeight, nightWeight), 0.7f);
        }

        static Color GetWindLineColor(EnvSetup setup, float morningWeight, float dayWeight, float eveningWeight, float nightWeight)
        {
            Color windlineColor = MaterialCreator.GetWindLineMaterial().color;

            Color mixedColor = MixColor(GetFogColor(setup, morningWeight, dayWeight, eveningWeight, nightWeight), windlineColor, 0.8f);

            mixedColor.a = 1.0f;
            return mixedColor;
        }



        public static Color GetWindColor(EnvSetup setup, float morningWeight, float dayWeight, float eveningWeight, float nightWeight)
        {

            Color nightColor = Color.white;
            Color skyboxColor = Color.white;

            nightColor = setup.m_sunColorDay;
            skyboxColor = setup.m_sunColorNight;

            


            if (morningWeight > 0f)
            {

                if (dayWeight > 0)
                {
                    skyboxColor = Color.Lerp(skyboxColor, nightColor, 0.5f + 0.5f * dayWeight);
                }
                else
                {
                    skyboxColor = Color.Lerp(skyboxColor, nightColor, 0.5f - 0.5f * nightWeight);
                }
            }
            else if (eveningWeight > 0f)
            {
                if (dayWeight > 0)
                {
                    skyboxColor = Color.Lerp(skyboxColor, nightColor, 0.5f + 0.5f * dayWeight);
                }
                else
                {
                    skyboxColor = Color.Lerp(skyboxColor, nightColor, 0.5f - 0.5f * nightWeight);
                }
            }
            else
            {
                if (dayWeight > 0f)
                {
                    skyboxColor = nightColor;
                }
                else
                {
                    skyboxColor = skyboxColor;
                }
            }
            return ShiftValue(ShiftSaturation(skyboxColor,0.5f),0.7f);
        }

        static Color GetFogColor(EnvSetup setup, float morningWeight, float dayWeight, float eveningWeight, float nightWeight)
        {
            

            var dayColor = setup.m_fogColorDay;
            var morningColor = setup.m_fogColorMorning;
            var eveningColor = setup.m_fogColorEvening;

            Color nightColor = Color.white;
            Color skyboxColor = Color.white;

            float weight1 = -1;
            float weight2 = -1;

            if (dayWeight > 0f)
            {
                nightColor = setup.m_fogColorDay;
                weight1 = dayWeight;
                if (morningWeight > 0f)
                {
                    weight2 = morningWeight;
                    skyboxColor = setup.m_fogColorMorning;
                }
                else  if (eveningWeight > 0f)
                {
                    weight2 = eveningWeight;
                    skyboxColor = setup.m_fogColorEvening;
                }
            }
            else
            {
                nightColor = setup.m_fogColorNight;
                weight1 = nightWeight;
                if (morningWeight > 0f)
                {
                    weight2 = morningWeight;
                    skyboxColor = setup.m_fogColorMorning;
                }
                else  if (eveningWeight > 0f)
                {
                    weight2 = eveningWeight;
                    skyboxColor = setup.m_fogColorEvening;
                }
            }

            var mixedColor = nightColor;
            if (weight2 > 0f)
            {
                mixedColor = Color.Lerp(skyboxColor, nightColor, weight1);
            }
            return mixedColor;




        }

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
