/*
 * Exercises the mod's helper code outside the altar flow. The areas covered are the mod's added
 * behaviour in ZNetScene.RemoveObjects and WearNTear.UpdateWear, a weather forecast logger,
 * cubemap converters, logging diagnostics, ocean material copying, a keypad offset tool,
 * procedural meshes, material presets and the offering-bowl piece extraction. Most tests start a
 * world through Game.Start, which clears the shared Log first, so each test's log asserts see only
 * its own output. Results are read from that log, from private fields reached with Harmony's
 * Traverse, or from pixels, vertices and material properties.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Reflection;
using HarmonyLib;
using Thoracle;
using UnityEngine;
using Xunit;

public class HelperTests
{
    [Fact]
    public void RemoveObjectsFirstDropsViewsDestroyedBehindTheScenesBack()
    {
        Game.Start();
        GameObject altar = Game.PlaceAltar();
        // DestroyImmediate removes the floor without telling ZNetScene, so its ZDO stays a key in
        // m_instances, pointing at a destroyed view.
        GameObject floor = UnityEngine.Object.Instantiate(ZNetScene.instance.GetPrefab("wood_floor"), new Vector3(2f, 0f, 0f), Quaternion.identity);
        // Traverse hands back the live dictionary itself, so removals made inside RemoveObjects
        // show up here.
        var instances = Traverse.Create(ZNetScene.instance).Field<Dictionary<ZDO, ZNetView>>("m_instances").Value;
        ZDO orphan = floor.GetComponent<ZNetView>().GetZDO();
        UnityEngine.Object.DestroyImmediate(floor);
        Assert.True(instances.ContainsKey(orphan));

        // RemoveObjects gets the live altar ZDO and the orphan as nearby objects, with an empty
        // distant list. It drops only the orphan's entry and keeps the altar. It also logs the
        // orphan's prefab hash and position, plus a cleanup count of one.
        var near = new List<ZDO> { altar.GetComponent<ZNetView>().GetZDO(), orphan };
        ZNetScene.instance.RemoveObjects(near, new List<ZDO>());
        Assert.False(instances.ContainsKey(orphan));
        Assert.True(instances.ContainsKey(near[0]));
        Assert.Contains($"Log: [Thoracle Debug] Orphand ZDO found! PrefabID: {"wood_floor".GetStableHashCode()}, Position: (2.00, 0.00, 0.00)", Game.Log);
        Assert.Contains("Log: [Thoracle] Cleaning up 1 orphaned ZNetViews from ZNetScene.", Game.Log);
        Assert.True(altar != null);
    }

    [Fact]
    public void BrokenRenderersLeaveTheModsPiecesBeforeTheirWearIsUpdated()
    {
        Game.Start();
        GameObject altar = Game.PlaceAltar();
        WearNTear wear = altar.GetComponent<WearNTear>();
        // The renderer list is read by reference, so the entries UpdateWear removes disappear from
        // this same list.
        var renderers = Traverse.Create(wear).Field<List<Renderer>>("m_renderers").Value;
        int count = renderers.Count;
        // Two renderers are made bad: hook 3's MeshRenderer is destroyed and the root renderer
        // loses its material.
        UnityEngine.Object.DestroyImmediate(Game.Hook(altar, 3).GetComponentInChildren<MeshRenderer>());
        altar.GetComponent<MeshRenderer>().sharedMaterial = null;

        // UpdateWear drops both bad renderers from the altar's list and logs a warning that names
        // the root object, its renderer and its mesh filter.
        wear.UpdateWear(Time.time);
        Assert.Equal(count - 2, renderers.Count);
        Assert.Contains("Warning: [Thoracle Debug] WearNTear Object with NULL Material/Mesh found: $Thoracle_Piece_Altar(Clone) (Renderer: $Thoracle_Piece_Altar(Clone), MeshFilter: $Thoracle_Piece_Altar(Clone))", Game.Log);

        // A vanilla wood_floor with a null material is not cleaned up: UpdateWear throws a
        // NullReferenceException and its single renderer stays in the list.
        GameObject floor = UnityEngine.Object.Instantiate(ZNetScene.instance.GetPrefab("wood_floor"));
        floor.GetComponentInChildren<MeshRenderer>().sharedMaterial = null;
        Assert.Throws<NullReferenceException>(() => floor.GetComponent<WearNTear>().UpdateWear(Time.time));
        Assert.Single(Traverse.Create(floor.GetComponent<WearNTear>()).Field<List<Renderer>>("m_renderers").Value);
    }

    [Fact]
    public void TheWeatherLogTellsEachWindAndWeatherChangeOfADay()
    {
        Game.Start();
        new ValheimWeatherForecast().GenerateWeatherVision(5, 5);
        // Skips everything logged before the vision block for day 5, so the list begins with the
        // opening line and ends with the closing line.
        List<string> lines = Game.Log.SkipWhile(l => l != "Log: --- Wetter-Vision für Tag 5 beginnt ---").ToList();
        Assert.Equal("Log: --- Ende der Vision ---", lines.Last());
        // The first entries are stamped 05:00 and 06:40, 100 minutes apart; 17 entries lie between
        // the opening and closing lines.
        Assert.StartsWith("Log: [05:00] Wetter: ", lines[1]);
        Assert.StartsWith("Log: [06:40] Wetter: ", lines[2]);
        Assert.Equal(17, lines.Count - 2);
        // Every entry names one of five weather kinds, one of eight compass directions and a
        // signed number in brackets.
        Assert.All(lines.Skip(1).Take(lines.Count - 2), l => Assert.Matches(@"\] Wetter: (Clear|Rain|LightRain|Misty|ThunderStorm) \| Wind: (North|NE|East|SE|South|SW|West|NW) \(-?[\d.]+\)", l));

        // Day 0 is labelled Intro instead of a clock time.
        new ValheimWeatherForecast().GenerateWeatherVision(0, 0);
        Assert.Contains(Game.Log, l => l.StartsWith("Log: [Intro] Wetter: "));
    }

    [Fact]
    public void TheCubemapConvertersFillTheLowerThirdAndSampleTheFacesAbove()
    {
        // A 4×4 cubemap gets a distinct colour with alpha 0.5 on each face; i runs over column i %
        // 4 and row i / 4, so all 16 pixels of a face are set.
        var cube = new Cubemap(4, TextureFormat.RGBA32, false);
        var faces = new Dictionary<CubemapFace, Color>
        {
            { CubemapFace.PositiveX, new Color(1f, 0f, 0f, 0.5f) }, { CubemapFace.NegativeX, new Color(0f, 1f, 0f, 0.5f) },
            { CubemapFace.PositiveY, new Color(0f, 0f, 1f, 0.5f) }, { CubemapFace.NegativeY, new Color(1f, 1f, 0f, 0.5f) },
            { CubemapFace.PositiveZ, new Color(0f, 1f, 1f, 0.5f) }, { CubemapFace.NegativeZ, new Color(1f, 0f, 1f, 0.5f) }
        };
        foreach (var face in faces)
        {
            for (int i = 0; i < 16; i++)
            {
                cube.SetPixel(face.Key, i % 4, i / 4, face.Value);
            }
        }
        // The face colour with alpha forced to 1, as the zenith and horizon converters return it.
        Color opaque(CubemapFace f) => new Color(faces[f].r, faces[f].g, faces[f].b, 1f);

        // At width 64 the converter returns a 64×32 image: (40, 10) holds the fill colour gray,
        // face pixels keep their 0.5 alpha, and the top row at (20, 31) samples +Y.
        Texture2D first = CubemapPartialConverter.ConvertUpperTwoThirds(cube, 64, Color.gray);
        Assert.Equal((64, 32), (first.width, first.height));
        Assert.Equal(Color.gray, first.GetPixel(40, 10));
        Assert.Equal(faces[CubemapFace.PositiveZ], first.GetPixel(31, 11));
        Assert.Equal(faces[CubemapFace.NegativeZ], first.GetPixel(0, 12));
        Assert.Equal(faces[CubemapFace.NegativeX], first.GetPixel(16, 12));
        Assert.Equal(faces[CubemapFace.PositiveY], first.GetPixel(20, 31));

        // The zenith variant fills (40, 10) with black and returns opaque +Y both at (31, 11),
        // where the first converter had +Z, and at (0, 20).
        Texture2D second = CubemapPartialConverter.ConvertUpperTwoThirdsZenithColor(cube, 64);
        Assert.Equal(Color.black, second.GetPixel(40, 10));
        Assert.Equal(opaque(CubemapFace.PositiveY), second.GetPixel(31, 11));
        Assert.Equal(opaque(CubemapFace.PositiveY), second.GetPixel(0, 20));

        // The horizon variant keeps the 64×32 size and the black fill, and returns the same faces
        // as the first converter at the same pixels, but opaque.
        Texture2D fourth = CubemapPartialConverter.ConvertUpperTwoThirdsFromHorizon(cube, 64);
        Assert.Equal((64, 32), (fourth.width, fourth.height));
        Assert.Equal(Color.black, fourth.GetPixel(40, 10));
        Assert.Equal(opaque(CubemapFace.PositiveZ), fourth.GetPixel(31, 11));
        Assert.Equal(opaque(CubemapFace.NegativeX), fourth.GetPixel(16, 12));
        Assert.Equal(opaque(CubemapFace.PositiveY), fourth.GetPixel(20, 31));
    }

    [Fact]
    public void TheDiagnosticsLogWhatTheyNameAndSayWhenThereIsNothing()
    {
        Game.Start();
        GameObject altar = Game.PlaceAltar();
        // A null object logs an error; a hook logs its path from the clone root, and the source
        // prefab's name, which is the clone's name without (Clone).
        MaterialAnalyzer.LogPrefabHierarchy(null);
        MaterialAnalyzer.LogPrefabHierarchy(Game.Hook(altar, 0).gameObject);
        Assert.Contains("Error: [Thoracle] Objekt is null!", Game.Log);
        Assert.Contains("Log: path: $Thoracle_Piece_Altar(Clone) -> Thoracle_SacrificeHook0", Game.Log);
        Assert.Contains("Log: [Thoracle] original Valheim-Prefab: $Thoracle_Piece_Altar", Game.Log);

        // The GameObject and Material overloads each log their own error for a null argument, and
        // the hook, which carries no renderer, logs one as well. Logging the altar must leave its
        // shared material as the same object.
        MaterialAnalyzer.LogMaterialProperties((GameObject)null);
        MaterialAnalyzer.LogMaterialProperties(Game.Hook(altar, 0).gameObject);
        MaterialAnalyzer.LogMaterialProperties((Material)null);
        Material altarMaterial = altar.GetComponent<MeshRenderer>().sharedMaterial;
        MaterialAnalyzer.LogMaterialProperties(altar);
        Assert.Same(altarMaterial, altar.GetComponent<MeshRenderer>().sharedMaterial);
        Assert.Contains("Error: [DioramaMod] Wasser-GameObject ist null!", Game.Log);
        Assert.Contains("Error: [DioramaMod] Kein Renderer auf dem Wasser-Objekt gefunden!", Game.Log);
        Assert.Contains("Error: [Thoracle] Kein Material oder Shader vorhanden!", Game.Log);
        // For the water material the log names the shader, then each property with its type, name,
        // display name and value.
        MaterialAnalyzer.LogMaterialProperties(MaterialCreator.GetMaterialByName("water"));
        Assert.Contains("Log: Shader: Custom/Water", Game.Log);
        Assert.Contains("Log: [Color] _ColorTop (\"ColorTop\") = RGBA(0.100, 0.300, 0.400, 1.000)", Game.Log);

        // The material name matches in either case, so crystal and Crystal each find one prefab;
        // the Log is cleared in between so the second summary stands alone.
        PrefabMaterialScanner.FindPrefabsUsingMaterial("crystal");
        Assert.Contains("Log: [Match] Prefab: 'crystal_wall_1x1' -> Kind-Objekt: 'new' verwendet Material: 'crystal_wall' (Shader: Standard)", Game.Log);
        Assert.Contains("Log: --- [Thoracle] Suche beendet. 1 Prefabs gefunden. ---", Game.Log);
        Game.Log.Clear();
        PrefabMaterialScanner.FindPrefabsUsingMaterial("Crystal");
        Assert.Contains("Log: --- [Thoracle] Suche beendet. 1 Prefabs gefunden. ---", Game.Log);
        // With no ZNetScene instance the scan only warns; the instance is restored right after the
        // call.
        ZNetScene scene = ZNetScene.instance;
        ZNetScene.instance = null;
        PrefabMaterialScanner.FindPrefabsUsingMaterial("crystal");
        ZNetScene.instance = scene;
        Assert.Contains("Warning: [Thoracle] ZNetScene ist noch nicht bereit. Warte, bis du im Spiel bist!", Game.Log);

        // PrintFullTree returns its report as a string, listing each GameObject with its active
        // state and component details, such as the Piece name and category, WearNTear health and
        // each collider's layer name.
        string tree = TransformUtility.PrintFullTree(altar.transform, true);
        Assert.StartsWith("Hierarchie-Analysis for: $Thoracle_Piece_Altar(Clone)", tree);
        Assert.Contains("GameObject: [Thoracle_SacrificeHook8] active = true", tree);
        Assert.Contains("- Piece Name: $Thoracle_Piece_Altar | Category: Misc", tree);
        Assert.Contains("- WearNTear Health: 100", tree);
        Assert.Contains("- Collider : Default", tree);
        // Layer 4 is Unity's built-in Water layer, so the collider line shows that name.
        var water = new GameObject("water") { layer = 4 };
        water.AddComponent<BoxCollider>();
        Assert.Contains("- Collider : Water", TransformUtility.PrintFullTree(water.transform, false));
        // For the Seagal prefab the report holds C# lines that rebuild a mesh's vertex array.
        Assert.Contains("vertices[idx] = new Vector3(", TransformUtility.PrintFullTree(ZNetScene.instance.GetPrefab("Seagal").transform, false));
    }

    [Fact]
    public void TheOceanHelpersCopyTheGamesWaterAndWarnWhenItIsNotLoaded()
    {
        Game.Start();
        Material water = MaterialCreator.GetMaterialByName("water");
        // The returned material is a copy of the game's water, with the same shader and a _FoamTex
        // scale of 15, not the water material itself.
        Material copy = PrefabMaterialScanner.GetRealOceanMaterial();
        Assert.NotSame(water, copy);
        Assert.Equal("Custom/Water", copy.shader.name);
        Assert.Equal(new Vector2(15f, 15f), copy.GetTextureScale("_FoamTex"));

        // The diorama material shares the water's foam texture as _MainTex and its normal map as
        // _BumpMap, as the same texture objects.
        var diorama = new Material(new Shader("Diorama"));
        ValheimAssetThief.CopyOceanTextureToDiorama(diorama);
        Assert.Same(water.GetTexture("_FoamTex"), diorama.GetTexture("_MainTex"));
        Assert.Same(water.GetTexture("_BumpMap"), diorama.GetTexture("_BumpMap"));

        // To look as if the water is not loaded, every Custom/Water material loses its shader and
        // the three cached sea materials are cleared through reflection; the finally block gives
        // the shaders back even when an assert fails.
        Material[] oceans = Resources.FindObjectsOfTypeAll<Material>().Where(m => m.shader != null && m.shader.name == "Custom/Water").ToArray();
        Shader shader = water.shader;
        Array.ForEach(oceans, m => m.shader = null);
        foreach (string cache in new[] { "oceanSurfaceMaterial", "oceanCupMaterial", "originalOceanMaterial" })
        {
            typeof(MaterialCreator).GetField(cache, BindingFlags.NonPublic | BindingFlags.Static).SetValue(null, null);
        }
        try
        {
            // Without the water, GetRealOceanMaterial returns null, the other three calls still
            // complete, and a fallback warning is logged.
            Assert.Null(PrefabMaterialScanner.GetRealOceanMaterial());
            MaterialCreator.GetWaterSurfaceMaterial();
            MaterialCreator.GetOceanCupMaterial();
            ValheimAssetThief.CopyOceanTextureToDiorama(new Material(shader));
        }
        finally
        {
            Array.ForEach(oceans, m => m.shader = shader);
        }
        // The sea's materials, asked for before the game's water was loaded, are not kept: now they get its textures.
        Assert.Same(water.GetTexture("_RandomFoamTex"), MaterialCreator.GetWaterSurfaceMaterial().GetTexture("_RainRipplesTex"));
        Assert.Same(water.GetTexture("_RandomFoamTex"), MaterialCreator.GetOceanCupMaterial().GetTexture("_RainRipplesTex"));
        Assert.Contains("Warning: [Thoracle] Konnte das originale Ozean-Material im Speicher nicht finden. Verwende Fallback.", Game.Log);
    }

    [Fact]
    public void TheKeypadMovesTheFishAndEnterLogsItsOffset()
    {
        Game.Start();
        var fish = new GameObject("Visual_Fish3");
        FishOffsetAdjuster adjuster = new GameObject("adjuster").AddComponent<FishOffsetAdjuster>();
        adjuster.targetFishTransform = fish.transform;
        adjuster.fishPrefabName = "Fish3";
        adjuster.stepSize = 0.25f;
        // Keypad 6, 8 and 3 each move the fish one 0.25 step, together on all three axes, giving
        // (0.25, 0.25, 0.25).
        Input.PressKey(KeyCode.Keypad6);
        Input.PressKey(KeyCode.Keypad8);
        Input.PressKey(KeyCode.Keypad3);
        FrameLoop.Tick(0.05f);
        FrameLoop.Tick(0.05f);
        Assert.Equal(new Vector3(0.25f, 0.25f, 0.25f), fish.transform.localPosition);
        // Keypad 4, 2 and 1 undo those steps; pressing Keypad2 twice before one tick counts as one
        // step, so the fish ends at the origin.
        Input.PressKey(KeyCode.Keypad4);
        Input.PressKey(KeyCode.Keypad2);
        Input.PressKey(KeyCode.Keypad2);
        Input.PressKey(KeyCode.Keypad1);
        // Enter logs the offset as a C# dictionary entry for the fish prefab, with three decimals,
        // and shows a center message.
        Input.PressKey(KeyCode.KeypadEnter);
        FrameLoop.Tick(0.05f);
        Assert.Equal(new Vector3(0f, 0f, 0f), fish.transform.localPosition);
        Assert.Contains("Log: [Thoracle Offset] { \"Fish3\", new Vector3(0.000f, 0.000f, 0.000f) },", Game.Log);
        Assert.Contains("Log: [MessageHud Center] Offset in Log kopiert!", Game.Log);
    }

    [Fact]
    public void TheMeshesIndexOnlyTheirOwnVertices()
    {
        Game.Start();
        // Builds every procedural mesh once; none may log an error, and each needs triangles whose
        // indices all stay inside its own vertex array.
        var meshes = new[]
        {
            MeshCreator.CreateSerpentMesh(1f, 0.15f, 0.06f, 64, 9, 0.18f), MeshCreator.CreateHoopMesh(1f, 0.15f, 0.06f, 64),
            MeshCreator.CreateRoundedBoxMesh(1f, 0.5f, 2f, 0.1f, 4), MeshCreator.CreateAdjustableDome("dome", 8, 16, 1f, 0.6f, true),
            MeshCreator.CreateCloudDome(8, 16, 1f), MeshCreator.CreateSkyDome(8, 16, 1f), MeshCreator.CreateSkySphere(8, 16, 1f),
            MeshCreator.CreatePlane(4, 5, 0.5f), MeshCreator.CreateSphere(0.5f, 32, 64, 24), MeshCreator.CreateInvertedSphere(0.5f, 32, 64, 24),
            MeshCreator.CreateOceanSurfaceMesh("surface", 0.485f), MeshCreator.CreateOceanCupMesh("cup", 0.485f)
        };
        Assert.DoesNotContain(Game.Log, l => l.StartsWith("Error"));
        Assert.All(meshes, m => Assert.NotEmpty(m.triangles));
        Assert.All(meshes, m => Assert.InRange(m.triangles.Max(), 0, m.vertices.Length - 1));

        // Each corner of the box keeps its first arc point, the plane's back faces have vertices of their own, and the spheres' V rises from zero at the cutoff.
        Assert.Contains(meshes[2].vertices, v => v == new Vector3(-0.4f, 0.25f, 1f));
        // Indices from the first six and the last six positions of each 12-index group never
        // overlap, so the front and back faces use separate vertices.
        int[] plane = meshes[7].triangles;
        Assert.Empty(plane.Where((v, i) => i % 12 < 6).Intersect(plane.Where((v, i) => i % 12 >= 6)));
        foreach (Mesh sphere in new[] { MeshCreator.CreateSphere(0.5f), MeshCreator.CreateInvertedSphere(0.5f) })
        {
            // Each ring has 25 vertices, and V is (1 - ring/24 - 0.3333) / (1 - 0.3333), clamped
            // at zero: ring 0 gives 1, ring 8 gives about 0.5 and ring 16 about 0, within four
            // decimals.
            Assert.All(sphere.uv.Select((uv, i) => (uv.y, ring: i / 25)), v => Assert.Equal(Mathf.Max(0f, (1f - v.ring / 24f - 0.3333f) / (1f - 0.3333f)), v.y, 4));
        }
    }

    [Fact]
    public void TheMaterialPresetsCarryTheirSettings()
    {
        Game.Start();
        // Render queues come from Registry.GetRenderQueue for the matching child object, so a
        // change there changes what these asserts expect.
        Material water = MaterialCreator.GetMaterialByName("water");
        Material outer = MaterialCreator.GetOuterSphereMaterial();
        Assert.Equal((new Color(0.311f, 0.412f, 1f, 0.2f), Registry.GetRenderQueue(Registry.ChildObject.OuterSphere), "Standard"), (outer.color, outer.renderQueue, outer.shader.name));
        Assert.Contains("_ALPHABLEND_ON", outer.shaderKeywords);
        Material glass = MaterialCreator.GetDistortedGlass();
        // The distorted glass shares the ForceField material's normal texture as the same object,
        // with a normal scale of 8.
        Assert.Same(MaterialCreator.GetMaterialByName("ForceField").GetTexture("_NormalTex"), glass.GetTexture("_NormalTex"));
        Assert.Equal(8f, glass.GetFloat("_NormalScale"));
        Assert.Equal(("Thoracle/CrystalGlass", 0.5f), (MaterialCreator.GetCrystalGlassMaterial().shader.name, MaterialCreator.GetCrystalGlassMaterial().GetFloat("_FresnelIntensity")));
        Assert.Equal(-12f, MaterialCreator.GetForceField().GetFloat("_WaveVel"));
        Material clouds = MaterialCreator.GetCloudMaterial();
        Assert.Equal((new Vector2(0.8f, 0.8f), Registry.GetRenderQueue(Registry.ChildObject.Clouds)), (clouds.GetTextureScale("_MainTex"), clouds.renderQueue));
        Assert.Equal("clouds", clouds.GetTexture("_MainTex").name);
        Assert.Equal("starfield", MaterialCreator.GetStarFieldMaterial().GetTexture("_MainTex").name);
        Material surface = MaterialCreator.GetWaterSurfaceMaterial();
        // The surface's rain-ripple slot holds the game water's random-foam texture, the same link
        // that the ocean test checks after reloading.
        Assert.Same(water.GetTexture("_RandomFoamTex"), surface.GetTexture("_RainRipplesTex"));
        Assert.Equal((0.9f, 0.85f, Registry.GetRenderQueue(Registry.ChildObject.OceanSurface)), (surface.GetFloat("_Glossiness"), surface.GetFloat("_CrestThreshold"), surface.renderQueue));
        Material cup = MaterialCreator.GetOceanCupMaterial();
        Assert.Equal((0f, Registry.GetRenderQueue(Registry.ChildObject.OceanCup)), (cup.GetFloat("_BaseFoamBrightness"), cup.renderQueue));
        Material rain = MaterialCreator.GetRainMaterial();
        Assert.Equal(("rain_drop", "Unlit/Transparent", Color.white, Registry.GetRenderQueue(Registry.ChildObject.Rain)), (rain.name, rain.shader.name, rain.GetColor("_EmissionColor"), rain.renderQueue));
        Assert.Equal(Registry.GetRenderQueue(Registry.ChildObject.Wind), MaterialCreator.GetWindStreakMaterial().renderQueue);
        Assert.Equal(Registry.GetRenderQueue(Registry.ChildObject.Fog), MaterialCreator.GetFogMaterial().renderQueue);
        Assert.Equal(3000, MaterialCreator.GetMaterialByName("dragon_coldbreath_solid").renderQueue);
        Assert.Equal(("roundlog", "iron", "wood"), (MaterialCreator.GetTestMaterial().name, MaterialCreator.GetIronMaterial().name, MaterialCreator.GetWoodMaterial().name));
    }

    [Fact]
    public void TheOfferingBowlPieceIsAHiddenTableWithTheBowlsLooks()
    {
        Game.Start();
        // Extracting twice still leaves the piece exactly once in m_prefabs.
        PrefabCreator.ExtractObjects(ZoneSystem.instance);
        PrefabCreator.ExtractObjects(ZoneSystem.instance);
        GameObject piece = ZNetScene.instance.GetPrefab(PrefabCreator.GetPrefabName());
        Assert.Equal("Thoraclepiece_thoracle", piece.name);
        Assert.Single(ZNetScene.instance.m_prefabs, p => p == piece);
        // The child named new keeps all its renderers disabled. The Visuals child holds an enabled
        // renderer whose material is a separate copy of blackmarble_item with the same name, and
        // Visuals carries no scripts.
        Assert.All(piece.transform.Find("new").GetComponents<Renderer>(), r => Assert.False(r.enabled));
        Transform visuals = piece.transform.Find("Visuals");
        Renderer bowl = visuals.GetComponentInChildren<Renderer>(true);
        Assert.True(bowl.enabled);
        Assert.Equal("blackmarble_item", bowl.sharedMaterial.name);
        Assert.NotSame(MaterialCreator.GetMaterialByName("blackmarble_item"), bowl.sharedMaterial);
        Assert.Empty(visuals.GetComponentsInChildren<MonoBehaviour>(true));
        Assert.Equal("$piece_thoracle", piece.GetComponent<Piece>().m_name);
        // As a prefab the piece has no ZDO.
        Assert.Null(piece.GetComponent<ZNetView>().GetZDO());

        // After a fresh world start, extracting again returns the same prefab object instead of
        // building a second one.
        Game.Start();
        PrefabCreator.ExtractObjects(ZoneSystem.instance);
        Assert.Same(piece, ZNetScene.instance.GetPrefab(PrefabCreator.GetPrefabName()));
    }
}
