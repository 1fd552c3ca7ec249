using System;
using System.Linq;
using HarmonyLib;
using UnityEngine;

namespace Thoracle
{
    internal class Boat: MonoBehaviour
    {
        private VisionControllerOcean VisionControllerOcean;
        private GameObject boatObject;

        public GameObject m_mastObject;
        public MagicaCloth2.MagicaCloth m_sailCloth;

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

        private bool resetCloth = false;




        public void Initialize(ThoracleMod.IThoracleController controller, Transform parent, float sphereRadius, float waterLevel) 
        {
            VisionControllerOcean = (VisionControllerOcean)controller;
            boatObject = MiniKarve.CreateSafeMiniBoat(parent, sphereRadius, waterLevel);
            Traverse traverse = Traverse.Create(boatObject);

            var m_speedField = typeof(Ship).GetField("m_speed", System.Reflection.BindingFlags.NonPublic | System.Reflection.BindingFlags.Instance);
            boatTransform = boatObject.transform;
            Transform transform = TransformUtility.FindRecursive(boatObject.transform, "mast");
            m_mastObject = transform.gameObject;

            m_sailCloth = boatObject.GetComponentInChildren<MagicaCloth2.MagicaCloth>();
            m_sailCloth.ResetCloth();

            m_sailBottomTransform = TransformUtility.FindRecursive(transform, "Sail_Bottom");
            m_sailUnfurledPosition = TransformUtility.FindRecursive(transform, "UnfurledPosition");
            m_sailFurledPosition = TransformUtility.FindRecursive(transform, "FurledPosition");
            m_sailMidfurledPosition = TransformUtility.FindRecursive(transform, "MidFurledPosition");
            m_sailTop = TransformUtility.FindRecursive(transform, "Sail_Top");
            m_karveSail1 = TransformUtility.FindRecursive(transform, "Karve_Sail");
            m_sailSkeleton = TransformUtility.FindRecursive(transform, "Karve_Sail_Skeleton");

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
            if (VisionControllerOcean == null)
                return;

            var weather = VisionControllerOcean.GetWeather();

            if (weather == null)
                return;

            float windIntensity = weather.InterpolatedWindIntensity;

            UpdateShip();
        }

        private void UpdateShip()
        {

            Weather w = VisionControllerOcean.GetWeather();
            Vector3 windDirection = w.InterpolatedWindDirection;
            float windIntensity = w.InterpolatedWindIntensity;

            var noise = Mathf.PerlinNoise(Time.time * 6f, 0f);

            var stormCondition = windIntensity > 0.8f;


            windIntensity += (noise * w.InterpolatedWindIntensity) * 0.3f;
            var boasSpeed = (!stormCondition ? windIntensity : windIntensity * 0.5f);

            float fixedDeltaTime = Time.fixedDeltaTime;
             UpdateSailSize(w, fixedDeltaTime);
            if (m_sailCloth != null && m_sailCloth.IsValid())
            {
                if (resetCloth)
                {
                    m_sailCloth.ResetCloth();
                    resetCloth = false;
                }


                var windDir = windDirection;

                var originalMesh = m_sailCloth.GetOriginalMesh();
                var customMesh = m_sailCloth.GetCustomMesh();

                var m_sailBottomTransform2 = boatObject.transform;
                Vector3 forceDirection = Vector3.Cross(Vector3.Cross(windDir, m_sailBottomTransform2.up), m_sailBottomTransform2.up);
                Vector3 forceDirection2 = boatObject.transform.InverseTransformDirection(forceDirection);
                m_sailCloth.AddForce(forceDirection2, (float)boasSpeed, MagicaCloth2.ClothForceMode.VelocityChange);

            }
            else
            {
                AnimateSailManual(w, boasSpeed, fixedDeltaTime);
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
     



        public void AnimateSailManual(Weather weather, float windIntensity, float dt)
        {
            if (m_sailBottomTransform == null)
                return;


            var windDir = weather.InterpolatedWindDirection;
            Vector3 direction = -boatTransform.InverseTransformDirection(windDir.normalized);

            float angle = Mathf.Clamp01(windIntensity);
            float angle2 = Mathf.Max(20, angle * 100f);

            float num2 = CalculateAngleToNorth(direction, 0);
            if (num2 > 180f)
            {
                num2 -= 360f;
            }

            if (num2 < -60f)
            {
                num2 = -60f;
            }
            else if (num2 > 60f)
            {
                num2 = 60f;
            }

            if (lastAngle > -1000f)
            {
                _ = Mathf.Abs(lastAngle - num2);
            }

            float num3 = (0f - num2) * angle * 1.5f;
            float sign = Mathf.Sign(num3);

            float num4 = Mathf.Clamp(Mathf.Abs(num2), 0f, 100f) / 5f;
            num3 = sign * Mathf.Min(Mathf.Abs(num3), 35);
            if (weather.InterpolatedWindIntensity > 0.8f)
            {
                num3 *= 0.5f;
            }

            Quaternion rotation = Quaternion.Euler(0f, num3, angle2);
            m_sailBottomTransform.localRotation = Quaternion.RotateTowards(m_sailBottomTransform.localRotation, rotation, 10f * num4 * dt);
            lastAngle = num2;

            Quaternion rotation2 = Quaternion.Euler(0f, num2, 0f);
            m_mastObject.transform.localRotation = Quaternion.RotateTowards(m_mastObject.transform.localRotation, rotation2, num4 * dt);
        }

        private float CalculateAngleToNorth(Vector3 direction, int offset)
        {
            Transform localShip = boatObject.transform.parent;


     
            return Mathf.Repeat(Vector3.SignedAngle(localShip.forward, direction, localShip.up) + (float)offset, 360f);
        }

        private void UpdateSailSize(Weather weather, float dt)
        {
            var windDir = weather.InterpolatedWindDirection;


            var windStrength = weather.InterpolatedWindIntensity;


            var speed = m_speed;
         
            m_speed = (weather.weatherType.Equals(WeatherForecast.WeatherConditionType.Thunderstorm) ? Ship.Speed.Half : Ship.Speed.Full);

            float windLoose = 0;

            switch (m_speed)
            {
                case Ship.Speed.Half:
                    windLoose = 0.5f;
                    break;
                case Ship.Speed.Full:
                    windLoose = 1f;
                    break;
            }

            m_sailPosition = Mathf.MoveTowards(m_sailPosition, windLoose, dt);
            bool inPosition = Mathf.Approximately(m_sailPosition, windLoose);

            Vector3 sailFurled = m_sailFurledPosition.position;
            Vector3 sailFurled2 = m_sailMidfurledPosition.position;


            if (m_sailPosition >= 0.5f)
            {
                sailFurled = m_sailMidfurledPosition.position;
                sailFurled2 = m_sailUnfurledPosition.position;
            }



            if (!inPosition && m_sailWasInPosition)
            {
                m_changeSailPosEffect.Create(boatObject.transform.position, Quaternion.identity);
                Debug.Log("Event");
            }

            float t = Utils.Frac(Mathf.Clamp(m_sailPosition, 0f, 0.999f) * 2f);
            m_sailBottomTransform.position = Vector3.Lerp(sailFurled, sailFurled2, t); 

            float blendWeight = m_sailBlendWeightCurve.Evaluate(m_sailPosition);
            m_sailCloth.SerializeData.blendWeight = blendWeight;
            m_sailCloth.SetParameterChange();

            m_sailWasInPosition = inPosition;
        }


    }
}
