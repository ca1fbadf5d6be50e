using UnityEngine;

/// <summary>
/// An entry of MainManager's avatar cache: the user, the avatar path on the server and the loaded
/// texture. AddNewAvaData hands it out before the download, which then fills textureAva.
/// </summary>
public class AvaData
{
    public int id;
    public string login;
    public string pathToAva;
    public Texture2D textureAva;
}
