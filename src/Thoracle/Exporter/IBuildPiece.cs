/*
 * Declares how a piece creates its GameObject under a given parent transform.
 */
using UnityEngine;

namespace Thoracle {
    public interface IBuildPiece {
        GameObject GetPieceObject(Transform parent);
    }
}
