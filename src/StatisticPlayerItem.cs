/*
 * Opens a player's profile, taking the player id from this object's name; the own profile opens
 * when it matches the local id, and names that are not integers are ignored.
 */
using UnityEngine;

public class StatisticPlayerItem : MonoBehaviour
{
    public void OnClick()
    {
        int id;
        if (int.TryParse(gameObject.name, out id))
        {
            if (id == UIScreenManager.runtime._mManager._myId)
            {
                UIScreenProfile.runtime.ShowMyProfile();
            }
            else
            {
                UIScreenProfile.runtime.ShowPlayerProfile(id);
            }
        }
    }
}
