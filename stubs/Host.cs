// Stand-in for the Unity player itself: what the host does around the game code. Tests, the
// example and runs call it; the game code never does.
using System.Linq;
using System.Reflection;
using UnityEngine;
using UnityEngine.InputSystem;

namespace UnityStandIn
{
    public static class Host
    {
        // Runs the [RuntimeInitializeOnLoadMethod] methods in Unity's order.
        public static void RunInitializeMethods(Assembly assembly)
        {
            var methods = assembly.GetTypes()
                .SelectMany(t => t.GetMethods(BindingFlags.Static | BindingFlags.Public | BindingFlags.NonPublic))
                .Select(m => (method: m, attr: m.GetCustomAttribute<RuntimeInitializeOnLoadMethodAttribute>()))
                .Where(p => p.attr != null)
                .OrderBy(p => p.attr.loadType);
            foreach (var (method, _) in methods) method.Invoke(null, null);
        }

        public static void Step(float deltaTime = 1f / 60f) => World.Step(deltaTime);

        public static void SetKey(Key key, bool pressed) => InputState.SetKey(key, pressed);

        public static void SetMousePosition(Vector2 position) => InputState.MousePosition = position;

        public static void SetMouseDelta(Vector2 delta) => InputState.MouseDelta = delta;

        public static void SetMouseScroll(Vector2 scroll) => InputState.MouseScroll = scroll;

        // 0 left, 1 right, 2 middle.
        public static void SetMouseButton(int button, bool pressed) => InputState.SetMouseButton(button, pressed);

        // The texture the game last gave Cursor.SetCursor (null: the system cursor).
        public static Texture2D CursorTexture => Cursor.Texture;

        public static void SendMessage(GameObject target, string message, object argument = null)
        {
            foreach (MonoBehaviour mb in target.GetComponents<MonoBehaviour>())
            {
                if (mb.isActiveAndEnabled) World.Send(mb, message, argument);
            }
        }

        // Every object gone and every clock, input and preference back to its start.
        public static void Reset()
        {
            World.Reset();
            InputState.Reset();
            PlayerPrefs.Reset();
            Cursor.Texture = null;
            UnityEngine.Localization.Settings.LocalizationSettings.Reset();
        }
    }
}
