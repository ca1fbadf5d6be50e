/*
 * Passes mouse releases on this object to the backgammon manager, except on mobile.
 */
using UnityEngine;

public class QuadInput : MonoBehaviour {

    void OnMouseUp(){
        if (!GlobalData.IsMobile)
        {
            BackgammonManager.Instance.OnClicking();
        }
    }


}
