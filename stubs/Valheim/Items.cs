// Stand-in for Valheim's items, pieces and the components that prefabs carry: ObjectDB, ItemDrop,
// Piece, WearNTear (health, wear, destruction), the interaction interfaces, the ship's parts,
// and MagicaCloth2's cloth component on the Karve's sail.
using System;
using System.Collections.Generic;
using System.Linq;
using System.Runtime.CompilerServices;
using UnityEngine;

public interface Hoverable
{
    string GetHoverText();
    string GetHoverName();
}

public interface Interactable
{
    bool Interact(Humanoid user, bool hold, bool alt);
    bool UseItem(Humanoid user, ItemDrop.ItemData item);
}

public enum DestructibleType
{
    None = 0, Default = 1, Tree = 2, Character = 4
}

public interface IDestructible
{
    void Damage(HitData hit);
    DestructibleType GetDestructibleType();
}

public class HitData
{
    public struct DamageTypes
    {
        public float m_blunt, m_slash, m_pierce, m_chop;
    }

    public DamageTypes m_damage;

    public float GetTotalDamage()
    {
        return m_damage.m_blunt + m_damage.m_slash + m_damage.m_pierce + m_damage.m_chop;
    }
}

public class ObjectDB : MonoBehaviour
{
    public static ObjectDB instance;
    public List<GameObject> m_items = new List<GameObject>();

    void Awake()
    {
        instance = this;
    }

    public GameObject GetItemPrefab(string name)
    {
        return m_items.FirstOrDefault(i => i.name == name);
    }
}

public class ItemDrop : MonoBehaviour
{
    public class ItemData
    {
        public enum ItemType
        {
            None = 0, Material = 1, OneHandedWeapon = 3, Trophy = 13, Tool = 19, Fish = 21
        }

        public class SharedData
        {
            public string m_name = "";
            public ItemType m_itemType = ItemType.Material;
            public int m_maxStackSize = 1;
            public PieceTable m_buildPieces;
        }

        public SharedData m_shared = new SharedData();
        public int m_stack = 1;
        public int m_quality = 1;
        public int m_variant;
        public long m_crafterID;
        public string m_crafterName = "";
        public GameObject m_dropPrefab;

        public ItemData Clone()
        {
            return (ItemData)MemberwiseClone();
        }
    }

    public ItemData m_itemData = new ItemData();

    public void SetQuality(int quality)
    {
        m_itemData.m_quality = quality;
    }
}

public class Fish : MonoBehaviour
{
}

public class PieceTable : MonoBehaviour
{
    public List<GameObject> m_pieces = new List<GameObject>();
}

public class Recipe : UnityEngine.Object
{
    public ItemDrop m_item;
}

public class Piece : MonoBehaviour
{
    public enum PieceCategory
    {
        Misc = 0, Crafting = 1, BuildingWorkbench = 2, Furniture = 4
    }

    public class Requirement
    {
        public ItemDrop m_resItem;
        public int m_amount = 1;
        public bool m_recover = true;
    }

    public string m_name = "";
    public string m_description = "";
    public PieceCategory m_category;
    public Requirement[] m_resources = new Requirement[0];
}

public class WearNTear : MonoBehaviour, IDestructible
{
    static readonly List<WearNTear> s_allInstances = new List<WearNTear>();
    public float m_health = 100f;
    public Action m_onDestroyed;
    List<Renderer> m_renderers;
    float m_currentHealth;

    void Awake()
    {
        m_renderers = GetComponentsInChildren<Renderer>(true).ToList();
        m_currentHealth = m_health;
        s_allInstances.Add(this);
    }

    public static List<WearNTear> GetAllInstances()
    {
        s_allInstances.RemoveAll(w => w == null);
        return s_allInstances;
    }

    // The wear visual follows the health that is left: each renderer's material is read for its tint.
    [MethodImpl(MethodImplOptions.NoInlining)]
    public void UpdateWear(float time)
    {
        // Unlike the game, where a piece's look changes as its health drops, this stub ignores
        // time and only reads each active renderer's _Color, then discards it.
        foreach (Renderer renderer in m_renderers)
        {
            if (renderer.gameObject.activeInHierarchy)
            {
                renderer.sharedMaterial.GetColor("_Color");
            }
        }
    }

    public void Damage(HitData hit)
    {
        m_currentHealth -= hit.GetTotalDamage();
        if (m_currentHealth <= 0f)
        {
            m_onDestroyed?.Invoke();
            ZNetScene.instance.Destroy(gameObject);
        }
    }

    public DestructibleType GetDestructibleType()
    {
        return DestructibleType.Default;
    }
}

public class ItemStand : MonoBehaviour
{
}

public class OfferingBowl : MonoBehaviour
{
}

public class Ship : MonoBehaviour
{
    public enum Speed
    {
        Stop, Back, Slow, Half, Full
    }

    Speed m_speed;
}

// Components of the Karve that have no part in the vision.
public class Container : MonoBehaviour { }
public class Floating : MonoBehaviour { }
public class GuidePoint : MonoBehaviour { }
public class ShipControlls : MonoBehaviour { }
public class ShipEffects : MonoBehaviour { }
public class ZSyncAnimation : MonoBehaviour { }

namespace MagicaCloth2
{
    public enum ClothForceMode
    {
        None, VelocityAdd, VelocityChange
    }

    public class CheckSliderSerializeData
    {
        public bool use;
        public float value;
    }

    public class InertiaConstraintSerializeData
    {
        public float worldInertia = 1f;
        public float localInertia = 1f;
        public float centrifualAcceleration;
        public CheckSliderSerializeData movementSpeedLimit = new CheckSliderSerializeData();
        public CheckSliderSerializeData rotationSpeedLimit = new CheckSliderSerializeData();
    }

    public class ClothSerializeData
    {
        public float blendWeight = 1f;
        public InertiaConstraintSerializeData inertiaConstraint = new InertiaConstraintSerializeData();
    }

    // Simulates nothing: it builds its cloth mesh on Start (unless auto-build was disabled) and gathers forces.
    public class MagicaCloth : MonoBehaviour
    {
        public ClothSerializeData SerializeData = new ClothSerializeData();
        bool m_autoBuild = true;
        Mesh m_originalMesh, m_customMesh;
        Vector3 m_velocity;
        int m_parameterChanges;

        void Start()
        {
            if (m_autoBuild)
            {
                SkinnedMeshRenderer skin = GetComponentInChildren<SkinnedMeshRenderer>(true);
                if (skin != null && skin.sharedMesh != null)
                {
                    m_originalMesh = skin.sharedMesh;
                    m_customMesh = skin.sharedMesh.Copy();
                }
            }
        }

        public bool IsValid()
        {
            return m_originalMesh != null;
        }

        public void DisableAutoBuild()
        {
            m_autoBuild = false;
        }

        public void ResetCloth()
        {
            m_velocity = Vector3.zero;
        }

        public Mesh GetOriginalMesh()
        {
            return m_originalMesh;
        }

        public Mesh GetCustomMesh()
        {
            return m_customMesh;
        }

        public void AddForce(Vector3 forceDirection, float forceMagnitude, ClothForceMode mode)
        {
            // In MagicaCloth2 a force moves the simulated cloth. Here it only updates a velocity
            // that nothing else in the stub reads, and ResetCloth just sets that velocity back to
            // zero.
            m_velocity = mode == ClothForceMode.VelocityChange ? forceDirection * forceMagnitude : m_velocity + forceDirection * forceMagnitude;
        }

        public void SetParameterChange()
        {
            m_parameterChanges++;
        }
    }
}
