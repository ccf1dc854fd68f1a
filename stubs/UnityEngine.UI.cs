// Stand-in for Unity's UI (UnityEngine.UI) and events (UnityEngine.Events): the controls that
// src/ reads and sets. A control's listeners are the handlers the scene wires to it; they run
// only when its value changes.
using System;
using System.Collections.Generic;
using System.Linq;

namespace UnityEngine.Events
{
    public delegate void UnityAction();

    public class UnityEvent
    {
        private readonly List<UnityAction> listeners = new List<UnityAction>();

        public void AddListener(UnityAction call) { listeners.Add(call); }

        public void Invoke()
        {
            foreach (UnityAction call in listeners.ToList())
                call();
        }

        /// <summary>For a clone: listeners on parts of the original move to the clone's parts.</summary>
        internal UnityEvent Repoint(Dictionary<object, object> map)
        {
            var copy = new UnityEvent();
            foreach (UnityAction call in listeners)
                copy.listeners.Add(call.Target != null && map.TryGetValue(call.Target, out object target)
                    ? (UnityAction)Delegate.CreateDelegate(typeof(UnityAction), target, call.Method) : call);
            return copy;
        }
    }
}

namespace UnityEngine.UI
{
    using UnityEngine.Events;

    public class Text : Behaviour
    {
        public string text = string.Empty;
        public Color color;
    }

    public class Image : Behaviour
    {
        public Sprite sprite;
    }

    public class Outline : Behaviour { }

    public class Toggle : Behaviour
    {
        private bool on;
        public UnityEvent onValueChanged = new UnityEvent();

        public bool isOn
        {
            get { return on; }
            set
            {
                if (on == value)
                    return;
                on = value;
                onValueChanged.Invoke();
            }
        }
    }

    public class Dropdown : Behaviour
    {
        private int selected;
        public UnityEvent onValueChanged = new UnityEvent();

        public int value
        {
            get { return selected; }
            set
            {
                if (selected == value)
                    return;
                selected = value;
                onValueChanged.Invoke();
            }
        }
    }
}
