using UnityEngine;

/// <summary>
/// A seat of the tournament bracket: _itemAva is its avatar object (with a UITexture), renamed by
/// TournamentPage to the id of the player on that seat.
/// </summary>
public class InfoId : MonoBehaviour
{
    public GameObject _itemAva;
}
