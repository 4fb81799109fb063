// Stand-in for Unity: ScriptableObject assets (Awake and OnEnable run on creation).
using System;

namespace UnityEngine
{
    public class ScriptableObject : Object
    {
        public static T CreateInstance<T>() where T : ScriptableObject => (T)CreateInstance(typeof(T));

        public static ScriptableObject CreateInstance(Type type)
        {
            ScriptableObject so = CreateUnloaded(type);
            so.Loaded();
            return so;
        }

        // An asset read from disk gets its Awake and OnEnable once its data is in.
        internal static ScriptableObject CreateUnloaded(Type type) => (ScriptableObject)Activator.CreateInstance(type, true);

        internal void Loaded()
        {
            World.Send(this, "Awake");
            World.Send(this, "OnEnable");
        }
    }
}
