/*
 * Builds a small decorative copy of the game's Karve boat under a given parent. It clones the
 * prefab while it is inactive, strips the clone's networking, physics, ship-behaviour and collider
 * components, and forces the intact hull visual. It then scales the copy down and swaps in a
 * custom water-mask material. Callers get back a pivot object that carries the boat.
 */
using System;
using System.Reflection;
using BepInEx;
using BepInEx.Configuration;
using BepInEx.Bootstrap;
using HarmonyLib;
using SoftReferenceableAssets;
using UnityEngine;
using UnityEngine.SceneManagement;
using UnityEngine.UI;

namespace Thoracle
{
    public static class MiniKarve
    {
        /// <summary>
        /// Returns the pivot, not the boat itself, so callers can move the whole assembly. Returns
        /// null when ZNetScene has no "Karve" prefab. ZNetScene.instance must already exist.
        /// sphereRadius is not read.
        /// </summary>
        public static GameObject CreateSafeMiniBoat(Transform parent, float sphereRadius, float waterLevel)
        {
            GameObject karvePrefab = ZNetScene.instance.GetPrefab("Karve");
            
            if (karvePrefab == null)
            {
                return null;
            }

            GameObject shipPivot = new GameObject(Registry.GetChildName(Registry.ChildObject.ShipPivot));
            shipPivot.transform.SetParent(parent, false);
            // Lowering the pivot by waterLevel puts it at the waterline. For example, a waterLevel
            // of 0.3 places the pivot at y = -0.3 under the parent.
            shipPivot.transform.localPosition = new Vector3(0, -waterLevel, 0);
            bool originalKarveActive = karvePrefab.activeSelf;
            // Deactivating the prefab makes Instantiate produce an inactive clone. Its components'
            // Awake and OnEnable therefore do not run before they are stripped below.
            karvePrefab.SetActive(false);

            GameObject miniaturKarve = UnityEngine.Object.Instantiate(karvePrefab, shipPivot.transform);
            miniaturKarve.name = Registry.GetChildName(Registry.ChildObject.MiniKarve);
            // Runs while the clone is still inactive, so its inactive children are still searched
            // through the includeInactive flag.
            ApplyCustomWaterMask(miniaturKarve);
            Transform globalWind = miniaturKarve.transform.Find("GlobalWind");

            Ship shipComponent = miniaturKarve.GetComponent<Ship>();

            if (shipComponent != null)
            {
                // Disabling Ship first keeps it from running until it is destroyed by the name
                // list below.
                shipComponent.enabled = false;

                Ship.Speed localShipSpeed = (Ship.Speed)typeof(Ship).GetField("m_speed", BindingFlags.NonPublic | BindingFlags.Instance).GetValue(shipComponent);
            }

            string[] shipComponentNames =
            {
                "Container",
                "Floating",
                "GuidePoint",
                "KyotoAnimation",
                "Piece",
                "Rigidbody",
                "Ship",
                "ShipControlls",
                "ShipEffects",
                "WearNTear",
                "ZNetView",
                "ZSyncAnimation",
                "ZSyncTransform",
            };

            // Each name is matched against the root and every descendant, including inactive ones.
            // DestroyImmediate removes a match at once, so later passes do not see it again.
            foreach (string componentName in shipComponentNames)
            {
                Component comp = miniaturKarve.GetComponent(componentName);
                if (comp != null)
                {
                    UnityEngine.Object.DestroyImmediate(comp);
                }

                foreach (Component child in miniaturKarve.GetComponentsInChildren<Component>(true))
                {
                    if (child.GetType().Name == componentName)
                    {
                        UnityEngine.Object.DestroyImmediate(child);
                    }
                }
            }

            Rigidbody rigidbodyComponent = miniaturKarve.GetComponent<Rigidbody>();
            if (rigidbodyComponent != null)
            {
                UnityEngine.Object.DestroyImmediate(rigidbodyComponent);
            }

            Transform shipModel = miniaturKarve.transform.Find("ship");
            if (shipModel != null)
            {
                foreach (LineRenderer lineRenderer in miniaturKarve.GetComponentsInChildren<LineRenderer>(true))
                {
                    float fixedWidth = 0.01f;
                    lineRenderer.startWidth = fixedWidth;
                    lineRenderer.endWidth = fixedWidth;
                }
                Transform newVisual = shipModel.Find("visual_new");
                Transform wornVisual = shipModel.Find("visual_worn");
                Transform brokenVisual = shipModel.Find("visual_broken");

                // Only the "new" hull visual stays shown. The worn and broken variants are hidden
                // so the miniature always looks undamaged.
                if (newVisual != null)
                {
                    newVisual.gameObject.SetActive(true);
                }

                if (wornVisual != null)
                {
                    wornVisual.gameObject.SetActive(false);
                }

                if (brokenVisual != null)
                {
                    brokenVisual.gameObject.SetActive(false);
                }

                TransformUtility.FindRecursive(miniaturKarve.transform, "sail_full");
                TransformUtility.FindRecursive(miniaturKarve.transform, "Sail");
                TransformUtility.FindRecursive(miniaturKarve.transform, "mast");
                TransformUtility.FindRecursive(miniaturKarve.transform, "Karve_Sail");
            }

            MeshRenderer meshRenderer = miniaturKarve.GetComponentInChildren<MeshRenderer>(true);
            meshRenderer.material.renderQueue       = Registry.GetRenderQueue(Registry.ChildObject.MiniKarve);
            meshRenderer.sharedMaterial.renderQueue = Registry.GetRenderQueue(Registry.ChildObject.MiniKarve);
            // At a scale of 0.05, a hull 10 units long becomes 0.5 units. The -0.2 offset is
            // applied in the pivot's local space.
            miniaturKarve.transform.localPosition = new Vector3(0, -0.2f, 0);
            miniaturKarve.transform.localScale    = Vector3.one * 0.05f;
            
            // Restores the prefab's original active state so that later spawns of real Karves are
            // unaffected.
            karvePrefab.SetActive(originalKarveActive);

            // The clone is activated only after stripping, so the removed components never
            // initialise.
            miniaturKarve.SetActive(true);

            Collider[] allKarveColliders = miniaturKarve.GetComponentsInChildren<Collider>(true);
            foreach (Collider col in allKarveColliders)
            {
                // Colliders on objects whose name contains "MastClothCollider" are kept. Every
                // other collider is removed, so the miniature cannot collide physically.
                if (!col.gameObject.name.Contains("MastClothCollider"))
                {
                    UnityEngine.Object.DestroyImmediate(col);
                }
            }

            // Without includeInactive, only particle systems under active objects are found. Those
            // under the hidden worn and broken visuals are left untouched. Each found system stops
            // emitting and drops any particles it already has.
            ParticleSystem[] particleSystems = miniaturKarve.GetComponentsInChildren<ParticleSystem>();
            foreach (ParticleSystem particleSystem in particleSystems)
            {
                var emission = particleSystem.emission;
                emission.enabled = false;
                particleSystem.Clear();
            }

            return shipPivot;
        }

        /// <summary>
        /// One new material built from the loaded water-mask shader is shared by every renderer
        /// named exactly "watermask_waternmask". Other renderers keep their materials.
        /// </summary>
        private static void ApplyCustomWaterMask(GameObject miniaturKarve)
        {
            Material materialWaterMask = new Material(ThoracleShaderBridge.LoadWaterMaskShader());

            MeshRenderer[] meshRenderers = miniaturKarve.GetComponentsInChildren<MeshRenderer>(true);
            foreach (MeshRenderer meshRenderer in meshRenderers)
            {
                if (meshRenderer.gameObject.name == "watermask_waternmask")
                {
                    meshRenderer.material = materialWaterMask;
                }
            }
        }

        private static float WIND_TO_WAVE_FACTOR = 0.08f;
    }
}
