using UnityEngine;
using System.Collections.Generic;

/// <summary>
/// Tray beside the checkers board for the captured pieces of one colour (prefabShotDownList in 3D,
/// prefabShotDown2DList in 2D). Pawns take the pawn places in order; kings, and pawns once those
/// are full, take the figure places, stacking on the last one (or on the tray itself when it has
/// none). A piece in the tray has its colliders off, so the board's raycasts and clicks miss it.
/// Given the "core" of a 3D piece (what the raycasts meet), the whole piece moves.
/// </summary>
public class shotDownList : MonoBehaviour
{
    /// <summary>Colour of the pieces this tray holds (set by CheckersManager).</summary>
    public GlobalData.FIGURE_COLOR _color;
    public List<Transform> _pawnPlaces;
    public List<Transform> _figurePlaces;

    int _numPawns;
    int _numFigures;

    /// <summary>
    /// False when the piece is not a pawn (a king is FIGURE.No) or the pawn places are full.
    /// </summary>
    public bool AddPawn(GameObject go)
    {
        Shape shape = go.GetComponent<Shape>();
        if (shape == null || shape._figure != GlobalData.FIGURE.Pawn || _numPawns >= _pawnPlaces.Count)
            return false;
        Put(go, _pawnPlaces[_numPawns]);
        _numPawns++;
        return true;
    }

    public void AddFigure(GameObject go)
    {
        Transform place = transform;
        if (_figurePlaces.Count > 0)
            place = _figurePlaces[Mathf.Min(_numFigures, _figurePlaces.Count - 1)];
        Put(go, place);
        _numFigures++;
    }

    void Put(GameObject go, Transform place)
    {
        Transform piece = go.transform;
        if (piece.parent != null && piece.parent.GetComponent<Shape>() != null)
            piece = piece.parent;
        foreach (BoxCollider col in piece.GetComponentsInChildren<BoxCollider>())
            col.enabled = false;
        piece.parent = transform;
        piece.position = place.position;
    }
}
