/*
 * Holds the name label and avatar texture of one chosen gift receiver.
 */
using UnityEngine;

public class Shop_RecieverGridItem : MonoBehaviour {

	public UILabel lbl_name;
	public UITexture avatar;
	
}
