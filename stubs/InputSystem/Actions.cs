// Stand-in for Unity's Input System actions: each enabled action reads its bound keyboard and mouse
// controls at the start of every frame and fires started/performed/canceled; binding overrides are
// loaded from the JSON that SaveBindingOverridesAsJson writes.
using System;
using System.Collections.Generic;
using Newtonsoft.Json.Linq;

namespace UnityEngine.InputSystem
{
    public sealed class InputAction
    {
        private readonly string _path;
        private Dictionary<string, string> _parts;
        private object _value;

        // binding: one control, e.g. "<Keyboard>/space" or "<Mouse>/delta" (any case).
        public InputAction(string name, string binding = null)
        {
            this.name = name;
            _path = binding;
        }

        public string name { get; }

        public event Action<CallbackContext> started;
        public event Action<CallbackContext> performed;
        public event Action<CallbackContext> canceled;

        // Set by LoadBindingOverridesFromJson; null uses the binding itself.
        internal string OverridePath { get; set; }

        // Only "2DVector" with Up/Down/Left/Right parts.
        public CompositeSyntax AddCompositeBinding(string composite)
        {
            if (composite != "2DVector") throw new NotSupportedException(composite);
            _parts = new Dictionary<string, string>(StringComparer.OrdinalIgnoreCase);
            return new CompositeSyntax(_parts);
        }

        public void Enable()
        {
            InputState.ActionsUpdate -= Update;
            InputState.ActionsUpdate += Update;
        }

        // An action in progress is canceled.
        public void Disable()
        {
            InputState.ActionsUpdate -= Update;
            if (IsActive(_value)) canceled?.Invoke(new CallbackContext(Zero(_value)));
            _value = null;
        }

        private void Update()
        {
            object old = _value;
            _value = Read();
            var ctx = new CallbackContext(_value);
            if (IsActive(_value) && !IsActive(old))
            {
                started?.Invoke(ctx);
                performed?.Invoke(ctx);
            }
            // A mouse delta is new movement every frame, even when equal to the last one.
            else if (IsActive(_value) && (!_value.Equals(old) || (_parts == null && EffectivePath.EndsWith("/delta", StringComparison.OrdinalIgnoreCase))))
            {
                performed?.Invoke(ctx);
            }
            else if (!IsActive(_value) && IsActive(old))
            {
                canceled?.Invoke(ctx);
            }
        }

        private string EffectivePath => OverridePath ?? _path ?? "";

        // A button reads 1 or 0, a vector control its Vector2, the composite W/A/S/D-style keys a
        // Vector2 whose diagonals are normalized.
        private object Read()
        {
            if (_parts != null)
            {
                var v = new Vector2(Button("Right") - Button("Left"), Button("Up") - Button("Down"));
                return v.normalized;
            }
            return ReadControl(EffectivePath);
        }

        private float Button(string part) => _parts.TryGetValue(part, out string path) ? (float)ReadControl(path) : 0f;

        private static object ReadControl(string path)
        {
            switch (Control(path))
            {
                case ButtonControl b: return b.isPressed || b.wasPressedThisFrame ? 1f : 0f;
                case Vector2Control v: return v.ReadValue();
                default: return 0f;
            }
        }

        private static InputControl Control(string path)
        {
            int slash = path.IndexOf('/');
            if (slash < 0) return null;
            string device = path.Substring(0, slash), control = path.Substring(slash + 1);
            if (device.Equals("<Keyboard>", StringComparison.OrdinalIgnoreCase))
            {
                foreach (Key key in Enum.GetValues<Key>())
                {
                    if (key != Key.None && key.ToString().Equals(control, StringComparison.OrdinalIgnoreCase)) return Keyboard.current[key];
                }
            }
            if (device.Equals("<Mouse>", StringComparison.OrdinalIgnoreCase))
            {
                switch (control.ToLowerInvariant())
                {
                    case "delta": return Mouse.current.delta;
                }
            }
            return null;
        }

        private static bool IsActive(object value) => value is float f ? f != 0f : value is Vector2 v && v != Vector2.zero;

        private static object Zero(object value) => value is Vector2 ? Vector2.zero : 0f;

        public readonly struct CallbackContext
        {
            private readonly object _value;
            internal CallbackContext(object value) { _value = value; }

            public T ReadValue<T>() where T : struct => (T)_value;
        }

        public readonly struct CompositeSyntax
        {
            private readonly Dictionary<string, string> _parts;
            internal CompositeSyntax(Dictionary<string, string> parts) { _parts = parts; }

            public CompositeSyntax With(string part, string binding)
            {
                _parts[part] = binding;
                return this;
            }
        }
    }

    // A set of actions, such as the class generated from an .inputactions asset.
    public interface IInputActionCollection2 : IEnumerable<InputAction> { }

    public static class InputActionRebindingExtensions
    {
        // json: {"bindings":[{"action":"<map>/<action name>","id":"...","path":"<override path>"}]}.
        // Each entry overrides the binding of the action of that name; composite actions keep theirs.
        public static void LoadBindingOverridesFromJson(this IInputActionCollection2 actions, string json, bool removeExisting)
        {
            if (removeExisting)
            {
                foreach (InputAction action in actions) action.OverridePath = null;
            }
            foreach (JToken binding in JObject.Parse(json)["bindings"] ?? new JArray())
            {
                string actionName = (string)binding["action"] ?? "";
                actionName = actionName.Substring(actionName.LastIndexOf('/') + 1);
                foreach (InputAction action in actions)
                {
                    if (action.name.Equals(actionName, StringComparison.OrdinalIgnoreCase)) action.OverridePath = (string)binding["path"];
                }
            }
        }
    }
}
