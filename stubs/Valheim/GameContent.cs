// Stand-in for the content Valheim brings and for its world start: blank placeholder prefabs, items,
// materials, sounds, ocean environments, the Eikthyrnir location and the base words, with just what the
// mod looks up by name. No art: meshes are small boxes, textures are blank, shaders declare properties only.
using System.Collections.Generic;
using System.Linq;
using UnityEngine;
using UnityEngine.Audio;
using UnityEngine.Rendering;
using UnityEngine.SceneManagement;

public static class GameContent
{
    public static readonly Dictionary<string, string> Words = new Dictionary<string, string>
    {
        { "KEY_Use", "E" }, { "ui_hold", "Hold " }, { "msg_inventoryfull", "Inventory full" },
        { "msg_newpiece", "New piece" }, { "msg_newrecipe", "New recipe" }
    };

    static readonly Dictionary<string, Material> s_materials = new Dictionary<string, Material>();
    static Mesh s_box;

    static GameObject s_gameMain;

    // Starts a world as Valheim does when a player enters it: the previous scene goes, the game's managers
    // wake, the locations are set up, the local player appears, and the clock stands at that day and hour.
    public static Player StartWorld(int day, int hour)
    {
        SceneManager.LoadScene("main");
        if (s_gameMain == null)
        {
            s_gameMain = Load();
        }
        Localization.instance.SetupLanguage(PlayerPrefs.GetString("language", "English"));
        Object.Instantiate(s_gameMain);
        ZoneSystem.instance.SetupLocations();

        var playerObject = new GameObject("Player");
        Player player = playerObject.AddComponent<Player>();
        player.m_eye = new GameObject("EyePos").transform;
        player.m_eye.SetParent(playerObject.transform, false);
        player.m_eye.localPosition = new Vector3(0f, 1.6f, 0f);
        playerObject.transform.position = new Vector3(0f, 0f, -3f);
        Player.m_localPlayer = player;
        ZNet.instance.SetNetTime(day * EnvMan.instance.m_dayLengthSec + hour * EnvMan.instance.m_dayLengthSec / 24.0);
        return player;
    }

    // The game's managers as one prefab, with all of the game's content.
    static GameObject Load()
    {
        GameObject main = Asset("_GameMain", typeof(ZNet), typeof(ZNetScene), typeof(ObjectDB), typeof(EnvMan), typeof(AudioMan),
            typeof(MessageHud), typeof(Tutorial), typeof(ZoneSystem), typeof(Terminal));
        ZNetScene scene = main.GetComponent<ZNetScene>();
        ObjectDB db = main.GetComponent<ObjectDB>();
        EnvMan env = main.GetComponent<EnvMan>();
        AudioMan audio = main.GetComponent<AudioMan>();
        ZoneSystem zones = main.GetComponent<ZoneSystem>();
        Shader standard = new Shader("Standard").AddProperty("_Color", ShaderPropertyType.Color, ShaderPropertyFlags.MainColor)
            .AddProperty("_MainTex", ShaderPropertyType.Texture, ShaderPropertyFlags.MainTexture)
            .AddProperty("_Glossiness", ShaderPropertyType.Range).AddProperty("_Metallic", ShaderPropertyType.Range);
        foreach (string name in new[] { "finewood_log", "tin", "roundlog", "woodpole", "staff_shield_shard", "windline", "blackmarble_item", "crystal_wall", "fish", "iron", "wood", "karve_wood", "sail" })
        {
            s_materials[name] = new Material(standard) { name = name, color = Color.white };
        }
        s_materials["rain_drop"] = new Material(new Shader("Custom/Particle", 3000)) { name = "rain_drop" };
        s_materials["dragon_coldbreath_solid"] = new Material(new Shader("Custom/ParticleDecal", 3000)) { name = "dragon_coldbreath_solid" };
        new Material(new Shader("Unlit/Transparent", 3000)) { name = "unlit" };
        var forceField = new Material(new Shader("Custom/ForceField", 3000).AddProperty("_NormalTex", ShaderPropertyType.Texture, ShaderPropertyFlags.Normal)) { name = "ForceField" };
        forceField.SetTexture("_NormalTex", Blank("forcefield_normal"));
        var water = new Material(new Shader("Custom/Water", 3000).AddProperty("_ColorTop", ShaderPropertyType.Color).AddProperty("_ColorBottom", ShaderPropertyType.Color)
            .AddProperty("_FoamColor", ShaderPropertyType.Color).AddProperty("_Glossiness", ShaderPropertyType.Float).AddProperty("_Metallic", ShaderPropertyType.Float)
            .AddProperty("_NormalPower", ShaderPropertyType.Float)) { name = "water" };
        foreach (string texture in new[] { "_FoamTex", "_FoamHighTex", "_RandomFoamTex", "_Normal", "_NormalFine", "_BumpMap" })
        {
            water.SetTexture(texture, Blank("water" + texture.ToLower()));
        }
        water.SetColor("_ColorTop", new Color(0.1f, 0.3f, 0.4f));
        water.SetColor("_ColorBottom", new Color(0.02f, 0.1f, 0.15f));
        water.SetColor("_FoamColor", Color.white);
        water.SetFloat("_Glossiness", 0.9f);
        water.SetFloat("_NormalPower", 1f);
        var clouds = new Material(new Shader("Custom/Clouds", 3000)) { name = "clouds" };
        clouds.SetTexture("_MainTex", Blank("clouds"));
        clouds.SetTexture("_RainTex", Blank("clouds_rain"));
        var sky = new Material(new Shader("Custom/SkyboxProcedural", 1000)) { name = "skybox" };
        sky.SetTexture("_StarFieldTex", Blank("starfield"));

        var hammerTable = Asset("_HammerPieceTable");
        hammerTable.AddComponent<PieceTable>();
        var items = new List<GameObject>();
        for (int i = 1; i <= 12; i++)
        {
            items.Add(Item("Fish" + i, "$item_fish" + i, ItemDrop.ItemData.ItemType.Fish, 50, "fish"));
        }
        items.Add(Item("Fish4_cave", "$item_fish4", ItemDrop.ItemData.ItemType.Fish, 50, "fish"));
        foreach (GameObject fish in items)
        {
            fish.AddComponent<Fish>();
            fish.AddComponent<Rigidbody>();
            fish.AddComponent<ZSyncTransform>();
        }
        items.Add(Item("Wood", "$item_wood", ItemDrop.ItemData.ItemType.Material, 50, "wood"));
        items.Add(Item("Iron", "$item_iron", ItemDrop.ItemData.ItemType.Material, 30, "iron"));
        items.Add(Item("TrophySerpent", "$item_trophy_serpent", ItemDrop.ItemData.ItemType.Trophy, 20, "woodpole"));
        items.Add(Item("MaceSilver", "$item_mace_silver", ItemDrop.ItemData.ItemType.OneHandedWeapon, 1, "iron"));
        GameObject hammer = Item("Hammer", "$item_hammer", ItemDrop.ItemData.ItemType.Tool, 1, "wood");
        hammer.GetComponent<ItemDrop>().m_itemData.m_shared.m_buildPieces = hammerTable.GetComponent<PieceTable>();
        items.Add(hammer);
        db.m_items = items;

        var prefabs = new List<GameObject>(items);
        foreach (string name in new[] { "wood_pole_log", "wood_wall_log", "itemstand", "crystal_wall_1x1", "piece_table", "wood_floor" })
        {
            GameObject piece = Asset(name, typeof(ZNetView), typeof(Piece), typeof(WearNTear));
            piece.GetComponent<Piece>().m_name = "$piece_" + name;
            Visual(piece, "new", name == "crystal_wall_1x1" ? "crystal_wall" : name == "wood_pole_log" ? "woodpole" : "roundlog");
            prefabs.Add(piece);
        }
        prefabs.Single(p => p.name == "itemstand").AddComponent<ItemStand>();
        hammerTable.GetComponent<PieceTable>().m_pieces.AddRange(prefabs.Where(p => p.GetComponent<Piece>() != null));
        prefabs.Add(Seagull());
        prefabs.Add(Karve());
        foreach (string name in new[] { "fx_Lightning", "fx_chainlightning_hit" })
        {
            GameObject fx = Asset(name, typeof(TimedDestruction), typeof(Light));
            new GameObject("particles").transform.SetParent(fx.transform, false);
            fx.transform.GetChild(0).gameObject.AddComponent<ParticleSystem>();
            prefabs.Add(fx);
        }
        scene.m_prefabs = prefabs;
        foreach (string name in new[] { "sfx_seagull_idle", "sfx_distant thunder", "sfx_serpent_alerted" })
        {
            GameObject sfx = Asset(name, typeof(AudioSource), typeof(ZSFX), typeof(TimedDestruction));
            sfx.GetComponent<AudioSource>().clip = Clip(name, 2f);
            scene.m_nonNetViewPrefabs.Add(sfx);
        }

        audio.m_ambientMixer = new AudioMixerGroup { name = "Ambient" };
        audio.m_oceanAudio = Clip("ocean_loop", 30f);
        audio.m_windAudio = Clip("wind_loop", 30f);
        var ocean = new BiomeEnvSetup { m_name = "Ocean", m_biome = Heightmap.Biome.Ocean };
        ocean.m_environments.Add(Environment("Rain", 0.1f, 0.5f, 1f, new Color(0.35f, 0.4f, 0.45f), new Color(0.8f, 0.8f, 0.8f)));
        ocean.m_environments.Add(Environment("LightRain", 0.1f, 0.1f, 0.6f, new Color(0.45f, 0.5f, 0.55f), new Color(0.9f, 0.9f, 0.85f)));
        ocean.m_environments.Add(Environment("Misty", 0.1f, 0.1f, 0.3f, new Color(0.6f, 0.65f, 0.7f), new Color(0.85f, 0.85f, 0.8f)));
        ocean.m_environments.Add(Environment("Clear", 1f, 0.1f, 0.6f, new Color(0.5f, 0.7f, 0.95f), new Color(1f, 0.95f, 0.85f)));
        ocean.m_environments.Add(Environment("ThunderStorm", 0.1f, 0.8f, 1f, new Color(0.2f, 0.22f, 0.25f), new Color(0.6f, 0.6f, 0.65f)));
        env.m_biomes.Add(ocean);

        GameObject eikthyrnir = Asset("Eikthyrnir", typeof(Location));
        GameObject bowl = Visual(eikthyrnir, "offeraltar", "blackmarble_item");
        bowl.AddComponent<OfferingBowl>();
        zones.m_locations.Add(new ZoneSystem.ZoneLocation { m_prefabName = "Eikthyrnir", m_prefab = new SoftReferenceableAssets.SoftReference<GameObject>(eikthyrnir) });
        return main;
    }

    static GameObject Asset(string name, params System.Type[] components)
    {
        var go = new GameObject(name) { m_isPrefabAsset = true };
        foreach (System.Type type in components)
        {
            go.AddComponent(type);
        }
        return go;
    }

    static GameObject Visual(GameObject parent, string name, string material)
    {
        var visual = new GameObject(name);
        visual.transform.SetParent(parent.transform, false);
        visual.AddComponent<MeshFilter>().sharedMesh = Box();
        visual.AddComponent<MeshRenderer>().sharedMaterial = s_materials[material];
        return visual;
    }

    static GameObject Item(string name, string displayName, ItemDrop.ItemData.ItemType type, int maxStack, string material)
    {
        GameObject item = Asset(name, typeof(ZNetView), typeof(ItemDrop));
        ItemDrop.ItemData data = item.GetComponent<ItemDrop>().m_itemData;
        data.m_shared = new ItemDrop.ItemData.SharedData { m_name = displayName, m_itemType = type, m_maxStackSize = maxStack };
        data.m_dropPrefab = item;
        // Each item's $ token is mapped to its own prefab name, so an item shows here as Fish1 or
        // Wood rather than under the game's English item name.
        Words[displayName.Substring(1)] = name;
        item.AddComponent<BoxCollider>();
        Visual(item, "model", material);
        return item;
    }

    static GameObject Seagull()
    {
        GameObject seagull = Asset("Seagal", typeof(ZNetView));
        Transform anim = Child(seagull.transform, "crow_anim");
        anim.gameObject.AddComponent<Animator>();
        Transform armature = Child(anim, "Armature");
        var bones = new List<Transform> { armature };
        foreach (string side in new[] { "l", "r" })
        {
            Transform wing1 = Child(armature, side + "_wing1");
            Transform wing2 = Child(wing1, side + "_wing2");
            bones.AddRange(new[] { wing1, wing2, Child(wing2, side + "_wing2_end") });
        }
        SkinnedMeshRenderer body = Child(anim, "body").gameObject.AddComponent<SkinnedMeshRenderer>();
        body.sharedMesh = Box();
        body.bones = bones.ToArray();
        body.sharedMaterial = s_materials["tin"];
        return seagull;
    }

    static GameObject Karve()
    {
        GameObject karve = Asset("Karve", typeof(ZNetView), typeof(Ship), typeof(Rigidbody), typeof(Piece), typeof(WearNTear), typeof(ZSyncTransform),
            typeof(Container), typeof(Floating), typeof(GuidePoint), typeof(ShipControlls), typeof(ShipEffects), typeof(ZSyncAnimation));
        Transform ship = Child(karve.transform, "ship");
        foreach (string visual in new[] { "visual_new", "visual_worn", "visual_broken" })
        {
            Visual(ship.gameObject, visual, "karve_wood");
        }
        Visual(karve, "watermask_waternmask", "karve_wood");
        Transform mast = Child(karve.transform, "mast");
        foreach (string part in new[] { "Sail_Bottom", "Sail_Top", "UnfurledPosition", "FurledPosition", "MidFurledPosition", "Karve_Sail_Skeleton" })
        {
            Child(mast, part);
        }
        mast.Find("UnfurledPosition").localPosition = new Vector3(0f, 1f, 0f);
        mast.Find("MidFurledPosition").localPosition = new Vector3(0f, 3f, 0f);
        mast.Find("FurledPosition").localPosition = new Vector3(0f, 5f, 0f);
        Transform sail = Child(mast, "Karve_Sail");
        SkinnedMeshRenderer cloth = sail.gameObject.AddComponent<SkinnedMeshRenderer>();
        cloth.sharedMesh = Box();
        cloth.sharedMaterial = s_materials["sail"];
        sail.gameObject.AddComponent<MagicaCloth2.MagicaCloth>();
        Child(mast, "rope").gameObject.AddComponent<LineRenderer>();
        Child(mast, "MastClothCollider").gameObject.AddComponent<SphereCollider>();
        karve.AddComponent<BoxCollider>();
        Child(karve.transform, "WaterParticles").gameObject.AddComponent<ParticleSystem>();
        return karve;
    }

    static Transform Child(Transform parent, string name)
    {
        var child = new GameObject(name);
        child.transform.SetParent(parent, false);
        return child.transform;
    }

    static EnvEntry Environment(string name, float weight, float windMin, float windMax, Color fog, Color sun)
    {
        var setup = new EnvSetup
        {
            m_name = name, m_windMin = windMin, m_windMax = windMax, m_ambientLoop = Clip("amb_" + name.ToLower(), 20f),
            m_ambColorDay = fog * 0.8f, m_ambColorNight = fog * 0.2f,
            m_fogColorDay = fog, m_fogColorMorning = Color.Lerp(fog, new Color(0.9f, 0.6f, 0.4f), 0.5f),
            m_fogColorEvening = Color.Lerp(fog, new Color(0.8f, 0.45f, 0.3f), 0.5f), m_fogColorNight = fog * 0.15f,
            m_fogColorSunDay = Color.Lerp(fog, sun, 0.5f), m_fogColorSunMorning = Color.Lerp(fog, new Color(1f, 0.7f, 0.4f), 0.6f),
            m_fogColorSunEvening = Color.Lerp(fog, new Color(1f, 0.5f, 0.3f), 0.6f), m_fogColorSunNight = fog * 0.25f,
            m_fogDensityDay = 0.001f, m_fogDensityMorning = 0.002f, m_fogDensityEvening = 0.002f, m_fogDensityNight = 0.003f,
            m_sunColorDay = sun, m_sunColorMorning = Color.Lerp(sun, new Color(1f, 0.6f, 0.3f), 0.5f),
            m_sunColorEvening = Color.Lerp(sun, new Color(1f, 0.45f, 0.25f), 0.5f), m_sunColorNight = new Color(0.2f, 0.25f, 0.4f),
            m_lightIntensityDay = 1.2f, m_lightIntensityNight = 0.1f, m_rainCloudAlpha = name.Contains("Rain") || name == "ThunderStorm" ? 1f : 0f
        };
        return new EnvEntry { m_environment = name, m_env = setup, m_weight = weight };
    }

    static Texture2D Blank(string name)
    {
        return new Texture2D(1, 1) { name = name };
    }

    static AudioClip Clip(string name, float seconds)
    {
        return AudioClip.Create(name, (int)(seconds * 44100), 1, 44100, false);
    }

    static Mesh Box()
    {
        if (s_box == null)
        {
            var corners = new List<Vector3>();
            for (int i = 0; i < 8; i++)
            {
                corners.Add(new Vector3((i & 1) - 0.5f, (i >> 1 & 1) - 0.5f, (i >> 2 & 1) - 0.5f));
            }
            s_box = new Mesh { name = "box" };
            s_box.vertices = corners.ToArray();
            s_box.triangles = new[] { 0, 2, 1, 1, 2, 3, 4, 5, 6, 5, 7, 6, 0, 1, 4, 1, 5, 4, 2, 6, 3, 3, 6, 7, 0, 4, 2, 2, 4, 6, 1, 3, 5, 3, 7, 5 };
            s_box.RecalculateNormals();
        }
        return s_box;
    }
}
