/*
 * A pickable user entry; clicking it makes it the gift confirmation panel's receiver.
 */
using UnityEngine;

public class Shop_UserSelectGridItem : MonoBehaviour {

	public UILabel lbl_name;
	public UITexture avatar;
	
	void OnClick () {
		UIScreenShop.runtime.giftsConfirm.AddReciever(this);
	}
}
