/*
 * Turns mouse and shortcut input into interactions with 2D hotspots. Each Update first handles
 * shortcuts. It then checks the gameplay context, the cursor manager's pause state and the time
 * scale. If input may pass, it finds the hotspot under the pointer with a 2D overlap query,
 * updates the hover label and the cursor hover state, and on a left click either uses the selected
 * inventory item or runs the selected cursor's interaction. A click takes one of three flows,
 * chosen by whether a character controller is assigned and whether the hotspot wants a walk to its
 * interaction point, and every flow ends in one coroutine that waits out thought and configured
 * delays before firing the event. While that coroutine runs for an interaction point, moving the
 * character too far from the point cancels the event.
 */
using NORDERIA.Bootstrap;
using NORDERIA.Characters;
using NORDERIA.GameState;
using NORDERIA.Input;
using NORDERIA.UI;
using NORDERIA.UI.Bloc;
using NORDERIA.UI.Cursor;
using NORDERIA.UI.Inventory;
using UnityEngine;
using UnityEngine.InputSystem;
using System.Collections;
using System.Collections.Generic;
using UnityEngine.EventSystems;
using UnityEngine.UI;
using TMPro;

namespace NORDERIA.Interactions
{
    /// <summary>
    /// Only one pending interaction exists at a time, because starting a new ThoughtRoutine stops
    /// the previous one and the per-interaction state lives in the private fields below.
    /// </summary>
    public sealed class HotspotInputController : MonoBehaviour
    {
        [Header("Referencias")]
        [SerializeField] private Camera targetCamera;
        /// <summary>
        /// Mask passed to Physics2D.OverlapPoint in FindHotspotAt, so colliders on other layers are
        /// never hovered or clicked. A collider on this layer without its own HotspotController
        /// still yields null.
        /// </summary>
        [SerializeField] private LayerMask hotspotLayer;
        [SerializeField] private HotspotHoverLabel hoverLabel;
        /// <summary>
        /// Used for thought bubbles and message bubbles, and every use is null-checked, so a
        /// missing bubble only skips bubbles and shortens no waits except the thought wait in
        /// ThoughtRoutine.
        /// </summary>
        [SerializeField] private MindBubble mindBubble;
        /// <summary>
        /// Only used when MsgMaster is unavailable; if unassigned, ShowUnavailableToast searches
        /// the scene and caches the result in _toastView.
        /// </summary>
        [SerializeField] private ToastView toastView;

        [Header("Controlador de Chaval (opcional)")]
        [SerializeField] private ClickToMoveController chavalController;

        [Header("Anchor de escena (para escenas sin personaje)")]
        [SerializeField] private Transform sceneAnchor;

        [Header("Controladores de subcontexto")]
        [SerializeField] private InventoryController inventoryController;
        [SerializeField] private BlocController blocController;

        [Header("Configuración")]
        [SerializeField] private float delayBeforeEvent = 0f;

        [Header("Mensajes")]
        [SerializeField] private string unavailableEventMessage = "Opción no disponible";

        // Alcance en mundo (unidades de Unity), no distancia en píxeles de pantalla.
        [SerializeField] private float interactionPointThreshold = 0.1f;
        /// <summary>
        /// Distance from the active interaction point beyond which CheckEventCancellation cancels
        /// the pending event. With 0.5, a character 0.6 units away cancels and one 0.4 away does
        /// not; a character accepted as arrived (within interactionPointThreshold, 0.1) starts well
        /// inside this range.
        /// </summary>
        [SerializeField] private float cancelEventThreshold = 0.5f;

        [Header("Debug")]
        [SerializeField] private bool debugLogs = false;

        /// <summary>
        /// The hotspot that last got HoverEnter; every path that replaces or drops it calls
        /// HoverExit first, so a highlight never stays on.
        /// </summary>
        private HotspotController _currentHover;
        /// <summary>
        /// Handle of the running ThoughtRoutine, null when nothing is pending; kept so it can be
        /// stopped by a new click or by CancelActiveThought.
        /// </summary>
        private Coroutine _thoughtRoutine;
        private HotspotController _activeHotspot;
        private CursorType _activeCursor;
        private Vector2 _activeInteractionPointPos;
        /// <summary>
        /// True only while a routine started from an interaction point is running;
        /// CheckEventCancellation does nothing otherwise.
        /// </summary>
        private bool _hasActiveInteractionPoint;
        /// <summary>
        /// Set by CheckEventCancellation; ThoughtRoutine reads it only after its waits, skips the
        /// event when true, then resets it.
        /// </summary>
        private bool _actionCancelled;
        /// <summary>
        /// Last CursorManager.IsPaused value seen by RefreshPauseStateIfNeeded, so hover state is
        /// recomputed only on a change.
        /// </summary>
        private bool _wasPaused;
        private ToastView _toastView;
        /// <summary>
        /// A null controller is treated as World everywhere: CanProcessGameplayInput lets input
        /// through and ProcessShortcuts sees no pause, bloc or dialogue.
        /// </summary>
        private Gameplay.GameplayContextController _contextController;

        /// <summary>
        /// True si el mundo del juego acepta entrada del jugador en este
        /// momento (es decir, no hay un modal o cinemática activa).
        /// </summary>
        public bool InputEnabled => _inputEnabled;
        /// <summary>
        /// Changed only through SetInputEnabled, which also does the cursor cleanup that goes with
        /// it.
        /// </summary>
        private bool _inputEnabled = true;

        /// <summary>
        /// Flag para ignorar el siguiente click de ratón sobre el mundo. Se usa
        /// cuando un botón de UI se pulsa y el click no debe procesarse como una
        /// nueva interacción con hotspots.
        /// </summary>
        private bool _ignoreNextWorldInput;
        /// <summary>
        /// Static and shared by all instances; each IsPointerOverUI call clears it before
        /// RaycastAll and reads it fully before returning, and it is reused instead of allocating a
        /// list every frame.
        /// </summary>
        private static readonly List<RaycastResult> s_RaycastResults = new List<RaycastResult>();

        /// <summary>
        /// Flag para ignorar el siguiente frame de input tras volver al mundo.
        /// Se activa cuando el contexto cambia a World y se desactiva en Update.
        /// </summary>
        private bool _justReturnedToWorld = false;

        /// <summary>
        /// Only the camera is given a fallback value here; a missing label or bubble is warned
        /// about and then left null, since all their uses are null-checked.
        /// </summary>
        private void Awake()
        {
            if (targetCamera == null)
            {
                targetCamera = Camera.main;
            }

            if (hoverLabel == null)
            {
                Debug.LogWarning("[HotspotInput] Falta 'hoverLabel'.", this);
            }

            if (mindBubble == null)
            {
                Debug.LogWarning("[HotspotInput] Falta 'mindBubble'.", this);
            }

            // Fallback: buscar los controladores en escena (incluidos inactivos) si no están asignados.
            if (inventoryController == null)
            {
                // Including inactive objects lets a controller that sits on a hidden panel still
                // be found.
                inventoryController = FindFirstObjectByType<InventoryController>(FindObjectsInactive.Include);
            }

            if (blocController == null)
            {
                blocController = FindFirstObjectByType<BlocController>(FindObjectsInactive.Include);
            }
        }

        /// <summary>
        /// Until this runs, _contextController is null and the controller behaves as if always in
        /// World. OnDisable removes the handler and OnEnable does not add it back, so after a
        /// disable and enable context changes only arrive if Initialize is called again.
        /// </summary>
        public void Initialize(Gameplay.GameplayContextController contextController)
        {
            _contextController = contextController;
            if (_contextController != null)
            {
                _contextController.OnContextChanged += HandleContextChanged;
            }
        }

        /// <summary>
        /// After OnDisable, _currentHover is null, so this sets the hover state to None if the
        /// cursor manager is valid.
        /// </summary>
        private void OnEnable()
        {
            // El CursorManager puede estar inválido en este punto; RefreshHoverState lo comprueba.
            RefreshHoverState();
        }

        /// <summary>
        /// Unsubscribes, drops the hover and clears the cursor override, so nothing highlighted or
        /// overridden stays behind while disabled.
        /// </summary>
        private void OnDisable()
        {
            // Limpiar handler
            if (_contextController != null)
            {
                _contextController.OnContextChanged -= HandleContextChanged;
            }

            // Limpieza de estado local: la navegación y el modal se maneja desde quien abre cada panel
            ClearHover(true);

            var cursorManager = GetCursorManager();
            if (cursorManager != null && cursorManager.IsValid)
            {
                cursorManager.SetOverrideCursor(null, true);
            }
        }

        /// <summary>
        /// World clears the panel's cursor override and arms a one-frame skip; Pause drops the
        /// hover but keeps the cursor hover state; any other context drops both.
        /// </summary>
        private void HandleContextChanged(Gameplay.GameplayContext previous, Gameplay.GameplayContext current)
        {
            if (current == Gameplay.GameplayContext.World)
            {
                var cursorManager = GetCursorManager();
                if (cursorManager != null && cursorManager.IsValid)
                {
                    // El panel puso un override de cursor (diferido por la animación);
                    // limpiarlo al volver al mundo para que los hotspots recuperen el suyo.
                    cursorManager.SetOverrideCursor(null, true);
                }

                // Consumed in Update: the first frame that passes CanProcessGameplayInput returns
                // early, so the click that closed a panel is not also read as a world click. If
                // input is still blocked on that frame, the flag is cleared without skipping
                // anything.
                _justReturnedToWorld = true;
                return;
            }
            if (current == Gameplay.GameplayContext.Pause)
            {
                // En pausa: limpiar hover pero no poner SetHoverState(None) porque el CursorManager
                // ya se encarga al aplicar la pausa. RefreshPauseStateIfNeeded se encarga.
                ClearHover(false);
            }
            else
            {
                // En bloc u otros overlays: limpieza completa
                ClearHover(true);
            }
        }

        private void Update()
        {
            // Ignorar el input mundial durante un click-start (cierre de panel sin interacción)
            if (_ignoreNextWorldInput)
            {
                // Consumir el ignore al detectar un click de mouse
                if (Mouse.current != null &&
                    (Mouse.current.leftButton.wasPressedThisFrame ||
                     Mouse.current.rightButton.wasPressedThisFrame ||
                     Mouse.current.middleButton.wasPressedThisFrame))
                {
                    // Only a button press consumes the flag, and that whole frame returns before
                    // shortcuts and hover run; frames without a press fall through normally.
                    _ignoreNextWorldInput = false;
                    return;
                }
            }

            // Runs before the gate so a pause toggle refreshes the hover state even on frames
            // where input is then blocked.
            RefreshPauseStateIfNeeded();
            // Shortcuts run before the gate so inventory, notebook and scroll keys are still read
            // in Pause, Bloc or Dialogue, where ProcessShortcuts applies its own rules.
            ProcessShortcuts();

            if (!CanProcessGameplayInput())
            {
                // A null controller counts as World here, so input blocked for another reason,
                // such as SetInputEnabled(false) or Time.timeScale 0, takes the last branch and
                // clears hover and override.
                var contextForTargeting = _contextController != null ? _contextController.Current : Gameplay.GameplayContext.World;

                // Pause keeps the cursor hover state, Bloc clears hover but keeps the override,
                // and Dialogue leaves hover and cursor untouched.
                if (contextForTargeting == Gameplay.GameplayContext.Pause)
                {
                    ClearHover(false);
                }
                else if (contextForTargeting == Gameplay.GameplayContext.Bloc)
                {
                    ClearHover(true);
                }
                else if (contextForTargeting != Gameplay.GameplayContext.Dialogue)
                {
                    ClearHover(true);
                    var cursorManager = GetCursorManager();
                    if (cursorManager != null && cursorManager.IsValid)
                    {
                        cursorManager.SetOverrideCursor(null, true);
                    }
                }

                _justReturnedToWorld = false;

                return;
            }

            // Ignorar el primer frame tras volver al mundo (click de botón de UI consumido)
            if (_justReturnedToWorld)
            {
                _justReturnedToWorld = false;
                return;
            }

            // Z is dropped because hotspot lookup is a 2D point query.
            Vector2 mouseScreenPos = Mouse.current.position.ReadValue();
            Vector3 worldPoint = targetCamera.ScreenToWorldPoint(mouseScreenPos);
            Vector2 mouseWorldPos = new Vector2(worldPoint.x, worldPoint.y);

            // Computed once and reused for the override, the hover lookup and the click, so all
            // three agree within the frame.
            bool overUI = IsPointerOverUI();
            bool hasSelectedItem = AppRoot.Exists && AppRoot.Instance.InventoryService != null
                && !string.IsNullOrEmpty(AppRoot.Instance.InventoryService.SelectedItemId);

            // This does its own hotspot query and only clears the override over empty world space;
            // hovering a hotspot or UI leaves the override alone.
            UpdateCursorOverride(overUI);
            // Over blocking UI the hovered hotspot is forced to null, so UI hides hotspots beneath
            // it.
            HotspotController hovered = overUI ? null : FindHotspotAt(mouseWorldPos);
            UpdateHover(hovered, mouseScreenPos, overUI, hasSelectedItem);

            // With an item selected, a click on a hotspot always goes to item use and never to the
            // cursor interaction, and a click on empty world does nothing.
            if (Mouse.current.leftButton.wasPressedThisFrame)
            {
                if (hasSelectedItem)
                {
                    if (!overUI && hovered != null)
                    {
                        HandleItemUseOnHotspot(hovered);
                    }
                }
                else if (!overUI && hovered != null)
                {
                    HandleHotspotClick(hovered);
                }
            }

            // Runs on every frame that reaches this point, not only on clicks, because the
            // character can leave the interaction point at any time.
            CheckEventCancellation();
        }

        /// <summary>Resuelve un clic izquierdo cuando hay un item activo en el cursor: si el hotspot lo acepta, ejecuta el componente UseItemOnHotspotEvent hermano; si no, no hace nada.</summary>
        private void HandleItemUseOnHotspot(HotspotController hotspot)
        {
            // Unlike HandleHotspotClick, this runs at once: no pending thought is cancelled, the
            // character is not moved and no delay applies.
            var inventoryService = AppRoot.Exists ? AppRoot.Instance.InventoryService : null;
            if (inventoryService == null) return;

            string itemId = inventoryService.SelectedItemId;
            if (string.IsNullOrEmpty(itemId)) return;

            if (!hotspot.AcceptsItem(itemId))
            {
                if (debugLogs) Debug.Log($"[HotspotInput] El hotspot '{hotspot.name}' no acepta '{itemId}'. Ignorando click.", this);
                return;
            }

            // With includeInactive true, this searches the hotspot's own GameObject and its
            // descendants, inactive ones too, and takes the first match.
            var itemEvent = hotspot.GetComponentInChildren<UseItemOnHotspotEvent>(true);
            if (itemEvent == null)
            {
                Debug.LogError($"[HotspotInput] El hotspot '{hotspot.name}' acepta '{itemId}' pero no tiene UseItemOnHotspotEvent. Revisa la configuración.", hotspot);
                return;
            }

            // The cursor is always Item here, whatever CursorManager has selected, and the item id
            // is not placed in the context.
            var ctx = new HotspotEventContext { Hotspot = hotspot, Cursor = CursorType.Item };
            itemEvent.Execute(ctx);

            if (debugLogs) Debug.Log($"[HotspotInput] UseItemOnHotspotEvent ejecutado en '{hotspot.name}' con '{itemId}'.", this);
        }

        /// <summary>True si el cursor está sobre un elemento de UI interactivo (botones, inputs, sliders, toggles) o sobre el inventario.
        /// Los elementos con ClickCatcher no bloquean.</summary>
        private bool IsPointerOverUI()
        {
            // Without an EventSystem no UI can block, so every frame can reach hotspots.
            if (EventSystem.current == null) return false;
            var pointerData = new PointerEventData(EventSystem.current) { position = Mouse.current.position.ReadValue() };

            s_RaycastResults.Clear();
            // The loop returns on the first blocking hit and skips ClickCatcher hits instead of
            // stopping at them, so a button under a catcher still blocks.
            EventSystem.current.RaycastAll(pointerData, s_RaycastResults);

            for (int i = 0; i < s_RaycastResults.Count; i++)
            {
                var go = s_RaycastResults[i].gameObject;
                if (go == null) continue;
                if (go.GetComponent<ClickCatcher>() != null) continue;
                // Botones, toggles, sliders, inputs: elementos interactivos que nosotros controlamos
                if (go.GetComponent<Button>() != null) return true;
                if (go.GetComponent<Toggle>() != null) return true;
                if (go.GetComponent<Slider>() != null) return true;
                if (go.GetComponent<InputField>() != null) return true;
                if (go.GetComponent<TMP_InputField>() != null) return true;
                // Fondos del inventario: tratarlos como UI para bloquear raycast sobre hotspots debajo.
                if (go.GetComponentInParent<ItemInventory>() != null) return true;
            }
            // Reaching here means every hit was null, a catcher, or a non-interactive graphic
            // outside the inventory, such as a plain image, and the world stays clickable under
            // those.
            return false;
        }

        private void ProcessShortcuts()
        {
            // With no mouse, all shortcuts are skipped, including those read through GameInput.
            if (Mouse.current == null)
            {
                return;
            }

            // A null controller makes all three false, so shortcuts behave as in World.
            bool isPaused = _contextController != null && _contextController.IsPause;
            bool isBlocActive = _contextController != null && _contextController.IsBloc;
            bool isDialogue = _contextController != null && _contextController.IsDialogue;

            // In Dialogue, the inventory and notebook keys only show the unavailable toast, and
            // the return also skips scroll cycling.
            if (isDialogue)
            {
                if (GameInput.ToggleInventoryPressed() || GameInput.ToggleNotebookPressed())
                {
                    ShowUnavailableToast();
                }
                return;
            }

            // In Pause, a toggle key shows the close-panel toast and ends the method for that
            // frame; without a key press, pause falls through and the checks below guard
            // themselves with isPaused.
            if (isPaused)
            {
                if (GameInput.ToggleInventoryPressed() || GameInput.ToggleNotebookPressed())
                {
                    if (AppRoot.Exists && AppRoot.Instance.MsgMaster != null)
                    {
                        AppRoot.Instance.MsgMaster.ShowToastFromId(
                            "hud",
                            "close_panel_before_opening");
                    }
                    return;
                }
            }

            // With an item in hand, the inventory key releases it instead of toggling, and the
            // return skips notebook and scroll for that frame.
            if (GameInput.ToggleInventoryPressed())
            {
                // Durante la selección activa, 'I' devuelve el objeto en mano al contenedor.
                var selectedItemId = AppRoot.Exists && AppRoot.Instance.InventoryService != null
                    ? AppRoot.Instance.InventoryService.SelectedItemId
                    : null;
                if (!string.IsNullOrEmpty(selectedItemId))
                {
                    if (inventoryController != null)
                    {
                        inventoryController.ReleaseSelectedItem();
                    }
                    return;
                }
                else if (!isPaused && inventoryController != null)
                {
                    inventoryController.Toggle();
                }
            }

            // The notebook key flips between Open and Close based on the current Bloc context, and
            // does nothing while paused or without a BlocController.
            if (GameInput.ToggleNotebookPressed() && !isPaused && blocController != null)
            {
                if (isBlocActive)
                {
                    blocController.Close();
                }
                else
                {
                    blocController.Open();
                }
            }

            // No cambiar de cursor durante pausa ni en modal de diálogo.
            if (!isPaused && !isDialogue)
            {
                // Only the sign is used: any positive delta cycles one step forward and any
                // negative one one step back, whatever its size. Bloc does not block cycling; only
                // pause and dialogue do.
                float scroll = GameInput.CursorScrollDelta();
                if (scroll > 0f)
                {
                    var cursorManager = GetCursorManager();
                    if (cursorManager != null)
                    {
                        cursorManager.CycleCursor(1);
                    }
                }
                else if (scroll < 0f)
                {
                    var cursorManager = GetCursorManager();
                    if (cursorManager != null)
                    {
                        cursorManager.CycleCursor(-1);
                    }
                }
            }

        }

        /// <summary>
        /// Acts only on an edge: when IsPaused goes from false to true, RefreshHoverState runs once
        /// on that frame, and later paused frames return at the equality check.
        /// </summary>
        private void RefreshPauseStateIfNeeded()
        {
            var manager = GetCursorManager();
            if (manager == null || !manager.IsValid)
            {
                return;
            }

            bool paused = manager.IsPaused;
            if (paused == _wasPaused)
            {
                return;
            }

            _wasPaused = paused;
            RefreshHoverState();
        }

        /// <summary>
        /// Input passes only when enabled, in World or with no controller, with a valid and
        /// unpaused cursor manager, and with Time.timeScale not exactly 0, so a slow-motion scale
        /// such as 0.1 still passes.
        /// </summary>
        private bool CanProcessGameplayInput()
        {
            if (!_inputEnabled)
            {
                return false;
            }

            // Solo procesar input si el contexto es World
            // Esto cubre todos los casos: pausa, bloc, dialogue
            if (_contextController != null && !_contextController.IsWorld)
            {
                return false;
            }

            var cursorManager = GetCursorManager();
            if (cursorManager == null || !cursorManager.IsValid)
            {
                return false;
            }

            if (cursorManager.IsPaused)
            {
                return false;
            }

            if (Time.timeScale == 0f)
            {
                return false;
            }

            return true;
        }

        /// <summary>
        /// Ignora el siguiente click de ratón sobre el mundo.
        /// </summary>
        public void IgnoreNextWorldInput()
        {
            // The flag stays set across frames until some mouse button is pressed, and Update
            // consumes it then.
            _ignoreNextWorldInput = true;
        }

        /// <summary>
        /// Leaves the override alone while paused, over UI or over a hotspot, and clears it only
        /// over empty world space.
        /// </summary>
        private void UpdateCursorOverride(bool overUI)
        {
            var cursorManager = GetCursorManager();
            if (cursorManager == null || !cursorManager.IsValid)
            {
                return;
            }
            if (cursorManager.IsPaused)
            {
                return;
            }

            if (overUI)
            {
                return;
            }

            var mouseWorldPos = GetMouseWorldPos();
            var hotspot = FindHotspotAt(mouseWorldPos);
            if (hotspot == null)
            {
                cursorManager.SetOverrideCursor(null, true);
            }
        }

        /// <summary>
        /// Same projection as Update, repeated so UpdateCursorOverride can run its own lookup.
        /// </summary>
        private Vector2 GetMouseWorldPos()
        {
            Vector2 mouseScreenPos = Mouse.current.position.ReadValue();
            Vector3 worldPoint = targetCamera.ScreenToWorldPoint(mouseScreenPos);
            return new Vector2(worldPoint.x, worldPoint.y);
        }

        /// <summary>
        /// The Action cursor counts as Available on any hovered hotspot, whether or not the hotspot
        /// has an Action interaction. Other cursors ask HasInteraction, so a Talk cursor over a
        /// hotspot with no Talk interaction gives NotAvailable.
        /// </summary>
        public void RefreshHoverState()
        {
            var cursorManager = GetCursorManager();
            if (cursorManager == null || !cursorManager.IsValid)
            {
                return;
            }

            if (_currentHover == null)
            {
                cursorManager.SetHoverState(CursorHoverState.None);
                return;
            }

            var selectedCursor = cursorManager.SelectedCursor;
            if (selectedCursor == CursorType.Action)
            {
                cursorManager.SetHoverState(CursorHoverState.Available);
                return;
            }

            bool hasInteraction = _currentHover.HasInteraction(selectedCursor);
            cursorManager.SetHoverState(hasInteraction ? CursorHoverState.Available : CursorHoverState.NotAvailable);
        }

        /// <summary>
        /// Three branches: over UI drops the hover; with an item selected the label reflects
        /// whether the item is accepted; otherwise the label shows the hotspot text for the
        /// selected cursor. Each branch ends by refreshing the cursor hover state.
        /// </summary>
        private void UpdateHover(HotspotController hovered, Vector2 screenPos, bool overUI, bool hasSelectedItem)
        {
            // In this branch the label is not hidden, and the item hover is turned off only while
            // an item is selected.
            if (overUI)
            {
                if (_currentHover != null)
                {
                    _currentHover.HoverExit();
                    _currentHover = null;
                }
                if (hasSelectedItem)
                {
                    var cm = GetCursorManager();
                    if (cm != null) cm.SetItemHoverAvailable(false);
                }
                RefreshHoverState();
                return;
            }

            // HoverEnter and HoverExit fire once per change of hovered hotspot, not every frame.
            if (hovered != _currentHover)
            {
                if (_currentHover != null)
                {
                    _currentHover.HoverExit();
                }

                if (hovered != null)
                {
                    hovered.HoverEnter();
                }

                _currentHover = hovered;
            }

            if (hasSelectedItem)
            {
                var selectedItemId = AppRoot.Exists && AppRoot.Instance.InventoryService != null
                    ? AppRoot.Instance.InventoryService.SelectedItemId
                    : null;
                // False when nothing is hovered, so the item hover indicator turns off over empty
                // world.
                bool accepts = !string.IsNullOrEmpty(selectedItemId) && _currentHover != null && _currentHover.AcceptsItem(selectedItemId);

                var cm = GetCursorManager();
                if (cm != null) cm.SetItemHoverAvailable(accepts);

                if (_currentHover != null && hoverLabel != null)
                {
                    if (accepts)
                    {
                        // Mostrar el DisplayName del item si está en el catálogo, no el ID.
                        string itemLabel = selectedItemId;
                        // The catalog's DisplayName is preferred; an item with no catalog entry,
                        // or one whose DisplayName is empty, is labelled with its raw id.
                        if (AppRoot.Exists && AppRoot.Instance.InventoryService != null && AppRoot.Instance.InventoryService.Catalog != null
                            && AppRoot.Instance.InventoryService.Catalog.TryGet(selectedItemId, out var itemDef) && itemDef != null
                            && !string.IsNullOrEmpty(itemDef.DisplayName))
                        {
                            itemLabel = itemDef.DisplayName;
                        }
                        hoverLabel.Show(screenPos, $"Usar {itemLabel}");
                    }
                    else
                    {
                        // Without a cursor manager, the Action text is used.
                        var selectedCursor = cm != null ? cm.SelectedCursor : CursorType.Action;
                        string labelText = _currentHover.GetHoverText(selectedCursor);
                        if (!string.IsNullOrEmpty(labelText))
                        {
                            hoverLabel.Show(screenPos, labelText);
                        }
                        else
                        {
                            hoverLabel.Hide();
                        }
                    }
                }
                else if (hoverLabel != null)
                {
                    hoverLabel.Hide();
                }

                RefreshHoverState();
                return;
            }

            // With no item selected, the item hover indicator is turned off on every call, so it
            // cannot stay on after an item is released.
            var cursorManager = GetCursorManager();
            if (cursorManager != null)
            {
                cursorManager.SetItemHoverAvailable(false);
            }

            if (_currentHover != null && hoverLabel != null)
            {
                var cm = GetCursorManager();
                var selectedCursor = cm != null ? cm.SelectedCursor : CursorType.Action;

                string labelText = _currentHover.GetHoverText(selectedCursor);
                if (!string.IsNullOrEmpty(labelText))
                {
                    hoverLabel.Show(screenPos, labelText);
                }
                else
                {
                    hoverLabel.Hide();
                }
            }
            else if (hoverLabel != null)
            {
                hoverLabel.Hide();
            }

            // Called last so the hover state matches the _currentHover just set.
            RefreshHoverState();
        }

        /// <summary>
        /// With clearCursorHover false, used in Pause, the hover is dropped but the cursor hover
        /// state is left as the cursor manager set it.
        /// </summary>
        private void ClearHover(bool clearCursorHover)
        {
            // The label is hidden only when the pointer is not over blocking UI.
            if (!IsPointerOverUI() && hoverLabel != null)
            {
                hoverLabel.Hide();
            }

            // The hotspot is exited before the reference is dropped, so its highlight goes off.
            if (_currentHover != null)
            {
                _currentHover.HoverExit();
            }
            _currentHover = null;

            if (!clearCursorHover)
            {
                return;
            }

            var cursorManager = GetCursorManager();
            if (cursorManager != null && cursorManager.IsValid)
            {
                cursorManager.SetHoverState(CursorHoverState.None);
            }
        }

        /// <summary>
        /// The previous pending action and movement order are cancelled before the new click is
        /// validated, so even a click that ends in the unavailable toast stops them.
        /// </summary>
        private void HandleHotspotClick(HotspotController hotspot)
        {
            CancelActiveThought();

            var cursorManager = GetCursorManager();
            // In the Update path the gate has already required a valid cursor manager, so the
            // Action fallback only matters for other callers.
            var cursorType = cursorManager != null
                ? cursorManager.SelectedCursor
                : CursorType.Action;

            // Verificar si el cursor seleccionado es válido en este hotspot
            if (!hotspot.HasInteraction(cursorType))
            {
                // HasInteraction is checked here for every cursor, while RefreshHoverState shows
                // Action as available on any hotspot, so an Action click on a hotspot with no
                // Action interaction reaches this toast.
                ShowUnavailableToast();
                return;
            }

            // Sin Chaval (escenario sin personaje): flujo sin movimiento
            if (chavalController == null)
            {
                FlowNoChaval(hotspot, cursorType);
                return;
            }

            // Invocar el evento correspondiente al cursor seleccionado
            if (!hotspot.HasInteractionPoint || !hotspot.ShouldMoveToInteractionPoint(cursorType))
            {
                // No movement when the hotspot has no interaction point or says this cursor should
                // not walk to it.
                FlowWithChavalNoMove(hotspot, cursorType);
                return;
            }

            FlowWithChavalMove(hotspot, cursorType);
        }

        // ==================== FLUJOS DIFERENCIADOS ====================

        /// <summary>Escenario sin Chaval: burbuja sobre el anchor de escena, sin mover personaje.</summary>
        private void FlowNoChaval(HotspotController hotspot, CursorType cursor)
        {
            // Both the thought bubble and the message bubble depend on sceneAnchor, and false for
            // hasInteractionPoint means the event can never be cancelled by distance.
            if (cursor == CursorType.Action &&
                hotspot.HasThought && mindBubble != null && sceneAnchor != null)
            {
                // ShowMessageIfAny runs right after on the same bubble, so when a thought and a
                // message both apply, two Show calls happen in the same frame and the message's
                // comes last.
                mindBubble.Show(hotspot.ThoughtText, hotspot.ThoughtDuration, sceneAnchor);
            }

            ShowMessageIfAny(hotspot, cursor, sceneAnchor);
            StartThoughtRoutine(hotspot, cursor, /*hasInteractionPoint*/ false, Vector2.zero);
        }

        /// <summary>Con Chaval pero ya en el interaction point (como el árbol): sin movimiento, facing y burbuja sobre Chaval.</summary>
        private void FlowWithChavalNoMove(HotspotController hotspot, CursorType cursor)
        {
            // Facing is applied before the bubbles so the character already looks at the hotspot
            // when they appear.
            ApplyFacingTowards(hotspot);

            if (cursor == CursorType.Action &&
                hotspot.HasThought && mindBubble != null)
            {
                mindBubble.Show(hotspot.ThoughtText, hotspot.ThoughtDuration,
                    GetHeadAnchor(), GetFootAnchor());
            }

            ShowMessageIfAny(hotspot, cursor, GetHeadAnchor());
            // False because the character did not move, so distance cancellation stays off for
            // this event.
            StartThoughtRoutine(hotspot, cursor, /*hasInteractionPoint*/ false, Vector2.zero);
        }

        /// <summary>Con Chaval, IP lejano: mover primero y mostrar burbuja solo al llegar.</summary>
        private void FlowWithChavalMove(HotspotController hotspot, CursorType cursor)
        {
            // Z is dropped; the move order below rebuilds the target with z 0.
            Vector2 ipPos = hotspot.InteractionPoint.position;

            // Si ya estamos en el interaction point, ejecutar sin mover
            if (chavalController.IsAtPosition(ipPos, interactionPointThreshold))
            {
                // Being within interactionPointThreshold counts as arrived: with 0.1, a character
                // 0.05 units away skips the walk. Unlike FlowWithChavalNoMove, this passes true
                // and ipPos, so walking away later cancels the event.
                ApplyFacingTowards(hotspot);
                if (cursor == CursorType.Action &&
                    hotspot.HasThought && mindBubble != null)
                {
                    mindBubble.Show(hotspot.ThoughtText, hotspot.ThoughtDuration,
                        GetHeadAnchor(), GetFootAnchor());
                }

                ShowMessageIfAny(hotspot, cursor, GetHeadAnchor());
                StartThoughtRoutine(hotspot, cursor, /*hasInteractionPoint*/ true, ipPos);
                return;
            }

            // Mover hacia el interaction point
            Vector2 facingTarget = hotspot.GetFacingTarget();
            // Nothing is pending during the walk: no routine exists and cancellation checks are
            // off until OnArrivedToHotspot starts the routine. A later click cancels the order
            // through CancelActiveThought.
            chavalController.OrderMoveTo(new Vector3(ipPos.x, ipPos.y, 0f), facingTarget, () =>
            {
                OnArrivedToHotspot(hotspot, cursor, ipPos);
            });
        }

        /// <summary>Callback al llegar: burbuja sobre la cabeza actualizada de Chaval tras el movimiento y disparo de los eventos.</summary>
        private void OnArrivedToHotspot(HotspotController hotspot, CursorType cursor, Vector2 ipPos)
        {
            // Unity's overloaded null comparison also catches a hotspot destroyed during the walk.
            if (hotspot == null) return;

            // Recalcular anchors tras el movimiento.
            if (cursor == CursorType.Action &&
                hotspot.HasThought && mindBubble != null)
            {
                mindBubble.Show(hotspot.ThoughtText, hotspot.ThoughtDuration,
                    GetHeadAnchor(), GetFootAnchor());
            }

            ShowMessageIfAny(hotspot, cursor, GetHeadAnchor());

            // From here on, CheckEventCancellation measures the distance from ipPos each frame.
            StartThoughtRoutine(hotspot, cursor, /*hasInteractionPoint*/ true, ipPos);
        }

        // ==================== BURBUJA DE MENSAJE ====================

        private void ShowMessageIfAny(HotspotController hotspot, CursorType cursor, Transform anchor)
        {
            // Each cursor has its own message and duration; Action also needs HasActionEvent.
            // Cursor types other than these three show nothing.
            if (mindBubble == null || anchor == null) return;

            if (cursor == CursorType.Action &&
                hotspot.HasActionEvent && !string.IsNullOrEmpty(hotspot.ActionMessage))
            {
                mindBubble.Show(hotspot.ActionMessage, hotspot.ActionMessageDuration, anchor);
            }
            if (cursor == CursorType.Perceive && !string.IsNullOrEmpty(hotspot.PerceiveMessage))
            {
                mindBubble.Show(hotspot.PerceiveMessage, hotspot.PerceiveMessageDuration, anchor);
            }
            if (cursor == CursorType.Talk && !string.IsNullOrEmpty(hotspot.TalkMessage))
            {
                mindBubble.Show(hotspot.TalkMessage, hotspot.TalkMessageDuration, anchor);
            }
        }

        // ==================== COROUTINE UNIFICADA ====================

        private void StartThoughtRoutine(HotspotController hotspot, CursorType cursor,
            bool hasInteractionPoint, Vector2 ipPos)
        {
            // Stops only the coroutine; any movement order is left running.
            if (_thoughtRoutine != null)
            {
                StopCoroutine(_thoughtRoutine);
                _thoughtRoutine = null;
            }

            _activeHotspot = hotspot;
            _activeCursor = cursor;
            _hasActiveInteractionPoint = hasInteractionPoint;
            _activeInteractionPointPos = ipPos;
            // Reset so a cancellation of the previous action does not carry over to this one.
            _actionCancelled = false;

            _thoughtRoutine = StartCoroutine(ThoughtRoutine(hotspot, cursor));
        }

        /// <summary>
        /// Worked example for Action with a thought: ThoughtDuration 2, delayBeforeEvent 0,
        /// DescriptionDelay 1 and ActionDelay 0.5 wait 2 seconds, then 1.5, so the event fires 3.5
        /// seconds after the start. Cancellation is only read after both waits.
        /// </summary>
        private IEnumerator ThoughtRoutine(HotspotController hotspot, CursorType cursor)
        {
            // 1. Burbuja "Ver X" (espera su duración si el cursor es Action y hay pensamiento propio)
            if (cursor == CursorType.Action && hotspot.HasThought && mindBubble != null)
            {
                // Waits whenever the cursor is Action, the hotspot has a thought and a bubble is
                // assigned; the anchor is not checked here.
                yield return new WaitForSeconds(hotspot.ThoughtDuration);
            }

            // 2. Delay total del evento (base + delay específico del cursor)
            float totalDelay = GetDelayForCursor(hotspot, cursor);
            if (totalDelay > 0f)
            {
                yield return new WaitForSeconds(totalDelay);
            }

            // 3. Ejecutar evento si no fue cancelado
            if (!_actionCancelled)
            {
                ExecuteInteractionForCursor(hotspot, cursor);
            }

            // Clearing _hasActiveInteractionPoint stops CheckEventCancellation once the routine is
            // done.
            _thoughtRoutine = null;
            _activeHotspot = null;
            _hasActiveInteractionPoint = false;
            _actionCancelled = false;
        }

        /// <summary>
        /// Action also adds DescriptionDelay. For example, a Perceive click with delayBeforeEvent
        /// 0.2 and PerceiveDelay 0.3 waits 0.5 seconds.
        /// </summary>
        private float GetDelayForCursor(HotspotController hotspot, CursorType cursor)
        {
            switch (cursor)
            {
                case CursorType.Action:
                    return delayBeforeEvent + hotspot.DescriptionDelay + hotspot.ActionDelay;
                case CursorType.Perceive:
                    return delayBeforeEvent + hotspot.PerceiveDelay;
                case CursorType.Talk:
                    return delayBeforeEvent + hotspot.TalkDelay;
                default:
                    return 0f;
            }
        }

        /// <summary>
        /// Checked again at fire time, since the hotspot's interactions may have changed during the
        /// waits.
        /// </summary>
        private void ExecuteInteractionForCursor(HotspotController hotspot, CursorType cursor)
        {
            if (hotspot.HasInteraction(cursor))
            {
                hotspot.ExecuteInteraction(cursor);
            }
            else
            {
                // El cursor seleccionado no tiene evento configurado en este hotspot
                ShowUnavailableToast();
            }
        }

        /// <summary>
        /// MsgMaster is preferred, and its id-based toast returns before the ToastView fallback is
        /// looked at.
        /// </summary>
        private void ShowUnavailableToast()
        {
            // Usar el nuevo sistema de localización y mensajes
            if (AppRoot.Exists && AppRoot.Instance.MsgMaster != null)
            {
                AppRoot.Instance.MsgMaster.ShowToastFromId(
                    "hotspot",
                    "unavailable_action");
                return;
            }

            // Fallback al sistema antiguo si no existe el nuevo
            if (_toastView == null)
            {
                // Cached after the first successful find; while none exists, every call searches
                // the scene again.
                _toastView = toastView != null ? toastView : FindFirstObjectByType<ToastView>();
            }

            if (_toastView == null)
            {
                Debug.LogWarning($"[HotspotInput] ToastView no encontrado. Mensaje: {unavailableEventMessage}");
                return;
            }

            _toastView.Show(unavailableEventMessage);
        }

        /// <summary>
        /// Worked example: with the point at (2, 0) and the character at (2.6, 0), the distance is
        /// 0.6 &gt; 0.5, so the event is marked cancelled. The coroutine keeps waiting and only
        /// skips the event at the end, and the early return on _actionCancelled keeps this from
        /// running twice.
        /// </summary>
        private void CheckEventCancellation()
        {
            if (!_hasActiveInteractionPoint) return;
            if (_actionCancelled) return;

            // Sin Chaval no hay nada que cancelar
            if (chavalController == null) return;

            float distance = Vector2.Distance(chavalController.Position, _activeInteractionPointPos);
            if (distance > cancelEventThreshold)
            {
                _actionCancelled = true;
                ClearHover(clearCursorHover: true);
                // The hover was just dropped, so this sets the hover state to None; the next
                // UpdateHover restores it from whatever is under the pointer.
                RefreshHoverState();
            }
        }

        /// <summary>
        /// Stops the coroutine, resets the pending state and cancels the character's current order,
        /// but leaves any shown bubble alone.
        /// </summary>
        private void CancelActiveThought()
        {
            if (_thoughtRoutine != null)
            {
                StopCoroutine(_thoughtRoutine);
                _thoughtRoutine = null;
            }

            _activeHotspot = null;
            _hasActiveInteractionPoint = false;
            _actionCancelled = false;

            if (chavalController != null)
            {
                chavalController.CancelCurrentOrder();
            }
        }

        /// <summary>
        /// Orienta a Chaval hacia el punto de facing del hotspot.
        /// </summary>
        private void ApplyFacingTowards(HotspotController hotspot)
        {
            // Sin Chaval no hay nada que orientar
            if (chavalController == null) return;

            // Uses the same facing target that FlowWithChavalMove passes to OrderMoveTo.
            Vector2 facingTarget = hotspot.GetFacingTarget();
            chavalController.ApplyFacing(facingTarget);
        }

        /// <summary>Transform de la cabeza de Chaval (para burbujas), o null si no hay Chaval.</summary>
        private Transform GetHeadAnchor() => chavalController != null ? chavalController.HeadAnchor : null;

        /// <summary>Transform de los pies de Chaval (para facing detection), o null si no hay Chaval.</summary>
        private Transform GetFootAnchor() => chavalController != null ? chavalController.FootAnchor : null;

        /// <summary>
        /// OverlapPoint returns a single collider, so where hotspots overlap only one of them can
        /// be hovered. GetComponent looks only on that collider's own GameObject.
        /// </summary>
        private HotspotController FindHotspotAt(Vector2 worldPos)
        {
            // Capa física dedicada a hotspots: se filtra en la consulta (no por nombre)
            Collider2D collider = Physics2D.OverlapPoint(worldPos, hotspotLayer);
            if (collider == null) return null;

            return collider.GetComponent<HotspotController>();
        }

        /// <summary>
        /// Returns null without AppRoot; callers that need a usable manager also check IsValid,
        /// except the scroll cycling in ProcessShortcuts.
        /// </summary>
        private CursorManager GetCursorManager()
        {
            if (!AppRoot.Exists)
            {
                return null;
            }
            return AppRoot.Instance.CursorManager;
        }

        /// <summary>
        /// Habilita o deshabilita el procesamiento de input del mundo.
        /// </summary>
        public void SetInputEnabled(bool enabled)
        {
            // Setting the current value again returns early, so repeated calls do no extra
            // cleanup.
            if (_inputEnabled == enabled)
            {
                return;
            }

            _inputEnabled = enabled;

            // Disabling does the same cleanup as Update's blocked World branch: hover dropped,
            // cursor hover None, override cleared.
            if (!enabled)
            {
                ClearHover(true);
                var cursorManager = GetCursorManager();
                if (cursorManager != null && cursorManager.IsValid)
                {
                    cursorManager.SetOverrideCursor(null, true);
                }
            }
            else
            {
                // Re-enabling refreshes the hover state from _currentHover, which the disable
                // already cleared, so it stays None until the next Update finds a hotspot.
                RefreshHoverState();
            }
        }
    }
}
