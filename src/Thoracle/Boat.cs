/*
 * Drives a small sail boat model from the controller's weather every frame. Initialize builds the
 * boat, finds the mast, the MagicaCloth sail and the furled, mid-furled and unfurled anchor
 * transforms, and arms a one-time cloth reset. Each Update then reads the Weather and reefs the
 * sail to match the weather type. If the cloth is valid, it pushes the cloth with a wind force; if
 * not, it turns the sail and mast by hand. Nothing runs until Initialize has supplied the
 * controller and the Weather is non-null.
 */
using System;
using System.Linq;
using HarmonyLib;
using UnityEngine;

namespace Thoracle
{
    internal class Boat: MonoBehaviour
    {
        private VisionControllerOcean visionControllerOcean;
        private GameObject boatObject;

        public GameObject m_mastObject;
        public MagicaCloth2.MagicaCloth m_sailCloth;

        /// <summary>
        /// Reef state from 0 to 1. At 0 the sail bottom sits at the furled anchor, at 0.5 at the
        /// mid-furled anchor and at 1 at the unfurled anchor; UpdateSailSize moves it by one unit
        /// per second.
        /// </summary>
        private float m_sailPosition;
        
        private bool m_sailWasInPosition;

        private Ship.Speed m_speed;

        private Transform boatTransform;


        public Transform m_sailBottomTransform;
        public Transform m_sailFurledPosition;
        public Transform m_sailMidfurledPosition;
        public Transform m_sailUnfurledPosition;
        public Transform m_karveSail1;
        public Transform m_sailTop;

        private Transform m_sailSkeleton;
        public AnimationCurve m_sailBlendWeightCurve = AnimationCurve.Linear(0f, 0f, 1f, 1f);
        public EffectList m_changeSailPosEffect = new EffectList();

        private float lastAngle = -1000;

        /// <summary>
        /// Set by Initialize and cleared on the first frame the cloth is valid, so UpdateShip
        /// resets the cloth once after setup.
        /// </summary>
        private bool resetCloth = false;




        /// <summary>
        /// Must run before Update does any work. The controller must be a VisionControllerOcean or
        /// the cast throws. Every lookup under the mast goes by child name, so the boat model must
        /// contain those names.
        /// </summary>
        public void Initialize(ThoracleMod.IThoracleController controller, Transform parent, float sphereRadius, float waterLevel) 
        {
            visionControllerOcean = (VisionControllerOcean)controller;
            boatObject = MiniKarve.CreateSafeMiniBoat(parent, sphereRadius, waterLevel);

            boatTransform = boatObject.transform;
            Transform mastTransform = TransformUtility.FindRecursive(boatObject.transform, "mast");
            m_mastObject = mastTransform.gameObject;

            m_sailCloth = boatObject.GetComponentInChildren<MagicaCloth2.MagicaCloth>();
            m_sailCloth.ResetCloth();

            m_sailBottomTransform = TransformUtility.FindRecursive(mastTransform, "Sail_Bottom");
            m_sailUnfurledPosition = TransformUtility.FindRecursive(mastTransform, "UnfurledPosition");
            m_sailFurledPosition = TransformUtility.FindRecursive(mastTransform, "FurledPosition");
            m_sailMidfurledPosition = TransformUtility.FindRecursive(mastTransform, "MidFurledPosition");
            m_sailTop = TransformUtility.FindRecursive(mastTransform, "Sail_Top");
            m_karveSail1 = TransformUtility.FindRecursive(mastTransform, "Karve_Sail");
            m_sailSkeleton = TransformUtility.FindRecursive(mastTransform, "Karve_Sail_Skeleton");

            var sailBottomTransform = m_sailBottomTransform.transform;

            var sailForward = sailBottomTransform.rotation * Vector3.forward;
            resetCloth = true;
            m_sailCloth.DisableAutoBuild();

        }

        public void Reinit()
        {
        }

        public GameObject GetBoatObject() 
        { 
            return boatObject;
        }

        public void Update()
        {
            if (visionControllerOcean == null)
                return;

            var weather = visionControllerOcean.GetWeather();

            if (weather == null)
                return;

            UpdateShip();
        }

        private void UpdateShip()
        {

            Weather w = visionControllerOcean.GetWeather();
            Vector3 windDirection = w.InterpolatedWindDirection;
            float windIntensity = w.InterpolatedWindIntensity;

            var noise = Mathf.PerlinNoise(Time.time * 6f, 0f);

            var stormCondition = windIntensity > 0.8f;


            // Perlin noise sampled along time at six times speed adds a smooth gust of up to 30%
            // of the base intensity, and storms halve the result. Base 0.5 with noise 0.6 gives
            // 0.59; base 0.9 with noise 0.5 gives 1.035, halved to about 0.52.
            windIntensity += (noise * w.InterpolatedWindIntensity) * 0.3f;
            var boatSpeed = (!stormCondition ? windIntensity : windIntensity * 0.5f);

            float deltaTime = Time.deltaTime;
             UpdateSailSize(w, deltaTime);
            if (m_sailCloth != null && m_sailCloth.IsValid())
            {
                if (resetCloth)
                {
                    m_sailCloth.ResetCloth();
                    resetCloth = false;
                }


                var originalMesh = m_sailCloth.GetOriginalMesh();
                var customMesh = m_sailCloth.GetCustomMesh();

                // The double cross product with the boat's up axis removes the vertical part of
                // the wind and flips its sign, leaving the reversed horizontal wind. It is turned
                // into boat local space and applied as a velocity change scaled by boatSpeed.
                Vector3 forceDirection = Vector3.Cross(Vector3.Cross(windDirection, boatTransform.up), boatTransform.up);
                Vector3 forceDirection2 = boatObject.transform.InverseTransformDirection(forceDirection);
                m_sailCloth.AddForce(forceDirection2, boatSpeed, MagicaCloth2.ClothForceMode.VelocityChange);

            }
            else
            {
                // Receives boatSpeed, gusts and storm halving included, as its wind intensity.
                AnimateSailManual(w, boatSpeed, deltaTime);
            }
        }

        private void AdjustSailInertia(MagicaCloth2.MagicaCloth cloth)
        {
            if (cloth == null)
                return;

            // 1. World-Inertie komplett deaktivieren (wichtig für bewegtes Boot!)
            cloth.SerializeData.inertiaConstraint.worldInertia = 0f;
            cloth.SerializeData.inertiaConstraint.localInertia = 0.0f;
            // 2. Zentrifugalkraft reduzieren (verhindert Gegendruck)
            cloth.SerializeData.inertiaConstraint.centrifualAcceleration = 0f;
            cloth.SerializeData.inertiaConstraint.movementSpeedLimit.use = true;
            cloth.SerializeData.inertiaConstraint.movementSpeedLimit.value = 3;
            cloth.SerializeData.inertiaConstraint.rotationSpeedLimit.use = true;
            cloth.SerializeData.inertiaConstraint.rotationSpeedLimit.value = 180;
            cloth.SetParameterChange();
        }
     



        /// <summary>
        /// Folds the wind angle relative to the ship into -180..180 and clamps it to ±60 degrees.
        /// The mast yaws to that angle and the sail bottom yaws the opposite way, scaled by
        /// strength, capped at 35 and halved in storms. Example: angle 40 with strength 0.8 gives
        /// yaw -48, capped to -35, and turnSpeed 8, so the sail turns at 80 and the mast at 8
        /// degrees per second. At angle 0 turnSpeed is 0 and neither moves.
        /// </summary>
        public void AnimateSailManual(Weather weather, float windIntensity, float dt)
        {
            if (m_sailBottomTransform == null)
                return;


            var windDir = weather.InterpolatedWindDirection;
            Vector3 direction = -boatTransform.InverseTransformDirection(windDir.normalized);

            float windStrength = Mathf.Clamp01(windIntensity);
            // The tilt around local z never drops below 20 degrees: strength 0.1 gives 20 and
            // strength 0.5 gives 50.
            float sailTilt = Mathf.Max(20, windStrength * 100f);

            float windAngle = CalculateAngleToNorth(direction, 0);
            if (windAngle > 180f)
            {
                windAngle -= 360f;
            }

            if (windAngle < -60f)
            {
                windAngle = -60f;
            }
            else if (windAngle > 60f)
            {
                windAngle = 60f;
            }

            float sailYaw = -windAngle * windStrength * 1.5f;
            float sign = Mathf.Sign(sailYaw);

            float turnSpeed = Mathf.Clamp(Mathf.Abs(windAngle), 0f, 100f) / 5f;
            sailYaw = sign * Mathf.Min(Mathf.Abs(sailYaw), 35);
            if (weather.InterpolatedWindIntensity > 0.8f)
            {
                sailYaw *= 0.5f;
            }

            Quaternion sailRotation = Quaternion.Euler(0f, sailYaw, sailTilt);
            m_sailBottomTransform.localRotation = Quaternion.RotateTowards(m_sailBottomTransform.localRotation, sailRotation, 10f * turnSpeed * dt);
            lastAngle = windAngle;

            Quaternion mastRotation = Quaternion.Euler(0f, windAngle, 0f);
            m_mastObject.transform.localRotation = Quaternion.RotateTowards(m_mastObject.transform.localRotation, mastRotation, turnSpeed * dt);
        }

        /// <summary>
        /// Signed angle from the parent ship's forward to direction about the parent's up, plus
        /// offset, wrapped into 0..360 by Mathf.Repeat.
        /// </summary>
        private float CalculateAngleToNorth(Vector3 direction, int offset)
        {
            Transform localShip = boatObject.transform.parent;


     
            return Mathf.Repeat(Vector3.SignedAngle(localShip.forward, direction, localShip.up) + offset, 360f);
        }

        private void UpdateSailSize(Weather weather, float dt)
        {
            m_speed = (weather.weatherType.Equals(WeatherForecast.WeatherConditionType.Thunderstorm) ? Ship.Speed.Half : Ship.Speed.Full);

            float targetSailPosition = 0;

            switch (m_speed)
            {
                case Ship.Speed.Half:
                    targetSailPosition = 0.5f;
                    break;
                case Ship.Speed.Full:
                    targetSailPosition = 1f;
                    break;
            }

            m_sailPosition = Mathf.MoveTowards(m_sailPosition, targetSailPosition, dt);
            bool inPosition = Mathf.Approximately(m_sailPosition, targetSailPosition);

            Vector3 sailFrom = m_sailFurledPosition.position;
            Vector3 sailTo = m_sailMidfurledPosition.position;


            if (m_sailPosition >= 0.5f)
            {
                sailFrom = m_sailMidfurledPosition.position;
                sailTo = m_sailUnfurledPosition.position;
            }



            // Fires only on the first frame the sail leaves a resting position. Because
            // m_sailWasInPosition starts false, the first unfurl after setup does not fire it.
            if (!inPosition && m_sailWasInPosition)
            {
                m_changeSailPosEffect.Create(boatObject.transform.position, Quaternion.identity);
                Debug.Log("Event");
            }

            // Doubling and taking the fraction maps each half of the range to 0..1, so 0.25 and
            // 0.75 both give 0.5, halfway along their anchor pair. The 0.999 clamp keeps position
            // 1 at t 0.998 instead of wrapping to 0 and snapping back to mid-furled.
            float t = Utils.Frac(Mathf.Clamp(m_sailPosition, 0f, 0.999f) * 2f);
            m_sailBottomTransform.position = Vector3.Lerp(sailFrom, sailTo, t); 

            float blendWeight = m_sailBlendWeightCurve.Evaluate(m_sailPosition);
            m_sailCloth.SerializeData.blendWeight = blendWeight;
            m_sailCloth.SetParameterChange();

            m_sailWasInPosition = inPosition;
        }


    }
}
