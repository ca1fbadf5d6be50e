// Stand-in for NGUI (UIGrid, UITable, UIScrollView, UIProgressBar, UISlider, UIScrollBar, UIRoot, UIAnchor):
// only the members the scripts call. Grids and tables place their children; nothing is clipped or drawn.
using System.Collections.Generic;
using UnityEngine;

public class UIGrid : MonoBehaviour
{
    public float cellWidth = 200f;
    public float cellHeight = 200f;

    /// <summary>Set to lay the children out on the next Update.</summary>
    public bool repositionNow;

    /// <summary>The active children in sibling order, as a new list.</summary>
    public List<Transform> GetChildList() { return Children(transform, false); }

    /// <summary>All children, inactive ones too, in sibling order, as a new list.</summary>
    public List<Transform> GetAllChildList() { return Children(transform, true); }

    internal static List<Transform> Children(Transform parent, bool inactiveToo)
    {
        List<Transform> list = new List<Transform>();
        foreach (Transform child in parent)
            if (inactiveToo || child.gameObject.activeSelf) list.Add(child);
        return list;
    }

    /// <summary>Takes the child out of the grid at once (Destroy only lands at the end of the frame).</summary>
    public void RemoveChild(Transform t)
    {
        if (t == null || t.parent != transform) return;
        t.SetParent(null, true);
        Reposition();
    }

    /// <summary>One column, one cell per active child, from the grid's origin downwards.</summary>
    public void Reposition()
    {
        repositionNow = false;
        List<Transform> list = GetChildList();
        for (int i = 0; i < list.Count; i++)
        {
            Transform t = list[i];
            t.localPosition = new Vector3(0f, -i * cellHeight, t.localPosition.z);
        }
    }

    void Update()
    {
        if (repositionNow) Reposition();
    }
}

public class UITable : MonoBehaviour
{
    /// <summary>Set to lay the children out on the next Update.</summary>
    public bool repositionNow;

    /// <summary>The active children in sibling order, as a new list.</summary>
    public List<Transform> GetChildList() { return UIGrid.Children(transform, false); }

    /// <summary>All children, inactive ones too, in sibling order, as a new list.</summary>
    public List<Transform> GetChildFullList() { return UIGrid.Children(transform, true); }

    /// <summary>One column: each active child's widgets go below the previous child's, left edges at 0.</summary>
    public void Reposition()
    {
        repositionNow = false;
        float y = 0f;
        foreach (Transform t in GetChildList())
        {
            Bounds b = NGUIMath.CalculateRelativeWidgetBounds(t, false);
            Vector3 s = t.localScale;
            t.localPosition = new Vector3(-b.min.x * s.x, y - b.max.y * s.y, t.localPosition.z);
            y -= b.size.y * s.y;
        }
    }

    void Update()
    {
        if (repositionNow) Reposition();
    }
}

/// <summary>Nothing is clipped headless, so a scroll view only keeps how far it is scrolled (0..1 per axis).</summary>
public class UIScrollView : MonoBehaviour
{
    Vector2 _drag;

    public void SetDragAmount(float x, float y, bool updateScrollbars)
    {
        _drag = new Vector2(Mathf.Clamp01(x), Mathf.Clamp01(y));
    }

    /// <summary>Back to the start of the content.</summary>
    public void ResetPosition()
    {
        SetDragAmount(0f, 0f, false);
    }

    /// <summary>Keeps the current scroll after the content changed.</summary>
    public void UpdatePosition()
    {
        SetDragAmount(_drag.x, _drag.y, false);
    }

    /// <summary>A wheel step: positive scrolls towards the start.</summary>
    public void Scroll(float delta)
    {
        SetDragAmount(_drag.x, _drag.y - delta, false);
    }
}

public class UIProgressBar : MonoBehaviour
{
    /// <summary>The bar whose onChange is running.</summary>
    public static UIProgressBar current;

    public List<EventDelegate> onChange = new List<EventDelegate>();

    float _value = 1f;

    /// <summary>0..1; a change runs onChange with current set to this bar.</summary>
    public float value
    {
        get { return _value; }
        set
        {
            float v = Mathf.Clamp01(value);
            if (_value == v) return;
            _value = v;
            UIProgressBar previous = current;
            current = this;
            EventDelegate.Execute(onChange);
            current = previous;
        }
    }
}

public class UISlider : UIProgressBar
{
}

public class UIScrollBar : UISlider
{
}

public class UIRoot : MonoBehaviour
{
    public int manualHeight = 720;
}

public class UIAnchor : MonoBehaviour
{
    public Vector2 pixelOffset = Vector2.zero;
}
