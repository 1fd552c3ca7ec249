// Stand-in for Unity's rendering data: Shader, Material, textures, Mesh, MeshFilter, renderers and AssetBundle.
// Nothing is drawn; these hold and compute what the engine would hand to its renderer.
using System;
using System.Collections.Generic;
using System.Linq;
using System.Text;
using UnityEngine.Rendering;

namespace UnityEngine.Rendering
{
    public enum BlendMode
    {
        Zero, One, DstColor, SrcColor, OneMinusDstColor, SrcAlpha, OneMinusSrcColor, DstAlpha, OneMinusDstAlpha, SrcAlphaSaturate, OneMinusSrcAlpha
    }

    public enum CullMode
    {
        Off, Front, Back
    }

    public enum ShaderPropertyType
    {
        Color, Vector, Float, Range, Texture, Int
    }

    [Flags]
    public enum ShaderPropertyFlags
    {
        None = 0, HideInInspector = 1, PerRendererData = 2, NoScaleOffset = 4, Normal = 8, HDR = 16, Gamma = 32,
        NonModifiableTextureData = 64, MainTexture = 128, MainColor = 256
    }
}

namespace UnityEngine
{
    public class Shader : Object
    {
        readonly List<(string name, string description, ShaderPropertyType type, ShaderPropertyFlags flags)> m_properties =
            new List<(string, string, ShaderPropertyType, ShaderPropertyFlags)>();
        internal readonly Dictionary<string, string> m_tags = new Dictionary<string, string>();

        // Stand-in only: Unity loads shaders as assets; here the game's content declares its placeholders.
        public Shader(string name, int renderQueue = 2000)
        {
            this.name = name;
            this.renderQueue = renderQueue;
        }

        public int renderQueue { get; }

        public Shader AddProperty(string name, ShaderPropertyType type, ShaderPropertyFlags flags = ShaderPropertyFlags.None)
        {
            m_properties.Add((name, name.TrimStart('_'), type, flags));
            return this;
        }

        internal bool HasProperty(string name)
        {
            return m_properties.Any(p => p.name == name);
        }

        public int GetPropertyCount()
        {
            return m_properties.Count;
        }

        public string GetPropertyName(int index)
        {
            return m_properties[index].name;
        }

        public string GetPropertyDescription(int index)
        {
            return m_properties[index].description;
        }

        public ShaderPropertyType GetPropertyType(int index)
        {
            return m_properties[index].type;
        }

        public ShaderPropertyFlags GetPropertyFlags(int index)
        {
            return m_properties[index].flags;
        }
    }

    public class Material : Object
    {
        readonly Dictionary<string, Color> m_colors = new Dictionary<string, Color>();
        readonly Dictionary<string, float> m_floats = new Dictionary<string, float>();
        readonly Dictionary<string, Vector4> m_vectors = new Dictionary<string, Vector4>();
        readonly Dictionary<string, Texture> m_textures = new Dictionary<string, Texture>();
        readonly Dictionary<string, Vector2> m_scales = new Dictionary<string, Vector2>();
        readonly Dictionary<string, Vector2> m_offsets = new Dictionary<string, Vector2>();
        readonly List<string> m_keywords = new List<string>();
        int m_renderQueue = -1;
        internal Renderer m_owner;

        public Material(Shader shader)
        {
            this.shader = shader;
        }

        public Material(Material source)
        {
            name = source.name;
            shader = source.shader;
            m_renderQueue = source.m_renderQueue;
            m_colors = new Dictionary<string, Color>(source.m_colors);
            m_floats = new Dictionary<string, float>(source.m_floats);
            m_vectors = new Dictionary<string, Vector4>(source.m_vectors);
            m_textures = new Dictionary<string, Texture>(source.m_textures);
            m_scales = new Dictionary<string, Vector2>(source.m_scales);
            m_offsets = new Dictionary<string, Vector2>(source.m_offsets);
            m_keywords = new List<string>(source.m_keywords);
        }

        public Shader shader { get; set; }

        public Color color
        {
            get { return GetColor("_Color"); }
            set { SetColor("_Color", value); }
        }

        public int renderQueue
        {
            get { return m_renderQueue >= 0 ? m_renderQueue : shader != null ? shader.renderQueue : 2000; }
            set { m_renderQueue = value; }
        }

        /// <summary>
        /// In this stub this is also true for a name that was only set on this material, while
        /// Unity checks only the material's shader for the property.
        /// </summary>
        public bool HasProperty(string name)
        {
            return shader != null && shader.HasProperty(name) || m_colors.ContainsKey(name) || m_floats.ContainsKey(name)
                || m_vectors.ContainsKey(name) || m_textures.ContainsKey(name);
        }

        public void SetColor(string name, Color value)
        {
            m_colors[name] = value;
        }

        public Color GetColor(string name)
        {
            return m_colors.TryGetValue(name, out Color c) ? c : m_vectors.TryGetValue(name, out Vector4 v) ? (Color)v : default(Color);
        }

        public void SetFloat(string name, float value)
        {
            m_floats[name] = value;
        }

        public float GetFloat(string name)
        {
            return m_floats.TryGetValue(name, out float f) ? f : 0f;
        }

        public void SetInt(string name, int value)
        {
            m_floats[name] = value;
        }

        public int GetInt(string name)
        {
            return (int)GetFloat(name);
        }

        public void SetVector(string name, Vector4 value)
        {
            m_vectors[name] = value;
        }

        public Vector4 GetVector(string name)
        {
            return m_vectors.TryGetValue(name, out Vector4 v) ? v : m_colors.TryGetValue(name, out Color c) ? (Vector4)c : Vector4.zero;
        }

        public void SetTexture(string name, Texture value)
        {
            m_textures[name] = value;
        }

        public Texture GetTexture(string name)
        {
            return m_textures.TryGetValue(name, out Texture t) ? t : null;
        }

        public void SetTextureScale(string name, Vector2 value)
        {
            m_scales[name] = value;
        }

        public Vector2 GetTextureScale(string name)
        {
            return m_scales.TryGetValue(name, out Vector2 v) ? v : Vector2.one;
        }

        public void SetTextureOffset(string name, Vector2 value)
        {
            m_offsets[name] = value;
        }

        public Vector2 GetTextureOffset(string name)
        {
            return m_offsets.TryGetValue(name, out Vector2 v) ? v : Vector2.zero;
        }

        public void EnableKeyword(string keyword)
        {
            if (!m_keywords.Contains(keyword))
            {
                m_keywords.Add(keyword);
            }
        }

        public void DisableKeyword(string keyword)
        {
            m_keywords.Remove(keyword);
        }

        public string[] shaderKeywords
        {
            get { return m_keywords.ToArray(); }
            set
            {
                m_keywords.Clear();
                m_keywords.AddRange(value);
            }
        }

        /// <summary>
        /// In this stub the pass count is 1 whenever a shader is set and 0 otherwise, while Unity
        /// reports how many passes the shader actually has.
        /// </summary>
        public int passCount
        {
            get { return shader != null ? 1 : 0; }
        }

        /// <summary>
        /// In this stub this gives an empty string for every index, where Unity returns the name of
        /// the shader pass at that index.
        /// </summary>
        public string GetPassName(int pass)
        {
            return "";
        }

        /// <summary>
        /// searchFallbacks is ignored here and only the shader's own tags are looked up, whereas
        /// Unity also searches fallback shaders when it is true.
        /// </summary>
        public string GetTag(string tag, bool searchFallbacks, string defaultValue)
        {
            return shader != null && shader.m_tags.TryGetValue(tag, out string v) ? v : defaultValue;
        }
    }

    public enum TextureFormat
    {
        RGBA32 = 4
    }

    public enum TextureWrapMode
    {
        Repeat, Clamp
    }

    public enum FilterMode
    {
        Point, Bilinear, Trilinear
    }

    public enum CubemapFace
    {
        PositiveX, NegativeX, PositiveY, NegativeY, PositiveZ, NegativeZ
    }

    public class Texture : Object
    {
        public int width { get; protected set; }
        public int height { get; protected set; }
        public TextureWrapMode wrapMode { get; set; }
        public FilterMode filterMode { get; set; } = FilterMode.Bilinear;
    }

    public class Texture2D : Texture
    {
        Color[] m_pixels;

        public Texture2D(int width, int height) : this(width, height, TextureFormat.RGBA32, true)
        {
        }

        /// <summary>
        /// textureFormat and mipChain are ignored in this stub: pixels are always kept as Color
        /// values with no mip levels, while Unity honours both arguments.
        /// </summary>
        public Texture2D(int width, int height, TextureFormat textureFormat, bool mipChain)
        {
            this.width = width;
            this.height = height;
            m_pixels = new Color[width * height];
        }

        public void SetPixels(Color[] colors)
        {
            if (colors.Length != m_pixels.Length)
            {
                throw new ArgumentException("Array size must be at least width*height");
            }
            Array.Copy(colors, m_pixels, colors.Length);
        }

        public Color GetPixel(int x, int y)
        {
            return m_pixels[Wrap(y, height) * width + Wrap(x, width)];
        }

        int Wrap(int v, int size)
        {
            return wrapMode == TextureWrapMode.Repeat ? (v % size + size) % size : Mathf.Clamp(v, 0, size - 1);
        }

        /// <summary>
        /// Empty in this stub; in Unity, Apply uploads the changed pixels to the GPU.
        /// </summary>
        public void Apply()
        {
        }
    }

    public class Cubemap : Texture
    {
        readonly Color[][] m_faces = new Color[6][];

        public Cubemap(int width, TextureFormat format, bool mipChain)
        {
            this.width = width;
            height = width;
            for (int i = 0; i < 6; i++)
            {
                m_faces[i] = new Color[width * width];
            }
        }

        public void SetPixel(CubemapFace face, int x, int y, Color color)
        {
            m_faces[(int)face][y * width + x] = color;
        }

        public Color GetPixel(CubemapFace face, int x, int y)
        {
            return m_faces[(int)face][Mathf.Clamp(y, 0, width - 1) * width + Mathf.Clamp(x, 0, width - 1)];
        }
    }

    public class Mesh : Object
    {
        Vector3[] m_vertices = new Vector3[0];
        Vector3[] m_normals = new Vector3[0];
        int[] m_triangles = new int[0];
        readonly Vector2[][] m_uvs = new Vector2[8][];
        Vector3 m_boundsMin, m_boundsMax;

        public Vector3[] vertices
        {
            get { return (Vector3[])m_vertices.Clone(); }
            set { m_vertices = (Vector3[])value.Clone(); }
        }

        public int[] triangles
        {
            get { return (int[])m_triangles.Clone(); }
            set
            {
                if (value.Length % 3 != 0 || value.Any(i => i < 0 || i >= m_vertices.Length))
                {
                    Debug.LogError("Failed setting triangles. Some indices are referencing out of bounds vertices. IndexCount: "
                        + value.Length + ", VertexCount: " + m_vertices.Length);
                    return;
                }
                m_triangles = (int[])value.Clone();
            }
        }

        public Vector2[] uv
        {
            get { return (Vector2[])(m_uvs[0] ?? new Vector2[0]).Clone(); }
            set { m_uvs[0] = (Vector2[])value.Clone(); }
        }

        /// <summary>
        /// Always 1 in this stub, while Unity reports the mesh's real submesh count; GetTriangles
        /// below likewise ignores its submesh argument and returns every triangle.
        /// </summary>
        public int subMeshCount
        {
            get { return 1; }
        }

        public void SetUVs(int channel, List<Vector2> uvs)
        {
            m_uvs[channel] = uvs.ToArray();
        }

        public void GetVertices(List<Vector3> vertices)
        {
            vertices.Clear();
            vertices.AddRange(m_vertices);
        }

        public int[] GetTriangles(int submesh)
        {
            return triangles;
        }

        public void RecalculateNormals()
        {
            var normals = new Vector3[m_vertices.Length];
            for (int i = 0; i + 2 < m_triangles.Length; i += 3)
            {
                int a = m_triangles[i], b = m_triangles[i + 1], c = m_triangles[i + 2];
                Vector3 n = Vector3.Cross(m_vertices[b] - m_vertices[a], m_vertices[c] - m_vertices[a]);
                normals[a] += n;
                normals[b] += n;
                normals[c] += n;
            }
            m_normals = normals.Select(n => n.normalized).ToArray();
        }

        public void RecalculateBounds()
        {
            m_boundsMin = m_boundsMax = m_vertices.Length > 0 ? m_vertices[0] : Vector3.zero;
            foreach (Vector3 v in m_vertices)
            {
                m_boundsMin = new Vector3(Mathf.Min(m_boundsMin.x, v.x), Mathf.Min(m_boundsMin.y, v.y), Mathf.Min(m_boundsMin.z, v.z));
                m_boundsMax = new Vector3(Mathf.Max(m_boundsMax.x, v.x), Mathf.Max(m_boundsMax.y, v.y), Mathf.Max(m_boundsMax.z, v.z));
            }
        }

        internal Mesh Copy()
        {
            var copy = new Mesh { name = name, m_vertices = m_vertices, m_normals = m_normals, m_triangles = m_triangles };
            Array.Copy(m_uvs, copy.m_uvs, m_uvs.Length);
            return copy;
        }

        // The UV sphere of GameObject.CreatePrimitive.
        internal static Mesh CreateSphere(float radius, int segments, int rings)
        {
            var vertices = new List<Vector3>();
            var uvs = new List<Vector2>();
            var triangles = new List<int>();
            for (int r = 0; r <= rings; r++)
            {
                float theta = Mathf.PI * r / rings;
                for (int s = 0; s <= segments; s++)
                {
                    float phi = 2 * Mathf.PI * s / segments;
                    vertices.Add(new Vector3(Mathf.Sin(theta) * Mathf.Cos(phi), Mathf.Cos(theta), Mathf.Sin(theta) * Mathf.Sin(phi)) * radius);
                    uvs.Add(new Vector2((float)s / segments, 1f - (float)r / rings));
                    if (r < rings && s < segments)
                    {
                        int i = r * (segments + 1) + s;
                        triangles.AddRange(new[] { i, i + 1, i + segments + 1, i + 1, i + segments + 2, i + segments + 1 });
                    }
                }
            }
            var mesh = new Mesh { name = "Sphere" };
            mesh.vertices = vertices.ToArray();
            mesh.triangles = triangles.ToArray();
            mesh.SetUVs(0, uvs);
            mesh.RecalculateNormals();
            return mesh;
        }
    }

    public class MeshFilter : Component
    {
        Mesh m_mesh;
        [NonSerialized] bool m_ownsMesh;

        public Mesh sharedMesh
        {
            get { return m_mesh; }
            set
            {
                m_mesh = value;
                m_ownsMesh = false;
            }
        }

        // As in Unity, reading mesh gives this filter its own copy of the shared mesh.
        public Mesh mesh
        {
            get
            {
                if (m_mesh != null && !m_ownsMesh)
                {
                    m_mesh = m_mesh.Copy();
                    m_ownsMesh = true;
                }
                return m_mesh;
            }
            set
            {
                m_mesh = value;
                m_ownsMesh = true;
            }
        }
    }

    public class Renderer : Component
    {
        bool m_enabled = true;
        Material[] m_materials = new Material[0];

        public bool enabled
        {
            get { return m_enabled; }
            set { m_enabled = value; }
        }

        public Material sharedMaterial
        {
            get { return m_materials.Length > 0 ? m_materials[0] : null; }
            set
            {
                if (m_materials.Length == 0)
                {
                    m_materials = new Material[1];
                }
                m_materials[0] = value;
            }
        }

        public Material[] sharedMaterials
        {
            get { return (Material[])m_materials.Clone(); }
            set { m_materials = (Material[])value.Clone(); }
        }

        // As in Unity, reading material gives this renderer its own copy of the shared material.
        public Material material
        {
            get { return m_materials.Length > 0 ? Instance(0) : null; }
            set { sharedMaterial = value; }
        }

        public Material[] materials
        {
            get { return Enumerable.Range(0, m_materials.Length).Select(Instance).ToArray(); }
            set { sharedMaterials = value; }
        }

        Material Instance(int i)
        {
            Material m = m_materials[i];
            if (m != null && !ReferenceEquals(m.m_owner, this))
            {
                m = new Material(m) { name = m.name + " (Instance)", m_owner = this };
                m_materials[i] = m;
            }
            return m;
        }
    }

    public class MeshRenderer : Renderer
    {
    }

    public class SkinnedMeshRenderer : Renderer
    {
        public Mesh sharedMesh { get; set; }
        public Transform[] bones { get; set; } = new Transform[0];

        /// <summary>
        /// In this stub the baked mesh gets the shared mesh's vertices, triangles and first UV
        /// channel unchanged, with no bone skinning applied, while Unity bakes the current skinned
        /// pose.
        /// </summary>
        public void BakeMesh(Mesh mesh)
        {
            if (sharedMesh == null)
            {
                return;
            }
            mesh.vertices = sharedMesh.vertices;
            mesh.triangles = sharedMesh.triangles;
            mesh.uv = sharedMesh.uv;
            mesh.RecalculateNormals();
        }
    }

    public class LineRenderer : Renderer
    {
        public float startWidth { get; set; } = 1f;
        public float endWidth { get; set; } = 1f;
    }

    // The stand-in's bundle format is plain UTF-8 text: one asset per line, "<asset path>\t<shader name>".
    public class AssetBundle : Object
    {
        readonly Dictionary<string, string> m_shaders = new Dictionary<string, string>(StringComparer.OrdinalIgnoreCase);

        public static AssetBundle LoadFromMemory(byte[] binary)
        {
            var bundle = new AssetBundle { name = "Memory" };
            foreach (string line in Encoding.UTF8.GetString(binary).Split('\n'))
            {
                string[] parts = line.Trim().Split('\t');
                if (parts.Length == 2)
                {
                    bundle.m_shaders[parts[0]] = parts[1];
                }
            }
            if (bundle.m_shaders.Count == 0)
            {
                Debug.LogError("Failed to decompress data for the AssetBundle 'Memory'.");
                DestroyImmediate(bundle);
                return null;
            }
            return bundle;
        }

        public string[] GetAllAssetNames()
        {
            return m_shaders.Keys.ToArray();
        }

        /// <summary>
        /// Only shaders can be loaded in this stub; any other type gives null, while Unity loads
        /// assets of any type the bundle holds.
        /// </summary>
        public T LoadAsset<T>(string name) where T : Object
        {
            return typeof(T) == typeof(Shader) && m_shaders.TryGetValue(name, out string shader) ? (T)(Object)new Shader(shader) : null;
        }

        /// <summary>
        /// The argument is ignored here; in Unity, passing true also destroys the assets already
        /// loaded from the bundle.
        /// </summary>
        public void Unload(bool unloadAllLoadedObjects)
        {
            DestroyImmediate(this);
        }
    }
}
