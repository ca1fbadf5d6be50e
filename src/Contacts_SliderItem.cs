/*
 * Extends the vertical slider item so that a slide also fades an optional count tween to the same
 * alpha, and fades the main content fully in or out. Slide and ResetColor both end in
 * ToggleContent. ToggleContent retargets the main-content tween and then either jumps straight to
 * its end or replays it from the start.
 */
using UnityEngine;

public class Contacts_SliderItem : VerticalSliderItem
{
    public Type type;

    public enum Type
    {
        Friends,
        Requests
    }

    public TweenAlpha tweenAlpha_mainContent;
    public TweenAlpha tweenAlpha_count;

	public override void Slide(
		Vector3 fromPos,
		Vector3 toPos,
		Color fromColor,
		Color toColor,
		float fromAlpha,
		float toAlpha,
		bool  immediate = false )
	{
		base.Slide(fromPos, toPos, fromColor, toColor, fromAlpha, toAlpha, immediate);

        // The count tween is optional. When present it gets the slide's from/to alpha, and
        // immediate mode samples it at its end instead of playing it.
        if (tweenAlpha_count != null)
        {
            tweenAlpha_count.from = fromAlpha;
            tweenAlpha_count.to = toAlpha;
            
            if (immediate)
            {
                tweenAlpha_count.Sample(1f, true);
            }
            else
            {
                tweenAlpha_count.ResetToBeginning();
                tweenAlpha_count.PlayForward();
            }
        }

        // Any target alpha other than 1 hides the content, so a slide to 0.5 hides it fully.
        bool hide = (!Mathf.Approximately(toAlpha, 1f));
        ToggleContent(hide, immediate);
	}

    public override void ResetColor(bool hide)
    {
        base.ResetColor(hide);
        ToggleContent(hide, true);
    }

    public void ToggleContent(bool hide, bool immediate = false)
    {
        float fromA, toA;
        if (hide)
        {
            // Starting from the current value, capped at 1, lets a hide that begins mid-fade
            // continue without a jump.
            fromA = Mathf.Min(1, tweenAlpha_mainContent.value);
            toA = 0;
        }
        else
        {
            fromA = 0;
            toA = 1;
        }

        tweenAlpha_mainContent.from = fromA;
        tweenAlpha_mainContent.to = toA;
        
        if (immediate)
        {
            // Sampling at factor 1 as finished applies the target alpha at once, with no
            // animation.
            tweenAlpha_mainContent.Sample(1f, true);
        }
        else
        {
            tweenAlpha_mainContent.ResetToBeginning();
            tweenAlpha_mainContent.PlayForward();
        }
    }
}
