using UnityEngine;
using UnityEngine.EventSystems;
using NORDERIA.Bootstrap;
using NORDERIA.GameState;
using NORDERIA.UI.Cursor;

namespace NORDERIA.Speak
{
    /// <summary>
    /// Hover para los botones fijos del SpeakBox (exit, persistent). Cambia el
    /// cursor global al entrar y vuelve al cursor de charla al salir. No se usa
    /// para las opciones de charla (esas las gestiona SpeakOptionButton).
    /// </summary>
    public sealed class SpeakButtonHover : MonoBehaviour, IPointerEnterHandler, IPointerExitHandler
    {
        [Tooltip("Cursor a mostrar al hacer hover. Talk = micro_on (opciones). Action = pua_on (salir).")]
        [SerializeField] private CursorType cursorType = CursorType.Action;

        [SerializeField] private bool debugLogs;

        public void OnPointerEnter(PointerEventData eventData)
        {
            if (debugLogs)
                Debug.Log($"[SpeakButtonHover] Enter (cursorType={cursorType}).");

            CursorManager cursor = GetCursorManager();
            if (cursor == null || !cursor.IsValid) return;
            // While the cursor manager is paused, hover is ignored completely, so neither the
            // enter cursor nor the exit cursor is applied.
            if (cursor.IsPaused) return;

            cursor.SetOverrideCursor(cursorType, useGlow: true);
        }

        public void OnPointerExit(PointerEventData eventData)
        {
            if (debugLogs)
                Debug.Log($"[SpeakButtonHover] Exit (cursorType={cursorType}).");

            CursorManager cursor = GetCursorManager();
            if (cursor == null || !cursor.IsValid) return;
            if (cursor.IsPaused) return;

            // Exit always goes back to Talk, not to whatever cursor was shown before enter. Enter
            // shows the glow and exit does not.
            cursor.SetOverrideCursor(CursorType.Talk, useGlow: false);
        }

        private static CursorManager GetCursorManager()
        {
            return AppRoot.Exists ? AppRoot.Instance.CursorManager : null;
        }
    }
}
