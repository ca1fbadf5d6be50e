using UnityEngine;

/// <summary>
/// The picture behind a game table (child "backTexture" of the BackgroundCamera). The game managers
/// pick it by index: 0 for the card games, 1 for the board games.
/// </summary>
public class BackTextureGUI : MonoBehaviour
{
    public Texture2D[] _textures;

    UITexture _uiTexture;

    /// <summary>
    /// Shows _textures[index]; an index with no texture keeps the current picture.
    /// </summary>
    public void SetTexture(int index)
    {
        if (index < 0 || index >= _textures.Length)
        {
            Debug.Log("BackTextureGUI: no texture " + index);
            return;
        }
        if (_uiTexture == null)
            _uiTexture = GetComponent<UITexture>();
        _uiTexture.mainTexture = _textures[index];
    }
}
