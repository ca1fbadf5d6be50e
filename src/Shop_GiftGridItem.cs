/*
 * Selectable gift tile: the integer price setter writes its text into the label, a click goes to
 * SelectGiftItem or DeselectGiftItem on the shop screen depending on isSelected, and Select or
 * Deselect animate the check and highlight.
 */
using UnityEngine;

public class Shop_GiftGridItem : MonoBehaviour {

	public UILabel lbl_price;
	public TweenScale tween_check;
	public TweenAlpha tween_highlight;
	public UISprite icon;

	private int _price;
	public int price {
		get { return _price; }
		set {
			_price = value;
			// The price stays an int so the confirmation panel can add up the selected gifts'
			// prices.
			lbl_price.text = _price.ToString();
		}
	}
	
	public bool isSelected = false;
	
	public void OnClick () {
		if (!isSelected) UIScreenShop.runtime.SelectGiftItem(this);
		else UIScreenShop.runtime.DeselectGiftItem(this);
	}
	
	public void Select () {
		tween_check.from = Vector3.zero;
		tween_check.to = Vector3.one;
		tween_highlight.from = 0;
		tween_highlight.to = 1;
		
		tween_check.ResetToBeginning();
		tween_highlight.ResetToBeginning();
		tween_check.PlayForward();
		tween_highlight.PlayForward();
		
		isSelected = true;
	}
	
	public void Deselect () {
		tween_check.from = Vector3.one;
		tween_check.to = Vector3.zero;
		tween_highlight.from = 1;
		tween_highlight.to = 0;
		
		tween_check.ResetToBeginning();
		tween_highlight.ResetToBeginning();
		tween_check.PlayForward();
		tween_highlight.PlayForward();
		
		isSelected = false;
	}
}
