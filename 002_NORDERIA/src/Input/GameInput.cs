using UnityEngine;
using UnityEngine.InputSystem;

namespace NORDERIA.Input
{
    /// <summary>
    /// Traduce eventos raw de hardware en acciones semánticas de juego.
    /// Usa Mouse.current directamente.
    /// </summary>
    public static class GameInput
    {
        public static bool ToggleInventoryPressed()
        {
            // Without a mouse this returns false instead of throwing. wasPressedThisFrame is true
            // only on the frame of the press.
            return Mouse.current != null && Mouse.current.rightButton.wasPressedThisFrame;
        }

        public static bool ToggleNotebookPressed()
        {
            return Mouse.current != null && Mouse.current.middleButton.wasPressedThisFrame;
        }

        public static float CursorScrollDelta()
        {
            if (Mouse.current == null) return 0f;
            // Only the vertical wheel axis is read. Without a mouse this returns 0.
            return Mouse.current.scroll.ReadValue().y;
        }
    }
}
