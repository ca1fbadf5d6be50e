// Stand-in for UnityEngine.UI's InputField and UnityEngine.Events' UnityEvent<T>: only the members the scripts call.
using System.Collections.Generic;

namespace UnityEngine.Events
{
    public delegate void UnityAction<T0>(T0 arg0);

    public class UnityEvent<T0>
    {
        readonly List<UnityAction<T0>> _listeners = new List<UnityAction<T0>>();
        public void AddListener(UnityAction<T0> call) { _listeners.Add(call); }
        public void RemoveAllListeners() { _listeners.Clear(); }
        public void Invoke(T0 arg0) { foreach (UnityAction<T0> l in _listeners.ToArray()) l(arg0); }
    }
}

namespace UnityEngine.UI
{
    public class InputField : Behaviour
    {
        public class OnChangeEvent : Events.UnityEvent<string> { }

        string _text = "";
        public OnChangeEvent onValueChange = new OnChangeEvent();
        public bool isFocused { get; private set; }

        /// <summary>Setting the text fires onValueChange, as typing does.</summary>
        public string text
        {
            get { return _text; }
            set
            {
                value = value ?? "";
                if (_text == value) return;
                _text = value;
                onValueChange.Invoke(value);
            }
        }
        /// <summary>
        /// Focus takes effect at once in this stub, while Unity's field becomes focused on its next
        /// update.
        /// </summary>
        public void ActivateInputField() { isFocused = true; }
    }
}
