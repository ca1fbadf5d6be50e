/*
 * Selectable pro account tile: price and amount setters write straight into their labels, a click
 * goes to SelectProAccItem or DeselectProAccItem on the shop screen depending on isSelected, and
 * Select or Deselect tween the check and highlight.
 */
using UnityEngine;

public class Shop_ProAccGridItem : MonoBehaviour {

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
		if (!isSelected) UIScreenShop.runtime.SelectProAccItem(this);
		else UIScreenShop.runtime.DeselectProAccItem(this);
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

	/// <summary>
	/// Mirror of Select: the check shrinks from full scale to zero and the highlight fades from 1
	/// to 0 before the flag is cleared.
	/// </summary>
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
