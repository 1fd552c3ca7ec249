/*
 * Builds a child object under the parent with a billboard particle system that emits fog puffs in
 * a vertical cylinder, sized from the parent's world x-scale, plus a MathematicalRainBounds
 * component that kills particles leaving a sphere around the emitter. The constructor does all
 * setup and starts emitting. UpdateFog is meant to be called repeatedly: it zeroes the emission
 * rate unless the weather is Misty, otherwise tints the fog and scales the rate by fog strength
 * and time of day. SetActive switches the whole emitter object on or off.
 */
using UnityEngine;

namespace Thoracle {
  public class FogEmitter {
    ParticleSystem particleSystem;
    ParticleSystemRenderer renderer;
    GameObject parent;
    bool initialized = false;
    VisionControllerOcean controller;
    int lastFrameParticleCount = 0;
    GameObject emitterObject;

    public FogEmitter(VisionControllerOcean controller, GameObject parent) {
      this.controller = controller;
      this.parent = parent;
      InitializeFog();
    }

    private void InitializeFog() {
      // Half the parent's world x-scale, e.g. scale 4 gives radius 2, so start size 1.2, cone
      // radius 1.6 and kill sphere 1.8.
      float radius = 0.5f * parent.transform.lossyScale.x;
      emitterObject = new GameObject(Registry.GetChildName(Registry.ChildObject.Fog));
      emitterObject.transform.SetParent(parent.transform, false);
      emitterObject.transform.localPosition = new Vector3(0, -radius * 0.1f, 0);
      emitterObject.transform.localRotation = Quaternion.identity;
      particleSystem = emitterObject.AddComponent<ParticleSystem>();
      renderer = emitterObject.GetComponent<ParticleSystemRenderer>();
      renderer.renderMode = ParticleSystemRenderMode.Billboard;
      renderer.sharedMaterial = MaterialCreator.GetFogMaterial();

      // main
      ParticleSystem.MainModule main = particleSystem.main;
      // Local space keeps particles moving with the parent and makes the positions read by
      // MathematicalRainBounds relative to the emitter, which its sphere check relies on.
      main.simulationSpace = ParticleSystemSimulationSpace.Local;
      main.startLifetime = 6.0f;
      main.startLifetime = 2.0f;
      main.startSpeed = 0.02f;
      main.startSize = radius * 0.6f;
      // Random start rotation anywhere in a full turn, in radians.
      main.startRotation = new ParticleSystem.MinMaxCurve(0f, Mathf.PI * 2f);
      main.startColor = new Color(0.9f, 0.95f, 1f, 0.08f);
      main.startColor = new Color(0.9f, 0.95f, 1f, 0.8f);

      // colorOverLifetime
      ParticleSystem.ColorOverLifetimeModule cCol = particleSystem.colorOverLifetime;
      cCol.enabled = true;
      Gradient Grad = new Gradient();
      float centerAlpha = 0.05f;
      // The alpha multiplies startColor: fade in from 0 to 0.05 over the first 30% of lifetime,
      // hold until 70%, then fade back to 0.
      Grad.SetKeys(
          new GradientColorKey[] {
              new GradientColorKey(Color.white, 0f),
              new GradientColorKey(Color.white, 1f)
          },
          new GradientAlphaKey[] {
              new GradientAlphaKey(0f,  0.0f),   // Geburt: unsichtbar
              new GradientAlphaKey(centerAlpha, 0.3f),   // Aufblitzen
              new GradientAlphaKey(centerAlpha, 0.7f),   // Aufblitzen
              new GradientAlphaKey(0f,  1.0f)    // Tod: unsichtbar
          }
      );
      cCol.color = Grad;

      // rotationOverLifetime
      ParticleSystem.RotationOverLifetimeModule rotLT = particleSystem.rotationOverLifetime;
      rotLT.enabled = true;
      // Each particle spins at a random rate between -0.4 and 0.4 radians per second.
      rotLT.z = new ParticleSystem.MinMaxCurve(-0.4f, 0.4f);

      // shape
      ParticleSystem.ShapeModule shape = particleSystem.shape;
      shape.enabled = true;
      // Angle 0 turns the cone into a straight cylinder of radius 0.8·radius, and the 90° x
      // rotation stands it vertical.
      shape.shapeType = ParticleSystemShapeType.ConeVolume;
      shape.angle = 0;
      shape.radius = radius * 0.8f;
      shape.length = 0.5f;
      shape.radiusThickness = 1f;
      shape.position = new Vector3(0, 0.5f, 0);
      shape.rotation = new Vector3(90f, 0f, 0f);

      var bounds = emitterObject.AddComponent<MathematicalRainBounds>();
      bounds.maxRadius = radius * 0.9f;

      // Runs before initialized is set; SetActive only needs particleSystem.
      SetActive(true);
      initialized = true;
    }

    /// <summary>
    /// Disabling clears live particles at once instead of letting them fade, and deactivating the
    /// object also stops the bounds component's LateUpdate.
    /// </summary>
    public void SetActive(bool active) {
      if (particleSystem == null) {
        return;
      }
      var emission = particleSystem.emission;

      emission.enabled = active;

      if (active) {
        emitterObject.SetActive(true);
        particleSystem.Play(true);
      }
      else {
        particleSystem.Stop(true, ParticleSystemStopBehavior.StopEmittingAndClear);
        particleSystem.Clear(true);
        emitterObject.SetActive(false);
      }
    }

    public void UpdateFog(Weather weather, float currentDayFraction) {
      if (!initialized) {
        return;
      }

      var emission = particleSystem.emission;

      // Only the rate is zeroed, so particles already alive finish their lifetime.
      if (!weather.weatherType.Equals(WeatherForecast.WeatherConditionType.Misty)) {
        emission.rateOverTime = 0;
        return;
      }

      ParticleSystem.MainModule main = particleSystem.main;
      // Fog colour pushed 70% of the way toward white.
      main.startColor = Color.Lerp(weather.SkyColors.fogColor, Color.white, 0.7f);
      float daytimeFactor = 1;
      // Strictly between 0.25 and 0.75 doubles the rate; the endpoints count as night.
      if (currentDayFraction > 0.25f && currentDayFraction < 0.75f) {
        daytimeFactor = 2;
      }
      float clearToFogFactor = 0.25f + weather.ClearToFog;
      // Example: ClearToFog 0.5 by day gives 70·0.75·2 = 105 per second, 52.5 at night; ClearToFog
      // 0 at night still gives 17.5.
      emission.rateOverTime = 70f * clearToFogFactor * daytimeFactor;
    }

    /// <summary>
    /// Logs the live count and its change since the previous call, then stores the count for the
    /// next one.
    /// </summary>
    private void TrackParticleStats() {
      int currentCount = particleSystem.particleCount;
      int diffCount = currentCount - lastFrameParticleCount;

      Debug.Log($"[Stats] Fog, Aktive Partikel gesamt: {currentCount} | Differenz zum Vorframe: {diffCount}");

      lastFrameParticleCount = currentCount;
    }
  }
}
