/*
 * ExtractObjects must run first: it builds the altar prefab under the container described below
 * and gives it a Piece (Misc category, name and description from Thoracle) and a WearNTear. Later
 * calls keep that first prefab. The two TryRegister methods hand this same prefab to ZNetScene and
 * to the Hammer's piece table. Each returns without effect while the prefab, its singleton or the
 * Hammer is missing, so callers can repeat them, and the Hammer's table gets the altar at most
 * once.
 */
using UnityEngine;

namespace Thoracle {

// Builds the altar piece once and registers it with the game, so the player can build it with the Hammer.
public static class PieceMaker {
  private static GameObject piecePrefab;

  public static void ExtractObjects(ZoneSystem zoneSystem, string caller) {
    if (piecePrefab != null) {
      return;
    }
    // Inactive and kept across scenes: nothing in the prefab wakes.
    GameObject container = new GameObject(ThoracleMod.MOD_NAME + "_Prefabs");
    container.SetActive(false);
    Object.DontDestroyOnLoad(container);

    piecePrefab = Thoracle.CreateThoracle().GetPieceObject(container.transform);
    Piece piece = piecePrefab.AddComponent<Piece>();
    piece.m_name = Thoracle.pieceName;
    piece.m_description = Thoracle.pieceDescription;
    piece.m_category = Piece.PieceCategory.Misc;
    piecePrefab.AddComponent<WearNTear>();
    Debug.Log($"[Thoracle] {caller}: created piece {piecePrefab.name}");
  }

  public static void TryRegisterToZNetScene(string caller) {
    if (piecePrefab == null || ZNetScene.instance == null) {
      return;
    }
    PrefabCreator.AddToZNetScene(piecePrefab);
  }

  public static void TryRegisterToObjectDB(string caller) {
    if (piecePrefab == null || ObjectDB.instance == null) {
      return;
    }
    GameObject hammer = ObjectDB.instance.GetItemPrefab("Hammer");
    if (hammer == null) {
      return;
    }
    PieceTable pieceTable = hammer.GetComponent<ItemDrop>().m_itemData.m_shared.m_buildPieces;
    if (pieceTable != null && !pieceTable.m_pieces.Contains(piecePrefab)) {
      pieceTable.m_pieces.Add(piecePrefab);
      Debug.Log($"[Thoracle] {caller}: registered {piecePrefab.name} to the Hammer");
    }
  }
}

}
