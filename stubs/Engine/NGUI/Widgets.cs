// Stand-in for NGUI (UIRect, UIWidget, UIBasicSprite, UISprite, UITexture, UILabel, UIPanel, NGUIMath):
// only the members the scripts call. Nothing is drawn; widgets keep their size, colour, text and
// picture, and anchors place a widget's edges against their targets.
using UnityEngine;

public abstract class UIRect : MonoBehaviour
{
    /// <summary>One edge's anchor: a point between the target's two edges (relative 0..1) plus pixels.</summary>
    [System.Serializable]
    public class AnchorPoint
    {
        public Transform target;
        public float relative;
        public int absolute;

        public AnchorPoint(float relative)
        {
            this.relative = relative;
        }

        public void Set(Transform target, float relative, float absolute)
        {
            this.target = target;
            Set(relative, absolute);
        }

        /// <summary>Moves the point against the same target.</summary>
        public void Set(float relative, float absolute)
        {
            this.relative = relative;
            this.absolute = Mathf.FloorToInt(absolute + 0.5f);
        }
    }

    public AnchorPoint leftAnchor = new AnchorPoint(0f);
    public AnchorPoint rightAnchor = new AnchorPoint(1f);
    public AnchorPoint bottomAnchor = new AnchorPoint(0f);
    public AnchorPoint topAnchor = new AnchorPoint(1f);

    public abstract float alpha { get; set; }

    bool isAnchored
    {
        get
        {
            return leftAnchor.target != null || rightAnchor.target != null
                || bottomAnchor.target != null || topAnchor.target != null;
        }
    }

    public void UpdateAnchors()
    {
        if (isAnchored) OnAnchor();
    }

    /// <summary>Places the rect against its anchor targets; only widgets have edges to place.</summary>
    protected virtual void OnAnchor()
    {
    }

    // Anchors follow their targets every frame, as NGUI's default anchor update does.
    protected void Update()
    {
        UpdateAnchors();
    }

    /// <summary>The target's edges as a rect in the space of 'space' (null: world).</summary>
    internal static Rect SidesIn(Transform target, Transform space)
    {
        UIRect rect = target.GetComponent<UIRect>();
        Vector3 min, max;
        if (rect is UIWidget w)
        {
            Rect d = w.drawingRect;
            min = target.TransformPoint(new Vector3(d.x, d.y, 0f));
            max = target.TransformPoint(new Vector3(d.x + d.width, d.y + d.height, 0f));
        }
        else if (rect is UIPanel p)
        {
            Vector2 half = p.GetViewSize() * 0.5f;
            min = target.TransformPoint(new Vector3(-half.x, -half.y, 0f));
            max = target.TransformPoint(new Vector3(half.x, half.y, 0f));
        }
        else
        {
            min = max = target.position;
        }
        if (space != null)
        {
            min = space.InverseTransformPoint(min);
            max = space.InverseTransformPoint(max);
        }
        float left = Mathf.Min(min.x, max.x), bottom = Mathf.Min(min.y, max.y);
        return new Rect(left, bottom, Mathf.Max(min.x, max.x) - left, Mathf.Max(min.y, max.y) - bottom);
    }
}

public class UIWidget : UIRect
{
    public enum Pivot
    {
        TopLeft,
        Top,
        TopRight,
        Left,
        Center,
        Right,
        BottomLeft,
        Bottom,
        BottomRight,
    }

    int _width = 100;
    int _height = 100;
    int _depth;
    Color _color = Color.white;
    Pivot _pivot = Pivot.Center;

    public int width
    {
        get { return _width; }
        set
        {
            // NGUI keeps a widget at least 2 pixels wide.
            int v = Mathf.Max(value, 2);
            if (_width == v) return;
            _width = v;
            MarkAsChanged();
        }
    }

    public int height
    {
        get { return _height; }
        set
        {
            int v = Mathf.Max(value, 2);
            if (_height == v) return;
            _height = v;
            MarkAsChanged();
        }
    }

    public int depth { get { return _depth; } set { _depth = value; } }

    public Color color { get { return _color; } set { _color = value; } }

    public override float alpha
    {
        get { return _color.a; }
        set { _color.a = value; }
    }

    public Pivot pivot { get { return _pivot; } set { _pivot = value; } }

    /// <summary>Where the pivot sits inside the rect: (0,0) bottom-left to (1,1) top-right.</summary>
    public Vector2 pivotOffset
    {
        get
        {
            float x = _pivot == Pivot.TopLeft || _pivot == Pivot.Left || _pivot == Pivot.BottomLeft ? 0f
                    : _pivot == Pivot.TopRight || _pivot == Pivot.Right || _pivot == Pivot.BottomRight ? 1f : 0.5f;
            float y = _pivot == Pivot.BottomLeft || _pivot == Pivot.Bottom || _pivot == Pivot.BottomRight ? 0f
                    : _pivot == Pivot.TopLeft || _pivot == Pivot.Top || _pivot == Pivot.TopRight ? 1f : 0.5f;
            return new Vector2(x, y);
        }
    }

    public Vector2 localSize { get { return new Vector2(_width, _height); } }

    /// <summary>The rect in the widget's own space: x, y are its left and bottom edges.</summary>
    internal Rect drawingRect
    {
        get
        {
            Vector2 po = pivotOffset;
            return new Rect(-po.x * _width, -po.y * _height, _width, _height);
        }
    }

    /// <summary>Drawn if enabled, in an active hierarchy, not fully transparent and not clipped away by its panel.</summary>
    public bool isVisible
    {
        get { return enabled && gameObject.activeInHierarchy && _color.a > 0.001f && !(panel is UIPanel p && !p.IsVisible(this)); }
    }

    /// <summary>The panel that draws the widget: the nearest one up its hierarchy.</summary>
    public UIPanel panel
    {
        get
        {
            for (Transform t = transform; t != null; t = t.parent)
                foreach (UIPanel p in t.gameObject.GetComponents<UIPanel>()) return p;
            return null;
        }
    }

    /// <summary>The widget's own rect in its local space.</summary>
    public Bounds CalculateBounds()
    {
        Rect d = drawingRect;
        return new Bounds(new Vector3(d.x + d.width * 0.5f, d.y + d.height * 0.5f, 0f), new Vector3(d.width, d.height, 0f));
    }

    /// <summary>Nothing is drawn headless, so there is no geometry to rebuild.</summary>
    public virtual void MarkAsChanged()
    {
    }

    /// <summary>Snaps the position to whole pixels.</summary>
    public virtual void MakePixelPerfect()
    {
        Vector3 pos = transform.localPosition;
        transform.localPosition = new Vector3(Mathf.RoundToInt(pos.x), Mathf.RoundToInt(pos.y), Mathf.RoundToInt(pos.z));
    }

    /// <summary>Anchored edges go to their targets; free edges stay where they are.</summary>
    protected override void OnAnchor()
    {
        Transform t = transform;
        Transform parent = t.parent;
        Vector3 pos = t.localPosition;
        Vector2 po = pivotOffset;
        float left = pos.x - po.x * _width;
        float bottom = pos.y - po.y * _height;
        float right = left + _width;
        float top = bottom + _height;

        if (leftAnchor.target != null) left = Edge(leftAnchor, parent, true);
        if (rightAnchor.target != null) right = Edge(rightAnchor, parent, true);
        if (bottomAnchor.target != null) bottom = Edge(bottomAnchor, parent, false);
        if (topAnchor.target != null) top = Edge(topAnchor, parent, false);

        t.localPosition = new Vector3(Mathf.Lerp(left, right, po.x), Mathf.Lerp(bottom, top, po.y), pos.z);
        width = Mathf.RoundToInt(right - left);
        height = Mathf.RoundToInt(top - bottom);
    }

    static float Edge(AnchorPoint a, Transform space, bool horizontal)
    {
        Rect s = SidesIn(a.target, space);
        float from = horizontal ? s.x : s.y;
        float size = horizontal ? s.width : s.height;
        return from + size * a.relative + a.absolute;
    }
}

public abstract class UIBasicSprite : UIWidget
{
    public enum Flip
    {
        Nothing,
        Horizontally,
        Vertically,
        Both,
    }

    float _fillAmount = 1f;

    public float fillAmount { get { return _fillAmount; } set { _fillAmount = Mathf.Clamp01(value); } }

    public Flip flip { get; set; }
}

public class UISprite : UIBasicSprite
{
    public string spriteName { get; set; }
}

public class UITexture : UIBasicSprite
{
    public Texture mainTexture { get; set; }

    /// <summary>Sizes the widget to its texture.</summary>
    public override void MakePixelPerfect()
    {
        base.MakePixelPerfect();
        Texture tex = mainTexture;
        if (tex == null) return;
        width = tex.width;
        height = tex.height;
    }
}

public class UILabel : UIWidget
{
    public enum Effect
    {
        None,
        Shadow,
        Outline,
    }

    string _text = "";

    /// <summary>Null is stored as an empty text, as NGUI does.</summary>
    public string text { get { return _text; } set { _text = value ?? ""; } }

    public int fontSize = 16;
    public FontStyle fontStyle;
    public Effect effectStyle;
    public Color effectColor = Color.black;
    public bool applyGradient;
    public bool supportEncoding = true;

    /// <summary>
    /// The size the text takes when printed, with no font: each character is half the font size wide,
    /// lines wrap at the widget's width and are fontSize high.
    /// </summary>
    public Vector2 printedSize
    {
        get
        {
            if (_text.Length == 0) return Vector2.zero;
            float glyph = fontSize * 0.5f;
            int perLine = Mathf.Max(1, (int)(width / glyph));
            int lines = 0;
            int longest = 0;
            foreach (string line in _text.Split('\n'))
            {
                lines += Mathf.Max(1, (line.Length + perLine - 1) / perLine);
                longest = Mathf.Max(longest, Mathf.Min(line.Length, perLine));
            }
            return new Vector2(longest * glyph, lines * fontSize);
        }
    }
}

public class UIPanel : UIRect
{
    float _alpha = 1f;

    public override float alpha { get { return _alpha; } set { _alpha = Mathf.Clamp01(value); } }

    /// <summary>The clip region (centre x, y and size z, w in the panel's space); a panel without one
    /// (size zero) clips nothing.</summary>
    public Vector4 baseClipRegion;

    bool clipped { get { return baseClipRegion.z > 0f && baseClipRegion.w > 0f; } }

    /// <summary>The clip region's size, or the screen's for a panel that does not clip.</summary>
    public Vector2 GetViewSize()
    {
        return clipped ? new Vector2(baseClipRegion.z, baseClipRegion.w) : new Vector2(Screen.width, Screen.height);
    }

    /// <summary>Whether some of the widget's rect lies inside the clip region, as NGUI tests its four
    /// corners in the panel's space.</summary>
    public bool IsVisible(UIWidget w)
    {
        if (!clipped) return true;
        Rect d = w.drawingRect;
        float left = float.MaxValue, right = float.MinValue, bottom = float.MaxValue, top = float.MinValue;
        foreach (Vector3 c in new[] { new Vector3(d.x, d.y, 0f), new Vector3(d.x, d.y + d.height, 0f),
                                      new Vector3(d.x + d.width, d.y + d.height, 0f), new Vector3(d.x + d.width, d.y, 0f) })
        {
            Vector3 p = transform.InverseTransformPoint(w.transform.TransformPoint(c));
            left = Mathf.Min(left, p.x);
            right = Mathf.Max(right, p.x);
            bottom = Mathf.Min(bottom, p.y);
            top = Mathf.Max(top, p.y);
        }
        return right >= baseClipRegion.x - baseClipRegion.z * 0.5f && left <= baseClipRegion.x + baseClipRegion.z * 0.5f
            && top >= baseClipRegion.y - baseClipRegion.w * 0.5f && bottom <= baseClipRegion.y + baseClipRegion.w * 0.5f;
    }

    public float width { get { return GetViewSize().x; } }
}

public static class NGUIMath
{
    /// <summary>Bounds of the widgets under trans (itself included), in trans's local space.</summary>
    public static Bounds CalculateRelativeWidgetBounds(Transform trans, bool considerInactive)
    {
        bool any = false;
        Vector3 min = Vector3.zero, max = Vector3.zero;
        foreach (UIWidget w in trans.GetComponentsInChildren<UIWidget>(considerInactive))
        {
            if (!considerInactive && !w.enabled) continue;
            Rect d = w.drawingRect;
            float right = d.x + d.width, top = d.y + d.height;
            Vector3[] corners =
            {
                new Vector3(d.x, d.y, 0f), new Vector3(d.x, top, 0f), new Vector3(right, top, 0f), new Vector3(right, d.y, 0f),
            };
            foreach (Vector3 c in corners)
            {
                Vector3 p = trans.InverseTransformPoint(w.transform.TransformPoint(c));
                if (!any)
                {
                    min = max = p;
                    any = true;
                    continue;
                }
                min = new Vector3(Mathf.Min(min.x, p.x), Mathf.Min(min.y, p.y), Mathf.Min(min.z, p.z));
                max = new Vector3(Mathf.Max(max.x, p.x), Mathf.Max(max.y, p.y), Mathf.Max(max.z, p.z));
            }
        }
        if (!any) return new Bounds(Vector3.zero, Vector3.zero);
        return new Bounds((min + max) * 0.5f, max - min);
    }
}
