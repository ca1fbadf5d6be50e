/*
 * A tab button that picks a game category: clicking it deselects the previously selected button,
 * marks itself selected through a shared static reference, fades its highlight and icons, and
 * reports its type to the main screen.
 */
using UnityEngine;

public class GameRow_TypeButton : MonoBehaviour {

	public enum GameType{
		Card,
		Table
	}

	/// <summary>
	/// Shared by all instances, so only one button is tracked as selected at a time.
	/// </summary>
	public static GameRow_TypeButton selectedButton;

	public GameType type;

	public UILabel lbl_name;
	public UILabel lbl_gamesCount;

	public UISprite sprite_highlight;
	public UISprite sprite_ico_normal;
	public UISprite sprite_ico_selected;

	public void OnClick(){
		// Clicking the already selected button does nothing and doesn't notify the main screen
		// again.
		if (selectedButton == this) {
			return;
		}

		if (selectedButton != null) {
			selectedButton.Deselect ();
		}

		Select ();

		UIScreenMain.runtime.GameTypeButtonClicked (type);
	}

	public void Select(bool immediate = false){
		selectedButton = this;

		// Tweened fades run for half a second, while immediate mode sets the alphas directly.
		if (!immediate) {
			TweenAlpha.Begin (sprite_highlight.gameObject, 0.5f, 1);
			TweenAlpha.Begin (sprite_ico_normal.gameObject, 0.5f, 0);
			TweenAlpha.Begin (sprite_ico_selected.gameObject, 0.5f, 1);
		} else {
			sprite_highlight.alpha = 1;
			sprite_ico_normal.alpha = 0;
			sprite_ico_selected.alpha = 1;
		}
	}

	/// <summary>
	/// Leaves selectedButton unchanged; OnClick relies on the following Select to overwrite it.
	/// </summary>
	public void Deselect(bool immediate = false){
		if (!immediate) {
			TweenAlpha.Begin (sprite_highlight.gameObject, 0.5f, 0);
			TweenAlpha.Begin (sprite_ico_normal.gameObject, 0.5f, 1);
			TweenAlpha.Begin (sprite_ico_selected.gameObject, 0.5f, 0);
		} else {
			sprite_highlight.alpha = 0;
			sprite_ico_normal.alpha = 1;
			sprite_ico_selected.alpha = 0;
		}
	}

	public void UpdateInfo(int gamesCount){
		// A count of 5 shows as "5 игр".
		lbl_gamesCount.text = gamesCount + " игр";
	}
}
