// Stand-in for Valheim's world: network scene and views (one local player, who owns everything), world time,
// zone locations, biomes and weather environments, ambient audio and sound effects.
using System;
using System.Collections;
using System.Collections.Generic;
using System.Linq;
using System.Runtime.CompilerServices;
using UnityEngine;
using UnityEngine.Audio;

/// <summary>
/// Imitates a one-player networked world in which every object with a ZDO counts as owned and RPCs
/// run locally at once. ZNetView registers a ZDO with ZNetScene on Awake, keyed by the stable hash
/// of its name without "(Clone)", so ZNetScene must wake first or the view gets no ZDO. ZNetScene
/// keeps prefabs under the same hash and removes any instance whose ZDO is in neither list given to
/// RemoveObjects. ZNet advances its time by frame deltas. EnvMan reads that time to compute the day
/// and to reseed Random for each environment period, picking an ocean environment by weight and
/// then restoring the random state.
/// </summary>
public static class StringExtensionMethods
{
    // A hash that stays the same across runs (FNV-1a), as prefab hashes must.
    public static int GetStableHashCode(this string str)
    {
        uint hash = 2166136261;
        foreach (char c in str)
        {
            hash = (hash ^ c) * 16777619;
        }
        return (int)hash;
    }
}

public static class Utils
{
    public static float LengthXZ(Vector3 v)
    {
        return Mathf.Sqrt(v.x * v.x + v.z * v.z);
    }

    public static float LerpStep(float l, float h, float v)
    {
        return Mathf.Clamp01((v - l) / (h - l));
    }

    public static float Frac(float v)
    {
        return v - Mathf.Floor(v);
    }
}

public class ZDO
{
    readonly Dictionary<string, object> m_values = new Dictionary<string, object>();
    readonly int m_prefab;
    readonly Vector3 m_position;

    public ZDO(int prefab, Vector3 position)
    {
        m_prefab = prefab;
        m_position = position;
    }

    public int GetPrefab()
    {
        return m_prefab;
    }

    public Vector3 GetPosition()
    {
        return m_position;
    }

    public string GetString(string name, string defaultValue = "")
    {
        return m_values.TryGetValue(name, out object v) && v is string s ? s : defaultValue;
    }

    public int GetInt(string name, int defaultValue = 0)
    {
        return m_values.TryGetValue(name, out object v) && v is int i ? i : defaultValue;
    }

    public void Set(string name, string value)
    {
        m_values[name] = value;
    }

    public void Set(string name, int value)
    {
        m_values[name] = value;
    }
}

public class ZNet : MonoBehaviour
{
    public static ZNet instance;
    double m_netTime;

    void Awake()
    {
        instance = this;
    }

    void Update()
    {
        m_netTime += Time.deltaTime;
    }

    public double GetTimeSeconds()
    {
        return m_netTime;
    }

    public void SetNetTime(double time)
    {
        m_netTime = time;
    }
}

public class ZNetView : MonoBehaviour
{
    public bool m_persistent;
    ZDO m_zdo;
    readonly Dictionary<string, Delegate> m_functions = new Dictionary<string, Delegate>();

    void Awake()
    {
        if (ZNetScene.instance != null)
        {
            m_zdo = new ZDO(name.Replace("(Clone)", "").GetStableHashCode(), transform.position);
            ZNetScene.instance.AddInstance(m_zdo, this);
        }
    }

    public ZDO GetZDO()
    {
        return m_zdo;
    }

    public void ResetZDO()
    {
        m_zdo = null;
    }

    public bool IsOwner()
    {
        return m_zdo != null;
    }

    public void Register<T1, T2, T3>(string name, Action<long, T1, T2, T3> f)
    {
        m_functions[name] = f;
    }

    public void InvokeRPC(string method, params object[] parameters)
    {
        if (m_functions.TryGetValue(method, out Delegate f))
        {
            // Calls the registered handler directly with sender 0 rather than routing the call
            // over the network, and does nothing if no handler has that name.
            f.DynamicInvoke(new object[] { 0L }.Concat(parameters).ToArray());
        }
    }
}

public class ZSyncTransform : MonoBehaviour
{
}

public class ZNetScene : MonoBehaviour
{
    public static ZNetScene instance;
    public List<GameObject> m_prefabs = new List<GameObject>();
    public List<GameObject> m_nonNetViewPrefabs = new List<GameObject>();
    readonly Dictionary<int, GameObject> m_namedPrefabs = new Dictionary<int, GameObject>();
    readonly Dictionary<ZDO, ZNetView> m_instances = new Dictionary<ZDO, ZNetView>();

    void Awake()
    {
        instance = this;
        foreach (GameObject prefab in m_prefabs.Concat(m_nonNetViewPrefabs))
        {
            m_namedPrefabs[prefab.name.GetStableHashCode()] = prefab;
        }
    }

    internal void AddInstance(ZDO zdo, ZNetView view)
    {
        m_instances[zdo] = view;
    }

    public GameObject GetPrefab(string name)
    {
        return GetPrefab(name.GetStableHashCode());
    }

    public GameObject GetPrefab(int hash)
    {
        return m_namedPrefabs.TryGetValue(hash, out GameObject prefab) ? prefab : null;
    }

    public void Destroy(GameObject go)
    {
        ZNetView view = go.GetComponent<ZNetView>();
        if (view != null && view.GetZDO() != null)
        {
            m_instances.Remove(view.GetZDO());
            view.ResetZDO();
        }
        UnityEngine.Object.Destroy(go);
    }

    // Objects whose ZDO is neither near nor distant have left the area and are removed from the world.
    [MethodImpl(MethodImplOptions.NoInlining)]
    public void RemoveObjects(List<ZDO> currentNearObjects, List<ZDO> currentDistantObjects)
    {
        foreach (KeyValuePair<ZDO, ZNetView> pair in m_instances.ToList())
        {
            if (!currentNearObjects.Contains(pair.Key) && !currentDistantObjects.Contains(pair.Key))
            {
                Destroy(pair.Value.gameObject);
            }
        }
    }
}

public class Location : MonoBehaviour
{
}

public class ZoneSystem : MonoBehaviour
{
    public class ZoneLocation
    {
        public string m_prefabName;
        public SoftReferenceableAssets.SoftReference<GameObject> m_prefab;
        public int m_hash;
    }

    public static ZoneSystem instance;
    public List<ZoneLocation> m_locations = new List<ZoneLocation>();

    void Awake()
    {
        instance = this;
    }

    [MethodImpl(MethodImplOptions.NoInlining)]
    public void SetupLocations()
    {
        foreach (ZoneLocation location in m_locations)
        {
            location.m_hash = location.m_prefabName.GetStableHashCode();
        }
    }
}

namespace SoftReferenceableAssets
{
    public class SoftReference<T> where T : UnityEngine.Object
    {
        readonly T m_asset;
        bool m_loaded;

        public SoftReference(T asset)
        {
            m_asset = asset;
        }

        public T Asset
        {
            get { return m_loaded ? m_asset : null; }
        }

        public void LoadAsync()
        {
            // Marks the asset loaded at once, with no asynchronous work, and Asset gives null
            // until this has been called.
            m_loaded = true;
        }

        public void WaitForLoadToComplete()
        {
        }
    }
}

public class Heightmap : MonoBehaviour
{
    [Flags]
    public enum Biome
    {
        None = 0, Meadows = 1, Swamp = 2, Mountain = 4, BlackForest = 8, Plains = 16, AshLands = 32, DeepNorth = 64, Ocean = 256, Mistlands = 512
    }
}

// The stand-in world keeps the far south Ashlands and the far north Deep North beyond 12 km from their centres.
public static class WorldGenerator
{
    public static bool IsAshlands(float x, float z)
    {
        return new Vector2(x, z + 4000f).magnitude > 12000f;
    }

    public static bool IsDeepnorth(float x, float z)
    {
        return new Vector2(x, z - 4000f).magnitude > 12000f;
    }
}

public class EnvSetup
{
    public string m_name = "";
    public bool m_isFreezing, m_isFreezingAtNight, m_isCold, m_isColdAtNight;
    public Color m_ambColorNight, m_ambColorDay;
    public Color m_fogColorNight, m_fogColorMorning, m_fogColorDay, m_fogColorEvening;
    public Color m_fogColorSunNight, m_fogColorSunMorning, m_fogColorSunDay, m_fogColorSunEvening;
    public float m_fogDensityNight, m_fogDensityMorning, m_fogDensityDay, m_fogDensityEvening;
    public Color m_sunColorNight, m_sunColorMorning, m_sunColorDay, m_sunColorEvening;
    public float m_lightIntensityDay = 1.2f, m_lightIntensityNight;
    public float m_sunAngle = 60f;
    public float m_windMin, m_windMax = 1f;
    public float m_rainCloudAlpha;
    public AudioClip m_ambientLoop;
    public float m_ambientVol = 0.3f;
    public string m_musicMorning = "", m_musicEvening = "", m_musicDay = "", m_musicNight = "";

    public EnvSetup Clone()
    {
        return (EnvSetup)MemberwiseClone();
    }
}

public class EnvEntry
{
    public string m_environment = "";
    public EnvSetup m_env;
    public float m_weight = 1f;
    public bool m_ashlandsOverride;
    public bool m_deepnorthOverride;
}

public class BiomeEnvSetup
{
    public string m_name = "";
    public Heightmap.Biome m_biome;
    public List<EnvEntry> m_environments = new List<EnvEntry>();
}

public class BiomeSector
{
    public readonly string m_name;
    public readonly Heightmap.Biome m_biome;

    public BiomeSector(string name, Heightmap.Biome biome)
    {
        m_name = name;
        m_biome = biome;
    }
}

public class EnvMan : MonoBehaviour
{
    public static EnvMan instance;
    public long m_dayLengthSec = 1800;
    public float m_environmentDuration = 666f;
    public float m_windPeriodDuration = 125f;
    public float m_edgeOfWorldWidth = 500f;
    public List<BiomeEnvSetup> m_biomes = new List<BiomeEnvSetup>();

    void Awake()
    {
        instance = this;
    }

    public int GetDay()
    {
        return (int)(ZNet.instance.GetTimeSeconds() / m_dayLengthSec);
    }

    public float GetDayFraction()
    {
        return (float)(ZNet.instance.GetTimeSeconds() % m_dayLengthSec / m_dayLengthSec);
    }

    // The player stands at sea: the environment of the ocean for the current period of world time.
    public EnvSetup GetCurrentEnvironment()
    {
        UnityEngine.Random.State state = UnityEngine.Random.state;
        UnityEngine.Random.InitState((int)((long)ZNet.instance.GetTimeSeconds() / (long)m_environmentDuration));
        EnvSetup env = SelectWeightedEnvironment(GetAvailableEnvironments(new BiomeSector(null, Heightmap.Biome.Ocean)));
        UnityEngine.Random.state = state;
        return env;
    }

    List<EnvEntry> GetAvailableEnvironments(BiomeSector sector)
    {
        BiomeEnvSetup setup = m_biomes.FirstOrDefault(b => b.m_biome == sector.m_biome);
        return setup != null ? setup.m_environments : null;
    }

    EnvSetup SelectWeightedEnvironment(List<EnvEntry> environments)
    {
        float roll = UnityEngine.Random.Range(0f, environments.Sum(e => e.m_weight));
        foreach (EnvEntry entry in environments)
        {
            roll -= entry.m_weight;
            if (roll <= 0f)
            {
                return entry.m_env;
            }
        }
        return environments.Last().m_env;
    }
}

public class AudioMan : MonoBehaviour
{
    public static AudioMan instance;
    public AudioMixerGroup m_ambientMixer;
    public AudioClip m_oceanAudio;
    public AudioClip m_windAudio;

    void Awake()
    {
        instance = this;
    }
}

public class ZSFX : MonoBehaviour
{
    public bool m_playOnAwake = true;
    public float m_minVol = 1f, m_maxVol = 1f;
    public float m_minDelay, m_maxDelay;

    void Awake()
    {
        if (m_playOnAwake)
        {
            Play();
        }
    }

    public void Play()
    {
        StartCoroutine(PlayDelayed(UnityEngine.Random.Range(m_minDelay, m_maxDelay)));
    }

    IEnumerator PlayDelayed(float delay)
    {
        if (delay > 0f)
        {
            yield return new WaitForSeconds(delay);
        }
        AudioSource source = GetComponentInChildren<AudioSource>();
        if (source != null)
        {
            source.volume = UnityEngine.Random.Range(m_minVol, m_maxVol);
            source.Play();
        }
    }
}

public class TimedDestruction : MonoBehaviour
{
}

public class EffectList
{
    public class EffectData
    {
        public GameObject m_prefab;
        public bool m_enabled = true;
    }

    public EffectData[] m_effectPrefabs = new EffectData[0];

    public GameObject[] Create(Vector3 basePos, Quaternion baseRot, Transform baseParent = null, float scale = 1f, int variant = -1)
    {
        return m_effectPrefabs.Where(e => e.m_enabled && e.m_prefab != null)
            .Select(e => UnityEngine.Object.Instantiate(e.m_prefab, basePos, baseRot, baseParent)).ToArray();
    }
}
