/*
 * Builds the materials used by the project's objects, mostly by finding materials or shaders
 * already loaded in memory and copying or reconfiguring them. Many getters keep a static field and
 * build the material on the first call, returning that same instance afterwards. Others, such as
 * the staff shard, force field, distorted glass, cloud, rain and fog getters, create a new
 * material on each call, so a change to one returned copy does not touch another. Sources are
 * found by name or shader name through Resources.FindObjectsOfTypeAll, or from a renderer on a
 * prefab fetched via ZNetScene.instance, so a lookup only succeeds once those assets are loaded.
 * Custom shaders come from ThoracleShaderBridge and render queues from Registry.GetRenderQueue.
 */
using SoftReferenceableAssets;
using System.Linq;
using UnityEngine;
using UnityEngine.Rendering;
using static Thoracle.Registry;

namespace Thoracle
{
    public static class MaterialCreator
    {
        /// <summary>
        /// Lazily filled caches: a null field means the material has not been built yet, and
        /// because Unity compares a destroyed material equal to null, a destroyed one is rebuilt on
        /// the next call.
        /// </summary>
        static Material outerSphereMaterial;
        static Material crystalGlassMaterial;
        static Material atmosphereMaterial;
        static Material starFieldMaterial;
        static Material cloudsMaterial;
        static Material oceanSurfaceMaterial;
        static Material oceanCupMaterial;
        static Material waterCupBaseMaterial;
        static Material windLineMaterial;

        /// <summary>
        /// A copy of the first loaded material whose shader is "Custom/Water", used as the source
        /// of ocean textures and colours.
        /// </summary>
        static Material originalOceanMaterial;
        static Material crystalWallMaterial;
        static Material heavyMistMaterial;
        static Material fogMaterial;

        static Material rainMaterial;
        static Material sprayMaterial;

        // --- Thoracle Materials ---

        public static Material GetOuterSphereMaterial()
        {
            if (outerSphereMaterial == null)
            {
                // Copies the crystal wall prefab's shared material so the prefab's own material is
                // left unchanged; GetCrystalWallMaterial reads ZNetScene.instance and the prefab
                // directly, so both must be available.
                outerSphereMaterial = new Material(GetCrystalWallMaterial());

                // 2. Basis-Farben & Transparenz
                // Ein helles, eisiges Blau für die visuelle Helligkeit
                outerSphereMaterial.SetColor("_Color", new Color(0.311f, 0.412f, 1f, 0.2f));

                outerSphereMaterial.SetInt("_ZWrite", 0);

                // 3. Blending (MUSS zwingend auf Transparent für "tryphanous" umgestellt werden)
                outerSphereMaterial.SetInt("_SrcBlend", (int)BlendMode.SrcAlpha);
                // Together with the SrcAlpha source factor this is ordinary alpha blending: with
                // the 0.2 alpha set above, each pixel becomes 0.2 × sphere colour + 0.8 × what
                // lies behind.
                outerSphereMaterial.SetInt("_DstBlend", (int)BlendMode.OneMinusSrcAlpha);
                outerSphereMaterial.SetInt("_ZWrite", 0); // ZWrite aus, da Transparenz

                // 4. Shader Keywords
                outerSphereMaterial.DisableKeyword("_ALPHATEST_ON");
                // ALPHABLEND_ON notwendig für echte Transparenz
                outerSphereMaterial.EnableKeyword("_ALPHABLEND_ON");

                // 2. Texturen löschen (entscheidend für den "Eis-Look")
                outerSphereMaterial.SetTexture("_BumpMap", null);

                // 3. Glossiness und Metallness setzen
                outerSphereMaterial.SetFloat("_Glossiness", 0.85f);
                outerSphereMaterial.SetFloat("_Metallic", 0.50f);

                // 4. Emission anpassen
                outerSphereMaterial.EnableKeyword("_EMISSION");
                // The _EMISSION keyword enabled just before lets the shader use this colour,
                // adding a dim blue glow that does not depend on scene lighting.
                outerSphereMaterial.SetColor("_EmissionColor", new Color(0.1f, 0.2f, 0.5f, 1f));

                // The queue comes from Registry, so the draw order relative to the other layers is
                // set in one place.
                outerSphereMaterial.renderQueue = Registry.GetRenderQueue(Registry.ChildObject.OuterSphere);
            }

            return outerSphereMaterial;
        }

        public static Material GetWindLineMaterial()
        {
            if (windLineMaterial == null)
            {
                // A copy of the loaded "windline" material is cached, so changes to the returned
                // instance leave the original untouched.
                windLineMaterial = new Material(GetMaterialByName("windline"));
            }
            return windLineMaterial;
        }

        public static Material GetBlackMarble()
        {
            // Returns the loaded material itself rather than a copy, so a change made by a caller
            // affects every user of it; null when no material of that name is loaded.
            return GetMaterialByName("blackmarble_item");
        }

        public static Material GetStaffShieldShardMaterial()
        {
            // A new copy on every call, so each caller gets its own instance with these settings.
            var staffShieldShardMaterial = new Material(GetMaterialByName("staff_shield_shard"));

            staffShieldShardMaterial.EnableKeyword("_ALPHABLEND_ON");
            staffShieldShardMaterial.EnableKeyword("_COLORADDSUBDIFF_ON");
            staffShieldShardMaterial.EnableKeyword("_FADING_ON");
            staffShieldShardMaterial.SetColor("_Color", new Color(0.02f, 0.05f, 0.15f, 1f));
            staffShieldShardMaterial.SetFloat("_Metallic", 0.1f);
            staffShieldShardMaterial.SetFloat("_Glossiness", 0.5f);
            staffShieldShardMaterial.SetFloat("_NormalScale", 0.3f);
            staffShieldShardMaterial.SetFloat("_RefractionIntensity", 0.3f);
            staffShieldShardMaterial.SetFloat("_WaveVel", 2f);
            staffShieldShardMaterial.SetFloat("_DepthFade", 0.3f);
            // Uses the outer sphere's queue slot, so this material sorts together with that layer.
            staffShieldShardMaterial.renderQueue = Registry.GetRenderQueue(Registry.ChildObject.OuterSphere);
            return staffShieldShardMaterial;
        }

        public static Material GetForceFieldMaterial()
        {
            // A new copy on every call; only the values set below differ from the loaded
            // ForceField material.
            var forceFieldMaterial = new Material(GetMaterialByName("ForceField"));

            forceFieldMaterial.SetColor("_Color", new Color(0.02f, 0.05f, 0.15f, 1f));
            forceFieldMaterial.SetFloat("_Metallic", 0.1f);
            forceFieldMaterial.SetFloat("_Glossiness", 1f);
            forceFieldMaterial.SetFloat("_NormalScale", 0.5f);
            forceFieldMaterial.SetFloat("_RefractionIntensity", 0.1f);
            forceFieldMaterial.SetFloat("_WaveVel", 1f);
            forceFieldMaterial.SetFloat("_DepthFade", 1f);

            return forceFieldMaterial;
        }

        public static Material GetDistortedGlass()
        {
            Material forceFieldMaterial = GetMaterialByName("ForceField");

            // Built from the shader alone, so apart from the normal texture copied below, every
            // property starts at the shader default rather than at the ForceField material's
            // values.
            Material distortionMaterial = new Material(forceFieldMaterial.shader);

            var normalTexture = forceFieldMaterial.GetTexture("_NormalTex");
            // A missing texture only produces a warning; the material is still built with a null
            // normal texture.
            if (normalTexture == null)
            {
                Debug.LogWarning("_NormalTex wurde auf dem Valheim-Material ForceField nicht gefunden!");
            }
            distortionMaterial.SetTexture("_NormalTex", normalTexture);
            distortionMaterial.SetFloat("_RefractionIntensity", 0.0005f);
            distortionMaterial.SetFloat("_Metallic", 0.05f);

            distortionMaterial.SetFloat("_Glossiness", 0.8f);
            distortionMaterial.SetColor("_Color", new Color(0.01f, 0.03f, 0.12f, 0.15f));
            distortionMaterial.SetColor("_Color", new Color(0.01f, 0.03f, 0.12f, 0.6f));

            distortionMaterial.SetFloat("_NormalScale", 8f);
            distortionMaterial.SetFloat("_WaveVel", 15f);

            return distortionMaterial;
        }

        public static Material GetForceField()
        {
            Material fieldMaterial = GetMaterialByName("ForceField");

            // Combines a shader loaded through ThoracleShaderBridge with the normal texture taken
            // from the loaded ForceField material.
            Shader vertexNormalsShader = ThoracleShaderBridge.LoadForceFieldShader();

            var normalTexture = fieldMaterial.GetTexture("_NormalTex");
            if (normalTexture == null)
            {
                Debug.LogWarning("_NormalTex wurde auf dem Valheim-Material ForceField nicht gefunden!");
            }

            Material forceFieldMaterial = new Material(vertexNormalsShader);
            forceFieldMaterial.SetTexture("_NormalTex", normalTexture);
            forceFieldMaterial.SetFloat("_RefractionIntensity", 0.0005f);
            forceFieldMaterial.SetFloat("_Metallic", 0.05f);

            forceFieldMaterial.SetFloat("_Metallic", 0.5f);
            forceFieldMaterial.SetFloat("_Glossiness", 0.8f);
            forceFieldMaterial.SetFloat("_NormalScale", 5f);
            forceFieldMaterial.SetFloat("_WaveVel", -12f);

            // Your custom parameters
            forceFieldMaterial.SetColor("_ThorColor", new Color(0.02f, 0.05f, 0.15f, 0.15f));
            forceFieldMaterial.SetColor("_ThorFresnelColor", new Color(0.04f, 0.2f, 0.2f, 0.15f));
            forceFieldMaterial.SetFloat("_FresnelPower", 3f);
            forceFieldMaterial.SetFloat("_FresnelIntensity", 0.6f);

            return forceFieldMaterial;
        }

        public static Material GetCrystalGlassMaterial()
        {
            if (crystalGlassMaterial == null)
            {
                // When the shader cannot be loaded, null is returned and the field stays null, so
                // the next call tries again.
                Shader shader = ThoracleShaderBridge.LoadCrystalGlassShader();
                if (shader == null)
                {
                    return null;
                }

                crystalGlassMaterial = new Material(shader);
                // The skymask keyword and float are both turned off, so the material's appearance
                // does not depend on a sky mask.
                crystalGlassMaterial.DisableKeyword("_SKYMASK_ON");
                crystalGlassMaterial.SetFloat("_Skymask", 0f);
                crystalGlassMaterial.EnableKeyword("_ALPHABLEND_ON");

                crystalGlassMaterial.SetInt("_ZWrite", 0);

                //Thorcrystal
                crystalGlassMaterial.SetFloat("_FresnelPower", 1.8f);
                crystalGlassMaterial.SetFloat("_FresnelIntensity", 0.25f);
                crystalGlassMaterial.SetFloat("_FresnelIntensity", 0.5f);
                crystalGlassMaterial.SetFloat("_Glossiness", 0.5f);
                crystalGlassMaterial.SetFloat("_Metallic", 0.6f);
                crystalGlassMaterial.SetColor("_ThorColor", new Color(0.02f, 0.05f, 0.15f, 0.08f));
                crystalGlassMaterial.SetColor("_ThorFresnelColor", new Color(0.06f, 0.15f, 0.45f, 0.3f));
                // Shares the outer sphere's queue slot from Registry.
                crystalGlassMaterial.renderQueue = Registry.GetRenderQueue(Registry.ChildObject.OuterSphere);
            }

            return crystalGlassMaterial;
        }

        public static Material GetAtmosphereMaterial()
        {
            if (atmosphereMaterial == null)
            {
                // As with the crystal glass, a failed shader load returns null without caching,
                // and a later call retries.
                Shader shader = ThoracleShaderBridge.LoadAtmosphereShader();
                if (shader == null)
                {
                    return null;
                }

                atmosphereMaterial = new Material(shader);

                atmosphereMaterial.SetColor("_ZenithColor", new Color(0.1f, 0.3f, 0.6f));
                atmosphereMaterial.SetColor("_HorizonColor", new Color(0.7f, 0.8f, 0.9f));
                atmosphereMaterial.SetFloat("_GradientGlow", 0.8f);
                atmosphereMaterial.SetFloat("_HorizonOffset", -0.4f);

                // The sun is scaled to 5% of the shader's default size and the moon gets the same
                // value; a default of 0.02, for example, becomes 0.001 for both.
                var sunSize = atmosphereMaterial.GetFloat("_SunSize"); // 0.01 to 0.04 = normal, 0.001 = small
                atmosphereMaterial.SetFloat("_SunSize", sunSize * 0.05f);
                atmosphereMaterial.SetFloat("_MoonSize", sunSize * 0.05f);

                sunSize = atmosphereMaterial.GetFloat("_SunSize");

                // Culling is turned off so both the inside and the outside faces of the mesh are
                // drawn.
                atmosphereMaterial.SetInt("_Cull", (int)CullMode.Off);
                // Unlike most materials here, this queue is a fixed number rather than a Registry
                // value, placing it late in the transparent range that starts at 3000.
                atmosphereMaterial.renderQueue = 3990; // Transparent 3001-3999

                atmosphereMaterial.SetInt("_ZWrite", 0);
                atmosphereMaterial.SetFloat("_LightningFrequency", 10f);
            }
            return atmosphereMaterial;
        }

        public static Material GetCloudMaterial()
        {
            // Nothing is cached here: each call loads the shader and builds a new material.
            var shader = ThoracleShaderBridge.LoadCloudsShader();

            if (shader == null)
            {
                Debug.LogError("Clouds shader not found!");
                return null;
            }

            var cloudsMaterial = new Material(shader);
            // The first loaded material whose shader is named "Custom/Clouds" supplies the cloud
            // and rain textures; if none is found, those slots stay at the shader defaults.
            Material originalSkyboxMaterial = Resources.FindObjectsOfTypeAll<Material>()
            .FirstOrDefault(m =>
                m.shader != null
                && m.shader.name == "Custom/Clouds");

            // 2. Du übergibst die Textur an dein neues Material
            if (originalSkyboxMaterial != null)
            {
                var cloudTexture = originalSkyboxMaterial.GetTexture("_MainTex");
                var rainTexture = originalSkyboxMaterial.GetTexture("_RainTex");

                cloudsMaterial.SetTexture("_MainTex", cloudTexture);
                cloudsMaterial.SetTexture("_RainTex", rainTexture);
            }
            cloudsMaterial.SetTextureScale("_MainTex", new Vector2(1.2f, 0.6f));
            cloudsMaterial.SetTextureScale("_MainTex", new Vector2(0.8f, 0.8f));
            cloudsMaterial.SetFloat("_Brightness", 1f);
            cloudsMaterial.SetFloat("_StormFactor", 0f);
            cloudsMaterial.SetColor("_Color", new Color(1f, 1f, 1f, 0.8f));
            cloudsMaterial.SetColor("_LightningColor", new Color(0.6f, 0.6f, 0.8f, 0.7f));

            cloudsMaterial.SetFloat("_CloudGradientGlow", 1.8f);
            cloudsMaterial.SetFloat("_CloudHorizonOffset", -0.1f);
            cloudsMaterial.SetFloat("_CloudCutoff", 1.8f);
            cloudsMaterial.SetColor("_GapColor", new Color(0.1f, 0.12f, 0.15f, 1f));
            cloudsMaterial.SetFloat("_MinCloudAlpha", 0.5f);
            cloudsMaterial.SetFloat("_StormIntensity", 0.2f);
            cloudsMaterial.SetColor("_Color", new Color(1f, 1f, 1f, 0.75f));
            // The queue comes from the Clouds slot in Registry.
            cloudsMaterial.renderQueue = Registry.GetRenderQueue(Registry.ChildObject.Clouds);
            return cloudsMaterial;
        }

        public static Material GetStarFieldMaterial()
        {
            // Both null returns below leave the field empty, so a call made before the assets are
            // loaded can be repeated later.
            if (starFieldMaterial == null)
            {
                Shader shader = ThoracleShaderBridge.LoadNightSkyShader();
                if (shader == null)
                {
                    Debug.LogError("ThoracleSkybox-Shader wurde nicht gefunden!");
                    return null;
                }

                var originalSkyboxMaterial = Resources.FindObjectsOfTypeAll<Material>()
                    .FirstOrDefault(m =>
                        m.shader != null
                        && m.shader.name == "Custom/SkyboxProcedural");
                // Returns null while no material with that shader is loaded; since nothing is
                // cached, a later call searches again.
                if (originalSkyboxMaterial == null)
                {
                    Debug.LogWarning("Valheims SkyboxProcedural-Material wurde (noch) nicht im Speicher gefunden!");
                    return null;
                }

                Texture starFieldTexture = originalSkyboxMaterial.GetTexture("_StarFieldTex");
                // A missing star texture only produces a warning; the material is still built and
                // cached with a null texture.
                if (starFieldTexture == null)
                {
                    Debug.LogWarning("_StarFieldTex wurde auf dem Valheim-Material nicht gefunden!");
                }

                starFieldMaterial = new Material(shader);
                starFieldMaterial.SetTexture("_MainTex", starFieldTexture);
                starFieldMaterial.SetFloat("_Stretch", 0.6f);
                starFieldMaterial.SetFloat("_Exposure", 2.5f);
                starFieldMaterial.SetFloat("_Opacity", 1f);
                starFieldMaterial.SetFloat("_Blackout", 1f);
                // Culling front faces draws only the back faces, so the star field shows when
                // viewed from inside a closed mesh.
                starFieldMaterial.SetInt("_Cull", (int)CullMode.Front);
                starFieldMaterial.SetInt("_SrcBlend", (int)BlendMode.One);
                // One/One is additive blending: star colour is added to what is already drawn, so
                // black adds nothing; a star value of 0.1 over a background of 0.3 gives 0.4.
                starFieldMaterial.SetInt("_DstBlend", (int)BlendMode.One);

                starFieldMaterial.renderQueue = Registry.GetRenderQueue(Registry.ChildObject.StarField);
            }

            return starFieldMaterial;
        }

        public static Material GetWaterSurfaceMaterial()
        {
            // The field is assigned only when the source ocean material is found; otherwise the
            // bare material is returned uncached and the next call builds a new one and retries.
            if (oceanSurfaceMaterial == null)
            {
                Shader oceanShader = ThoracleShaderBridge.LoadWaterShader();

                if (oceanShader == null)
                {
                    return null;
                }

                var material = new Material(oceanShader);

                Material sourceOceanMaterial = GetOriginalOceanMaterial();

                if (sourceOceanMaterial != null)
                {
                    oceanSurfaceMaterial = material;
                    // Clearing the cup cache makes GetOceanCupMaterial build its copy from this
                    // new surface material rather than from an older one.
                    oceanCupMaterial = null;

                    Texture foamGradientTexture = sourceOceanMaterial.GetTexture("_FoamTex");
                    Texture foamNoiseTexture = sourceOceanMaterial.GetTexture("_FoamHighTex");
                    Texture randomFoamTexture = sourceOceanMaterial.GetTexture("_RandomFoamTex");
                    Texture normalNoiseTexture = sourceOceanMaterial.GetTexture("_Normal");
                    Texture distanceNormalTexture = sourceOceanMaterial.GetTexture("_NormalFine");

                    material.SetTexture("_Normal", normalNoiseTexture);
                    material.SetTexture("_NormalFine", distanceNormalTexture);
                    material.SetTexture("_FoamTex", foamGradientTexture);
                    material.SetTexture("_FoamHighTex", foamNoiseTexture);

                    // Setting wrapMode changes the texture object itself, which the source ocean
                    // material uses as well.
                    if (randomFoamTexture != null)
                    {
                        randomFoamTexture.wrapMode = TextureWrapMode.Repeat;
                        material.SetTexture("_RainRipplesTex", randomFoamTexture);
                    }
                    else
                    {
                        material.SetTexture("_RainRipplesTex", foamGradientTexture);
                        Debug.LogWarning("Regentextur _RandomFoamTex war NULL! Nutze _FoamTex als Fallback.");
                    }

                    // Each value is copied only if the source has the property, so a missing one
                    // leaves the shader default in place.
                    if (sourceOceanMaterial.HasProperty("_ColorTop"))
                        material.SetColor("_ColorTop", sourceOceanMaterial.GetColor("_ColorTop"));

                    if (sourceOceanMaterial.HasProperty("_ColorBottom"))
                        material.SetColor("_ColorBottom", sourceOceanMaterial.GetColor("_ColorBottom"));

                    if (sourceOceanMaterial.HasProperty("_FoamColor"))
                        material.SetColor("_FoamColor", sourceOceanMaterial.GetColor("_FoamColor"));

                    if (sourceOceanMaterial.HasProperty("_Glossiness"))
                        material.SetFloat("_Glossiness", sourceOceanMaterial.GetFloat("_Glossiness"));

                    if (sourceOceanMaterial.HasProperty("_Metallic"))
                        material.SetFloat("_Metallic", sourceOceanMaterial.GetFloat("_Metallic"));

                    if (sourceOceanMaterial.HasProperty("_NormalPower"))
                        material.SetFloat("_NormalPower", sourceOceanMaterial.GetFloat("_NormalPower"));

                    material.SetFloat("_RainNormalPower", 2.5f);

                    // Foam Tiling steuert, wie grob der Shimmer ist
                    material.SetFloat("_FoamTiling", .25f * 16);

                    // Regen-spezifische Parameter für die Ringe
                    material.SetFloat("_RainScale", 0.25f * 24);
                    // Rain starts at zero intensity on this material.
                    material.SetFloat("_RainIntensity", 0f);
                    material.SetFloat("_RainScale", 7f);
                    // Dein individueller Parameter für die Dicke der Ringe (1.0 = normale Dicke)
                    material.SetFloat("_RainRingThickness", 1.7f);

                    // --- SCHAUM- & HÖHEN-STEUERUNG ---

                    // 1. Der wichtigste Slider: Entscheidet, ab welcher Wellenhöhe Schaum gemalt wird.
                    // 0.85 = Nur die eigentlichen Wellenkronen und Sturz-Kanten schäumen. Flache Wellen bleiben glatt.
                    material.SetFloat("_CrestThreshold", GetCrestThreshold());

                    // 2. Wie bleich/weiß soll der normale Schaum auf den Kämmen der Hauptwellen aussehen?
                    material.SetFloat("_BaseFoamBrightness", 0.5f);

                    // 3. Wie extrem soll die Strömung das Hochfallen/Sturz-Schäumen verstärken?
                    material.SetFloat("_CrestFoamIntensity", 3.0f);

                    // 4. Rauschen am Krümmungsgrad, damit der Schaum am Rand nicht perfekt rund aussieht:
                    material.SetFloat("_CrestEdgeNoise", 0.175f);

                    // Foam colour is set to mid grey here, replacing the value copied from the
                    // source above.
                    material.SetColor("_FoamColor", new Color(0.5f, 0.5f, 0.5f, 1f));
                    material.renderQueue = Registry.GetRenderQueue(Registry.ChildObject.OceanSurface);
                }
                else
                {
                    // Returned without caching, so this fallback has none of the source textures
                    // or colours.
                    return material;
                }
            }
            return oceanSurfaceMaterial;
        }

        /// <summary>
        /// Provides the crest threshold as a method that returns 0.85, which is the value set as
        /// _CrestThreshold on the surface material.
        /// </summary>
        public static float GetCrestThreshold()
        {
            return 0.85f;
        }

        public static Material GetOceanCupMaterial()
        {
            if (oceanCupMaterial == null)
            {
                // Kopie des Wasseroberflächen-Materials
                oceanCupMaterial = new Material(GetWaterSurfaceMaterial());

                // Schaum und Regen deaktivieren
                oceanCupMaterial.SetFloat("_BaseFoamBrightness", 0f);
                oceanCupMaterial.SetFloat("_CrestFoamIntensity", 0);
                oceanCupMaterial.SetFloat("_RainIntensity", 0);
                oceanCupMaterial.renderQueue = Registry.GetRenderQueue(Registry.ChildObject.OceanCup);
            }
            return oceanCupMaterial;
        }

        static Material GetOriginalOceanMaterial()
        {
            // 1. Ozean-Material holen
            if (originalOceanMaterial == null)
            {
                // Takes the first match in the order FindObjectsOfTypeAll returns; if none is
                // loaded yet the field stays null and the search runs again on the next call.
                var oceanVistaMaterial = Resources.FindObjectsOfTypeAll<Material>()
                    .FirstOrDefault(m =>
                        m.shader != null
                        && m.shader.name == "Custom/Water");
                if (oceanVistaMaterial != null)
                {
                    originalOceanMaterial = new Material(oceanVistaMaterial);
                }
            }
            return originalOceanMaterial;
        }

        static Material GetCrystalWallMaterial()
        {
            if (crystalWallMaterial == null)
            {
                // Caches the prefab's shared material itself, not a copy; GetOuterSphereMaterial
                // copies it before making changes.
                crystalWallMaterial = ZNetScene.instance.GetPrefab("crystal_wall_1x1").GetComponentInChildren<MeshRenderer>().sharedMaterial;
            }

            return crystalWallMaterial;
        }

        // --- Valheim Materials ---

        public static Material GetTestMaterial()
        {
            // This getter and the two after it return a prefab's shared material directly, so a
            // change made by a caller changes the prefab's material; they read ZNetScene.instance
            // and the prefab without caching.
            return ZNetScene.instance.GetPrefab("wood_floor").GetComponentInChildren<MeshRenderer>().sharedMaterial;
        }

        public static Material GetIronMaterial()
        {
            return ZNetScene.instance.GetPrefab("Iron").GetComponentInChildren<MeshRenderer>().sharedMaterial;
        }

        public static Material GetWoodMaterial()
        {
            return ZNetScene.instance.GetPrefab("Wood").GetComponentInChildren<MeshRenderer>().sharedMaterial;
        }

        static Material GetRainMaterialBase()
        {
            if (rainMaterial == null)
            {
                // If no "rain_drop" material is loaded, the field stays null and the method
                // returns null; the next call searches again.
                var material = GetMaterialByName("rain_drop");

                if (material != null)
                {
                    rainMaterial = new Material(material);

                    // 2. Ziel-Shader
                    Shader unlitShader = GetUnlitShader();
                    // When no unlit shader is found, the copy keeps the rain_drop shader and only
                    // the keywords and values below are changed.
                    if (unlitShader != null)
                    {
                        rainMaterial.shader = unlitShader;
                    }

                    // 3. Alpha-Blending aktivieren
                    rainMaterial.EnableKeyword("_ALPHABLEND_ON");

                    // The skymask keyword and float below are turned off the same way as on the
                    // crystal glass material.
                    rainMaterial.SetFloat("_LightNormalFactor", 0f);

                    // 5. Emission auf reines Weiß (1.0)
                    rainMaterial.SetColor("_EmissionColor", Color.white);
                    rainMaterial.EnableKeyword("_EMISSION");

                    // Skymask deaktivieren
                    rainMaterial.DisableKeyword("_SKYMASK_ON");
                    rainMaterial.SetFloat("_SkyMask", 0f);
                }
            }

            return rainMaterial;
        }

        public static Material GetRainMaterial()
        {
            // Each call returns a separate copy of the cached base, so this queue setting does not
            // change the base.
            Material rainMaterial = new Material(GetRainMaterialBase());
            rainMaterial.renderQueue = Registry.GetRenderQueue(Registry.ChildObject.Rain);

            return rainMaterial;
        }

        public static Material GetWindStreakMaterial()
        {
            // Sets the queue on the cached base itself, not on a copy, and returns that same
            // instance; copies later made by GetRainMaterial start with this queue and then
            // replace it with the Rain slot.
            GetRainMaterialBase().renderQueue = Registry.GetRenderQueue(Registry.ChildObject.Wind);

            return GetRainMaterialBase();
        }

        public static Material GetFogMaterial()
        {
            // A new copy on every call, so its queue can be set without changing the loaded
            // material.
            Material fogMaterial = new Material(GetMaterialByName("dragon_coldbreath_solid"));

            fogMaterial.renderQueue = Registry.GetRenderQueue(Registry.ChildObject.Fog);
            return fogMaterial;
        }

        public static Material GetMaterialByName(string materialName)
        {
            // Scans every loaded material on every call, including assets not placed in any scene,
            // and returns the first exact, case-sensitive name match, or null if none matches.
            var materials = Resources.FindObjectsOfTypeAll<Material>();

            foreach (var material in materials)
            {
                if (material.name.Equals(materialName))
                {
                    return material;
                }
            }
            return null;
        }

        static Shader GetUnlitShader()
        {
            // First looks for a shader named "UI/Default" or one whose name contains "Unlit"; only
            // if none is found does it look at the shaders of loaded materials, then returns null.
            foreach (var shader in Resources.FindObjectsOfTypeAll<Shader>())
            {
                if (shader.name == "UI/Default" || shader.name.Contains("Unlit"))
                {
                    return shader;
                }
            }
            foreach (var mat in Resources.FindObjectsOfTypeAll<Material>())
            {
                if (mat.shader != null && (mat.shader.name.Contains("UI") || mat.shader.name.Contains("Unlit")))
                {
                    return mat.shader;
                }
            }

            return null;
        }

        static Shader GetDistortionShader()
        {
            // Returns the shader of the loaded ForceField material.
            Material material = GetMaterialByName("ForceField");

            return material.shader;
        }
    }
}
