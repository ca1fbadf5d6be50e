/*
 * Extends a vertical slider page so its main content fades with the slide. The content is shown
 * only when the slide targets full alpha and is hidden otherwise. One TweenAlpha does the fading,
 * and its from and to values are rewritten on every toggle. Showing the History page also resets
 * the profile history scroll.
 */
using System;
using UnityEngine;

public class Profile_SliderItem : VerticalSliderItem
{
    public enum Type { No, Stats, Achievements, History }
    public Profile_SliderItem.Type type;
    public TweenAlpha tweenAlpha_mainContent;

    public override void Slide(Vector3 fromPos, Vector3 toPos, Color fromColor, Color toColor, float fromAlpha, float toAlpha, bool immediate)
    {
        base.Slide(fromPos, toPos, fromColor, toColor, fromAlpha, toAlpha, immediate);
        // Mathf.Approximately absorbs float error, so a target of 0.999999 still counts as fully
        // shown.
        bool hideContent = !Mathf.Approximately(toAlpha, 1f);
        
        ToggleContent(hideContent, immediate);
    }

    public override void ResetColor(bool hide)
    {
      base.ResetColor(hide);
      ToggleContent(hide, true);
    }

    public void ToggleContent(bool hide, bool immediate = false)
    {
        float fromAlpha, toAlpha;
        if (hide)
        {
            // Starting from the current value, capped at 1, lets a half-finished fade-in at 0.6
            // fade out from 0.6 instead of jumping up first.
            fromAlpha = Mathf.Min(1, tweenAlpha_mainContent.value);
            toAlpha   = 0;
        }
        else
        {
            fromAlpha = 0;
            toAlpha   = 1;

            if (type == Type.History)
            {
                UIScreenProfile.runtime.historyScroll.ResetPosition();
            }
        }

        tweenAlpha_mainContent.from = fromAlpha;
        tweenAlpha_mainContent.to   = toAlpha;
        if (immediate)
        {
            // Sampling at factor 1 with isFinished true jumps straight to the to value without
            // animating.
            tweenAlpha_mainContent.Sample(1f, true);
        }
        else
        {
            tweenAlpha_mainContent.ResetToBeginning();
            tweenAlpha_mainContent.PlayForward();
        }
    }
}
