// The start's commands, as a person or a script acts and looks:
//   wait S | click PATH | drag PATH DX DY | key NAME | call PATH Component.Method [args] | type PATH TEXT | dump [PATH] | quit
// (type sets an input's text, or picks a popup list's item by its text; click and drag reach only objects
// active in the hierarchy)
// PATH is a '/'-separated path of object names from a scene root, e.g. "UI Root/PreloadGame/btnRandom";
// "name[N]" picks the Nth (from 0) of several siblings of one name. A call's argument may be "quoted".
using System;
using System.Collections.Generic;
using System.Globalization;
using System.IO;
using System.Linq;
using System.Reflection;
using System.Text;
using UnityEngine;

public static class Commands
{
    /// <summary>Runs one command line; false once the player should stop.</summary>
    public static bool Execute(string line, TextWriter output)
    {
        line = line.Trim();
        if (line.Length == 0 || line.StartsWith("#")) return true;
        string verb = line.Split(' ')[0], rest = line.Substring(verb.Length).Trim();
        try
        {
            switch (verb)
            {
                case "wait":
                    Host.Run(float.Parse(rest, CultureInfo.InvariantCulture));
                    break;
                case "click":
                    Click(Shown(rest));
                    Host.Frame();
                    break;
                case "drag":
                    Drag(rest);
                    Host.Frame();
                    break;
                case "key":
                    Input.PressKey((KeyCode)Enum.Parse(typeof(KeyCode), rest));
                    Host.Frame();
                    break;
                case "call":
                    Call(rest);
                    Host.Frame();
                    break;
                case "type":
                    Type(rest);
                    Host.Frame();
                    break;
                case "dump":
                    output.Write(Dump(rest.Length == 0 ? null : Find(rest)));
                    break;
                case "quit":
                    return false;
                default:
                    output.WriteLine("unknown command: " + verb);
                    break;
            }
        }
        catch (Exception e) when (e is ArgumentException || e is FormatException || e is InvalidOperationException || e is InvalidCastException)
        {
            output.WriteLine("error: " + e.Message);
        }
        output.Flush();
        return !Application.isQuitting;
    }

    /// <summary>The object at a path of names from a scene root (inactive ones too); "name[N]" is the
    /// Nth (from 0) of the siblings of that name.</summary>
    public static GameObject Find(string path)
    {
        string[] parts = path.Trim('/').Split('/');
        foreach (GameObject root in Host.Roots().Where(r => r.name == parts[0]))
        {
            Transform t = root.transform;
            for (int i = 1; i < parts.Length && t != null; i++)
            {
                string name = parts[i];
                int n = 0, at = name.LastIndexOf('[');
                if (at > 0 && name.EndsWith("]") && int.TryParse(name.Substring(at + 1, name.Length - at - 2), out n))
                    name = name.Substring(0, at);
                t = t.Cast<Transform>().Where(c => c.name == name).Skip(n).FirstOrDefault();
            }
            if (t != null) return t.gameObject;
        }
        throw new ArgumentException("no object at " + path);
    }

    /// <summary>The object at a path, if a person can reach it: active in the hierarchy.</summary>
    static GameObject Shown(string path)
    {
        GameObject go = Find(path);
        if (!go.activeInHierarchy) throw new ArgumentException(path + " is not shown");
        return go;
    }

    static string PathOf(Transform t) { return t.parent == null ? t.name : PathOf(t.parent) + "/" + t.name; }

    /// <summary>What a click delivers: NGUI's OnClick to the object, or for a 3D object with a collider,
    /// the pointer over it for one press of the button, held 0.14 s as a person holds a click. In a game the
    /// pointer rests there first as the game's camera shows it (the games read the button at most every
    /// 0.15 s), and the press lands on whatever lies on top, as a piece on a board's cell.</summary>
    public static void Click(GameObject go)
    {
        Collider col = go.GetComponents<Collider>().FirstOrDefault();
        if (col != null && go.GetComponents<UIWidget>().Length == 0 && go.GetComponents<UIButton>().Length == 0)
        {
            GameObject manager = GameObject.Find("MainManager");
            BaseGame game = manager != null ? manager.GetComponent<MainManager>()._baseGame : null;
            Camera cam = game != null ? (game._camera2d != null && game._camera2d.gameObject.activeInHierarchy ? game._camera2d : game._camera)
                : Host.Roots().SelectMany(r => r.GetComponentsInChildren<Camera>()).FirstOrDefault(c => c.enabled && OnTop(c, go));
            if (cam != null)
            {
                Input.mousePosition = cam.WorldToScreenPoint(go.transform.position);
                if (game != null) Host.Run(0.25f);
                Physics.Raycast(cam.ScreenPointToRay(Input.mousePosition), out RaycastHit hit, 1000f);
                GameObject top = hit.collider == null ? null : hit.transform.IsChildOf(go.transform) ? go : hit.collider.gameObject;
                Input.Press("Fire1", 7);
                if (top != null) top.SendMessage("OnMouseDown", null, SendMessageOptions.DontRequireReceiver);
                Host.Run(0.14f);
                if (top != null) top.SendMessage("OnMouseUp", null, SendMessageOptions.DontRequireReceiver);
                return;
            }
        }
        go.SendMessage("OnClick", null, SendMessageOptions.DontRequireReceiver);
    }

    /// <summary>A swipe as NGUI delivers it: the press on the object, the move as one drag between two frames
    /// (the whole move, as NGUI's first drag past its threshold carries it), and the release.</summary>
    static void Drag(string rest)
    {
        // PATH may hold spaces: DX and DY are the last two words.
        string[] words = rest.Split(' ');
        if (words.Length < 3) throw new ArgumentException("drag PATH DX DY");
        GameObject go = Shown(string.Join(" ", words.Take(words.Length - 2)));
        Vector2 delta = new Vector2(float.Parse(words[words.Length - 2], CultureInfo.InvariantCulture),
                                    float.Parse(words[words.Length - 1], CultureInfo.InvariantCulture));
        go.SendMessage("OnPress", true, SendMessageOptions.DontRequireReceiver);
        Host.Frame();
        go.SendMessage("OnDrag", delta, SendMessageOptions.DontRequireReceiver);
        Host.Frame();
        go.SendMessage("OnPress", false, SendMessageOptions.DontRequireReceiver);
    }

    /// <summary>Whether the camera's ray through the object first meets the object or a child of it.</summary>
    static bool OnTop(Camera cam, GameObject go)
    {
        Vector3 screen = cam.WorldToScreenPoint(go.transform.position);
        return screen.z > 0 && Physics.Raycast(cam.ScreenPointToRay(screen), out RaycastHit hit, 1000f)
            && hit.transform.IsChildOf(go.transform);
    }

    static void Call(string rest)
    {
        // PATH may hold spaces: the component's "Type.Method" is the first word with a dot after it.
        string[] words = rest.Split(' ');
        int at = Array.FindIndex(words, 1, w => w.Contains('.'));
        if (at < 0) throw new ArgumentException("call PATH Component.Method [args]");
        GameObject go = Find(string.Join(" ", words.Take(at)));
        string[] cm = words[at].Split('.');
        Component c = go.GetComponents<Component>().FirstOrDefault(x => x.GetType().Name == cm[0])
                      ?? throw new ArgumentException(PathOf(go.transform) + " has no " + cm[0]);
        // An argument in double quotes may hold spaces.
        string[] args = System.Text.RegularExpressions.Regex.Matches(string.Join(" ", words.Skip(at + 1)), "\"[^\"]*\"|\\S+")
                        .Select(x => x.Value.Trim('"')).ToArray();
        MethodInfo m = c.GetType().GetMethods(BindingFlags.Instance | BindingFlags.Public | BindingFlags.NonPublic)
                        .FirstOrDefault(x => x.Name == cm[1] && x.GetParameters().Length == args.Length)
                        ?? throw new ArgumentException(cm[0] + " has no " + cm[1] + " taking " + args.Length);
        object[] values = m.GetParameters().Select((p, i) => p.ParameterType.IsEnum ? Enum.Parse(p.ParameterType, args[i])
                          : Convert.ChangeType(args[i], p.ParameterType, CultureInfo.InvariantCulture)).ToArray();
        try
        {
            if (m.Invoke(c, values) is System.Collections.IEnumerator e) ((MonoBehaviour)c).StartCoroutine(e);
        }
        catch (TargetInvocationException e) { Debug.LogException(e.InnerException); }
    }

    static void Type(string rest)
    {
        // The text follows the path; the path is the longest prefix that names an object.
        string[] words = rest.Split(' ');
        for (int n = words.Length; n >= 1; n--)
        {
            GameObject go;
            try { go = Find(string.Join(" ", words.Take(n))); }
            catch (ArgumentException) { continue; }
            string text = string.Join(" ", words.Skip(n));
            UIInput input = go.GetComponents<UIInput>().FirstOrDefault();
            UIPopupList list = go.GetComponents<UIPopupList>().FirstOrDefault();
            if (input != null) input.value = text;
            else if (list != null) list.value = text;
            else go.GetComponent<UnityEngine.UI.InputField>().text = text;
            return;
        }
        throw new ArgumentException("no object at " + rest);
    }

    /// <summary>The screen: the active hierarchy with each label's text, sprite name and texture size (of the
    /// widgets that their panels do not clip away).</summary>
    public static string Dump(GameObject from)
    {
        StringBuilder sb = new StringBuilder();
        IEnumerable<GameObject> roots = from != null ? new[] { from } : Host.Roots().Where(r => r.activeSelf);
        foreach (GameObject root in roots) Dump(root.transform, 0, sb);
        return sb.ToString();
    }

    static void Dump(Transform t, int depth, StringBuilder sb)
    {
        if (!t.gameObject.activeSelf) return;
        sb.Append(' ', depth * 2).Append(t.name);
        foreach (Component c in t.gameObject.GetComponents<Component>())
        {
            if (c is UIWidget w && w.panel is UIPanel p && !p.IsVisible(w)) continue;   // clipped away by its panel
            if (c is UILabel l && l.enabled) sb.Append(" \"").Append(l.text.Replace("\n", "\\n")).Append('"');
            else if (c is UISprite s && s.enabled && !string.IsNullOrEmpty(s.spriteName)) sb.Append(" [").Append(s.spriteName).Append(']');
            else if (c is UITexture tx && tx.enabled && tx.mainTexture != null) sb.Append(" <").Append(tx.mainTexture.width).Append('x').Append(tx.mainTexture.height).Append('>');
        }
        sb.Append('\n');
        foreach (Transform child in t) Dump(child, depth + 1, sb);
    }
}
