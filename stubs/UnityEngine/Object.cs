// Stand-in for Unity: UnityEngine.Object with Unity's fake null, end-of-frame Destroy,
// DontDestroyOnLoad, Instantiate (copy of serialized fields, references inside the copy remapped)
// and FindFirstObjectByType.
using System;
using System.Collections;
using System.Collections.Generic;
using System.Reflection;

namespace UnityEngine
{
    public enum FindObjectsInactive { Exclude, Include }

    public class Object
    {
        private static int s_nextId;
        private readonly int _instanceId = ++s_nextId;
        private string _name = "";

        internal bool IsDestroyed;

        public virtual string name
        {
            get => _name;
            set => _name = value ?? "";
        }


        private static bool IsNull(Object o) => ReferenceEquals(o, null) || o.IsDestroyed;

        public static bool operator ==(Object a, Object b)
        {
            bool aNull = IsNull(a);
            bool bNull = IsNull(b);
            if (aNull || bNull) return aNull && bNull;
            return ReferenceEquals(a, b);
        }

        public static bool operator !=(Object a, Object b) => !(a == b);

        public static implicit operator bool(Object o) => !IsNull(o);

        public override bool Equals(object other) => other is Object o ? this == o : other == null && IsNull(this);

        public override int GetHashCode() => _instanceId;

        public override string ToString() => $"{name} ({GetType().Name})";

        public static void Destroy(Object obj) => Destroy(obj, 0f);

        public static void Destroy(Object obj, float t)
        {
            if (IsNull(obj)) return;
            World.ScheduleDestroy(obj, t);
        }

        public static void DontDestroyOnLoad(Object target)
        {
            GameObject go = target as GameObject ?? (target as Component)?.gameObject;
            if (go == null) return;
            go.transform.root.gameObject.DontDestroy = true;
        }

        public static T FindFirstObjectByType<T>() where T : Object => FindFirstObjectByType<T>(FindObjectsInactive.Exclude);

        public static T FindFirstObjectByType<T>(FindObjectsInactive findObjectsInactive) where T : Object
        {
            foreach (GameObject go in World.GameObjects.ToArray())
            {
                if (go.IsDestroyed) continue;
                if (findObjectsInactive == FindObjectsInactive.Exclude && !go.activeInHierarchy) continue;
                if (go is T asGo) return asGo;
                foreach (Component c in go.Components)
                {
                    if (c is T found && !c.IsDestroyed) return found;
                }
            }
            return null;
        }

        public static T Instantiate<T>(T original, Transform parent) where T : Object
        {
            GameObject source = original as GameObject ?? (original as Component)?.gameObject;
            // Anything that is neither a GameObject nor a Component, such as a ScriptableObject,
            // throws here; Unity clones such objects too.
            if (source == null) throw new ArgumentException("The Object you want to instantiate is null.");

            var map = new Dictionary<Object, Object>();
            GameObject copy = CopyHierarchy(source, parent, map);
            foreach (KeyValuePair<Object, Object> pair in map)
            {
                if (pair.Key is Component from && !(from is Transform)) CopySerializedFields(from, pair.Value, map);
            }
            copy.name = source.name + "(Clone)";
            copy.ActivateTree();
            return (T)map[original];
        }

        private static GameObject CopyHierarchy(GameObject source, Transform parent, Dictionary<Object, Object> map)
        {
            var copy = new GameObject(source.name, source.transform is RectTransform, parent);
            copy.SetActiveFlag(source.activeSelf);
            copy.tag = source.tag;
            copy.layer = source.layer;
            map[source] = copy;
            map[source.transform] = copy.transform;
            copy.transform.CopyLocalFrom(source.transform);
            foreach (Component c in source.Components)
            {
                if (c is Transform || c.IsDestroyed) continue;
                map[c] = copy.AttachUninitialized(c.GetType(), c is Behaviour b && b.EnabledFlag);
            }
            foreach (Transform child in source.transform.Children.ToArray())
            {
                CopyHierarchy(child.gameObject, copy.transform, map);
            }
            return copy;
        }

        internal static bool IsSerializedField(FieldInfo f)
        {
            if (f.IsStatic || f.IsInitOnly || f.IsLiteral) return false;
            if (f.IsDefined(typeof(NonSerializedAttribute))) return false;
            return f.IsPublic || f.IsDefined(typeof(SerializeField));
        }

        internal static IEnumerable<FieldInfo> SerializedFields(Type type)
        {
            for (Type t = type; t != null && t != typeof(MonoBehaviour) && t != typeof(object); t = t.BaseType)
            {
                foreach (FieldInfo f in t.GetFields(BindingFlags.Instance | BindingFlags.Public | BindingFlags.NonPublic | BindingFlags.DeclaredOnly))
                {
                    if (IsSerializedField(f)) yield return f;
                }
            }
        }

        private static void CopySerializedFields(object from, object to, Dictionary<Object, Object> map)
        {
            foreach (FieldInfo f in SerializedFields(from.GetType()))
            {
                f.SetValue(to, CloneValue(f.GetValue(from), map));
            }
        }

        // Serialized data is copied by value; references to objects inside the copied hierarchy point
        // at their copies, other references stay as they are.
        private static object CloneValue(object value, Dictionary<Object, Object> map)
        {
            if (value == null) return null;
            if (value is Object uo) return map.TryGetValue(uo, out Object mapped) ? mapped : uo;
            Type type = value.GetType();
            // A delegate field is carried over by reference here; Unity does not serialize
            // delegate fields, so its clone does not get them copied.
            if (type.IsPrimitive || type.IsEnum || value is string || value is Delegate) return value;
            if (value is Array array)
            {
                Array copy = Array.CreateInstance(type.GetElementType(), array.Length);
                for (int i = 0; i < array.Length; i++) copy.SetValue(CloneValue(array.GetValue(i), map), i);
                return copy;
            }
            if (value is IList list && type.IsGenericType)
            {
                var copy = (IList)Activator.CreateInstance(type);
                foreach (object item in list) copy.Add(CloneValue(item, map));
                return copy;
            }
            if (!type.IsDefined(typeof(SerializableAttribute)) && !type.IsValueType) return value;
            object clone = type.IsValueType ? value : Activator.CreateInstance(type, true);
            CopySerializedFields(value, clone, map);
            return clone;
        }
    }
}
