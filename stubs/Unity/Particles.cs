// Stand-in for Unity's ParticleSystem: the modules are views onto the system's own settings, and a
// playing system emits, moves and ages real particles each frame of the frame loop.
using System;
using System.Collections.Generic;
using System.Linq;

namespace UnityEngine
{
    public enum ParticleSystemRenderMode
    {
        Billboard, Stretch, HorizontalBillboard, VerticalBillboard, Mesh, None
    }

    public enum ParticleSystemSimulationSpace
    {
        Local, World, Custom
    }

    public enum ParticleSystemShapeType
    {
        Sphere = 0, Cone = 4, Box = 5, ConeVolume = 8, Circle = 10
    }

    public enum ParticleSystemStopBehavior
    {
        StopEmittingAndClear, StopEmitting
    }

    public class ParticleSystemRenderer : Renderer
    {
        public ParticleSystemRenderMode renderMode { get; set; }
        public float lengthScale { get; set; } = 2f;
        public float velocityScale { get; set; }
    }

    public class Gradient
    {
        public GradientColorKey[] colorKeys = { new GradientColorKey(Color.white, 0f), new GradientColorKey(Color.white, 1f) };
        public GradientAlphaKey[] alphaKeys = { new GradientAlphaKey(1f, 0f), new GradientAlphaKey(1f, 1f) };

        public void SetKeys(GradientColorKey[] colorKeys, GradientAlphaKey[] alphaKeys)
        {
            this.colorKeys = colorKeys;
            this.alphaKeys = alphaKeys;
        }
    }

    public struct GradientColorKey
    {
        public Color color;
        public float time;

        public GradientColorKey(Color col, float time)
        {
            color = col;
            this.time = time;
        }
    }

    public struct GradientAlphaKey
    {
        public float alpha;
        public float time;

        public GradientAlphaKey(float alpha, float time)
        {
            this.alpha = alpha;
            this.time = time;
        }
    }

    public class ParticleSystem : Component
    {
        public struct MinMaxCurve
        {
            public float constantMin;
            public float constantMax;

            public MinMaxCurve(float constant)
            {
                constantMin = constantMax = constant;
            }

            public MinMaxCurve(float min, float max)
            {
                constantMin = min;
                constantMax = max;
            }

            public float constant
            {
                get { return constantMax; }
                set { constantMin = constantMax = value; }
            }

            public static implicit operator MinMaxCurve(float constant)
            {
                return new MinMaxCurve(constant);
            }

            internal float Pick(System.Random random)
            {
                return constantMin + (constantMax - constantMin) * (float)random.NextDouble();
            }
        }

        public struct MinMaxGradient
        {
            public Color color;
            public Gradient gradient;

            public MinMaxGradient(Color color)
            {
                this.color = color;
                gradient = null;
            }

            public MinMaxGradient(Gradient gradient)
            {
                color = Color.white;
                this.gradient = gradient;
            }

            public static implicit operator MinMaxGradient(Color color)
            {
                return new MinMaxGradient(color);
            }

            public static implicit operator MinMaxGradient(Gradient gradient)
            {
                return new MinMaxGradient(gradient);
            }
        }

        public struct Particle
        {
            public Vector3 position;
            public Vector3 velocity;
            public float remainingLifetime;
            public float startLifetime;
        }

        // The system's settings; the modules below read and write these.
        internal bool m_playing;
        internal bool m_emission = true;
        internal MinMaxCurve m_rate = 10f;
        internal int m_maxParticles = 1000;
        internal ParticleSystemSimulationSpace m_simulationSpace;
        internal MinMaxGradient m_startColor = Color.white;
        internal MinMaxCurve m_startLifetime = 5f, m_startSpeed = 5f, m_startSize = 1f, m_startRotation = 0f;
        internal MinMaxCurve m_startSizeX = 1f, m_startSizeY = 1f, m_startSizeZ = 1f;
        internal bool m_startSize3D;
        internal bool m_shape = true;
        internal ParticleSystemShapeType m_shapeType = ParticleSystemShapeType.Cone;
        internal float m_angle = 25f, m_arc = 360f, m_length = 5f, m_radius = 1f, m_radiusThickness = 1f;
        internal Vector3 m_shapePosition, m_shapeRotation, m_shapeScale = Vector3.one;
        internal bool m_colorOverLifetime, m_rotationOverLifetime;
        internal MinMaxGradient m_colorGradient = Color.white;
        internal MinMaxCurve m_rotationZ;
        internal bool m_velocity, m_force;
        internal ParticleSystemSimulationSpace m_velocitySpace, m_forceSpace;
        internal MinMaxCurve m_velocityX, m_velocityY, m_velocityZ, m_forceX, m_forceY, m_forceZ;
        internal List<Particle> m_particles = new List<Particle>();
        internal float m_emitAccumulator;
        /// <summary>
        /// Seeding with 1 makes every system emit the same sequence on every run, unlike Unity,
        /// whose systems pick a new random seed by default.
        /// </summary>
        [NonSerialized] readonly System.Random m_random = new System.Random(1);
        internal static readonly List<ParticleSystem> s_all = new List<ParticleSystem>();

        public ParticleSystem()
        {
            s_all.Add(this);
        }

        internal override void OnAdded()
        {
            if (GetComponent<ParticleSystemRenderer>() == null)
            {
                gameObject.AddComponent<ParticleSystemRenderer>();
            }
        }

        public MainModule main
        {
            get { return new MainModule { m_ps = this }; }
        }

        public EmissionModule emission
        {
            get { return new EmissionModule { m_ps = this }; }
        }

        public ShapeModule shape
        {
            get { return new ShapeModule { m_ps = this }; }
        }

        public ColorOverLifetimeModule colorOverLifetime
        {
            get { return new ColorOverLifetimeModule { m_ps = this }; }
        }

        public RotationOverLifetimeModule rotationOverLifetime
        {
            get { return new RotationOverLifetimeModule { m_ps = this }; }
        }

        public VelocityOverLifetimeModule velocityOverLifetime
        {
            get { return new VelocityOverLifetimeModule { m_ps = this }; }
        }

        public ForceOverLifetimeModule forceOverLifetime
        {
            get { return new ForceOverLifetimeModule { m_ps = this }; }
        }

        public bool isPlaying
        {
            get { return m_playing; }
        }

        public int particleCount
        {
            get { return m_particles.Count; }
        }

        public void Play(bool withChildren = true)
        {
            // withChildren is ignored here: only this system starts, unlike Unity, which also
            // plays the child particle systems. Stop and Clear ignore it the same way.
            m_playing = true;
        }

        public void Stop(bool withChildren = true, ParticleSystemStopBehavior stopBehavior = ParticleSystemStopBehavior.StopEmitting)
        {
            m_playing = false;
            if (stopBehavior == ParticleSystemStopBehavior.StopEmittingAndClear)
            {
                Clear(withChildren);
            }
        }

        public void Clear(bool withChildren = true)
        {
            m_particles.Clear();
            m_emitAccumulator = 0f;
        }

        public int GetParticles(Particle[] particles)
        {
            int count = Math.Min(particles.Length, m_particles.Count);
            m_particles.CopyTo(0, particles, 0, count);
            return count;
        }

        public void SetParticles(Particle[] particles, int size)
        {
            m_particles = particles.Take(size).Where(p => p.remainingLifetime > 0f).ToList();
        }

        internal void Simulate(float dt)
        {
            for (int i = m_particles.Count - 1; i >= 0; i--)
            {
                Particle p = m_particles[i];
                p.remainingLifetime -= dt;
                if (p.remainingLifetime <= 0f)
                {
                    m_particles.RemoveAt(i);
                    continue;
                }
                if (m_force)
                {
                    // The force is drawn again for each particle on each frame, and its space is
                    // never read. In Unity a random-between-constants force keeps one value per
                    // particle unless randomized is set.
                    p.velocity += new Vector3(m_forceX.Pick(m_random), m_forceY.Pick(m_random), m_forceZ.Pick(m_random)) * dt;
                }
                // The extra velocity is also drawn anew every frame, and its space is ignored.
                // Unity keeps one random value per particle.
                Vector3 extra = m_velocity ? new Vector3(m_velocityX.Pick(m_random), m_velocityY.Pick(m_random), m_velocityZ.Pick(m_random)) : Vector3.zero;
                p.position += (p.velocity + extra) * dt;
                m_particles[i] = p;
            }
            if (!m_playing || !m_emission)
            {
                return;
            }
            // Only the range's maximum sets the rate, so a min/max rate never varies. Unity picks
            // within the range.
            m_emitAccumulator += m_rate.constant * dt;
            for (; m_emitAccumulator >= 1f; m_emitAccumulator -= 1f)
            {
                if (m_particles.Count < m_maxParticles)
                {
                    m_particles.Add(Emit());
                }
            }
        }

        Particle Emit()
        {
            Quaternion rotation = Quaternion.Euler(m_shapeRotation);
            Vector3 local = Vector3.zero;
            if (m_shape)
            {
                float u = (float)m_random.NextDouble(), v = (float)m_random.NextDouble();
                if (m_shapeType == ParticleSystemShapeType.Box)
                {
                    local = Vector3.Scale(m_shapeScale, new Vector3(u - 0.5f, v - 0.5f, (float)m_random.NextDouble() - 0.5f));
                }
                else
                {
                    // Every shape but Box lands on a flat disc in the shape's XY plane, and angle
                    // and length are never read. In Unity a sphere fills a sphere and a cone
                    // spreads directions by its angle.
                    float r = m_radius * (1f - m_radiusThickness * Mathf.Sqrt(u)), a = Mathf.Deg2Rad * m_arc * v;
                    local = new Vector3((m_radius - r) * Mathf.Cos(a), (m_radius - r) * Mathf.Sin(a), 0f);
                }
            }
            float lifetime = m_startLifetime.Pick(m_random);
            // Start size, color and rotation are never given to particles, and color and rotation
            // over lifetime are never applied. Unity sets these on each particle. Velocity always
            // points along the shape's rotated forward axis.
            return new Particle
            {
                position = m_shapePosition + rotation * local,
                velocity = rotation * Vector3.forward * m_startSpeed.Pick(m_random),
                remainingLifetime = lifetime,
                startLifetime = lifetime
            };
        }

        public struct MainModule
        {
            internal ParticleSystem m_ps;
            public int maxParticles { get { return m_ps.m_maxParticles; } set { m_ps.m_maxParticles = value; } }
            public ParticleSystemSimulationSpace simulationSpace { get { return m_ps.m_simulationSpace; } set { m_ps.m_simulationSpace = value; } }
            public MinMaxGradient startColor { get { return m_ps.m_startColor; } set { m_ps.m_startColor = value; } }
            public MinMaxCurve startLifetime { get { return m_ps.m_startLifetime; } set { m_ps.m_startLifetime = value; } }
            public MinMaxCurve startSpeed { get { return m_ps.m_startSpeed; } set { m_ps.m_startSpeed = value; } }
            public MinMaxCurve startSize { get { return m_ps.m_startSize; } set { m_ps.m_startSize = value; } }
            public MinMaxCurve startRotation { get { return m_ps.m_startRotation; } set { m_ps.m_startRotation = value; } }
            public bool startSize3D { get { return m_ps.m_startSize3D; } set { m_ps.m_startSize3D = value; } }
            public MinMaxCurve startSizeX { get { return m_ps.m_startSizeX; } set { m_ps.m_startSizeX = value; } }
            public MinMaxCurve startSizeY { get { return m_ps.m_startSizeY; } set { m_ps.m_startSizeY = value; } }
            public MinMaxCurve startSizeZ { get { return m_ps.m_startSizeZ; } set { m_ps.m_startSizeZ = value; } }
        }

        public struct EmissionModule
        {
            internal ParticleSystem m_ps;
            public bool enabled { get { return m_ps.m_emission; } set { m_ps.m_emission = value; } }
            public MinMaxCurve rateOverTime { get { return m_ps.m_rate; } set { m_ps.m_rate = value; } }
        }

        public struct ShapeModule
        {
            internal ParticleSystem m_ps;
            public bool enabled { get { return m_ps.m_shape; } set { m_ps.m_shape = value; } }
            public ParticleSystemShapeType shapeType { get { return m_ps.m_shapeType; } set { m_ps.m_shapeType = value; } }
            public float angle { get { return m_ps.m_angle; } set { m_ps.m_angle = value; } }
            public float arc { get { return m_ps.m_arc; } set { m_ps.m_arc = value; } }
            public float length { get { return m_ps.m_length; } set { m_ps.m_length = value; } }
            public float radius { get { return m_ps.m_radius; } set { m_ps.m_radius = value; } }
            public float radiusThickness { get { return m_ps.m_radiusThickness; } set { m_ps.m_radiusThickness = value; } }
            public Vector3 position { get { return m_ps.m_shapePosition; } set { m_ps.m_shapePosition = value; } }
            public Vector3 rotation { get { return m_ps.m_shapeRotation; } set { m_ps.m_shapeRotation = value; } }
            public Vector3 scale { get { return m_ps.m_shapeScale; } set { m_ps.m_shapeScale = value; } }
        }

        public struct ColorOverLifetimeModule
        {
            internal ParticleSystem m_ps;
            public bool enabled { get { return m_ps.m_colorOverLifetime; } set { m_ps.m_colorOverLifetime = value; } }
            public MinMaxGradient color { get { return m_ps.m_colorGradient; } set { m_ps.m_colorGradient = value; } }
        }

        public struct RotationOverLifetimeModule
        {
            internal ParticleSystem m_ps;
            public bool enabled { get { return m_ps.m_rotationOverLifetime; } set { m_ps.m_rotationOverLifetime = value; } }
            public MinMaxCurve z { get { return m_ps.m_rotationZ; } set { m_ps.m_rotationZ = value; } }
        }

        public struct VelocityOverLifetimeModule
        {
            internal ParticleSystem m_ps;
            public bool enabled { get { return m_ps.m_velocity; } set { m_ps.m_velocity = value; } }
            public ParticleSystemSimulationSpace space { get { return m_ps.m_velocitySpace; } set { m_ps.m_velocitySpace = value; } }
            public MinMaxCurve x { get { return m_ps.m_velocityX; } set { m_ps.m_velocityX = value; } }
            public MinMaxCurve y { get { return m_ps.m_velocityY; } set { m_ps.m_velocityY = value; } }
            public MinMaxCurve z { get { return m_ps.m_velocityZ; } set { m_ps.m_velocityZ = value; } }
        }

        public struct ForceOverLifetimeModule
        {
            internal ParticleSystem m_ps;
            public bool enabled { get { return m_ps.m_force; } set { m_ps.m_force = value; } }
            public ParticleSystemSimulationSpace space { get { return m_ps.m_forceSpace; } set { m_ps.m_forceSpace = value; } }
            public MinMaxCurve x { get { return m_ps.m_forceX; } set { m_ps.m_forceX = value; } }
            public MinMaxCurve y { get { return m_ps.m_forceY; } set { m_ps.m_forceY = value; } }
            public MinMaxCurve z { get { return m_ps.m_forceZ; } set { m_ps.m_forceZ = value; } }
        }
    }
}
