// Stand-in for NGUI (UIButtonColor, UIButton, UIToggle, UIInput, UIPopupList, UICamera, UIForwardEvents,
// NGUITools): only the members the scripts call. Clicks arrive as the Unity message OnClick; the
// handlers run their EventDelegate lists with the static 'current' set, as NGUI does.
using System.Collections.Generic;
using UnityEngine;

public class UIButtonColor : MonoBehaviour
{
    public Color hover = new Color(225f / 255f, 200f / 255f, 150f / 255f, 1f);
    public Color pressed = new Color(183f / 255f, 163f / 255f, 123f / 255f, 1f);
    public Color disabledColor = Color.gray;

    bool _colorRead;
    Color _defaultColor = Color.white;

    /// <summary>The colour the button's widget had when first asked.</summary>
    public Color defaultColor
    {
        get
        {
            if (!_colorRead)
            {
                _colorRead = true;
                UIWidget w = GetComponent<UIRect>() as UIWidget;
                if (w != null) _defaultColor = w.color;
            }
            return _defaultColor;
        }
    }
}

public class UIButton : UIButtonColor
{
    /// <summary>The button whose onClick is running.</summary>
    public static UIButton current;

    public List<EventDelegate> onClick = new List<EventDelegate>();

    string _normalSprite;
    public string hoverSprite;
    public string pressedSprite;
    public string disabledSprite;

    /// <summary>The idle sprite; the button is idle headless, so its sprite shows it at once.</summary>
    public string normalSprite
    {
        get { return _normalSprite; }
        set
        {
            _normalSprite = value;
            UISprite sprite = GetComponent<UIBasicSprite>() as UISprite;
            if (sprite != null) sprite.spriteName = value;
        }
    }

    void OnClick()
    {
        if (current != null || !enabled) return;
        current = this;
        EventDelegate.Execute(onClick);
        current = null;
    }
}

public class UIToggle : MonoBehaviour
{
    /// <summary>The toggle whose onChange is running.</summary>
    public static UIToggle current;

    public List<EventDelegate> onChange = new List<EventDelegate>();

    bool _value;

    /// <summary>A change runs onChange with current set to this toggle.</summary>
    public bool value
    {
        get { return _value; }
        set
        {
            if (_value == value) return;
            _value = value;
            UIToggle previous = current;
            current = this;
            EventDelegate.Execute(onChange);
            current = previous;
        }
    }

    void OnClick()
    {
        if (enabled) value = !value;
    }
}

public class UIInput : MonoBehaviour
{
    /// <summary>The input whose onChange or onSubmit is running.</summary>
    public static UIInput current;

    static UIInput _selection;

    public List<EventDelegate> onChange = new List<EventDelegate>();
    public List<EventDelegate> onSubmit = new List<EventDelegate>();

    public string defaultText = "";
    public Color activeTextColor = Color.white;
    public bool selectAllTextOnFocus = true;
    public int selectionStart;
    public int selectionEnd;

    UILabel _label;
    string _value = "";

    /// <summary>The label that shows the text; found under the input when the scene did not set it.</summary>
    public UILabel label
    {
        get
        {
            if (_label == null) _label = GetComponentInChildren<UILabel>(true);
            return _label;
        }
        set { _label = value; }
    }

    /// <summary>A change shows in the label (defaultText when empty) and runs onChange with current set.</summary>
    public string value
    {
        get { return _value; }
        set
        {
            string v = value ?? "";
            if (_value == v) return;
            _value = v;
            UILabel l = label;
            if (l != null) l.text = v.Length == 0 ? defaultText : v;
            UIInput previous = current;
            current = this;
            EventDelegate.Execute(onChange);
            current = previous;
        }
    }

    /// <summary>One input has the keyboard focus at a time.</summary>
    public bool isSelected
    {
        get { return _selection == this; }
        set
        {
            if (value) _selection = this;
            else if (_selection == this) _selection = null;
        }
    }

    public void RemoveFocus()
    {
        isSelected = false;
    }
}

public class UIPopupList : MonoBehaviour
{
    /// <summary>The list whose onChange is running.</summary>
    public static UIPopupList current;

    public List<string> items = new List<string>();
    public List<object> itemData = new List<object>();
    public List<EventDelegate> onChange = new List<EventDelegate>();

    string _value;
    bool _open;

    /// <summary>The chosen text; a change runs onChange with current set to this list.</summary>
    public string value
    {
        get { return _value; }
        set
        {
            if (_value == value) return;
            _value = value;
            UIPopupList previous = current;
            current = this;
            EventDelegate.Execute(onChange);
            current = previous;
        }
    }

    /// <summary>The itemData paired with the chosen item, or null.</summary>
    public object data
    {
        get
        {
            int i = items.IndexOf(_value);
            return i >= 0 && i < itemData.Count ? itemData[i] : null;
        }
    }

    public bool IsOpen { get { return _open; } }

    public void AddItem(string text, object data)
    {
        items.Add(text);
        itemData.Add(data);
    }

    public void Show()
    {
        _open = true;
    }

    public void CloseSelf()
    {
        _open = false;
    }

    // A click opens the list, a second click closes it.
    void OnClick()
    {
        if (_open) CloseSelf();
        else Show();
    }
}

public class UICamera : MonoBehaviour
{
    static readonly List<UICamera> _list = new List<UICamera>();

    /// <summary>The camera of the first enabled UICamera, or null.</summary>
    public static Camera mainCamera
    {
        get { return _list.Count > 0 ? _list[0].GetComponent<Camera>() : null; }
    }

    void OnEnable()
    {
        _list.Add(this);
    }

    void OnDisable()
    {
        _list.Remove(this);
    }
}

/// <summary>Passes the press and drag events it gets on to the target.</summary>
public class UIForwardEvents : MonoBehaviour
{
    public GameObject target;

    void OnPress(bool isPressed)
    {
        if (target != null) target.SendMessage("OnPress", isPressed, SendMessageOptions.DontRequireReceiver);
    }

    void OnDrag(Vector2 delta)
    {
        if (target != null) target.SendMessage("OnDrag", delta, SendMessageOptions.DontRequireReceiver);
    }
}

public static class NGUITools
{
    public static float soundVolume = 1f;

    /// <summary>A copy of the prefab under parent, at its origin with scale one.</summary>
    public static GameObject AddChild(GameObject parent, GameObject prefab)
    {
        GameObject go = Object.Instantiate(prefab);
        if (go != null && parent != null)
        {
            Transform t = go.transform;
            t.SetParent(parent.transform, false);
            t.localPosition = Vector3.zero;
            t.localRotation = Quaternion.identity;
            t.localScale = Vector3.one;
            go.layer = parent.layer;
        }
        return go;
    }
}
