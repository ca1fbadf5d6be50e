// Stand-in for Unity's run-time services the scripts call: Time, Debug, Application, Screen, Input,
// PlayerPrefs (kept in a file), yield instructions, attributes and small engine settings.
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;

namespace UnityEngine
{
    public static class Time
    {
        public static float time { get; internal set; }
        public static float deltaTime { get; internal set; } = Host.Step;
        public static float fixedDeltaTime { get; set; } = Host.Step;
    }

    public static class Debug
    {
        /// <summary>Where the log goes: standard error unless the start or a test sets it.</summary>
        public static TextWriter Out = Console.Error;
        public static void Log(object message) { Out.WriteLine(message); }
        public static void LogWarning(object message) { Out.WriteLine("Warning: " + message); }
        public static void LogError(object message) { Out.WriteLine("Error: " + message); }
        public static void LogException(Exception e) { Out.WriteLine("Exception: " + e); }
    }

    public enum RuntimePlatform { WindowsEditor, WindowsPlayer, Android, IPhonePlayer, WP8Player, BlackBerryPlayer, WebGLPlayer }

    public static class Application
    {
        /// <summary>
        /// The platform is fixed at WebGLPlayer in this stub, whereas Unity reports the platform
        /// the player actually runs on.
        /// </summary>
        public static RuntimePlatform platform = RuntimePlatform.WebGLPlayer;
        public static bool runInBackground;
        public static int targetFrameRate;
        public static string loadedLevelName { get; internal set; } = "";

        /// <summary>The web page's side of ExternalCall (the start answers it).</summary>
        public static Action<string, object[]> externalCall;

        public static void ExternalCall(string functionName, params object[] args)
        {
            Debug.Log("ExternalCall " + functionName + "(" + string.Join(", ", args) + ")");
            externalCall?.Invoke(functionName, args);
        }
        /// <summary>
        /// The script is only logged, never run; Unity evaluates it as JavaScript in the hosting
        /// page.
        /// </summary>
        public static void ExternalEval(string script)
        {
            Debug.Log("ExternalEval " + (script.Length > 80 ? script.Substring(0, 80) + "..." : script));
        }
        public static AsyncOperation LoadLevelAsync(string name) { return Host.LoadLevelAsync(name); }
        /// <summary>Ends the player: the start's loop sees it and stops.</summary>
        public static void Quit() { isQuitting = true; }
        public static bool isQuitting { get; private set; }
    }

    public struct Resolution
    {
        public int width, height;
    }

    public enum ScreenOrientation { Unknown, Portrait, PortraitUpsideDown, LandscapeLeft, LandscapeRight, AutoRotation }

    public static class Screen
    {
        public static ScreenOrientation orientation = ScreenOrientation.Portrait;
        public static int width = 1280, height = 720;
        /// <summary>
        /// Only the current width and height are listed, unlike Unity, which lists every resolution
        /// the display supports.
        /// </summary>
        public static Resolution[] resolutions { get { return new[] { new Resolution { width = width, height = height } }; } }
        public static void SetResolution(int w, int h, bool full)
        {
            width = w;
            height = h;
        }
    }

    public enum KeyCode { None, Backspace, Return }

    /// <summary>Pointer and keys as the start sets them for a frame.</summary>
    public static class Input
    {
        public static Vector3 mousePosition;
        static readonly HashSet<string> _buttons = new HashSet<string>(), _buttonsUp = new HashSet<string>();
        static readonly HashSet<KeyCode> _keys = new HashSet<KeyCode>(), _keysDown = new HashSet<KeyCode>();
        static readonly List<Action> _next = new List<Action>();

        public static bool GetButton(string name) { return _buttons.Contains(name); }
        public static bool GetButtonUp(string name) { return _buttonsUp.Contains(name); }
        public static bool GetKey(KeyCode key) { return _keys.Contains(key); }
        public static bool GetKeyDown(KeyCode key) { return _keysDown.Contains(key); }
        /// <summary>
        /// Held buttons count on every frame here, while Unity's anyKeyDown is true only in the
        /// frame a key or button goes down.
        /// </summary>
        public static bool anyKeyDown { get { return _keysDown.Count > 0 || _buttons.Count > 0; } }

        /// <summary>Holds a button for the given frames, releasing it on the next.</summary>
        public static void Press(string button, int frames)
        {
            _next.Add(() => _buttons.Add(button));
            for (int i = 0; i < frames; i++) _next.Add(null);
            _next.Add(() => { _buttons.Remove(button); _buttonsUp.Add(button); });
        }
        /// <summary>Presses a key for one frame.</summary>
        public static void PressKey(KeyCode key)
        {
            _next.Add(() => { _keys.Add(key); _keysDown.Add(key); });
            _next.Add(null);
            _next.Add(() => _keys.Remove(key));
        }

        internal static void NextFrame()
        {
            _buttonsUp.Clear();
            _keysDown.Clear();
            while (_next.Count > 0)
            {
                Action a = _next[0];
                _next.RemoveAt(0);
                if (a == null) break;
                a();
            }
        }
    }

    /// <summary>Saved settings, kept in a file (UNITY_PREFS, else prefs.txt in the working folder).</summary>
    public static class PlayerPrefs
    {
        static Dictionary<string, string> _values;
        static string FilePath { get { return Environment.GetEnvironmentVariable("UNITY_PREFS") ?? "prefs.txt"; } }

        static Dictionary<string, string> Values
        {
            get
            {
                if (_values != null) return _values;
                _values = new Dictionary<string, string>();
                if (File.Exists(FilePath))
                    foreach (string line in File.ReadAllLines(FilePath))
                    {
                        int i = line.IndexOf('=');
                        if (i > 0) _values[Uri.UnescapeDataString(line.Substring(0, i))] = Uri.UnescapeDataString(line.Substring(i + 1));
                    }
                return _values;
            }
        }

        /// <summary>Forgets what was read, so that the file is read again (a new run of the player).</summary>
        public static void Reload() { _values = null; }

        public static bool HasKey(string key) { return Values.ContainsKey(key); }
        public static int GetInt(string key, int def = 0) { return Values.TryGetValue(key, out string v) && int.TryParse(v, out int i) ? i : def; }
        public static string GetString(string key, string def = "") { return Values.TryGetValue(key, out string v) ? v : def; }
        /// <summary>
        /// Each set writes the file at once, while Unity keeps changes in memory until Save or
        /// quit.
        /// </summary>
        public static void SetInt(string key, int value) { Values[key] = value.ToString(); Save(); }
        public static void SetString(string key, string value) { Values[key] = value ?? ""; Save(); }
        public static void Save()
        {
            File.WriteAllLines(FilePath, Values.Select(p => Uri.EscapeDataString(p.Key) + "=" + Uri.EscapeDataString(p.Value)));
        }
    }

    public class YieldInstruction { }

    public sealed class WaitForSeconds : YieldInstruction
    {
        internal readonly float _seconds;
        public WaitForSeconds(float seconds) { _seconds = seconds; }
    }

    public sealed class WaitForEndOfFrame : YieldInstruction { }

    public class AsyncOperation : YieldInstruction
    {
        public bool isDone { get; internal set; }
        public float progress { get; internal set; }
    }

    public static class LayerMask
    {
        static readonly string[] _layers = { "Default", "TransparentFX", "Ignore Raycast", "", "Water", "UI", "", "", "2D UI" };
        public static int NameToLayer(string name) { return Array.IndexOf(_layers, name); }
    }

    public static class QualitySettings
    {
        public static int antiAliasing;
    }

    public static class Resources
    {
        /// <summary>
        /// Nothing is unloaded and the operation comes back already done, whereas Unity frees
        /// unreferenced assets in the background.
        /// </summary>
        public static AsyncOperation UnloadUnusedAssets() { return new AsyncOperation { isDone = true, progress = 1f }; }
    }

    public static class Gizmos
    {
        /// <summary>
        /// Draws nothing here, unlike Unity, which draws the sphere in the Scene view.
        /// </summary>
        public static void DrawWireSphere(Vector3 center, float radius) { }
    }

    public static class GUI
    {
        public static bool enabled = true;
        /// <summary>
        /// Always false and draws nothing, unlike Unity, which draws the button and returns true in
        /// the frame it is clicked.
        /// </summary>
        public static bool Button(Rect position, string text) { return false; }
    }

    public enum TextAnchor { UpperLeft, UpperCenter, UpperRight, MiddleLeft, MiddleCenter, MiddleRight, LowerLeft, LowerCenter, LowerRight }
    public enum FontStyle { Normal, Bold, Italic, BoldAndItalic }

    public class UnityException : Exception
    {
        public UnityException() { }
        public UnityException(string message) : base(message) { }
    }
    public class MissingReferenceException : Exception
    {
        public MissingReferenceException() { }
        public MissingReferenceException(string message) : base(message) { }
    }

    [AttributeUsage(AttributeTargets.Field)] public sealed class HideInInspector : Attribute { }
    [AttributeUsage(AttributeTargets.Field)] public sealed class SerializeField : Attribute { }
    [AttributeUsage(AttributeTargets.Class)] public sealed class ExecuteInEditMode : Attribute { }
    [AttributeUsage(AttributeTargets.Class)] public sealed class AddComponentMenu : Attribute { public AddComponentMenu(string menuName) { } }
    [AttributeUsage(AttributeTargets.Method)] public sealed class ContextMenu : Attribute { public ContextMenu(string itemName) { } }
    [AttributeUsage(AttributeTargets.Class, AllowMultiple = true)]
    public sealed class RequireComponent : Attribute
    {
        public readonly Type m_Type0;
        public RequireComponent(Type requiredComponent) { m_Type0 = requiredComponent; }
    }
}
