/*
 * Builds a stretched rain particle system under a globe object and drives it from weather data.
 * The constructor runs InitializeRain at once. InitializeRain sizes the emitter from the parent's
 * world scale, sets up the renderer, emission and a circular spawn shape, and adds a bounds
 * component fed with the controller's horizon. It then turns the effect on. UpdateRain later
 * switches emission and sets drop colour, rate and wind force from the weather. SetActive starts
 * the whole effect, or stops it and clears it.
 */
using UnityEngine;

namespace Thoracle
{
    internal class RainEmitter
    {
        const int THORACLE_WATER_LAYER = 28;
        private ParticleSystem snowSystem;
        private ParticleSystem particleSystem;
        private ParticleSystemRenderer renderer;
        private GameObject emitterObject;
        private SphereCollider globeCollider;
        private VisionControllerOcean controller;
        private GameObject parent;
        private bool Initialized = false;
        private int lastFrameParticleCount;
        /// <summary>
        /// InitDropVelocity reads this as the downward local Y velocity, so drops fall 3 units per
        /// second relative to the emitter.
        /// </summary>
        private float rainVerticalSpeed = 3.0f;

        public RainEmitter(VisionControllerOcean controller, GameObject parent)
        {
            this.controller = controller;
            this.parent = parent;
            InitializeRain();
        }

        private void InitializeRain()
        {
            // Half of the parent's world X scale is taken as the globe radius. With lossyScale.x
            // of 2 the radius is 1, the spawn circle gets radius 0.8 and the bounds radius is
            // 0.98.
            float globeRadius = 0.5f * parent.transform.lossyScale.x;
            emitterObject = new GameObject(Registry.GetChildName(Registry.ChildObject.Rain));
            emitterObject.transform.SetParent(parent.transform, false);
            emitterObject.transform.localRotation = Quaternion.identity;
            emitterObject.transform.localPosition = Vector3.zero;

            particleSystem = emitterObject.AddComponent<ParticleSystem>();
            // AddComponent<ParticleSystem> also adds a ParticleSystemRenderer, so the renderer is
            // fetched here rather than added.
            renderer = emitterObject.GetComponent<ParticleSystemRenderer>();
            renderer.renderMode = ParticleSystemRenderMode.Stretch;
            renderer.lengthScale = 3.5f;
            renderer.velocityScale = 0.1f;
            
            Material mat = MaterialCreator.GetRainMaterial();
            if(mat != null) 
            {
                mat.renderQueue = Registry.GetRenderQueue(Registry.ChildObject.Rain);
                renderer.sharedMaterial = mat;
            }

            var main = particleSystem.main;
            main.simulationSpace = ParticleSystemSimulationSpace.Local;
            
            main.startLifetime = 2f; 
            main.startSpeed = 0.5f; 
            main.startSize = 0.012f;
            main.startColor = new Color(0.8f, 0.8f, 0.8f, 0.6f);
            // No more than 600 drops live at once. With a 2 second lifetime, any rate above 300
            // per second hits this cap, so at the rates UpdateRain sets the cap limits the count.
            main.maxParticles = 600;

            var velocityOT = particleSystem.velocityOverLifetime;
            velocityOT.enabled = true;
            velocityOT.space = ParticleSystemSimulationSpace.Local;
            // InitDropVelocity runs later in InitializeRain and sets Y again to
            // -rainVerticalSpeed, so -3 is the value in effect.
            velocityOT.y = -1.8f;

            var emission = particleSystem.emission;
            emission.enabled = true;
            emission.rateOverTime = 150f;

            var shape = particleSystem.shape;
            shape.enabled = true;
            shape.shapeType = ParticleSystemShapeType.Circle;
            shape.arc = 360;
            shape.radius = globeRadius * 0.8f;
            shape.rotation = new Vector3(90, 0, 0);
            shape.position = new Vector3(0, 0, globeRadius * 0.4f);
            shape.position = new Vector3(0, globeRadius * 0.5f, 0);

            MathematicalRainBounds rainBounds = emitterObject.AddComponent<MathematicalRainBounds>();
            rainBounds.maxRadius = globeRadius * 0.98f;
            rainBounds.horizon = controller.GetHorizon();

            InitDropVelocity();
            InitDropSize();
            SetActive(true);
            Initialized = true;
        }

        public void UpdateRain(Weather weather, float currentDayFraction)
        {
            if (particleSystem == null) return;

            var emission = particleSystem.emission;
            // Any ClearToRain above zero turns emission on. Turning it off only stops new drops,
            // and drops already falling finish their lifetime.
            emission.enabled = weather.ClearToRain > 0f;

            if (emission.enabled)
            {
                var main = particleSystem.main;
                main.startColor = weather.SkyColors.rainDropColor;
                
                // Lerp clamps ClearToRain to 0..1, so the rate runs from 200 to 1000 drops per
                // second. ClearToRain 0.5 gives 2 × 300 = 600.
                float targetRate = 2f * Mathf.Lerp(100f, 500f, weather.ClearToRain);
                emission.rateOverTime = targetRate;

                ParticleSystem.ForceOverLifetimeModule forceOverLifetime = particleSystem.forceOverLifetime;
                forceOverLifetime.enabled = true;
                forceOverLifetime.space = ParticleSystemSimulationSpace.Local;
                var dir = weather.InterpolatedWindDirection;
                var intensity = weather.InterpolatedWindIntensity;
                // Wind force is five times the intensity along the wind direction in local X and
                // Y. Direction (1,0) at intensity 0.4 gives a force of 2 on X, and Z stays zero.
                forceOverLifetime.x = dir.x * intensity * 5f; 
                forceOverLifetime.y = dir.y * intensity * 5f;
                forceOverLifetime.z = 0;
            }
        }

        private void TrackParticleStats()
        {
            int currentParticles = particleSystem.particleCount;
            int diff = currentParticles - lastFrameParticleCount;
            
            Debug.Log($"[Stats] Rain, Aktive Partikel gesamt: {currentParticles} | Differenz zum Vorframe: {diff}");
            
            lastFrameParticleCount = currentParticles;
        }

        public void SetActive(bool active)
        {
            if (particleSystem == null) return;

            var emission = particleSystem.emission;
            emission.enabled = active;

            if (active)
            {
                // The object is activated before Play, because a particle system on an inactive
                // object does not play.
                emitterObject.SetActive(true);
                particleSystem.Play(true);
            }
            else
            {
                // StopEmittingAndClear removes drops already in flight, so no old rain shows when
                // the effect is turned on again. The object is deactivated only after that.
                particleSystem.Stop(true, ParticleSystemStopBehavior.StopEmittingAndClear);
                particleSystem.Clear(true);
                emitterObject.SetActive(false);
            }
        }

        private void InitDropSize()
        {
            var main = particleSystem.main;
            main.startSize3D = true;

            float baseSize = 0.02f;      

            main.startSizeX = new ParticleSystem.MinMaxCurve(baseSize); // Breite
            
            float streakLength = baseSize * 1f;
            // Drop height is picked per particle between 0.02 and 0.03, while width and depth stay
            // at 0.02. Because startSize3D is on, these replace the uniform startSize set earlier.
            main.startSizeY = new ParticleSystem.MinMaxCurve(streakLength, streakLength * 1.5f); // Höhe
            
            main.startSizeZ = new ParticleSystem.MinMaxCurve(baseSize); // Tiefe
        }

        private void InitDropVelocity()
        {
            var velocityOT = particleSystem.velocityOverLifetime;
            
            velocityOT.enabled = true;
            velocityOT.space = ParticleSystemSimulationSpace.Local; 

            velocityOT.x = 0;
            velocityOT.z = 0;
            velocityOT.y = -rainVerticalSpeed;
        }

        private void InitDropMaterial()
        {
            Material mat = MaterialCreator.GetRainMaterial();
            if(mat != null) renderer.sharedMaterial = mat;
        }
    }
}
