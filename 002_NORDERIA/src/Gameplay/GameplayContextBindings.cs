/*
 * Connects the gameplay context controller held by AppRoot to the cursor and hotspot input
 * whenever this component is enabled. On enable it sets time scale to 1, forces the World context
 * and resets the cursor. It then hands the controller to the hotspot input, applies the cursor for
 * the current context, and subscribes so that later context changes update the cursor. If AppRoot
 * or its controller is missing it logs a warning and stops, and OnDisable then has nothing to
 * unsubscribe.
 */
using UnityEngine;
using NORDERIA.Bootstrap;
using NORDERIA.Interactions;
using NORDERIA.UI.Cursor;

namespace NORDERIA.Gameplay
{
    /// <summary>
    /// Bridge entre GameplayContextController y los consumidores
    /// que dependen de GameplayContext (CursorManager, HotspotInputController).
    /// </summary>
    public sealed class GameplayContextBindings : MonoBehaviour
    {
        [Tooltip("Opcional. Si está vacío, se resuelve por FindFirstObjectByType.")]
        [SerializeField] private HotspotInputController hotspotInputController;

        private GameplayContextController _contextController;
        private CursorManager _cursorManager;

        private void OnEnable()
        {
            if (!AppRoot.Exists)
            {
                Debug.LogWarning("[GameplayContextBindings] AppRoot no existe. No se suscribe.");
                return;
            }

            _contextController = AppRoot.Instance.GameplayContext;
            if (_contextController == null)
            {
                Debug.LogWarning("[GameplayContextBindings] GameplayContextController no disponible.");
                return;
            }

            _cursorManager = AppRoot.Instance.CursorManager;

            // A serialized reference is used as is; the scene search runs only when the field is
            // empty.
            if (hotspotInputController == null)
            {
                hotspotInputController = FindFirstObjectByType<HotspotInputController>();
            }

            // Forzar World de forma autoritativa
            Time.timeScale = 1f;
            // This runs before subscribing, so any change it causes reaches other listeners but
            // not this component; the cursor is set explicitly below instead.
            _contextController.ForceWorld();

            // The cursor manager is optional, and its presence and IsValid are checked before
            // every use.
            if (_cursorManager != null && _cursorManager.IsValid)
            {
                _cursorManager.ResetToWorld();
            }

            if (hotspotInputController != null)
            {
                // The hotspot input is initialized after ForceWorld so it starts from the World
                // context.
                hotspotInputController.Initialize(_contextController);
            }

            // Aplicar cursor para el contexto actual
            if (_cursorManager != null && _cursorManager.IsValid)
            {
                _cursorManager.SetGameplayContext(_contextController.Current);
            }

            // Subscribing last, with OnDisable removing the handler, keeps the handler from being
            // added twice across enable cycles.
            _contextController.OnContextChanged += OnContextChanged;
        }

        private void OnDisable()
        {
            if (_contextController != null)
            {
                _contextController.OnContextChanged -= OnContextChanged;
            }
        }

        private void OnContextChanged(GameplayContext previous, GameplayContext current)
        {
            if (_cursorManager != null && _cursorManager.IsValid)
            {
                _cursorManager.SetGameplayContext(current);
            }
        }
    }
}
