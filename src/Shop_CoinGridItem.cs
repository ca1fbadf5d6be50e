/*
 * Selectable coin pack tile: price and amount setters write straight into their labels, a click
 * goes to the shop screen's SelectCoinItem or DeselectCoinItem depending on isSelected, and Select
 * or Deselect tween the check mark and highlight in or out.
 */
using UnityEngine;

public class Shop_CoinGridItem : MonoBehaviour {

	public UILabel lbl_amount;
	public UILabel lbl_price;
	public TweenScale tween_check;
	public TweenAlpha tween_highlight;

	private string _price;
	public string price {
		get { return _price; }
		set {
			_price = value;
			lbl_price.text = _price;
		}
	}
	
	private string _amount;
	public string amount {
		get { return _amount; }
		set {
			_amount = value;
			lbl_amount.text = _amount;
		}
	}

	public bool isSelected = false;

	public void OnClick () {
		if (!isSelected) UIScreenShop.runtime.SelectCoinItem(this);
		else UIScreenShop.runtime.DeselectCoinItem(this);
	}

	public void Select () {
		tween_check.from = Vector3.zero;
		tween_check.to = Vector3.one;
		tween_highlight.from = 0;
		tween_highlight.to = 1;
		
		// Restarting after swapping from and to makes each run begin at the new start value, even
		// if the last tween was cut off midway.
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
