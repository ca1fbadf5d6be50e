using UnityEngine;

/// <summary>
/// A page of a VerticalSlider. It moves with its TweenPosition and shows or hides through its
/// widget's colour and alpha; leftItem and rightItem are its neighbours.
/// </summary>
public class VerticalSliderItem : MonoBehaviour
{
    public enum SlideDirection
    {
        LeftToRight,
        RightToLeft
    }

    public VerticalSliderItem leftItem;
    public VerticalSliderItem rightItem;
    /// <summary>Distance between neighbouring pages (the game info sliders lay them 379 apart).</summary>
    public float distance = 379f;
    public Color normalColor = Color.white;

    public virtual void Slide(Vector3 fromPos, Vector3 toPos, Color fromColor, Color toColor, float fromAlpha, float toAlpha, bool immediate)
    {
        TweenPosition tweenPos = GetComponent<TweenPosition>();
        tweenPos.from = fromPos;
        tweenPos.to = toPos;
        if (immediate)
        {
            tweenPos.Sample(1f, true);
            tweenPos.enabled = false;
        }
        else
        {
            tweenPos.ResetToBeginning();
            tweenPos.PlayForward();
        }

        UIWidget widget = GetComponent<UIWidget>();
        if (widget != null)
        {
            widget.color = new Color(toColor.r, toColor.g, toColor.b, toAlpha);
        }
    }

    /// <summary>
    /// Back to the normal colour, shown or hidden.
    /// </summary>
    public virtual void ResetColor(bool hide = false)
    {
        UIWidget widget = GetComponent<UIWidget>();
        if (widget != null)
        {
            widget.color = new Color(normalColor.r, normalColor.g, normalColor.b, hide ? 0f : 1f);
        }
    }

    /// <summary>
    /// Moves one page in that direction, ending shown or hidden.
    /// </summary>
    public void FullSlide(SlideDirection direction, bool hide, bool immediate)
    {
        SlideBy(direction, distance, hide, immediate);
    }

    /// <summary>
    /// Moves half a page in that direction, ending shown or hidden.
    /// </summary>
    public void HalfSlide(SlideDirection direction, bool hide, bool immediate)
    {
        SlideBy(direction, distance / 2f, hide, immediate);
    }

    private void SlideBy(SlideDirection direction, float dx, bool hide, bool immediate)
    {
        Vector3 from = transform.localPosition;
        Vector3 to = from + new Vector3(direction == SlideDirection.RightToLeft ? -dx : dx, 0f, 0f);
        UIWidget widget = GetComponent<UIWidget>();
        float fromAlpha = widget != null ? widget.alpha : 1f;
        Slide(from, to, normalColor, normalColor, fromAlpha, hide ? 0f : 1f, immediate);
    }
}
