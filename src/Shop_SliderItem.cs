/*
 * Shop slider page that, besides the base slide, crossfades its main content: it shows when a
 * slide targets alpha 1 and fades out otherwise, and ResetColor hides or shows it at once.
 */
using UnityEngine;

public class Shop_SliderItem : VerticalSliderItem {

	public enum Type { 
		Coins,
		Energy,
		ProAcc,
		Gifts
	}
	
	public Type type;

	public TweenAlpha tweenAlpha_mainContent;

	// Кросфейд для этих частей интерфейса, чтобы незаметно переключаться между другими и избежать посинения обводки
	public override void Slide (Vector3 fromPos, Vector3 toPos, Color fromColor, Color toColor, float fromAlpha, float toAlpha, bool immediate) {
		base.Slide(fromPos, toPos, fromColor, toColor, fromAlpha, toAlpha, immediate);

		bool a = !Mathf.Approximately(toAlpha, 1.0f);
		ToggleContent(a, immediate);		
	}

	//Сброс Цвета по умолчанию
	public override void ResetColor (bool hide) {
		base.ResetColor (hide);
		ToggleContent(hide, true);
	}

	public void ToggleContent (bool hide, bool immediate = false) {
		float from, to;
		if (hide) {
			// Hiding starts from the current alpha, capped at 1, so 0.6 fades to 0; showing always
			// starts over from 0.
			from = Mathf.Min(1, tweenAlpha_mainContent.value);
			to = 0;
		} else {
			from = 0; 
			to = 1;
		}
		
		tweenAlpha_mainContent.from = from;
		tweenAlpha_mainContent.to = to;
		
		if (immediate) tweenAlpha_mainContent.Sample(1, true);
		else {
			tweenAlpha_mainContent.ResetToBeginning();
			tweenAlpha_mainContent.PlayForward();
		}
	}
}
