// Stand-in for Unity: GameObject with components, activation (Awake/OnEnable/OnDisable), tags and
// layers.
using System;
using System.Collections.Generic;
using System.Linq;

namespace UnityEngine
{
    public sealed class GameObject : Object
    {
        internal readonly List<Component> Components = new List<Component>();
        internal bool DontDestroy;
        private bool _activeSelf = true;

        public GameObject(string name) : this(name, false, null) { }

        public GameObject(string name, params Type[] components) : this(name, components.Contains(typeof(RectTransform)), null)
        {
            foreach (Type type in components)
            {
                if (type != typeof(RectTransform) && type != typeof(Transform)) AddComponent(type);
            }
        }

        internal GameObject(string name, bool rect, Transform parent)
        {
            this.name = name;
            transform = rect ? new RectTransform() : new Transform();
            transform.Bind(this);
            Components.Add(transform);
            if (parent != null) transform.SetParent(parent, false);
            World.Register(this);
        }

        public Transform transform { get; private set; }

        public GameObject gameObject => this;

        /// <summary>
        /// Any string is accepted here, both by this setter and by CompareTag. Unity reports an
        /// error for a tag that is not defined in the project.
        /// </summary>
        public string tag { get; set; } = "Untagged";

        /// <summary>
        /// Any integer is stored here, whereas Unity rejects a layer outside 0 to 31 with an error.
        /// </summary>
        public int layer { get; set; }

        public bool activeSelf => _activeSelf;

        public bool activeInHierarchy => _activeSelf && !IsDestroyed && (transform.parent == null || transform.parent.gameObject.activeInHierarchy);

        public bool CompareTag(string tag) => this.tag == tag;

        public void SetActive(bool value)
        {
            if (_activeSelf == value) return;
            if (value)
            {
                _activeSelf = true;
                ActivateTree();
            }
            else
            {
                bool wasActive = activeInHierarchy;
                if (wasActive) World.DisableTree(this);
                _activeSelf = false;
            }
        }

        internal void SetActiveFlag(bool value) => _activeSelf = value;

        // Runs Awake and OnEnable for every component of this tree that has just become active.
        internal void ActivateTree()
        {
            if (!activeInHierarchy) return;
            foreach (Component c in Components.ToArray()) World.Activate(c);
            foreach (Transform child in transform.Children.ToArray()) child.gameObject.ActivateTree();
        }

        public T AddComponent<T>() where T : Component => (T)AddComponent(typeof(T));

        /// <summary>
        /// DisallowMultipleComponent is not checked, so a second component of such a type is added
        /// anyway. Unity refuses to add it.
        /// </summary>
        public Component AddComponent(Type type)
        {
            if (type == typeof(RectTransform))
            {
                if (!(transform is RectTransform)) ReplaceTransform();
                return transform;
            }
            foreach (RequireComponent require in type.GetCustomAttributes(typeof(RequireComponent), true))
            {
                Type needed = require.m_Type0;
                if (!needed.IsAbstract && GetComponent(needed) == null) AddComponent(needed);
            }
            Component c = AttachUninitialized(type, true);
            if (activeInHierarchy) World.Activate(c);
            return c;
        }

        internal Component AttachUninitialized(Type type, bool enabled)
        {
            var c = (Component)Activator.CreateInstance(type, true);
            c.Bind(this);
            if (c is Behaviour b) b.EnabledFlag = enabled;
            Components.Add(c);
            World.Track(c);
            return c;
        }

        private void ReplaceTransform()
        {
            var rect = new RectTransform();
            rect.Bind(this);
            rect.CopyLocalFrom(transform);
            Transform parent = transform.parent;
            int index = parent != null ? parent.Children.IndexOf(transform) : -1;
            if (index >= 0) { parent.Children[index] = rect; rect.AdoptParent(parent); }
            foreach (Transform child in transform.Children) { rect.Children.Add(child); child.AdoptParent(rect); }
            Components[Components.IndexOf(transform)] = rect;
            transform.IsDestroyed = true;
            transform = rect;
        }

        public T GetComponent<T>() => (T)(object)GetComponent(typeof(T));

        public Component GetComponent(Type type)
        {
            foreach (Component c in Components)
            {
                if (!c.IsDestroyed && type.IsInstanceOfType(c)) return c;
            }
            return null;
        }

        public T[] GetComponents<T>() => Components.Where(c => !c.IsDestroyed).OfType<T>().ToArray();

        public T GetComponentInChildren<T>(bool includeInactive = false)
        {
            T[] found = GetComponentsInChildren<T>(includeInactive);
            return found.Length > 0 ? found[0] : default;
        }

        public T[] GetComponentsInChildren<T>(bool includeInactive = false)
        {
            var result = new List<T>();
            CollectInChildren(this, includeInactive, result);
            return result.ToArray();
        }

        private static void CollectInChildren<T>(GameObject go, bool includeInactive, List<T> result)
        {
            if (!includeInactive && !go.activeInHierarchy) return;
            result.AddRange(go.GetComponents<T>());
            foreach (Transform child in go.transform.Children) CollectInChildren(child.gameObject, includeInactive, result);
        }

        public T GetComponentInParent<T>(bool includeInactive = false)
        {
            for (Transform t = transform; t != null; t = t.parent)
            {
                if (!includeInactive && !t.gameObject.activeInHierarchy) continue;
                T found = t.gameObject.GetComponent<T>();
                if (found != null) return found;
            }
            return default;
        }
    }
}
