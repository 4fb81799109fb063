/*
 * Shows and hides the Bloc panel only when the shared gameplay context controller, reached through
 * AppRoot, accepts a switch to Bloc on open or back to World on close. IsOpen and the panel's
 * active state change only after that switch succeeds. OnOpenChanged is raised after the panel is
 * toggled. The close button and the outside-click closer both call Close.
 */
using System;
using UnityEngine;
using NORDERIA.Bootstrap;
using NORDERIA.Gameplay;

namespace NORDERIA.UI.Bloc
{
    /// <summary>
    /// Controla la visibilidad del panel del Bloc.
    /// Usa GameplayContextController como fuente de verdad del estado abierto/cerrado.
    /// </summary>
    public sealed class BlocController : MonoBehaviour
    {
        [Header("Referencias")]
        [Tooltip("Raíz del panel (el que se activa/desactiva).")]
        [SerializeField] private GameObject panelRoot;

        [Tooltip("Ventana de la libreta (para ClickOutsideCloser).")]
        [SerializeField] private RectTransform windowRoot;

        [Tooltip("Botón de cerrar (X). Opcional.")]
        [SerializeField] private UnityEngine.UI.Button closeButton;

        [Tooltip("ClickOutsideCloser del panel. Opcional.")]
        [SerializeField] private ClickOutsideCloser clickOutsideCloser;

        /// <summary>
        /// Indica si el bloc está abierto.
        /// </summary>
        public bool IsOpen { get; private set; }

        public event Action<bool> OnOpenChanged;

        /// <summary>
        /// Registers both close paths once per component, before any Open call can happen.
        /// </summary>
        private void Awake()
        {
            if (closeButton != null)
                closeButton.onClick.AddListener(OnCloseButtonClicked);
            if (clickOutsideCloser != null)
                clickOutsideCloser.Setup(windowRoot, Close);
        }

        private void OnDestroy()
        {
            if (closeButton != null)
                closeButton.onClick.RemoveListener(OnCloseButtonClicked);
        }

        public void Open()
        {
            if (IsOpen)
                return;

            GameplayContextController ctx = GetContextController();
            // Returns without any change if AppRoot is missing or the controller rejects Bloc, so
            // IsOpen stays false and the panel stays hidden.
            if (ctx == null || !ctx.TrySetContext(GameplayContext.Bloc))
                return;

            IsOpen = true;

            if (panelRoot != null)
                panelRoot.SetActive(true);

            OnOpenChanged?.Invoke(true);
        }

        public void Close()
        {
            if (!IsOpen)
                return;

            GameplayContextController ctx = GetContextController();
            if (ctx == null)
                return;

            // Solo cerrar si el contexto actual es Bloc
            if (!ctx.IsBloc)
                return;

            // If the switch back to World is rejected, the Bloc stays open with IsOpen true, so a
            // later Close can try again.
            if (!ctx.TrySetContext(GameplayContext.World))
                return;

            IsOpen = false;

            if (panelRoot != null)
                panelRoot.SetActive(false);

            OnOpenChanged?.Invoke(false);
        }

        /// <summary>
        /// Chooses the action from the local IsOpen flag, not from the context controller's current
        /// state.
        /// </summary>
        public void Toggle()
        {
            if (IsOpen)
                Close();
            else
                Open();
        }

        private void OnCloseButtonClicked()
        {
            Close();
        }

        private GameplayContextController GetContextController()
        {
            // Returns null when AppRoot has not been created, which turns Open and Close into
            // no-ops.
            if (!AppRoot.Exists)
                return null;
            return AppRoot.Instance.GameplayContext;
        }
    }
}
