using UnityEngine;

/// <summary>
/// An entry of MainManager's gift picture cache, found by gift id or by gift name.
/// </summary>
public class GiftData
{
    public int id;
    public string nameGift;
    public Texture2D texture;
}
