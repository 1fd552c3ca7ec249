using UnityEngine;

namespace Thoracle
{
    // One of the altar's nine hooks: items used on it and interactions are handed to the altar.
    public class SacrificeHook : MonoBehaviour, Hoverable, Interactable
    {
        /// <summary>
        /// Must lie in 0–8, because the altar keeps nine slots per hook array.
        /// </summary>
        public int HookIndex;
        public ThoracleAltar ParentAltar;

        public string GetHoverText()
        {
            return Localization.instance.Localize(GetHoverName());
        }

        // The hung item's name, or the altar's name when the hook is empty.
        public string GetHoverName()
        {
            string itemName = ParentAltar.GetAttachedItem(HookIndex);
            // An empty hook shows the altar's own name.
            if (string.IsNullOrEmpty(itemName))
            {
                return ParentAltar.GetHoverName();
            }
            GameObject prefab = ObjectDB.instance.GetItemPrefab(itemName);
            // A name with no prefab in ObjectDB is shown as the raw prefab name.
            return prefab != null ? prefab.GetComponent<ItemDrop>().m_itemData.m_shared.m_name : itemName;
        }

        public bool Interact(Humanoid user, bool hold, bool alt)
        {
            // Held presses are refused, so only a single press withdraws the hung item.
            if (hold)
            {
                return false;
            }
            return ParentAltar.OnHookInteracted(user, HookIndex);
        }

        public bool UseItem(Humanoid user, ItemDrop.ItemData item)
        {
            return ParentAltar.OnHookUseItem(user, item, HookIndex);
        }
    }
}
