using System.Collections.Generic;
using UnityEngine;

/// <summary>
/// Pages side by side, one shown at a time. SlideToLeft brings in the current page's rightItem,
/// SlideToRight its leftItem; every page moves one page over and only the new current one stays
/// shown. The arrows show whether there is a page on that side.
/// </summary>
public class VerticalSlider : MonoBehaviour
{
    public List<VerticalSliderItem> items;
    public VerticalSliderItem currentItem;
    public GameObject arrow_left;
    public GameObject arrow_right;

    private VerticalSliderItem _startItem;
    // Page the last slide brought in, and whether that slide went left.
    private VerticalSliderItem _slidTo;
    private bool _slidLeft;

    void Awake()
    {
        _startItem = currentItem;
    }

    public void SlideToLeft()
    {
        SlideTo(currentItem != null ? currentItem.rightItem : null, VerticalSliderItem.SlideDirection.RightToLeft);
        _slidLeft = true;
    }

    public void SlideToRight()
    {
        SlideTo(currentItem != null ? currentItem.leftItem : null, VerticalSliderItem.SlideDirection.LeftToRight);
        _slidLeft = false;
    }

    /// <summary>
    /// Name of the page the last SlideToLeft brought in; empty when there was none.
    /// </summary>
    public string GetNextLeftItem()
    {
        return _slidLeft && _slidTo != null ? _slidTo.name : string.Empty;
    }

    /// <summary>
    /// Name of the page the last SlideToRight brought in; empty when there was none.
    /// </summary>
    public string GetNextRightItem()
    {
        return !_slidLeft && _slidTo != null ? _slidTo.name : string.Empty;
    }

    /// <summary>
    /// Back to the first page at once (the one current at load, else the first item).
    /// </summary>
    public void ToStart()
    {
        _slidTo = null;
        VerticalSliderItem start = _startItem != null ? _startItem : (items.Count > 0 ? items[0] : null);
        if (start == null)
        {
            return;
        }
        currentItem = start;
        int startIndex = items.IndexOf(start);
        for (int i = 0; i < items.Count; i++)
        {
            VerticalSliderItem item = items[i];
            Vector3 pos = item.transform.localPosition;
            pos.x = (i - startIndex) * item.distance;
            item.Slide(pos, pos, item.normalColor, item.normalColor, 1f, item == start ? 1f : 0f, true);
        }
        UpdateArrows();
    }

    private void SlideTo(VerticalSliderItem next, VerticalSliderItem.SlideDirection direction)
    {
        _slidTo = next;
        if (next == null)
        {
            return;
        }
        foreach (VerticalSliderItem item in items)
        {
            item.FullSlide(direction, item != next, false);
        }
        currentItem = next;
        UpdateArrows();
    }

    private void UpdateArrows()
    {
        if (arrow_left != null)
        {
            arrow_left.SetActive(currentItem.leftItem != null);
        }
        if (arrow_right != null)
        {
            arrow_right.SetActive(currentItem.rightItem != null);
        }
    }
}
