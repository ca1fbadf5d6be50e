/*
 * Holds the price label and icon of one gift row in the confirmation panel.
 */
using UnityEngine;

public class Shop_GiftsConfirm_Gift : MonoBehaviour {
	
	public UILabel lbl_price;
	public UISprite icon;

}
