/*
 * Selectable energy pack tile: price and amount setters write straight into their labels, a click
 * goes to the shop screen's SelectEnergyItem or DeselectEnergyItem depending on isSelected, and
 * Select or Deselect tween the check mark scale and highlight alpha in or out.
 */
using UnityEngine;

public class Shop_EnergyGridItem : MonoBehaviour {

	public UILabel lbl_amount;
	public UILabel lbl_price;
	public UISprite icoCurrency;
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
		if (!isSelected) UIScreenShop.runtime.SelectEnergyItem(this);
		else UIScreenShop.runtime.DeselectEnergyItem(this);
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
		
		// isSelected changes only here and in Deselect, and OnClick reads it to choose which shop
		// call to make.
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
