// Stand-in for Valheim's player side: Character, Humanoid, Player (known texts, recipes, tutorials),
// Inventory, the message HUD, the tutorial list, the console (Terminal) and Localization.
using System;
using System.Collections.Generic;
using System.Linq;
using System.Runtime.CompilerServices;
using System.Text.RegularExpressions;
using UnityEngine;

public class Character : MonoBehaviour
{
    public Transform m_eye;

    public virtual void Message(MessageHud.MessageType type, string msg, int amount = 0, Sprite icon = null)
    {
    }
}

public class Humanoid : Character
{
    protected Inventory m_inventory = new Inventory("Inventory", null, 8, 4);

    public Inventory GetInventory()
    {
        return m_inventory;
    }
}

public class Player : Humanoid
{
    public static Player m_localPlayer;
    Dictionary<string, string> m_knownTexts = new Dictionary<string, string>();
    HashSet<string> m_knownRecipes = new HashSet<string>();
    HashSet<string> m_shownTutorials = new HashSet<string>();

    public override void Message(MessageHud.MessageType type, string msg, int amount = 0, Sprite icon = null)
    {
        MessageHud.instance.ShowMessage(type, msg, amount, icon);
    }

    [MethodImpl(MethodImplOptions.NoInlining)]
    public void AddKnownPiece(Piece piece)
    {
        if (m_knownRecipes.Add(piece.m_name))
        {
            Message(MessageHud.MessageType.TopLeft, "$msg_newpiece: " + piece.m_name);
        }
    }

    [MethodImpl(MethodImplOptions.NoInlining)]
    public void AddKnownRecipe(Recipe recipe)
    {
        if (m_knownRecipes.Add(recipe.m_item.m_itemData.m_shared.m_name))
        {
            Message(MessageHud.MessageType.TopLeft, "$msg_newrecipe: " + recipe.m_item.m_itemData.m_shared.m_name);
        }
    }

    public void AddKnownText(string label, string text)
    {
        m_knownTexts[label] = text;
    }

    // Records the tutorial as shown and lets the raven tell its text, once unless forced.
    public void ShowTutorial(string name, bool force = false)
    {
        if (m_shownTutorials.Contains(name) && !force)
        {
            return;
        }
        Tutorial.TutorialText text = Tutorial.instance.m_texts.FirstOrDefault(t => t.m_name == name);
        if (text == null)
        {
            return;
        }
        // No raven appears in this stub. The text is only stored as known and written to the Unity
        // log, and m_isMunin is never read.
        m_shownTutorials.Add(name);
        AddKnownText(text.m_label, text.m_text);
        Debug.Log("[Tutorial] " + Localization.instance.Localize(text.m_topic) + ": " + Localization.instance.Localize(text.m_text));
    }
}

public class Inventory
{
    readonly List<ItemDrop.ItemData> m_inventory = new List<ItemDrop.ItemData>();
    readonly int m_width, m_height;

    public Inventory(string name, Sprite bkg, int w, int h)
    {
        // This stub drops name and bkg and keeps no grid positions, which the game's Inventory
        // stores. The width and height only cap the item count: 8 by 4 gives 32 slots.
        m_width = w;
        m_height = h;
    }

    public List<ItemDrop.ItemData> GetAllItems()
    {
        return m_inventory;
    }

    public bool HaveEmptySlot()
    {
        return m_inventory.Count < m_width * m_height;
    }

    // Fills a stack of the same item and quality first, then takes an empty slot; null when it does not fit.
    public ItemDrop.ItemData AddItem(string name, int stack, int quality, int variant, long crafterID, string crafterName)
    {
        GameObject prefab = ObjectDB.instance.GetItemPrefab(name);
        if (prefab == null)
        {
            return null;
        }
        ItemDrop.ItemData template = prefab.GetComponent<ItemDrop>().m_itemData;
        ItemDrop.ItemData item = m_inventory.FirstOrDefault(i => i.m_dropPrefab == prefab && i.m_quality == quality && i.m_stack + stack <= i.m_shared.m_maxStackSize);
        if (item != null)
        {
            item.m_stack += stack;
            return item;
        }
        if (!HaveEmptySlot() || stack > template.m_shared.m_maxStackSize)
        {
            return null;
        }
        item = template.Clone();
        item.m_stack = stack;
        item.m_quality = quality;
        item.m_variant = variant;
        item.m_crafterID = crafterID;
        item.m_crafterName = crafterName;
        item.m_dropPrefab = prefab;
        m_inventory.Add(item);
        return item;
    }

    public bool RemoveOneItem(ItemDrop.ItemData item)
    {
        if (!m_inventory.Contains(item))
        {
            return false;
        }
        if (--item.m_stack <= 0)
        {
            m_inventory.Remove(item);
        }
        return true;
    }
}

public class MessageHud : MonoBehaviour
{
    public enum MessageType
    {
        TopLeft = 1, Center = 2
    }

    public static MessageHud instance;

    void Awake()
    {
        instance = this;
    }

    public void ShowMessage(MessageType type, string text, int amount = 0, Sprite icon = null)
    {
        // The game draws the message on its HUD. This stub only writes it to the Unity log,
        // localized and with line breaks shown as " | ", and it ignores amount and icon.
        Debug.Log("[MessageHud " + type + "] " + Localization.instance.Localize(text).Replace("\n", " | "));
    }
}

public class Tutorial : MonoBehaviour
{
    [Serializable]
    public class TutorialText
    {
        public string m_name = "";
        public string m_topic = "";
        public string m_label = "";
        public bool m_isMunin;
        public string m_text = "";
    }

    public static Tutorial instance;
    public List<TutorialText> m_texts = new List<TutorialText>();

    [MethodImpl(MethodImplOptions.NoInlining)]
    void Awake()
    {
        instance = this;
    }
}

// The console: the stand-in game has no commands of its own, so each one it is given is unknown.
public class Terminal : MonoBehaviour
{
    [MethodImpl(MethodImplOptions.NoInlining)]
    public void TryRunCommand(string text, bool silentFail = false, bool skipAllowedCheck = false)
    {
        // Nothing runs here, and skipAllowedCheck is ignored. The game would look the command up
        // among its registered console commands.
        Debug.Log("[Terminal] > " + text);
        if (!silentFail)
        {
            Debug.Log("[Terminal] Unknown command: " + text.Split(' ')[0]);
        }
    }
}

public class LRUCache<T>
{
    readonly int m_capacity;
    readonly Dictionary<string, (LinkedListNode<string>, T)> m_cache = new Dictionary<string, (LinkedListNode<string>, T)>();
    readonly LinkedList<string> m_order = new LinkedList<string>();

    public LRUCache(int capacity)
    {
        m_capacity = capacity;
    }

    public bool TryGetValue(string key, out T value)
    {
        if (m_cache.TryGetValue(key, out (LinkedListNode<string> node, T value) entry))
        {
            m_order.Remove(entry.node);
            m_order.AddFirst(entry.node);
            value = entry.value;
            return true;
        }
        value = default(T);
        return false;
    }

    public void Put(string key, T value)
    {
        if (m_cache.TryGetValue(key, out (LinkedListNode<string> node, T value) entry))
        {
            m_order.Remove(entry.node);
        }
        else if (m_cache.Count >= m_capacity)
        {
            m_cache.Remove(m_order.Last.Value);
            m_order.RemoveLast();
        }
        m_cache[key] = (m_order.AddFirst(key), value);
    }

    public void Clear()
    {
        m_cache.Clear();
        m_order.Clear();
    }
}

public class Localization
{
    static Localization s_instance;
    LRUCache<string> m_cache = new LRUCache<string>(500);
    Dictionary<UnityEngine.UI.Text, string> textStrings = new Dictionary<UnityEngine.UI.Text, string>();
    readonly Dictionary<string, string> m_translations = new Dictionary<string, string>();

    public static Localization instance
    {
        get { return s_instance ?? (s_instance = new Localization()); }
    }

    // Loads the game's own words of that language (the stand-in game has English only).
    [MethodImpl(MethodImplOptions.NoInlining)]
    public bool SetupLanguage(string language)
    {
        m_translations.Clear();
        m_cache.Clear();
        foreach (KeyValuePair<string, string> word in GameContent.Words)
        {
            AddWord(word.Key, word.Value);
        }
        return language == "English";
    }

    void AddWord(string key, string value)
    {
        m_translations[key] = value;
        m_cache.Clear();
    }

    // Replaces each $word with its translation; a word without one shows as [word].
    public string Localize(string text)
    {
        if (m_cache.TryGetValue(text, out string result))
        {
            return result;
        }
        result = Regex.Replace(text, @"\$([\w]+)", m => m_translations.TryGetValue(m.Groups[1].Value, out string word) ? word : "[" + m.Groups[1].Value + "]");
        m_cache.Put(text, result);
        return result;
    }
}

namespace Valheim.SettingsGui
{
    public class GraphicsSettings : MonoBehaviour
    {
    }
}
