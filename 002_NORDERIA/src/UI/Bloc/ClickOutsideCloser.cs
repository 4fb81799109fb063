using System;
using UnityEngine;
using UnityEngine.InputSystem;

namespace NORDERIA.UI.Bloc
{
    /// <summary>
    /// Cierra un panel cuando el jugador hace click izquierdo fuera de su ventana.
    /// BlocController le pasa la ventana de la libreta y su Close.
    /// </summary>
    public sealed class ClickOutsideCloser : MonoBehaviour
    {
        private RectTransform _windowRoot;
        private Action _onClickOutside;

        public void Setup(RectTransform windowRoot, Action onClickOutside)
        {
            _windowRoot = windowRoot;
            _onClickOutside = onClickOutside;
        }

        private void Update()
        {
            if (_onClickOutside == null || Mouse.current == null || !Mouse.current.leftButton.wasPressedThisFrame)
                return;

            // Un click dentro de la ventana no cierra.
            Vector2 mouse = Mouse.current.position.ReadValue();
            if (_windowRoot != null
                && RectTransformUtility.ScreenPointToLocalPointInRectangle(_windowRoot, mouse, null, out Vector2 local)
                && _windowRoot.rect.Contains(local))
                return;

            _onClickOutside();
        }
    }
}
