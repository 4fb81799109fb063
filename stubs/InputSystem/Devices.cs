// Stand-in for Unity's Input System: the keyboard and mouse whose state the host sets, and the
// legacy Input class reading the same state.
using System;
using System.Collections.Generic;

namespace UnityEngine.InputSystem
{
    public enum Key { None, Space, Enter, Escape, LeftShift, A, D, E, S, W, F5 }

    public class InputControl
    {
        internal readonly string Path;
        internal InputControl(string path) { Path = path; }
    }

    public sealed class ButtonControl : InputControl
    {
        private readonly Func<bool> _down;
        private readonly Func<bool> _pressedThisFrame;

        internal ButtonControl(string path, Func<bool> down, Func<bool> pressedThisFrame) : base(path)
        {
            _down = down;
            _pressedThisFrame = pressedThisFrame;
        }

        public bool isPressed => _down();
        public bool wasPressedThisFrame => _pressedThisFrame();
    }

    public sealed class Vector2Control : InputControl
    {
        private readonly Func<Vector2> _read;
        internal Vector2Control(string path, Func<Vector2> read) : base(path) { _read = read; }
        public Vector2 ReadValue() => _read();
    }

    public sealed class Keyboard
    {
        /// <summary>
        /// This keyboard always exists and is never null, whereas the Input System's
        /// Keyboard.current is null when no keyboard is connected. Mouse.current below behaves the
        /// same way.
        /// </summary>
        public static Keyboard current { get; } = new Keyboard();

        /// <summary>
        /// A new control is built on every access, where the Input System returns the same control
        /// object for a given key.
        /// </summary>
        public ButtonControl this[Key key] =>
            new ButtonControl("<Keyboard>/" + key, () => InputState.KeysDown.Contains(key), () => InputState.KeysPressed.Contains(key));

        public ButtonControl f5Key => this[Key.F5];
        public ButtonControl escapeKey => this[Key.Escape];
    }

    public sealed class Mouse
    {
        public static Mouse current { get; } = new Mouse();

        public ButtonControl leftButton => Button(0, "leftButton");
        public ButtonControl rightButton => Button(1, "rightButton");
        public ButtonControl middleButton => Button(2, "middleButton");
        public Vector2Control position => new Vector2Control("<Mouse>/position", () => InputState.MousePosition);
        public Vector2Control delta => new Vector2Control("<Mouse>/delta", () => InputState.MouseDelta);
        public Vector2Control scroll => new Vector2Control("<Mouse>/scroll", () => InputState.MouseScroll);

        private static ButtonControl Button(int index, string name) =>
            new ButtonControl("<Mouse>/" + name, () => InputState.ButtonsDown[index], () => InputState.ButtonsPressed[index]);
    }

    // What the host has set: held keys and buttons, and the presses of the coming frame.
    internal static class InputState
    {
        internal static readonly HashSet<Key> KeysDown = new HashSet<Key>();
        internal static readonly HashSet<Key> KeysPressed = new HashSet<Key>();
        internal static readonly bool[] ButtonsDown = new bool[3];
        internal static readonly bool[] ButtonsPressed = new bool[3];
        internal static Vector2 MousePosition;
        internal static Vector2 MouseDelta;
        internal static Vector2 MouseScroll;
        internal static event Action ActionsUpdate;

        internal static void SetKey(Key key, bool down)
        {
            if (down && KeysDown.Add(key)) KeysPressed.Add(key);
            if (!down) KeysDown.Remove(key);
        }

        internal static void SetMouseButton(int button, bool down)
        {
            if (down && !ButtonsDown[button]) ButtonsPressed[button] = true;
            ButtonsDown[button] = down;
        }

        internal static void UpdateActions() => ActionsUpdate?.Invoke();

        // Presses, wheel and movement last one frame.
        internal static void EndFrame()
        {
            KeysPressed.Clear();
            Array.Clear(ButtonsPressed, 0, 3);
            MouseDelta = Vector2.zero;
            MouseScroll = Vector2.zero;
        }

        internal static void Reset()
        {
            EndFrame();
            KeysDown.Clear();
            Array.Clear(ButtonsDown, 0, 3);
            MousePosition = Vector2.zero;
            ActionsUpdate = null;
        }
    }
}

namespace UnityEngine
{
    /// <summary>
    /// Holds five codes numbered 0 to 4, whereas Unity numbers KeyCode by character (Return is 13,
    /// Space is 32).
    /// </summary>
    public enum KeyCode { None, Space, Return, Escape, E }

    public static class Input
    {
        public static bool GetKeyDown(KeyCode key) =>
            InputSystem.InputState.KeysPressed.Contains(key == KeyCode.Return ? InputSystem.Key.Enter : Enum.Parse<InputSystem.Key>(key.ToString()));

        public static bool GetMouseButtonDown(int button) => InputSystem.InputState.ButtonsPressed[button];
    }
}
