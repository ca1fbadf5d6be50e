/*
 * A slider entry for choosing a game type that also fades its main content with an alpha tween.
 * The content is shown only when the item slides to full alpha and is hidden otherwise. A colour
 * reset applies the same hide state instantly, with no animation.
 */
using UnityEngine;

public class GameInfo_GameType : VerticalSliderItem
{
    public enum Type
    {
        Random,
        Table,
		Tournament,
        None
    }

    public Type type;
    public TweenAlpha tweenAlpha_mainContent;

    public override void Slide(Vector3 fromPos, Vector3 toPos, Color fromColor, Color toColor, float fromAlpha, float toAlpha, bool immediate)
    {
        base.Slide(fromPos, toPos, fromColor, toColor, fromAlpha, toAlpha, immediate);

        // Float alpha is compared with Approximately rather than ==, so any target alpha
        // noticeably below 1 counts as hidden.
        bool hide = !Mathf.Approximately(toAlpha, 1);
        ToggleContent(hide, immediate);
    }

    public override void ResetColor(bool hide)
    {
        base.ResetColor(hide);
        ToggleContent(hide, true);
    }

    public void ToggleContent(bool hide, bool immediate = false)
    {
        float from, to;
        if (hide)
        {
            // Fading out starts from the tween's current value, capped at 1, so hiding halfway
            // through a fade-in does not jump back to full.
            from = Mathf.Min(1f, tweenAlpha_mainContent.value);
            to = 0f;
        }
        else
        {
            from = 0f;
            to = 1f;
        }

        tweenAlpha_mainContent.from = from;
        tweenAlpha_mainContent.to = to;

        if (immediate)
        {
            // Sampling at factor 1 jumps straight to the "to" value without animating.
            tweenAlpha_mainContent.Sample(1, true);
        }
        else
        {
            tweenAlpha_mainContent.ResetToBeginning();
            tweenAlpha_mainContent.PlayForward();
        }
    }
}
