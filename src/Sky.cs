/*
 * Draws a sky around the vision's main object from three nested meshes: an atmosphere sphere, a
 * star-field sphere and a cloud dome. Each frame it drives their materials from the controller's
 * Weather. Initialize must run first. It casts the controller to VisionControllerOcean, builds the
 * meshes under that controller's main object and creates the rain, wind and fog emitters. While
 * the vision is active and weather exists, Update sends sun and moon directions, storm and
 * lightning values, star exposure and wind-scrolled cloud offsets and colors to the materials,
 * then hands the same day fraction to each emitter. EndVision hides everything through
 * SetActive(false).
 */
using System;
using System.Linq;
using UnityEngine;

namespace Thoracle
{
    public class Sky : MonoBehaviour, ThoracleMod.IThoracleComponent
    {
        private GameObject atmoSphere;
        private GameObject starFieldSphere;
        private GameObject cloudDome;

        Material atmoSphereMaterial;
        Material starFieldSphereMaterial;
        Material cloudSphereMaterial;
        Material fogSphereMaterial;

        private Color dayColor;
        private Color nightColor;

        private Color cloudColor;

        private GameObject sunPivot;
        private GameObject moonPivot;

        private float elapsed = 0;

        private Renderer sunRenderer;
        private Material sunMaterial;

        private VisionControllerOcean visionControllerOcean;

        private float overallRadius = 1f;
        private float sunStartAngle = -1;

        private GameObject windBall; 

        RainEmitter rainEmitter;
        WindEmitter windEmitter;
        FogEmitter fogEmitter;

        Vector2 currentWindOffset = Vector2.zero;
        Vector2 currentWindOffsetRain = Vector2.zero;
        Vector3 north = Vector3.forward;


        /// <summary>
        /// Computed once, when the type is first initialized, so a later change to the hour length
        /// does not reach it. Cloud drift per second is wind times 0.2 divided by the hour length,
        /// so each hour length of elapsed time moves the cloud UVs by 0.2 times the wind vector.
        /// </summary>
        static private float WIND_TO_CLOUD_FACTOR = 0.2f / ThoracleMod.getHourLength();
        /// <summary>
        /// Mesh resolution passed to both CreateSphere and CreateDome as the segment and ring
        /// counts.
        /// </summary>
        static private int segments = 64;
        static private int totalRings = 32;

        Vector2 currentAlpha = new Vector2(1, 0);
        private int overallRotationY = 90;

        /// <summary>
        /// GetGapColor blends these two: the lightest color at day fraction 0.5, the darkest at 0
        /// and 1.
        /// </summary>
        Color darkestGapColor = new Color(0.10f, 0.13f, 0.17f, 1.0f);
        Color lightesGapColor = new Color(0.3f, 0.33f, 0.375f, 0.40f);

        public bool initialized = false;

        public void Initialize(ThoracleMod.IThoracleController controller)
        {
            // The cast throws InvalidCastException if the controller is not a
            // VisionControllerOcean, so this component works only with that controller.
            this.visionControllerOcean = (VisionControllerOcean)controller;

            // Atmosphere sphere
            atmoSphereMaterial = MaterialCreator.GetAtmosphereMaterial();
            // Scales 0.99, 0.98 and 0.97 become radii 0.495, 0.49 and 0.485, so the atmosphere is
            // outermost and the cloud dome lies innermost, in front of the stars.
            atmoSphere = CreateSphere(visionControllerOcean.GetMainObject().transform, Registry.GetChildName(Registry.ChildObject.Atmosphere), atmoSphereMaterial, 0.99f, false);

            // star field sphere
            starFieldSphereMaterial = MaterialCreator.GetStarFieldMaterial();
            // The night color comes from whatever the star-field material already holds, so it
            // must be read after the material is created.
            this.nightColor = starFieldSphereMaterial.GetColor("_Color");
            starFieldSphere = CreateSphere(visionControllerOcean.GetMainObject().transform, Registry.GetChildName(Registry.ChildObject.StarField), starFieldSphereMaterial, 0.98f, false);

            // cloud dome
            cloudSphereMaterial = MaterialCreator.GetCloudMaterial();
            cloudDome = CreateDome(visionControllerOcean.GetMainObject().transform, Registry.GetChildName(Registry.ChildObject.Clouds), cloudSphereMaterial, 0.97f, true);

            // The emitters are created last. Update and SetActive null-check them, so those calls
            // do nothing for them before Initialize.
            rainEmitter = new RainEmitter(visionControllerOcean, visionControllerOcean.GetMainObject());
            windEmitter = new WindEmitter(visionControllerOcean, visionControllerOcean.GetMainObject());
            fogEmitter = new FogEmitter(visionControllerOcean, visionControllerOcean.GetMainObject());
        }

        public void StartVision(ThoracleMod.IThoracleController controller)
        {
        }

        public void EndVision(ThoracleMod.IThoracleController controller)
        {
            // Hiding also clears the main cloud wind offset, through SetActive.
            this.SetActive(false);
        }

        // === HELPERS ===

        GameObject CreateSphere(Transform parent, string name, Material material, float scale, bool inverted)
        {
            GameObject obj = new GameObject(name);
            // Passing false keeps the local transform values, so the sphere is centered on the
            // main object whatever that object's world transform is.
            obj.transform.SetParent(parent, false);
            obj.transform.localPosition = Vector3.zero;
            obj.transform.localScale = new Vector3(1, 1, 1);
            obj.transform.localPosition = Vector3.zero;
            obj.transform.localRotation = Quaternion.identity;

            // Rotate the sphere
            obj.transform.localRotation = Quaternion.Euler(0, 180, 0);

            MeshFilter mf = obj.AddComponent<MeshFilter>();
            MeshRenderer renderer = obj.AddComponent<MeshRenderer>();
            renderer.sharedMaterial = material;
            // The radius is half the scale, so the scale acts as a diameter in the parent's local
            // units.
            Mesh mesh = inverted ? MeshCreator.CreateInvertedSphere(scale / 2, totalRings, segments, 24) : MeshCreator.CreateSphere(scale / 2, totalRings, segments, 24);
            mf.mesh = mesh;
            // Make sure the sphere has no collider
            GameObject.Destroy(obj.GetComponent<Collider>());
            VisionControllerOcean.CleanUp(obj);
            return obj;
        }

        GameObject CreateDome(Transform parent, string name, Material material, float scale, bool inverted)
        {
            GameObject obj = new GameObject(name);
            obj.transform.SetParent(parent, false);
            obj.transform.localPosition = new Vector3(0, 0, 0);
            obj.transform.localRotation = Quaternion.identity;

            // Add mesh
            MeshFilter mf = obj.AddComponent<MeshFilter>();
            MeshRenderer renderer = obj.AddComponent<MeshRenderer>();
            renderer.sharedMaterial = material;
            // The dome uses the same half-scale radius convention as the spheres. The name and the
            // remaining arguments are passed straight through.
            Mesh mesh = MeshCreator.CreateAdjustableDome(name, totalRings, segments, scale / 2, 0.6f, inverted);
            mf.mesh = mesh;
            VisionControllerOcean.CleanUp(obj);
            return obj;
        }

        // === PUBLIC METHODS ===

        public void Update()
        {
            // Only the main cloud offset is cleared while the vision is inactive; the rain-layer
            // offset keeps its value.
            if (!visionControllerOcean.IsVisionActive())
            {
                //Reset wind offset persistence
                currentWindOffset = Vector2.zero;
                return;
            }
            Weather weather = visionControllerOcean.GetWeather();
            if (weather != null)
            {
                // The sky materials update first. The emitters then share one day fraction read
                // from the same weather object.
                UpdateSky(weather, Time.deltaTime);
                float dayFraction = weather.GetCurrentDayFraction();
                if (rainEmitter != null)
                {
                    rainEmitter.UpdateRain(weather, dayFraction);
                }
                if (windEmitter != null)
                {
                    windEmitter.UpdateWind(weather, dayFraction);
                }
                if (fogEmitter != null)
                {
                    fogEmitter.UpdateFog(weather, dayFraction);
                }
            }
        }

        public void SetActive(bool active)
        {
            if (atmoSphere != null)
            {
                atmoSphere.SetActive(active);
            }
            if (starFieldSphere != null)
            {
                starFieldSphere.SetActive(active);
            }
            if (cloudDome != null)
            {
                cloudDome.SetActive(active);
            }
            // The offset is cleared whether the sky is being shown or hidden, so the clouds
            // restart from zero drift.
            currentWindOffset = Vector2.zero;
            if (rainEmitter != null)
            {
                rainEmitter.SetActive(active);
            }
            if (windEmitter != null)
            {
                windEmitter.SetActive(active);
            }
            if (fogEmitter != null)
            {
                fogEmitter.SetActive(active);
            }
        }

        bool wasActive = false;

        // === UPDATERS ===
        void UpdateSky(Weather weather, float dt)
        {
            UpdateAtmoSphere(atmoSphere, weather, dt);
            UpdateStarFieldSphere(starFieldSphere, weather, dt);
            UpdateCloud(cloudDome, weather, dt);
            // Vector3.Angle is unsigned, from 0 to 180, so the sine below is never negative. The
            // debug position therefore stays on the positive-x half of a circle of radius 0.6.
            float angleToNorth = Vector3.Angle(weather.InterpolatedWindDirection, north);
            float debugScale = 0.6f;
            Vector3 debugPosition = new Vector3(debugScale * Mathf.Sin(angleToNorth * Mathf.Deg2Rad), 0, debugScale * Mathf.Cos(angleToNorth * Mathf.Deg2Rad));
            UpdateDebugBall(windBall, debugPosition);
        }

        void UpdateDebugBall(GameObject ball, Vector3 pos)
        {
            // windBall is null unless assigned, and then nothing moves.
            if (ball != null) ball.transform.localPosition = pos; // DEBUG
        }

        float lastLightning = 0f;

        void UpdateAtmoSphere(GameObject atmoSphere, Weather weather, float deltaTime)
        {
            if (atmoSphere == null) return;
            ColorHelper.ValheimColors valheimColors = weather.SkyColors;
            MeshRenderer meshRenderer = atmoSphere.GetComponent<MeshRenderer>();

            // Set colors
            meshRenderer.sharedMaterial.SetColor("_ZenithColor", valheimColors.ZenithColor);
            meshRenderer.sharedMaterial.SetColor("_HorizonColor", valheimColors.HorizonColor);
            meshRenderer.sharedMaterial.SetColor("_SunColor", valheimColors.SunColor);
            meshRenderer.sharedMaterial.SetFloat("_Exposure", valheimColors.Exposure);
            // Set sun direction
            float dayFraction = weather.GetCurrentDayFraction();
            // The moon uses the day fraction shifted by half a day and wrapped into the 0 to 1
            // range. For example, 0.7 becomes 0.2 and 0.3 becomes 0.8.
            meshRenderer.sharedMaterial.SetVector("_SunDir", GetDirection(dayFraction));
            if (dayFraction > 0.5f)
                meshRenderer.sharedMaterial.SetVector("_MoonDir", GetDirection(dayFraction - 0.5f));
            else
                meshRenderer.sharedMaterial.SetVector("_MoonDir", GetDirection(dayFraction + 0.5f));

            // Pre-storm storming factor calculation
            float clearToRainProgress = Mathf.Clamp01((Mathf.Clamp01((weather.ClearToRain - 0.2f)*1.5f) - 0.7f)*3.3f);// Once ClearToRain exceeds 0.2 we start ramping up over the rest of its range, normalizing it to 0 to 1
            // The outer step of the progress value above stays 0 until ClearToRain reaches about
            // 0.667. At 0.75 the inner ramp is 0.825, giving (0.825 − 0.7) × 3.3 ≈ 0.41. Past
            // about 0.867 it holds at 0.99. The frequency therefore runs from 3 up to about 10.92.
            float lightningFrequency = 8.0f * clearToRainProgress + 3.0f;
            if (cloudSphereMaterial != null)
            {
                cloudSphereMaterial.SetFloat("_StormFactor", clearToRainProgress);
            }
            if (atmoSphereMaterial != null)
            {
                atmoSphereMaterial.SetFloat("_StormFactor", clearToRainProgress);
            }

            // Pre-storm lightning
            lastLightning += deltaTime;
            if (weather.weatherType.Equals(WeatherForecast.WeatherConditionType.Thunderstorm) && atmoSphereMaterial != null)
            {
                atmoSphereMaterial.SetFloat("_LightningFrequency", lightningFrequency);
                // The flash value lives in the material between frames. A new flash starts only
                // when the last one has faded below 0.2 and more than one second has passed. At a
                // decay of 1.5 per second, a flash of 1.0 drops below 0.2 in about 0.53 s, so the
                // one-second gate is the real limit. lastLightning keeps growing outside
                // thunderstorms, so the first storm frame can flash at once.
                if (atmoSphereMaterial.GetFloat("_LightningFlash") < 0.2f && lastLightning > 1.0f)
                {
                    atmoSphereMaterial.SetFloat("_LightningFlash", 1.0f);
                    lastLightning = 0f;
                }
            }
            // Reduce lightning flash intensity over time
            if (atmoSphereMaterial != null)
            {
                float currentFlash = atmoSphereMaterial.GetFloat("_LightningFlash");
                if (currentFlash > 0.0f)
                {
                    float flashDecayRate = 1.5f; // Controls how quickly flash intensity fades
                    // Time.deltaTime is the same value Update passed in as deltaTime.
                    float newFlash = Mathf.Max(0.0f, currentFlash - Time.deltaTime * flashDecayRate);
                    atmoSphereMaterial.SetFloat("_LightningFlash", newFlash);
                }
            }
        }

        Vector4 GetDirection(float dayFraction)
        {
            float a = visionControllerOcean.GetHorizonAngle();
            float x = 2 * a * (2 * dayFraction - 1) + a;
            x = a * (4 * dayFraction - 1); // use only if a = 90deg
            // At day fraction 0 the first branch gives x = −π/2, which points straight down. At
            // 0.25 the first and middle branches both give π/2 − a. The middle branch reaches π/2
            // at 0.5, where the result is (0, 1, 0, 0). With a = π/2, a fraction of 0.25 gives x =
            // 0, which is (−1, 0, 0, 0) on the horizon.
            if (dayFraction < 0.25f)
            {
                x = -Mathf.PI * (0.25f - dayFraction) / 2.0f;
                x = -Mathf.PI / 2.0f + 4 * dayFraction * (Mathf.PI - a);
            }
            else if (dayFraction < 0.75f)
            {
                x = a * (4 * dayFraction - 1) - (a - Mathf.PI / 2.0f);
            }
            else
            {
                x = 2 * a + (dayFraction - 0.75f) * (6 * Mathf.PI - 8 * a);
                x = -Mathf.PI / 2.0f + a + 4 * dayFraction * (Mathf.PI - a);
            }

            // Only the first two components carry the direction, as (−cos x, sin x); the shader
            // receives zeros in the last two.
            float z = -Mathf.Cos(x);
            float y = Mathf.Sin(x);

            return new Vector4(z, y, 0, 0);
        }

        void UpdateStarFieldSphere(GameObject nightSphere, Weather weather, float deltaTime)
        {
            if (nightSphere == null) return;

            ColorHelper.ValheimColors valheimColors = weather.SkyColors;
            MeshRenderer meshRenderer = nightSphere.GetComponent<MeshRenderer>();
            // Only the inner ramp is used here. At ClearToRain 0.5 it is 0.45, so the exposure is
            // multiplied by 0.55. From about 0.867 upward the stars are fully dimmed.
            float clearToRainProgress = Mathf.Clamp01((weather.ClearToRain - 0.2f)*1.5f);// Once ClearToRain exceeds 0.2 we start ramping up over the rest of its range, normalizing it to 0 to 1
            // Set exposure
            float exp = valheimColors.Exposure * (1 - clearToRainProgress);
            meshRenderer.sharedMaterial.SetFloat("_Exposure", exp);
        }

        void UpdateCloud(GameObject cloudDome, Weather weather, float deltaTime)
        {
            if (cloudDome == null) return;

            float windIntensity = weather.InterpolatedWindIntensity;
            // The horizontal wind direction is scaled by intensity. The y component of the
            // direction is ignored.
            Vector2 windOffset = new Vector2(weather.InterpolatedWindDirection.x, weather.InterpolatedWindDirection.z) * windIntensity;
            // The offsets accumulate without bound over the session. The detail (rain) layer moves
            // 1.2 times as fast as the main layer, so the two layers slide against each other.
            currentWindOffset -= windOffset * deltaTime * WIND_TO_CLOUD_FACTOR;
            currentWindOffsetRain -= windOffset * 1.2f * deltaTime * WIND_TO_CLOUD_FACTOR;
            if (cloudSphereMaterial != null)
            {
                float dayFraction = weather.GetCurrentDayFraction();
                cloudSphereMaterial.SetVector("_UVOffset", new Vector4(currentWindOffset.x, currentWindOffset.y, 0, 0));
                cloudSphereMaterial.SetVector("_DetailUVOffset", new Vector4(currentWindOffsetRain.x, currentWindOffsetRain.y, 0, 0));
                ColorHelper.ValheimColors valheimColors = weather.SkyColors;
                Color cloudColor = valheimColors.HorizonColor;
                float cloudSaturation = 0.3f;
                float sunSetFactor = GetSunSetFactor(dayFraction);
                // The base saturation is 0.3. Near sunrise and sunset it grows toward 1.0 and
                // alpha is forced to 1. For example, a factor of 0.5 gives 0.65.
                if (sunSetFactor > 0.1f)
                {
                    cloudColor.a = 1;
                    cloudSaturation += sunSetFactor * 0.7f;
                    cloudColor = ColorHelper.ShiftSaturation(cloudColor, cloudSaturation);
                }
                else
                {
                    cloudColor = ColorHelper.ShiftSaturation(cloudColor, cloudSaturation);
                }
                cloudSphereMaterial.SetColor("_Color", cloudColor);
                // Assign lightIntensity to the shader parameter _Brightness
                cloudSphereMaterial.SetFloat("_Brightness", valheimColors.lightIntensity);
                // Assign rainBlend from weather colors to the shader parameter _RainBlend
                cloudSphereMaterial.SetFloat("_RainBlend", valheimColors.rainBlend);
                cloudSphereMaterial.SetFloat("_StormFactor", valheimColors.stormFactor);
                
                // These two cloud colors are constant and do not follow the time of day.
                cloudSphereMaterial.SetColor("_CloudZenithColor", new Color(1.0f, 1.0f,1.0f, 1.0f)); // Zenith colorcolor for strom clouds to make clouds pop a little bit more
                cloudSphereMaterial.SetColor("_CloudHorizonColor", new Color(0.9f, 0.9f, 0.9f, 1f));

                cloudSphereMaterial.SetFloat("_SunsetFactor", sunSetFactor);
                cloudSphereMaterial.SetColor("_SunsetColor", cloudColor);

                // The day fraction is read again here, and matches the value read at the start of
                // this block.
                cloudSphereMaterial.SetColor("_GapColor", GetGapColor(weather.GetCurrentDayFraction()));
            }
        }
        float GetSunSetFactor(float currentDayFraction)
        {
            float s = 0;
            // Two triangular windows with a half-width of 0.08, centered at 0.23 and 0.77, so they
            // cover 0.15 to 0.31 and 0.69 to 0.85. They never overlap, and outside them the factor
            // is 0.
            float halfTransitionWidth = 0.08f;
            float sunSetPosition1 = 0.23f;
            float sunSetPosition2 = 0.77f;
            if (currentDayFraction >= sunSetPosition1 - halfTransitionWidth && currentDayFraction <= sunSetPosition1 + halfTransitionWidth)
            {
                // At fraction 0.27 the raw value is 1 − 0.04 / 0.08 = 0.5.
                s = 1 - Mathf.Abs((currentDayFraction - sunSetPosition1) / halfTransitionWidth);
            }
            if (currentDayFraction >= sunSetPosition2 - halfTransitionWidth && currentDayFraction <= sunSetPosition2 + halfTransitionWidth)
            {
                s = 1 - Mathf.Abs((currentDayFraction - sunSetPosition2) / halfTransitionWidth);
            }
            // The curve 2s − s² eases the triangle toward its peak, so a raw 0.5 becomes 0.75. The
            // values 0 and 1 stay as they are.
            s = 2 * s - s * s;
            return s;
        }

        Color GetGapColor(float currentDayFraction)
        {
            // Blends from the lightest color at 0.5 out to the darkest at both ends of the day. At
            // 0.25 and at 0.75 the blend factor is 0.5, the midpoint.
            if (currentDayFraction >= 0.5)
            {
                return Color.Lerp(lightesGapColor, darkestGapColor, (currentDayFraction - 0.5f) * 2f);
            }
            else
            {
                return Color.Lerp(lightesGapColor, darkestGapColor, 1 - currentDayFraction * 2f);
            }
        }
    }
}
