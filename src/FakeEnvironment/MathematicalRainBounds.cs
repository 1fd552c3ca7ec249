/*
 * Each LateUpdate copies the sibling ParticleSystem's live particles into a reused buffer, ends
 * those outside a sphere of maxRadius around the system's origin or below the horizon height, and
 * writes the buffer back only if any changed.
 */
using UnityEngine;

namespace Thoracle {
  public class MathematicalRainBounds : MonoBehaviour {
    public float maxRadius = 1f;
    public float horizon = -1f; // Im WorldSpace ist 0 oft der Horizont
    private ParticleSystem ps;
    private ParticleSystem.Particle[] particles;

    void Awake() {
      ps = GetComponent<ParticleSystem>();
    }

    void LateUpdate() {
      if (ps == null) {
        return;
      }

      int maxP = ps.main.maxParticles;
      // The buffer only grows, when maxParticles exceeds its length.
      if (particles == null || particles.Length < maxP) {
        particles = new ParticleSystem.Particle[maxP];
      }

      int activeCount = ps.GetParticles(particles);
      bool changed = false;

      float maxSqr = maxRadius * maxRadius;
      int countHitBounds = 0;
      int countDidRemove = 0;
      int countBelowHorizon = 0;

      for (int i = 0; i < activeCount; i++) {
        // 1. SPHERE CHECK
        if (particles[i].position.sqrMagnitude > maxSqr) {
          // Counts particles removed with over 80% of their lifetime left, i.e. shortly after
          // spawning.
          if (particles[i].remainingLifetime / particles[i].startLifetime > 0.8f) {
            countDidRemove++;
          }

          // A remaining lifetime of zero makes the system drop the particle on its next update.
          particles[i].remainingLifetime = 0f;
          changed = true;
          countHitBounds++;
          continue;
        }

        // 2. HORIZONT CHECK (BodenFade)
        // Falls Partikel extrem langsam fallen auf den Boden vergessen werden
        if (particles[i].position.y < horizon) {
          particles[i].remainingLifetime = 0f;
          changed = true;
          countHitBounds++;
          countBelowHorizon++;
        }
      }

      if (changed) {
        // Writes back exactly the activeCount particles that were read.
        ps.SetParticles(particles, activeCount);
      }
    }
  }
}
