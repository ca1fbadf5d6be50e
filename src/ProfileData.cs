/*
 * Plain serializable record of one profile: id, login, avatar path and texture, a pro flag and
 * several counters.
 */
using UnityEngine;

[System.Serializable]
public class ProfileData
{
    public int id;
	public string login;
    public string pathToAva;
    public Texture2D textureAva;
    public bool bPro;
	public int numDolphins;
	public int numEnergy;
	public int numRate;
    public int numLikes;
    public int numFriends;
}
