/*
 * Builds a child particle system under the given parent that draws faint stretched streaks, then
 * drives those streaks from the weather's wind. The constructor creates and configures everything
 * once and leaves it active. UpdateWind then sets the emission rate, streak color, orientation and
 * forward speed from the interpolated wind. SetActive toggles emission and visibility together. A
 * MathematicalRainBounds component gets a maximum radius derived from the controller's radius.
 */
using HarmonyLib;
using UnityEngine;
using UnityEngine.UI;


namespace Thoracle {
  public class WindEmitter {
    private ParticleSystem particleSystem;
    private ParticleSystemRenderer renderer;
    private GameObject emitterObject;

    private VisionControllerOcean controller;
    private GameObject parent;

    private MathematicalRainBounds bounds;

    private int lastFrameParticleCount = 0;

    private bool Initialized = false;


    public WindEmitter(VisionControllerOcean controller, GameObject parent) {
      this.controller = controller;
      this.parent = parent;
      InitializeWind();
    }


    private void InitializeWind() {
      float radius = 0.5f * parent.transform.lossyScale.x;
      radius = 0.5f * controller.GetRadius();

      this.emitterObject = new GameObject(Registry.GetChildName(Registry.ChildObject.Wind));

      emitterObject.transform.SetParent(parent.transform, false);
      emitterObject.transform.localPosition = Vector3.zero;
      emitterObject.transform.localRotation = Quaternion.identity;


      // Adding a ParticleSystem also adds a ParticleSystemRenderer, which is why GetComponent
      // finds one on the next line.
      this.particleSystem = emitterObject.AddComponent<ParticleSystem>();
      renderer = emitterObject.GetComponent<ParticleSystemRenderer>();

      // Stretch mode draws each particle as a streak along its velocity, lengthened by lengthScale
      // and velocityScale.
      renderer.renderMode = ParticleSystemRenderMode.Stretch;
      renderer.lengthScale = 6f;
      renderer.velocityScale = 0.15f;

      renderer.sharedMaterial = MaterialCreator.GetWindStreakMaterial();

      var mainModule = particleSystem.main;
      mainModule.simulationSpace = ParticleSystemSimulationSpace.Local;

      // Particles spawn at rest, so all their motion comes from the velocity over lifetime set in
      // UpdateWind.
      mainModule.startSpeed = 0f;
      mainModule.startLifetime = 10f;
      mainModule.startSize = 0.02f;
      mainModule.startColor = new Color(1.0f, 1.0f, 1.0f, 0.12f);

      mainModule.maxParticles = 300;

      var shapeModule = particleSystem.shape;
      shapeModule.enabled = true;
      shapeModule.shapeType = ParticleSystemShapeType.Box;
      // A thin box set behind the centre spawns particles on one side so they travel forward
      // across the area; for example, radius 2 gives a 2.4 by 1 box at z = -1.8.
      shapeModule.scale = new Vector3(radius * 1.2f, radius * 0.5f, 0.01f);
      shapeModule.position = new Vector3(0f, 0f, -radius * 0.9f);

      bounds = emitterObject.AddComponent<MathematicalRainBounds>();
      bounds.maxRadius = radius * 0.95f;

      // Initialized is set only after this call, so UpdateWind ignores calls until setup is
      // complete.
      SetActive(true);

      Initialized = true;
    }


    public void SetActive(bool active) {
      if(particleSystem == null) return;
      var emission = particleSystem.emission;
      emission.enabled = active;
      
      if(active) {
        emitterObject.SetActive(true);
        particleSystem.Play(true);
      }
      else {
        // StopEmittingAndClear plus Clear removes live streaks at once instead of letting them
        // finish their 10 second lifetime.
        particleSystem.Stop(true, ParticleSystemStopBehavior.StopEmittingAndClear);
        particleSystem.Clear(true);
        emitterObject.SetActive(false);
      }
    }


    public void UpdateWind(Weather weather, float currentDayFraction) {
      if(!Initialized) return;

      Vector3 windDir = weather.InterpolatedWindDirection;
      float windIntensity = weather.InterpolatedWindIntensity;
      
      var emission = particleSystem.emission;
      // Weak or near-zero wind only stops new emission, leaving existing particles alive, and also
      // keeps LookRotation from receiving a zero vector.
      if(windIntensity < 0.05f || windDir.sqrMagnitude < 0.001f) {
        emission.rateOverTime = 0f;
        return;
      }

      var mainModule = particleSystem.main;
      mainModule.startColor = weather.SkyColors.windStreakColor;
      
      // Lerp clamps intensity to 0..1, so the rate stays between 0 and 10 per second; for example,
      // intensity 0.5 gives 5.
      float baseRate = Mathf.Lerp(0f, 10f, windIntensity);

      emission.rateOverTime = baseRate;

      // Local z now points along the wind, and because simulation is local, particles already
      // emitted turn with the emitter.
      emitterObject.transform.localRotation = Quaternion.LookRotation(windDir);

      var velOverLife = particleSystem.velocityOverLifetime;
      velOverLife.enabled = true;
      velOverLife.space = ParticleSystemSimulationSpace.Local;
      
      // For example, intensity 0.5 gives 0.95, which scales to about 0.63 units per second along
      // local z.
      float zVelocity = Mathf.Lerp(0.4f, 1.5f, windIntensity);
      velOverLife.x = 0f;
      velOverLife.y = 0f;
      velOverLife.z = zVelocity * 0.666f;
    }
    
    private Material GetWindMaterialBase() {
      return MaterialCreator.GetRainMaterial();
    }


    private void TrackParticleStats() {
      int currentTotalParticles = particleSystem.particleCount;
      int particleDifference = currentTotalParticles - lastFrameParticleCount;

      Debug.Log($"[Stats] Wind, Aktive Partikel gesamt: {currentTotalParticles} | Differenz zum Vorframe: {particleDifference}");
      
      lastFrameParticleCount = currentTotalParticles;
    }
  }
}
