/*
 * Runs a nine-hook fish altar as a networked build piece. Each hook's prefab name and quality live
 * on the piece's ZDO under Hook_{i}_Item and Hook_{i}_Quality, mirrored into local caches; every
 * hook change goes through RPC_SetHookItem, which only the owner applies before rebuilding that
 * hook's decorative copy. UpdateVisual turns an item prefab into a stripped,
 * inactive-until-configured local object, placed from per-species tables scaled by quality. When
 * the summed quality of fish on the hooks reaches the configured minimum, a held use starts a
 * coroutine that glows and shrinks the fish, spawns lightning effects, clears every hook and
 * starts a vision on a VisionControllerOcean for a duration proportional to that sum. When the
 * WearNTear reports destruction, stored fish are dropped into the world from the caches.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using System.Reflection;
using Thoracle;
using UnityEngine;

namespace Thoracle
{
    /// <summary>
    /// Acts as hover target, interaction target and damage receiver at once; Damage forwards every
    /// hit to the attached WearNTear after checking whether it is fatal.
    /// </summary>
    public class ThoracleAltar : MonoBehaviour, Hoverable, Interactable, IDestructible
    {
        /// <summary>
        /// Read paths fall back to the local caches when this or its ZDO is missing, while the RPC
        /// and withdraw paths use it directly.
        /// </summary>
        private ZNetView m_nview;
        /// <summary>
        /// Set by RestoreWearNTear; the destruction callback is attached through it.
        /// </summary>
        private WearNTear m_wearNTear;
        /// <summary>
        /// One decorative object per hook index 0-8; UpdateVisual destroys the previous entry
        /// before building a new one, so a hook never holds two copies.
        /// </summary>
        private GameObject[] m_visualItems = new GameObject[9];
        /// <summary>
        /// Filled lazily by InitAttachPoints, which never replaces an entry that is already set;
        /// its length of nine also bounds the loop in GetSacrificedFishCount.
        /// </summary>
        public Transform[] m_attachPoints = new Transform[9];
        // Cached per-hook item name and quality, used when the ZDO is not available.
        private string[] m_cachedAttachedItems = new string[9];
        /// <summary>
        /// Starts as all zeros, so a quality read before any ZDO read or RPC write yields 0;
        /// GetSacrificedFishCount raises such values to 1 and UpdateVisual's scale lookup falls
        /// back to 1 for them.
        /// </summary>
        private int[] m_cachedAttachedQualities = new int[9];

        // Static data for offsets
        private static readonly Dictionary<int, float> FishScaleByQuality = new Dictionary<int, float>
        {
            {1, 1f},
            {2, 1.26f},
            {3, 1.44f},
            {4, 1.59f},
            {5, 1.71f}
        };

        /// <summary>
        /// Local position of each species' copy at quality 1, keyed by exact prefab name; names not
        /// found here are placed at the attach point's origin.
        /// </summary>
        private static readonly Dictionary<string, Vector3> FishOffsetsPositionQuality1 = new Dictionary<string, Vector3>
        {
            { "Fish1", new Vector3(0.033f, 0.040f, 0.085f) },
            { "Fish2", new Vector3(0.043f, 0.087f, 0.094f) },
            { "Fish3", new Vector3(0.084f, 0.067f, 0.129f) },
            { "Fish4_cave", new Vector3(0.039f, 0.065f, 0.050f) },
            { "Fish5", new Vector3(0.000f, 0.111f, 0.013f) },
            { "Fish6", new Vector3(0.032f, 0.074f, 0.107f) },
            { "Fish7", new Vector3(0.024f, 0.049f, 0.134f) },
            { "Fish8", new Vector3(0.030f, 0.085f, 0.140f) },
            { "Fish9", new Vector3(0.000f, 0.129f, 0.155f) },
            { "Fish10", new Vector3(0.006f, 0.088f, 0.116f) },
            { "Fish11", new Vector3(0.003f, 0.038f, 0.027f) },
            { "Fish12", new Vector3(0.024f, 0.085f, 0.054f) }
        };

        /// <summary>
        /// Added once per quality step above 1. For Fish3 at quality 3 the x offset becomes 0.084 +
        /// 2 * 0.0146 = 0.1132, while y and z stay at their quality 1 values.
        /// </summary>
        private static readonly Dictionary<string, Vector3> FishOffsetsDeltaByQuality = new Dictionary<string, Vector3>
        {
            { "Fish1", new Vector3(0.0086f, 0.000f, 0.000f) },
            { "Fish2", new Vector3(0.0096f, 0.000f, 0.000f) },
            { "Fish3", new Vector3(0.0146f, 0.000f, 0.000f) },
            { "Fish4_cave", new Vector3(0.0100f, 0.000f, 0.000f) },
            { "Fish5", new Vector3(0.000f, 0.000f, 0.000f) },
            { "Fish6", new Vector3(0.0063f, 0.000f, 0.000f) },
            { "Fish7", new Vector3(0.0080f, 0.000f, 0.000f) },
            { "Fish8", new Vector3(0.0046f, 0.000f, 0.000f) },
            { "Fish9", new Vector3(0.000f, 0.000f, 0.000f) },
            { "Fish10", new Vector3(0.000f, 0.000f, 0.000f) },
            { "Fish11", new Vector3(0.0033f, 0.000f, 0.000f) },
            { "Fish12", new Vector3(0.0070f, 0.000f, 0.000f) }
        };

        /// <summary>
        /// Every listed species uses Euler(-90, 180, 0) except Fish9, which keeps the attach
        /// point's orientation; unlisted names also get identity.
        /// </summary>
        private static readonly Dictionary<string, Quaternion> FishOffsetsRotation = new Dictionary<string, Quaternion>
        {
            { "Fish1", Quaternion.Euler(-90f, 180f, 0f) },
            { "Fish2", Quaternion.Euler(-90f, 180f, 0f) },
            { "Fish3", Quaternion.Euler(-90f, 180f, 0f) },
            { "Fish4_cave", Quaternion.Euler(-90f, 180f, 0f) },
            { "Fish5", Quaternion.Euler(-90f, 180f, 0f) },
            { "Fish6", Quaternion.Euler(-90f, 180f, 0f) },
            { "Fish7", Quaternion.Euler(-90f, 180f, 0f) },
            { "Fish8", Quaternion.Euler(-90f, 180f, 0f) },
            { "Fish9", Quaternion.Euler(0f, 0f, 0f) },
            { "Fish10", Quaternion.Euler(-90f, 180f, 0f) },
            { "Fish11", Quaternion.Euler(-90f, 180f, 0f) },
            { "Fish12", Quaternion.Euler(-90f, 180f, 0f) }
        };

        /// <summary>
        /// Per-species multiplier combined in UpdateVisual as 0.5 * this * FishScaleByQuality;
        /// Fish2 at quality 5 ends at 0.5 * 0.9 * 1.71 = 0.7695 on each axis.
        /// </summary>
        private static readonly Dictionary<string, Vector3> FishOffsetsScale = new Dictionary<string, Vector3>
        {
            { "Fish1", Vector3.one },
            { "Fish2", Vector3.one * 0.90f },
            { "Fish3", Vector3.one },
            { "Fish4_cave", Vector3.one },
            { "Fish5", Vector3.one },
            { "Fish6", Vector3.one },
            { "Fish7", Vector3.one },
            { "Fish8", Vector3.one },
            { "Fish9", Vector3.one },
            { "Fish10", Vector3.one * 0.90f },
            { "Fish11", Vector3.one },
            { "Fish12", Vector3.one }
        };

        /// <summary>
        /// Stays null until the first Interact finds or adds the component, so the vision checks in
        /// Awake, Start and GetHoverText do nothing before that.
        /// </summary>
        private VisionControllerOcean controller;
        /// <summary>
        /// Localization tokens; GetHoverText localizes them, while GetHoverName returns this token
        /// unlocalized.
        /// </summary>
        private string altarName = "$Thoracle_Piece_Altar";
        private string readyForVision = "$Thoracle_Vision_Ready";
        private string notReadyForVision = "$Thoracle_Vision_NotReady";

        /// <summary>
        /// Gate for DropAllItems; set either by OnPieceDestroyed or by Damage when a hit's total
        /// damage reaches the WearNTear's m_health, and nothing here clears it again.
        /// </summary>
        private bool m_isBeingDestroyed = false;

        /// <summary>
        /// Keeps OnPieceDestroyed attached to m_onDestroyed only once, even though both Start and
        /// RestoreWearNTear try to subscribe.
        /// </summary>
        private bool addedOnDestroyed = false;

        /// <summary>
        /// Registers the RPC handler before any hook can be changed, then rebuilds visuals from
        /// whatever the ZDO already holds; RestoreWearNTear at the end fetches the WearNTear and
        /// subscribes, so Start's own subscription block normally finds the flag already set.
        /// </summary>
        void Awake()
        {
            m_nview = GetComponent<ZNetView>();
            if (m_nview != null)
            {
                // The name must match the string passed to every InvokeRPC call below; the
                // arguments are hook index, prefab name and quality.
                m_nview.Register<int, string, int>("RPC_SetHookItem", RPC_SetHookItem);
            }
            InitAttachPoints();
            ResetColor("Awake");
            if (controller != null && !controller.IsVisionActive())
                controller.ResetOriginalColor();
            // If ObjectDB.instance is not ready yet, each UpdateVisual call returns null without
            // building anything, and Start repeats the rebuild.
            UpdateAllVisuals();
            RestoreWearNTear("Awake ");
        }
        
        /// <summary>
        /// True while the sacrifice coroutine runs, so further held uses do not start a second
        /// sequence; HookAnimationEnded clears it through the coroutine's onComplete callback.
        /// </summary>
        private bool hookAnimation;


        /// <summary>
        /// Runs after Awake of the components present at load, so this second pass of color reset,
        /// visual rebuild and renderer cleanup sees their initialized state.
        /// </summary>
        private void Start()
        {
            if(m_wearNTear != null && !addedOnDestroyed){
                m_wearNTear.m_onDestroyed += OnPieceDestroyed;
                addedOnDestroyed = true;
            }
            ResetColor("Start");
            if (controller != null && !controller.IsVisionActive())
                controller.ResetOriginalColor();
            UpdateAllVisuals();
            RestoreWearNTear("Start ");
        }

        /// <summary>
        /// Removes null renderers and renderers without a shared material from WearNTear's private
        /// m_renderers list. The list object obtained by reflection is the one the WearNTear itself
        /// holds, so RemoveAll changes its contents directly.
        /// </summary>
        private void RestoreWearNTear(string comment)
        {
            m_wearNTear = GetComponent<WearNTear>();
            if (m_wearNTear != null)
            {
                if(!addedOnDestroyed){
                    m_wearNTear.m_onDestroyed += OnPieceDestroyed;
                    addedOnDestroyed = true;
                }
                // When reflection fails, ReadValue supplies a new empty list, so the RemoveAll
                // below then affects nothing.
                ReadValue("m_renderers", m_wearNTear, out var m_renderers);
                if (m_renderers != null)
                {
                    int nullRendererCount = 0;
                    int nullMaterialCount = 0;
                    foreach (var r in m_renderers)
                    {
                        if (r == null) nullRendererCount++;
                        else if (r.sharedMaterial == null) nullMaterialCount++;
                    }

                    // Remove from WearNTear list
                    m_renderers.RemoveAll(r => r == null || r.sharedMaterial == null);
                }
            }
            
            // Additional check: MeshFilters without meshes can also cause errors if other systems iterate them (e.g. SetState -> SetupColoredMaterials)
            var meshFilters = GetComponentsInChildren<MeshFilter>(true);
            // Mesh filters without a mesh are only logged; nothing is removed or replaced.
            foreach(var mf in meshFilters) 
            {
                if(mf.sharedMesh == null) 
                {
                   Debug.LogWarning($"[Thoracle] Warning: Found MeshFilter with NULL mesh on object: {mf.gameObject.name}");
                }
            }
        }

        /// <summary>
        /// Reads a non-public instance field of WearNTear by name. A missing field throws on the
        /// null FieldInfo and a field of another type fails the cast; both are caught, giving false
        /// and an empty list.
        /// </summary>
        private static bool ReadValue(string fieldName, WearNTear wnt, out List<Renderer> value)
        {
            try
            {
                FieldInfo field = typeof(WearNTear)
                    .GetField(fieldName, BindingFlags.Instance | BindingFlags.NonPublic);

                value = (List<Renderer>)field.GetValue(wnt);
                return true;
            }
            catch (Exception)
            {
                value = new List<Renderer>();
                return false;
            }
        }

        /// <summary>
        /// Forces the alpha of _Color to 1 on the root MeshRenderer's shared material, which
        /// changes that material for every renderer sharing it.
        /// </summary>
        private void ResetColor(string comment)
        {
            if (m_nview != null)
            {
                var go = m_nview.gameObject;
                if (go != null)
                {
                    var renderer = go.GetComponent<MeshRenderer>();
                    if (renderer != null)
                    {
                        var mat = renderer.sharedMaterial;
                        Color col = mat.GetColor("_Color");
                        col.a = 1f;
                        mat.SetColor("_Color", col);
                    }
                }
            }
        }
        /// <summary>
        /// Looks up children named by the registry's hook name plus an index 0-8; missing children
        /// are skipped and can be picked up by a later call, which UpdateVisual makes each time.
        /// </summary>
        private void InitAttachPoints()
        {
            for (int i = 0; i < 9; i++)
            {
                var tr = transform.Find(Registry.GetChildName(Registry.ChildObject.SacrificeHook) + i.ToString());
                if (tr == null)
                    continue;
                if (m_attachPoints[i] == null && tr != null)
                {
                    m_attachPoints[i] = tr;
                }
            }
        }
        /// <summary>
        /// Builds a collider-free primitive sphere under parent at o * dist, colored through its
        /// own copy of the outer sphere material so the color change does not touch the source
        /// material.
        /// </summary>
        private GameObject AddDebugSphere(Transform parent, Vector3 o, Color color, float dist, float size)
        {
            GameObject gameObject = GameObject.CreatePrimitive(PrimitiveType.Sphere);
            gameObject.transform.localScale = Vector3.one * size;
            gameObject.transform.SetParent(parent, false);
            gameObject.transform.localPosition = o * dist;
            foreach (var c in gameObject.GetComponentsInChildren<Collider>(true))
            {
                UnityEngine.Object.DestroyImmediate(c);
            }
            var material = new Material(MaterialCreator.GetOuterSphereMaterial());
            material.SetColor("_Color", color);
            var renderer = gameObject.GetComponent<MeshRenderer>();
            renderer.material = material;
            renderer.sharedMaterial = material;
            return gameObject;
        }

        /// <summary>
        /// Rebuilds all nine hooks, including removing copies for hooks that are now empty.
        /// </summary>
        public void UpdateAllVisuals()
        {
            for (int i = 0; i < 9; i++)
            {
                UpdateVisual(i);
            }
        }
        // Convenience wrapper used widely inside the mod. Behaviour is identical to
        // GetAttachedItem(hookIndex, caller) but without a caller string for terseness.
        public string GetAttachedItem(int hookIndex)
        {
            return GetAttachedItem(hookIndex, "Unknown");
        }
        // Returns the prefab name stored on the ZDO for the given hook. Uses cached value
        // as fallback when the ZDO is not available.
        public string GetAttachedItem(int hookIndex, string caller)
        {
            // A successful ZDO read refreshes the cache, so the cache holds the last value read
            // here or written by RPC_SetHookItem.
            if (m_nview != null && m_nview.GetZDO() != null)
            {
                // An empty string marks an empty hook; every caller tests with
                // string.IsNullOrEmpty.
                string item = m_nview.GetZDO().GetString($"Hook_{hookIndex}_Item", "");
                m_cachedAttachedItems[hookIndex] = item;
                return item;
            }
            return m_cachedAttachedItems[hookIndex];
        }
        // Retrieves the stored quality value for the attached item. Defaults to 1 when unknown.
        public int GetAttachedQuality(int hookIndex, string caller)
        {
            if (m_nview != null && m_nview.GetZDO() != null)
            {
                // A missing key reads as quality 1.
                int quality = m_nview.GetZDO().GetInt($"Hook_{hookIndex}_Quality", 1);
                m_cachedAttachedQualities[hookIndex] = quality;
                return quality;
            }
            return m_cachedAttachedQualities[hookIndex];
        }
        // Destroys the previous visual representation (if any) and instantiates a new
        // preview object for the attached item at the respective attach point.
        // Returns the spawned GameObject or null when no item attached or on failure.
        public GameObject UpdateVisual(int hookIndex)
        {
            // The old copy is removed before any early return, so calling this for a hook that
            // became empty still clears its visual.
            if (m_visualItems[hookIndex] != null)
            {
                ZNetScene.instance.Destroy(m_visualItems[hookIndex]);
                m_visualItems[hookIndex] = null;
            }

            string itemName = GetAttachedItem(hookIndex, "update visual");
            if (string.IsNullOrEmpty(itemName)) return null;
            int quality = GetAttachedQuality(hookIndex, "update visual");

            // Each failed step returns null and leaves the hook without a visual; GetAnimateList
            // uses the returned object directly.
            if (ObjectDB.instance == null) return null;
            GameObject prefab = ObjectDB.instance.GetItemPrefab(itemName);
            if (prefab == null) return null;

            // Refreshing the attach points first lets hooks whose children appeared after Awake
            // still get a visual.
            InitAttachPoints();
            Transform attachPoint = m_attachPoints[hookIndex];
            if (attachPoint == null) return null;

            // The clone stays inactive, so none of the components stripped below run Awake or
            // OnEnable before they are removed.
            GameObject visualObj = InstantiateInactivated(prefab, attachPoint);
            if (visualObj == null) return null;

            visualObj.name = "Visual_" + itemName;

            // The ZDO reference is reset before the component is destroyed so the copy is not left
            // tied to a network object.
            ZNetView nview = visualObj.GetComponent<ZNetView>();
            if (nview != null)
            {
                if (nview.GetZDO() != null) nview.ResetZDO();
                UnityEngine.Object.DestroyImmediate(nview);
            }

            ZSyncTransform st = visualObj.GetComponent<ZSyncTransform>();
            if (st != null) UnityEngine.Object.DestroyImmediate(st);

            // Removing the fish behaviour, pickup component, rigidbody and all colliders leaves a
            // purely visual copy that neither moves, falls nor takes part in physics.
            Fish fish = visualObj.GetComponent<Fish>();
            if (fish != null) UnityEngine.Object.DestroyImmediate(fish);

            ItemDrop id = visualObj.GetComponent<ItemDrop>();
            if (id != null) UnityEngine.Object.DestroyImmediate(id);

            Rigidbody rb = visualObj.GetComponent<Rigidbody>();
            if (rb != null) UnityEngine.Object.DestroyImmediate(rb);

            foreach (var c in visualObj.GetComponentsInChildren<Collider>(true))
            {
                UnityEngine.Object.DestroyImmediate(c);
            }

            // The delta is applied only for species that also have a base position.
            if (FishOffsetsPositionQuality1.TryGetValue(itemName, out var posOffset))
            {
                visualObj.transform.localPosition = posOffset;
                if (FishOffsetsDeltaByQuality.TryGetValue(itemName, out var posOffsetDeltaByQuality))
                {
                    visualObj.transform.localPosition += (quality - 1) * posOffsetDeltaByQuality;
                }

            }
            else
                visualObj.transform.localPosition = Vector3.zero;

            if (FishOffsetsRotation.TryGetValue(itemName, out var rotOffset))
                visualObj.transform.localRotation = rotOffset;
            else
                visualObj.transform.localRotation = Quaternion.identity;

            // Qualities outside 1-5, including the cache's initial 0, scale as quality 1.
            if (!FishScaleByQuality.TryGetValue(quality, out var scaleByQuality))
                scaleByQuality = 1f;

            if (FishOffsetsScale.TryGetValue(itemName, out var scaleOffset))
                visualObj.transform.localScale = 0.5f * scaleOffset * scaleByQuality;
            else
                visualObj.transform.localScale = Vector3.one * 0.5f * scaleByQuality;

            // Only the root and its direct children are activated; deeper descendants keep the
            // active state they had in the prefab.
            visualObj.SetActive(true);
            for (int i = 0; i < visualObj.transform.childCount; i++)
            {
                visualObj.transform.GetChild(i).gameObject.SetActive(true);
            }

            m_visualItems[hookIndex] = visualObj;
            return visualObj;
        }
        // Instantiates a clone of the given prefab, guaranteeing the clone is inactive
        // during instantiation to avoid Awake/OnEnable side-effects (e.g. gameplay logic).
        private GameObject InstantiateInactivated(GameObject prefab, Transform parent)
        {
            // The clone inherits the prefab's inactive state while the prefab's own flag is
            // restored afterwards; the returned object stays inactive until the caller activates
            // it.
            bool wasActive = prefab.activeSelf;
            prefab.SetActive(false);
            // Instantiating inactive prevents premature Awake/OnEnable run, giving us control
            // to strip networking or behaviour before reactivating.
            GameObject result = UnityEngine.Object.Instantiate(prefab, parent, false);
            prefab.SetActive(wasActive);
            return result;
        }
        // Attempts to attach the given item to a particular hook. Only accepts items of type Fish.
        // Returns true when consumption succeeded (item removed from user inventory).
        public bool OnHookUseItem(Humanoid user, ItemDrop.ItemData item, int hookIndex)
        {
            // A hook that already holds anything rejects the item, so a stored fish is never
            // overwritten.
            if (!string.IsNullOrEmpty(GetAttachedItem(hookIndex, "OnHookUseItem"))) return false; // Occupied

            // Only accept fish
            if (item.m_shared.m_itemType != ItemDrop.ItemData.ItemType.Fish)
            {
                return false;
            }

            // Only one item is consumed, but the hook records that item's quality, which counts as
            // that many fish in GetSacrificedFishCount.
            int quality = item.m_quality;

            // The RPC is routed to the ZDO owner, and the item is removed from the user's
            // inventory right away without waiting for the owner's write.
            m_nview.InvokeRPC("RPC_SetHookItem", new object[] { hookIndex, item.m_dropPrefab.name, quality });
            
            user.GetInventory().RemoveOneItem(item);
            return true;
        }
        // Attempts to recover (withdraw) an item from a specific hook. Adds the stored item
        // back to the player's inventory if there is space, then clears the hook.
        public bool OnHookInteracted(Humanoid user, int hookIndex)
        {
            // If the stored name no longer resolves to a prefab, nothing is returned to the player
            // but the hook is still cleared below.
            string currentItem = GetAttachedItem(hookIndex, "OnHookInteracted");
            if (string.IsNullOrEmpty(currentItem)) return false;
            
            GameObject prefab = ObjectDB.instance.GetItemPrefab(currentItem);
            if (prefab != null)
            {
                ItemDrop itemDrop = prefab.GetComponent<ItemDrop>();
                if (itemDrop == null) return false;
                // Quality comes straight from the ZDO, not from the cache.
                int quality = m_nview.GetZDO().GetInt($"Hook_{hookIndex}_Quality", 1);
                if (!CanPlayerHoldItem(user.GetInventory(), itemDrop.m_itemData, quality))
                {
                    user.Message(MessageHud.MessageType.Center, "$msg_inventoryfull", 0, null);
                    return false;
                }                    
                // Adds one item of the stored quality with variant 0 and no crafter.
                user.GetInventory().AddItem(prefab.name, 1, quality, 0, 0L, "");
            }
            // Clearing writes an empty name and quality 1, matching the defaults used when the
            // keys are absent.
            m_nview.InvokeRPC("RPC_SetHookItem", new object[] { hookIndex, "", 1 });
            return true;
        }
        // Clears any item from a given hook without returning it; returns false if hook was empty.
        public bool Sacrifice(int hookIndex)
        {
            // Used by the sacrifice coroutine for every hook; empty hooks return false without
            // sending an RPC.
            string currentItem = GetAttachedItem(hookIndex, "OnHookInteracted");
            if (string.IsNullOrEmpty(currentItem)) return false;
            m_nview.InvokeRPC("RPC_SetHookItem", new object[] { hookIndex, "", 1 }); // Remove
            return true;
        }
        // Owner-side RPC setting the item ZDO values; triggers a visual refresh.
        private void RPC_SetHookItem(long sender, int hookIndex, string itemName, int quality)
        {
            // Non-owners ignore the call. Only the owning client rebuilds the visual here; other
            // clients pick up the new ZDO values the next time UpdateVisual runs for that hook.
            if (!m_nview.IsOwner()) return;
            m_nview.GetZDO().Set($"Hook_{hookIndex}_Item", itemName);
            m_nview.GetZDO().Set($"Hook_{hookIndex}_Quality", quality);
            // Update caches immediately
            m_cachedAttachedItems[hookIndex] = itemName;
            m_cachedAttachedQualities[hookIndex] = quality;
            UpdateVisual(hookIndex);
        }

        // Determines whether a player can accept the stack of the intended item type/quality
        // (either an empty slot exists or there is partial stackable space for the item).
        bool CanPlayerHoldItem(Inventory inventory, ItemDrop.ItemData itemData, int quality)
        {
            // Any empty slot is enough, regardless of the item.
            if (inventory.HaveEmptySlot()) {return true;}
            if(itemData.m_shared.m_maxStackSize > 1)
            {
                foreach(ItemDrop.ItemData stackItem in inventory.GetAllItems())
                {
                    // A partial stack counts only with the same shared name and quality. With a
                    // max stack of 20, a quality 2 stack of 19 accepts it, but a quality 1 stack
                    // does not.
                    if (stackItem.m_shared.m_name == itemData.m_shared.m_name && stackItem.m_quality == quality && stackItem.m_stack < stackItem.m_shared.m_maxStackSize)
                    {
                        return true;
                    }
                }
            }
            return false;
        }
        private void OnDestroyed()
        {
           
        }

        /// <summary>
        /// Subscribed to WearNTear.m_onDestroyed; it sets the gate first, because DropAllItems does
        /// nothing while the gate is false.
        /// </summary>
        private void OnPieceDestroyed()
        {
            if (ZNetScene.instance == null || ObjectDB.instance == null) return;
            // Set flag to allow dropping
            m_isBeingDestroyed = true;
            DropAllItems();
        }
        // Spawns physical world items for any attached sacrifices during piece destruction.
        // Applies the saved quality and a small upward + random horizontal velocity for scatter.
        public void DropAllItems()
        {
            // Reads only the caches, never the ZDO, so what drops is the last state read or
            // written on this client.
            if (ObjectDB.instance == null || ZNetScene.instance == null) return;
            if (!m_isBeingDestroyed)
            {
                return;
            }
            
            for (int i = 0; i < 9; i++)
            {
                string itemName = m_cachedAttachedItems[i];
                int quality = m_cachedAttachedQualities[i];
                
                if (!string.IsNullOrEmpty(itemName))
                {
                    GameObject prefab = ObjectDB.instance.GetItemPrefab(itemName);
                    if (prefab != null)
                    {
                        // Falls back to half a unit above the piece when the hook's attach point
                        // is missing.
                        Vector3 spawnPos = (m_attachPoints != null && m_attachPoints[i] != null) 
                            ? m_attachPoints[i].position 
                            : transform.position + Vector3.up * 0.5f;

                        // Each stored hook spawns exactly one item at its saved quality.
                        GameObject drop = UnityEngine.Object.Instantiate(prefab, spawnPos, Quaternion.identity);
                        
                        // Apply saved quality - ensure ItemDrop component is properly configured
                        var itemDrop = drop.GetComponent<ItemDrop>();
                        if (itemDrop == null)
                        {
                            // A prefab without an ItemDrop gets one added, so SetQuality below has
                            // a component to act on.
                            itemDrop = drop.AddComponent<ItemDrop>();
                        }
                        
                        if (itemDrop != null)
                        {
                            itemDrop.SetQuality(quality);
                        }
                        // Add slight outward scatter so drops do not stack on same coordinates.
                        if (drop.TryGetComponent<Rigidbody>(out var rb))
                        {
                            // ForceMode.VelocityChange ignores mass, so every drop gets 1.5 units
                            // per second upward plus up to 0.5 sideways on each horizontal axis.
                            Vector3 force = new Vector3(
                                UnityEngine.Random.Range(-0.5f, 0.5f), 
                                1.5f, 
                                UnityEngine.Random.Range(-0.5f, 0.5f));
                            rb.AddForce(force, ForceMode.VelocityChange);
                        }
                    }
                }
            }
        }
        // Provides piece label plus optional key prompt text for hover UI.
        public string GetHoverText()
        {
            // Returns empty text while a vision is active, so no prompt shows during it.
            if (controller != null && controller.IsVisionActive())
            {
                return "";
            }
            string keyString = Localization.instance.Localize("$KEY_Use");
            string holdText = Localization.instance.Localize("$ui_hold");
            bool isFull = IsReadyForSacrifice();
            string altarText = Localization.instance.Localize(altarName);
            // The hold prompt is shown only when the count reaches the threshold; otherwise the
            // not-ready text follows on its own line.
            if(isFull)
            {
                string visionText = Localization.instance.Localize(readyForVision);
                return altarText + "\n" + $"[<color=yellow><b>{holdText}{keyString}</b></color>] " + visionText;
            }
            else
            {
                string visionText = Localization.instance.Localize(notReadyForVision);
                return altarText + "\n " + visionText;
            }
        }
        
        // No offset for now.
        public float GetHoverOffset() { return 0; }
        // Reports piece name only (overload without key prompt context).
        public string GetHoverName() { return altarName; }
        // Hook for using an item directly on the altar (delegated to individual hooks).
        public bool UseItem(Humanoid user, ItemDrop.ItemData item) { return true; }

        // Handles interactions: start sacrifice animation when held and ready.
        public bool Interact(Humanoid user, bool hold, bool alt)
        {
            // Uses the altar itself when its name is the piece name plus "(Clone)", otherwise a
            // direct child with that name; the vision controller is found or added on that object.
            Transform child = this.transform.name.Equals(Thoracle.pieceName + "(Clone)") ? this.transform : this.transform.Find(Thoracle.pieceName + "(Clone)");
            controller = child.gameObject.GetComponent<VisionControllerOcean>();
            if (controller == null)
            {
                controller = child.gameObject.AddComponent<VisionControllerOcean>();
            }
            if(controller != null && controller.IsVisionActive())
            {
                return false;
            }
            // Simple presses return false once the controller is set up; only a held use can start
            // the sacrifice.
            if (!hold) return false;
            
            bool ready = IsReadyForSacrifice();
            if(!ready)
                return false;
            // The count is taken before the animation, and the coroutine uses this captured value
            // for the vision length after the hooks are cleared.
            int fishCount = GetSacrificedFishCount();
            float[] animDurationsGeneral = new float[] { 0.75f, 0.1f, 0.2f };
            if(!this.hookAnimation)
            {
                this.hookAnimation = true;
                // Passed to the coroutine as its duration; it sets both the glow and shrink timing
                // and the lifetime of the first lightning effect.
                float animDurationHookScale = 0.75f;
                List<FishAnimData> animList = GetAnimateList();
                // The 0.5 scale is applied to the lightning prefab each time it is spawned.
                StartCoroutine(HookAnimationSequence(child, 0.5f * Vector3.one, animList, animDurationsGeneral, animDurationHookScale, fishCount, HookAnimationEnded));
            }
            
            return true;
        }

        // Returns true when minimum number of fish-based sacrifices has been reached.
        private bool IsReadyForSacrifice()
        {
            // The threshold comes from ThoracleMod's settings; it is compared with summed quality,
            // not with the number of occupied hooks.
            return GetSacrificedFishCount() >= ThoracleMod.getMinimalNumberOfSacrifices();
        }

        // Counts total fish quantity (accounting for stack-like quality multiplier) among hooks.    
        private int GetSacrificedFishCount()
        {
            int fishCount = 0;
            for (int i = 0; i < m_attachPoints.Length; i++)
            {
                string itemName = GetAttachedItem(i, "GetSacrificedFishCount");
                int quality = GetAttachedQuality(i, "GetSacrificedFishCount");
                // Guards against the cache's initial 0 so every stored fish counts at least once.
                if(quality < 1) quality = 1; // Force to 1 if missing
                
                if(!string.IsNullOrEmpty(itemName))
                {
                    // The prefix test is case-insensitive, so every key in the tables above
                    // qualifies; three quality 2 fish give a count of 6.
                    if (itemName.StartsWith("fish", StringComparison.OrdinalIgnoreCase))
                    {
                        fishCount += quality;
                    }
                }
            }
            return fishCount;
        }


        // Builds a list of fish animation data entries and ensures preview visuals exist.
        private List<FishAnimData> GetAnimateList()
        {
            // Rebuilding each occupied hook's visual gives the animation a fresh copy at its
            // computed pose, with start scale and position read after placement.
            List<FishAnimData> animDataList = new List<FishAnimData>();
            for (int i = 0; i < 9; i++)
            {
                string itemName = GetAttachedItem(i, "SacrificeSequence");
                int quality = GetAttachedQuality(i, "SacrificeSequence");
                if (!string.IsNullOrEmpty(itemName))
                {
                    var visual = UpdateVisual(i);
                    
                    // Reading .material gives this renderer its own material instance, so turning
                    // on emission affects only this copy.
                    MeshRenderer meshRenderer = visual.GetComponentInChildren<MeshRenderer>();
                    if (meshRenderer != null && meshRenderer.material != null)
                    {
                        meshRenderer.material.EnableKeyword("_EMISSION");
                    }

                    FishAnimData animData = new FishAnimData()
                    {
                        HookIndex = i,
                        Model = visual,
                        Renderer = meshRenderer,
                        // Use the quality-scaled size as the starting point for animation
                        StartScale = visual.transform.localScale, 
                        StartPos = visual.transform.localPosition,
                        Transform = visual.transform
                    };
                    animDataList.Add(animData);
                }
            }
            return animDataList;
        }
        // Coroutine orchestrating lightning visuals, shrink of fish, and final sacrifice/reward application.
        private IEnumerator HookAnimationSequence(Transform sphereTransform, Vector3 scale, List<FishAnimData> animDataList, float[] delayBetweenGeneral, float duration, int fishCount, Action onComplete)
        {
            // Position is read once; effects are spawned at this point even if the transform later
            // moves.
            Vector3 sphereTransformPosition = sphereTransform.position;
            string prefabLightningName = "fx_Lightning";
            string prefabChainLigntningHitName = "fx_chainlightning_hit";
            // The shared prefab's scale is changed only around each spawn and then restored, so
            // the clones get the 0.5 scale while the prefab keeps its original one.
            GameObject prefabLightning = ZNetScene.instance.GetPrefab(prefabLightningName);
            Vector3 prefabLightningScale = prefabLightning.transform.localScale;
            prefabLightning.transform.localScale = scale;
            
            // Spawn and destroy original lightning (critical path visual)
            SpawnAndDestroyFx(prefabLightning, sphereTransformPosition, Quaternion.identity, sphereTransform, duration);
            prefabLightning.transform.localScale = prefabLightningScale;
            
            // Short initial delay
            yield return new WaitForSeconds(0.10f);
            
            float elapsed = 0f;
            float cutoff = 0.25f * duration;
            Color glowColor = new Color(0.2f, 0.8f, 1f) * 5f; // Strong cold-blue emission


            // The loop stops at three quarters of the duration. With 0.75 seconds, cutoff is
            // 0.1875, so it ends once elapsed reaches 0.5625, at t = 0.75, where the quadratic
            // ease leaves each fish at 1 - 0.5625 = 0.4375 of its start scale, raised by 0.15.
            while (elapsed < (duration - cutoff))
            {
                elapsed += Time.deltaTime;
                float t = elapsed / duration;

                
                // Lerp the emission color specifically for transparent glow effect
                Color currentEmission = Color.Lerp(Color.black, glowColor, t);
                
                foreach (var animData in animDataList)
                {
                    if (animData.Model == null) continue;

                    // Fish Glow: Lerp emission and scale down
                    if (animData.Renderer != null && animData.Renderer.material != null)
                    {
                        animData.Renderer.material.SetColor("_EmissionColor", currentEmission);
                    }
                    
                    // Shrink and Rise Animation
                    animData.Transform.localScale = Vector3.Lerp(animData.StartScale, Vector3.zero, t * t); // Quadratic ease-in
                    animData.Transform.localPosition = animData.StartPos + new Vector3(0, t * 0.2f, 0); // Slight rise
                }

               
                // Yielding null advances the animation once per frame using that frame's
                // deltaTime.
                yield return null;
            }

            // Fish vanish now - prep for hit effects
            GameObject prefabChainLigntningHit = ZNetScene.instance.GetPrefab(prefabChainLigntningHitName);

            // Spawn Effects on fish positions
            foreach (var animData in animDataList)
            {
                // Effect positions come from the attach points, not from the shrunken copies.
                Transform origin = m_attachPoints[animData.HookIndex];
                
                // Hit FX
                SpawnAndDestroyFx(prefabChainLigntningHit, origin.position, Quaternion.identity, sphereTransform, -1f);
                
                // Lingering Lightning at fish position (Child of sphereTransform)
                prefabLightning.transform.localScale = scale;
                SpawnAndDestroyFx(prefabLightning, origin.position, Quaternion.identity, sphereTransform, 2.0f);
                prefabLightning.transform.localScale = prefabLightningScale;
            }

            
            // Clearing happens after this pause; on the owner each cleared hook's visual is
            // destroyed by the RPC handler.
            yield return new WaitForSeconds(0.5f); // Wait a bit before sacrifice
            
            // Perform actual sacrifice logic
            for (int i = 0; i < 9; i++)
            {
                // We already have the visual state, now just clear data
                Sacrifice(i);
            }
            
            // Vision length is the captured count times the configured hours per sacrifice; a
            // count of 4 with 2 hours each gives 8.
            int visionDuration = fishCount * ThoracleMod.getGrantedHoursPerSacrifice();
            // An already running vision is left unchanged and not extended.
            if (!controller.IsVisionActive())
                controller.StartVision(sphereTransform.gameObject, visionDuration);
            
            // Resets hookAnimation so a later held use can start a new sequence.
            onComplete?.Invoke();
        }
        // Ends the hook animation sequence flag allowing new interactions.
        private void HookAnimationEnded()
        {
            this.hookAnimation = false;
        }
        // Instantiates an Unity/Valheim FX prefab (inactive until configured) and
        // optionally schedules its destruction after the provided duration (none if <= 0).
        private void SpawnAndDestroyFx(GameObject prefab, Vector3 position, Quaternion rotation, Transform parent, float duration)
        {
            // Instantiating inactive lets the network components be stripped before the effect's
            // own Awake and OnEnable run.
            GameObject instance = InstantiateInactivated(prefab, parent);
            if (instance != null)
            {
                instance.transform.position = position;
                instance.transform.rotation = rotation;
                
                // Network Cleanup
                ZNetView view = instance.GetComponent<ZNetView>();
                if (view != null)
                {
                    if (view.GetZDO() != null) view.ResetZDO();
                    UnityEngine.Object.DestroyImmediate(view);
                }
                
                ZSyncTransform sync = instance.GetComponent<ZSyncTransform>();
                if (sync != null) UnityEngine.Object.DestroyImmediate(sync);

                // Reactivate
                instance.SetActive(true);

                // Zero or negative durations leave the effect to end on its own.
                if (duration > 0)
                {
                    StartCoroutine(DestroyDelayed(instance, duration));
                }
            }
        }

        // Waits for the specified delay then gracefully stops particle systems, disables
        // lights, stops audio sources and finally destroys the GameObject.
        private IEnumerator DestroyDelayed(GameObject obj, float delay)
        {
            yield return new WaitForSeconds(delay);
            if (obj != null)
            {
                // Stop emitting immediately
                var particleSystems = obj.GetComponentsInChildren<ParticleSystem>(true);
                foreach (var ps in particleSystems)
                {
                    // StopEmittingAndClear also removes particles already alive, so nothing
                    // remains visible once the object is destroyed.
                    ps.Stop(true, ParticleSystemStopBehavior.StopEmittingAndClear);
                }

                // Disable lights explicitly to prevent lingering artifacts
                var lights = obj.GetComponentsInChildren<Light>(true);
                foreach (var light in lights)
                {
                    light.enabled = false;
                }

                // Stop audio
                var audioSources = obj.GetComponentsInChildren<AudioSource>(true);
                foreach (var audio in audioSources)
                {
                    audio.Stop();
                }

                // Objects already destroyed by other means are skipped by the null check above.
                UnityEngine.Object.Destroy(obj);
            }
        }

        // Flags destruction when piece takes fatal damage so item drops are allowed.
        public void Damage(HitData hit)
        {
            // The gate is set before the hit is forwarded, so it is already true if WearNTear's
            // handling of this hit destroys the piece.
            if(this.TryGetComponent<WearNTear>(out var comp))
            {
                if(hit.GetTotalDamage() >= comp.m_health)
                {
                    m_isBeingDestroyed = true;
                }
                comp.Damage(hit);
            }
        }
        // Identifies this interactable as part of standard build-type destruction flows.
        public DestructibleType GetDestructibleType() { return DestructibleType.Default; }

        // Per-fish state used by the sacrifice animation.
        public class FishAnimData
        {
            /// <summary>
            /// Index into m_attachPoints, used for effect positions after the fish shrink.
            /// </summary>
            public int HookIndex;
            public GameObject Model;
            public MeshRenderer Renderer;
            /// <summary>
            /// Captured after UpdateVisual placed the copy, so it already includes species and
            /// quality scaling.
            /// </summary>
            public Vector3 StartScale;
            public Vector3 StartPos;
            /// <summary>
            /// Same transform as Model's, kept so the animation loop avoids repeated lookups.
            /// </summary>
            public Transform Transform;
        }
    }
}
