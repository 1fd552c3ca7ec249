// Stand-in for the rest of the Unity API that the mod touches: logging, PlayerPrefs, audio, physics
// components, Animator, LayerMask, AnimationCurve, attributes, and the UI / SceneManagement namespaces.
using System;
using System.Collections.Generic;
using System.Linq;

namespace UnityEngine
{
    public enum LogType
    {
        Error, Assert, Warning, Log, Exception
    }

    public static class Application
    {
        public delegate void LogCallback(string condition, string stackTrace, LogType type);

        public static event LogCallback logMessageReceived;

        internal static void Write(LogType type, object message)
        {
            string text = message == null ? "Null" : message.ToString();
            Console.WriteLine(type == LogType.Log ? text : type + ": " + text);
            // The stack trace passed to listeners is always empty here, while Unity normally
            // supplies the calling stack.
            logMessageReceived?.Invoke(text, "", type);
        }
    }

    public static class Debug
    {
        public static void Log(object message)
        {
            Application.Write(LogType.Log, message);
        }

        public static void LogWarning(object message)
        {
            Application.Write(LogType.Warning, message);
        }

        public static void LogError(object message)
        {
            Application.Write(LogType.Error, message);
        }

        public static void LogException(Exception exception)
        {
            Application.Write(LogType.Exception, exception);
        }
    }

    public class Logger
    {
    }

    public static class PlayerPrefs
    {
        /// <summary>
        /// Values live only in this dictionary for the life of the process, while Unity writes
        /// PlayerPrefs to persistent storage so that they survive a restart.
        /// </summary>
        static readonly Dictionary<string, string> s_strings = new Dictionary<string, string>();

        public static string GetString(string key, string defaultValue = "")
        {
            return s_strings.TryGetValue(key, out string v) ? v : defaultValue;
        }

        public static void SetString(string key, string value)
        {
            s_strings[key] = value;
        }
    }

    [AttributeUsage(AttributeTargets.Field, AllowMultiple = true)]
    public class HeaderAttribute : Attribute
    {
        public readonly string header;

        public HeaderAttribute(string header)
        {
            this.header = header;
        }
    }

    public class Sprite : Object
    {
    }

    public enum AudioRolloffMode
    {
        Logarithmic, Linear, Custom
    }

    public class AudioClip : Object
    {
        public float length { get; private set; }

        public static AudioClip Create(string name, int lengthSamples, int channels, int frequency, bool stream)
        {
            return new AudioClip { name = name, length = (float)lengthSamples / frequency };
        }
    }

    public class AudioSource : Behaviour
    {
        [NonSerialized] float m_startTime = -1f;

        public AudioClip clip { get; set; }
        public bool loop { get; set; }
        public float volume { get; set; } = 1f;
        public float pitch { get; set; } = 1f;
        public float spatialBlend { get; set; }
        public Audio.AudioMixerGroup outputAudioMixerGroup { get; set; }
        public bool bypassReverbZones { get; set; }
        public int priority { get; set; } = 128;
        public float minDistance { get; set; } = 1f;
        public float maxDistance { get; set; } = 500f;
        public float spread { get; set; }
        public float dopplerLevel { get; set; } = 1f;
        public AudioRolloffMode rolloffMode { get; set; }

        // Playing until stopped, or until a clip that does not loop has run its length.
        public bool isPlaying
        {
            // Pitch has no effect on how long a clip counts as playing here, though in Unity it
            // changes the playback speed.
            get { return m_startTime >= 0f && clip != null && (loop || Time.time - m_startTime < clip.length); }
        }

        public void Play()
        {
            m_startTime = Time.time;
        }

        public void Stop()
        {
            m_startTime = -1f;
        }
    }

    public class Light : Behaviour
    {
    }

    public class Animator : Behaviour
    {
    }

    public struct LayerMask
    {
        static readonly string[] s_names = { "Default", "TransparentFX", "Ignore Raycast", "", "Water", "UI" };

        public int value;

        public static implicit operator int(LayerMask mask)
        {
            return mask.value;
        }

        public static implicit operator LayerMask(int value)
        {
            return new LayerMask { value = value };
        }

        public static string LayerToName(int layer)
        {
            // Only Unity's built-in layer names are known here, so a layer that a project names
            // gives an empty string, where Unity returns that name.
            return layer >= 0 && layer < s_names.Length ? s_names[layer] : "";
        }
    }

    public class Collider : Component
    {
        public bool enabled { get; set; } = true;
        public bool isTrigger { get; set; }
        public LayerMask includeLayers { get; set; }
    }

    public class BoxCollider : Collider
    {
        public Vector3 size { get; set; } = Vector3.one;
    }

    public class SphereCollider : Collider
    {
        public float radius { get; set; } = 0.5f;
    }

    public enum ForceMode
    {
        Force, Acceleration, Impulse, VelocityChange
    }

    public class Rigidbody : Component
    {
        public float mass { get; set; } = 1f;
        public Vector3 velocity { get; set; }

        public void AddForce(Vector3 force, ForceMode mode)
        {
            float scale = mode == ForceMode.VelocityChange ? 1f : mode == ForceMode.Impulse ? 1f / mass
                : mode == ForceMode.Acceleration ? Time.fixedDeltaTime : Time.fixedDeltaTime / mass;
            // Velocity changes at once here, whereas Unity applies forces during the next physics
            // step; no gravity or motion is simulated.
            velocity += force * scale;
        }
    }

    public struct Keyframe
    {
        public float time;
        public float value;

        public Keyframe(float time, float value)
        {
            this.time = time;
            this.value = value;
        }
    }

    public class AnimationCurve
    {
        public Keyframe[] keys;

        public AnimationCurve(params Keyframe[] keys)
        {
            this.keys = keys;
        }

        public static AnimationCurve Linear(float timeStart, float valueStart, float timeEnd, float valueEnd)
        {
            return new AnimationCurve(new Keyframe(timeStart, valueStart), new Keyframe(timeEnd, valueEnd));
        }

        // Piecewise linear between the keys, held constant outside them.
        public float Evaluate(float time)
        {
            // Key tangents are not modeled, while Unity's curves interpolate between keys along
            // their tangents.
            if (keys.Length == 0)
            {
                return 0f;
            }
            if (time <= keys[0].time)
            {
                return keys[0].value;
            }
            for (int i = 1; i < keys.Length; i++)
            {
                if (time <= keys[i].time)
                {
                    float t = (time - keys[i - 1].time) / (keys[i].time - keys[i - 1].time);
                    return Mathf.Lerp(keys[i - 1].value, keys[i].value, t);
                }
            }
            return keys.Last().value;
        }
    }
}

namespace UnityEngine.Audio
{
    public class AudioMixerGroup : Object
    {
    }
}

namespace UnityEngine.UI
{
    public class Text : Behaviour
    {
        public string text { get; set; }
    }
}

namespace UnityEngine.SceneManagement
{
    public static class SceneManager
    {
        // Loading a scene destroys every object of the current one that was not kept with DontDestroyOnLoad.
        public static void LoadScene(string sceneName)
        {
            foreach (GameObject go in Object.s_live.OfType<GameObject>().ToList())
            {
                if (go != null && go.transform.parent == null && go.inScene && !go.m_dontDestroyOnLoad)
                {
                    Object.DestroyImmediate(go);
                }
            }
        }
    }
}
