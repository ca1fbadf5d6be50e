/*
 * Extends a vertical slider item so that, whenever it slides or resets, a separate count element
 * fades with the same alpha. The main content fades out unless the target alpha is 1.
 */
using UnityEngine;

public class Messages_SliderItem : VerticalSliderItem
{
    public enum Type
    {
        Messages,
        Notifications
    }

    public Type type;
    public TweenAlpha tweenAlpha_mainContent;
    public TweenAlpha tweenAlpha_count;

    public override void Slide(Vector3 fromPos, Vector3 toPos, Color fromColor, Color toColor, float fromAlpha, float toAlpha, bool immediate)
    {
        base.Slide(fromPos, toPos, fromColor, toColor, fromAlpha, toAlpha, immediate);

        if (tweenAlpha_count != null)
        {
          tweenAlpha_count.from = fromAlpha;
          tweenAlpha_count.to = toAlpha;

          if (immediate)
          {
              // Sampling at factor 1 jumps straight to the end state instead of animating.
              tweenAlpha_count.Sample(1, true);
          }
          else
          {
              tweenAlpha_count.ResetToBeginning();
              tweenAlpha_count.PlayForward();
          }
        }

        // Any target alpha other than 1, such as 0.5, hides the main content.
        bool hide = !Mathf.Approximately(toAlpha, 1);
        ToggleContent( hide, immediate );
    }

    public override void ResetColor(bool hide)
    {
        base.ResetColor(hide);
        ToggleContent( hide, true );
    }

    public void ToggleContent( bool hide, bool immediate=false )
    {
        float fromAlpha, toAlpha;
        if ( hide ) {
            // Hiding fades from the current alpha, capped at 1, so an interrupted fade-in does not
            // jump back to full opacity first.
            fromAlpha = Mathf.Min(1, tweenAlpha_mainContent.value);
            toAlpha = 0;
        } else {
            fromAlpha = 0;
            toAlpha = 1;
        }

        tweenAlpha_mainContent.from = fromAlpha;
        tweenAlpha_mainContent.to = toAlpha;

        if (immediate)
        {
            tweenAlpha_mainContent.Sample(1, true);
        }
        else
        {
            tweenAlpha_mainContent.ResetToBeginning();
            tweenAlpha_mainContent.PlayForward();
        }
    }
}
