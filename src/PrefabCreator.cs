using HarmonyLib;
using System.Collections.Generic;
using System.Reflection;
using UnityEngine;

namespace Thoracle {
  /// <summary>
  /// Builds the piece prefab by taking the workbench's components with its renderers hidden and
  /// adding a script-free copy of the offering bowl from the Eikthyrnir location as visuals.
  /// </summary>
  public static class PrefabCreator {
    private static readonly object _lock = new object();
    private static string prefabName = "piece_thoracle";
    private static string locationName = "Eikthyrnir";
    public static Dictionary<string, GameObject> extractedObjects = new Dictionary<string, GameObject>();
    public static string GetPrefabName() {
      return ThoracleMod.MOD_NAME + prefabName;
    }

    public static void ExtractObjects(ZoneSystem zoneSystem) {
      string name = GetPrefabName();

      // If the prefab is already registered, nothing is rebuilt or re-registered.
      if (ZNetScene.instance?.GetPrefab(name) != null) {
        return;
      }

      var location = zoneSystem.m_locations.Find(l => l.m_prefabName == locationName);
      // The cache check prevents a second clone, but registration at the end still runs.
      if (location != null && !extractedObjects.ContainsKey(name)) {
        location.m_prefab.LoadAsync();
        // Waiting synchronously ensures Asset is loaded before GetComponentInChildren reads it.
        location.m_prefab.WaitForLoadToComplete();
        OfferingBowl offeringBowl = location.m_prefab.Asset.GetComponentInChildren<OfferingBowl>();
        if (offeringBowl != null) {
          Material cloneMaterial = null;
          Renderer sharedRenderer = offeringBowl.gameObject.GetComponentInChildren<Renderer>();
          if (sharedRenderer != null) {
            // The bowl's shared material is copied so it is never changed through the clone.
            cloneMaterial = new Material(sharedRenderer.sharedMaterial);
          }

          CreateThoracleFromBase(offeringBowl.gameObject, name, cloneMaterial);
        }
      }

      RegisterInZNetScene();
    }

    private static void CreateThoracleFromBase(GameObject visualSource, string name, Material material) {
      // 1. WIR ERSTELLEN DIE "SEELE" AUS DER KISTE
      GameObject workbenchPrefab = ZNetScene.instance.GetPrefab("piece_table");
      if (workbenchPrefab == null) {
        return;
      }

      // Wir machen einen temporären Klon der Kiste als Basis für das Skript-Ziel
      GameObject container = new GameObject(name + "_Prefab");
      // The container is inactive before Instantiate, so the clone stays inactive in the hierarchy
      // and its Awake does not run. It serves only as a template.
      container.SetActive(false);
      Object.DontDestroyOnLoad(container);
      GameObject logicInstance = Object.Instantiate(workbenchPrefab, container.transform);
      logicInstance.name = name; // "prefabName" in Valheim ist oft der Name
      Object.DontDestroyOnLoad(logicInstance);

      // Die Kiste selbst soll unsichtbar sein, aber ihre Buttons behalten!
      foreach (var renderer in logicInstance.GetComponentsInChildren<Renderer>(true)) {
        // This runs before the visuals are added, so only the workbench's own renderers are
        // hidden.
        renderer.enabled = false;
      }

      // 3. HIER WERDEN UNSERE VISUELLSTEN TEILE HINZUGEFÜGT
      // Wir klonen UNSERE ausgewählte "Vorlage" direkt in den Container
      GameObject visualsClone = Object.Instantiate(visualSource, logicInstance.transform);
      visualsClone.name = "Visuals"; // Wichtig: Gleicher Name wie das Original-Child

      // Zentriere das Mesh innerhalb des Containers
      visualsClone.transform.localPosition = Vector3.zero;
      visualsClone.transform.localRotation = Quaternion.identity;

      // Reinige den Klon (entferne alle Scripts aus UNSEREM Visual-Teil)
      foreach (var script in visualsClone.GetComponentsInChildren<MonoBehaviour>(true)) {
        // DestroyImmediate is used because Destroy is deferred to the end of the frame, and the
        // bowl's scripts must be gone before the prefab is used.
        Object.DestroyImmediate(script);
      }

      if (material != null) {
        // Alle Renderer im Visuals-Klon finden
        Renderer[] renderers = visualsClone.GetComponentsInChildren<Renderer>(true);
        foreach (Renderer rend in renderers) {
          {
            // Neuen Material-Instanz vom Renderer holen (in Unity 6 ggf. rend.materials verwenden, um Material-Zählfehler zu vermeiden)
            rend.material = material;

            // WICHTIG: Renderer MÜSSEN im Container-Kind aktiviert bleiben, 
            // sonst ignoriert der Baumodus sie beim Finden des Layers!
            rend.enabled = true;
          }
        }
      }

      // 4. DIE ORIGINAL-KOMPONENTEN ÜBERFÜHREN
      // Wir holen die Piece-Komponente vom Container
      Piece pieceComponent = logicInstance.GetComponent<Piece>();
      if (pieceComponent != null) {
        // Name für den Bau-Menü-Auswahl
        pieceComponent.m_name = "$piece_thoracle"; // Tipp: Lokalisierung verwenden!
        pieceComponent.m_description = "Orakel-Schrein zur Wettervorhersage.";
        pieceComponent.m_category = Piece.PieceCategory.Misc;
      }
      // Stored under the same name that ExtractObjects checks in its cache test.
      extractedObjects[name] = logicInstance;
    }

    /// <summary>
    /// Registers under the stable hash of the object's name, and only when that hash is still free.
    /// Objects with a ZNetView go to m_prefabs, all others to m_nonNetViewPrefabs.
    /// </summary>
    public static void AddToZNetScene(GameObject gameObject) {
      ZNetScene netScene = ZNetScene.instance;
      string name = gameObject.name;

      if (netScene) {
        // Stabilen Hash des Namens als Schlüssel nutzen
        var refl_m_namedPrefabs = typeof(ZNetScene).GetField("m_namedPrefabs", BindingFlags.Instance | BindingFlags.NonPublic);
        if (refl_m_namedPrefabs != null) {
          Dictionary<int, GameObject> namedPrefabs = (Dictionary<int, GameObject>)refl_m_namedPrefabs.GetValue(ZNetScene.instance);
          int sharedHash = name.GetStableHashCode();

          if (!namedPrefabs.ContainsKey(sharedHash)) {
            if (gameObject.GetComponent<ZNetView>() != null) {
              netScene.m_prefabs.Add(gameObject);
            }
            else {
              netScene.m_nonNetViewPrefabs.Add(gameObject);
            }
            namedPrefabs.Add(sharedHash, gameObject);
          }
        }
      }
    }

    private static void RegisterInZNetScene() {
      if (ZNetScene.instance == null) {
        return;
      }

      foreach (var go in extractedObjects.Values) {
        // Registriere unter dem internen Namen
        var field = typeof(ZNetScene).GetField("m_namedPrefabs", BindingFlags.NonPublic | BindingFlags.Instance);
        if (field != null) {
          var dict = (Dictionary<int, GameObject>)field.GetValue(ZNetScene.instance);
          // The indexer overwrites any object already under this hash, unlike AddToZNetScene. The
          // Contains check keeps m_prefabs free of duplicates.
          dict[go.name.GetStableHashCode()] = go;
        }

        if (!ZNetScene.instance.m_prefabs.Contains(go)) {
          ZNetScene.instance.m_prefabs.Add(go);
        }
      }
    }

    /// <summary>
    /// Unknown item names and prefabs without an ItemDrop are skipped without error, so the list
    /// may end up shorter than requested.
    /// </summary>
    private static void AddRequirement(ObjectDB db, List<Piece.Requirement> list, string itemName, int amount) {
      var itemPrefab = db.GetItemPrefab(itemName);
      if (itemPrefab != null) {
        ItemDrop itemDrop = itemPrefab.GetComponent<ItemDrop>();
        if (itemDrop != null) {
          list.Add(new Piece.Requirement {
            m_resItem = itemDrop,
            m_amount = amount,
            m_recover = true
          });
        }
      }
    }
  }
}
