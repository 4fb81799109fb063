using System;
using System.Collections;
using System.Collections.Generic;
using UnityEngine;
using UnityEngine.Serialization;
using NORDERIA.Bootstrap;
using NORDERIA.Characters;
using NORDERIA.Friends;
using NORDERIA.Gameplay;
using NORDERIA.Input;
using NORDERIA.Save;
using NORDERIA.UI;
using NORDERIA.UI.Cursor;
using NORDERIA.UI.Inventory;
namespace NORDERIA.UI.Inventory
{
    /// <summary>
    /// Inventario: maneja el panel UI (abrir/cerrar) y los ítems instanciados.
    ///
    /// Reglas:
    /// - Ítem seleccionado = el cursor pasa a modo ítem (CursorManager.EnterItemMode/ExitItemMode)
    ///   y cada ItemInventory refleja su estado con SetSelected(bool).
    /// - Con un ítem seleccionado el panel no se abre, no se cierra ni se autocierra.
    ///
    /// Autocierre:
    /// - Se lee de FriendSettingsData del amigo activo (o del fallback del Inspector).
    /// - Si se vuelve a programar, la cuenta anterior se cancela y se crea una nueva.
    /// - Si el puntero entra en el panel, se cancela el cierre pendiente.
    /// - Si el puntero sale del panel, se programa un cierre nuevo.
    /// </summary>
    public sealed class InventoryController : MonoBehaviour
    {
        [Header("Referencias")]
        [SerializeField] private GameObject panelRoot;
        [SerializeField] private Transform itemsContainer;
        [SerializeField] private ItemSlot itemSlotTemplate;
        [Header("Referencias (Chaval)")]
        [SerializeField] private ClickToMoveController chavalController;
        [Header("Apertura automática")]
        [SerializeField] private bool autoOpenOnItemAdded = true;
        [SerializeField] private float openDelaySeconds = 1.0f;
        [Header("Autocierre")]
        [Tooltip("Fallback de segundos si no hay FriendSettingsData. El valor real se lee de FriendSettingsData.")]
        [SerializeField] private float autoCloseSecondsFallback = 3.0f;
        [Header("Debug")]
        [SerializeField] private bool debugLogs;
        // Transición de escena
        // Al cambiar de escena el controlador se recrea con el panel cerrado. Estos datos
        // estáticos guardan el estado del panel en OnDisable para restaurarlo una vez en Start().
        private static bool s_hasSceneTransitionSnapshot;
        /// <summary>
        /// These are static because the controller instance is recreated after a scene change and
        /// only static data outlives it.
        /// </summary>
        private static bool s_wasOpenBeforeSceneChange;
        private static bool s_hadAutoCloseBeforeSceneChange;
        // Estado
        private InventoryService _inventoryService;
        private GameplayContextController _gameplayContext;
        private CursorManager _cursorManager;
        private readonly List<ItemSlot> _spawned = new List<ItemSlot>();
        private readonly List<ItemInventory> _spawnedItems = new List<ItemInventory>();
        private Coroutine _autoOpenRoutine;      // Delay antes de abrir automáticamente
        private Coroutine _autoCloseRoutine;     // Periodo pasivo antes de cerrar

        // === PROPIEDADES PÚBLICAS ===
        public bool IsOpen { get; private set; }
        /// <summary>Evento que se dispara cuando el panel cambia de estado abierto/cerrado.</summary>
        public event Action<bool> OnOpenChanged;

        // === MÉTODOS DE UNITY ===
        private void Awake()
        {
            // The services are resolved once here. If AppRoot does not exist yet, they stay null
            // for this component's life and most methods do nothing.
            _inventoryService = AppRoot.Exists ? AppRoot.Instance.InventoryService : null;
            _gameplayContext = AppRoot.Exists ? AppRoot.Instance.GameplayContext : null;
            _cursorManager = AppRoot.Exists ? AppRoot.Instance.CursorManager : null;
            if (panelRoot == null) Debug.LogError("[InventoryController] Falta panelRoot.", this);
            if (itemsContainer == null) Debug.LogError("[InventoryController] Falta itemsContainer.", this);
            if (itemSlotTemplate == null) Debug.LogError("[InventoryController] Falta itemSlotTemplate.", this);
            // --- Ocultar template si ya está en escena (evita que se vea un cuadrado en runtime) ---
            if (itemSlotTemplate != null)
                itemSlotTemplate.gameObject.SetActive(false);
        }
        private void OnEnable()
        {
            // Subscribing here and unsubscribing in OnDisable keeps a disabled controller from
            // reacting to inventory events.
            if (_inventoryService != null)
            {
                _inventoryService.OnInventoryChanged += HandleInventoryChanged;
                _inventoryService.OnItemAdded += HandleItemAdded;
                _inventoryService.OnSelectionChanged += HandleSelectionChanged;
            }
            // Every enable starts closed without raising OnOpenChanged. Start may reopen the panel
            // from the snapshot.
            if (panelRoot != null)
                panelRoot.SetActive(false);
            IsOpen = false;
        }
        private void Start()
        {
            // With no snapshot, as on first load, there is nothing to restore.
            if (!s_hasSceneTransitionSnapshot)
            {
                return;
            }
            
            bool wasOpenBeforeSceneChange = s_wasOpenBeforeSceneChange;
            bool hadAutoCloseBeforeSceneChange = s_hadAutoCloseBeforeSceneChange;
            // The snapshot is cleared before any early return, so it is used at most once.
            s_hasSceneTransitionSnapshot = false;
            s_wasOpenBeforeSceneChange = false;
            s_hadAutoCloseBeforeSceneChange = false;
            
            if (!wasOpenBeforeSceneChange)
            {
                return;
            }
            
            // El panel estaba abierto antes de la transición.
            // Si había (o hay ahora) autocierre activo, se deja cerrado en la nueva escena;
            // si no, se reabre y se restaura su contenido.
            var autoCloseSettings = GetAutoCloseSettings();
            // "Active" means enabled with a positive period, the same test
            // ScheduleAutoCloseIfEnabled applies.
            bool hasActiveAutoClose = autoCloseSettings.autoClose && autoCloseSettings.seconds > 0.0f;
            if (hadAutoCloseBeforeSceneChange || hasActiveAutoClose)
            {
                IsOpen = false;
                if (panelRoot != null)
                    panelRoot.SetActive(false);
                ClearItems();
                CancelAutoClose();
                return;
            }
            
            // No reabrir si el jugador tiene un ítem en cursor.
            if (_inventoryService != null && !string.IsNullOrEmpty(_inventoryService.SelectedItemId))
            {
                // The snapshot is already cleared at this point, so the panel stays closed for
                // good and is not reopened later.
                return;
            }
            
            IsOpen = true;
            if (panelRoot != null)
                panelRoot.SetActive(true);
            Refresh();
            OnOpenChanged?.Invoke(true);
            // Solo volver a programar el autocierre cuando la configuración actual lo pide.
            ScheduleAutoCloseIfEnabled();
        }
        private void OnDisable()
        {
            // This is read before the coroutines below are stopped, because stopping them nulls
            // this field.
            bool hadPendingAutoClose = _autoCloseRoutine != null;
            var autoCloseSettings = GetAutoCloseSettings();
            bool hasActiveAutoClose = autoCloseSettings.autoClose && autoCloseSettings.seconds > 0.0f;
            // The snapshot is written on every disable, not only on scene unload. Only the next
            // Start of an instance reads it.
            s_hasSceneTransitionSnapshot = true;
            s_wasOpenBeforeSceneChange = IsOpen;
            s_hadAutoCloseBeforeSceneChange = IsOpen
                && (hadPendingAutoClose || hasActiveAutoClose);
            
            if (_inventoryService != null)
            {
                _inventoryService.OnInventoryChanged -= HandleInventoryChanged;
                _inventoryService.OnItemAdded -= HandleItemAdded;
                _inventoryService.OnSelectionChanged -= HandleSelectionChanged;
            }
            
            if (_autoOpenRoutine != null)
            {
                StopCoroutine(_autoOpenRoutine);
                _autoOpenRoutine = null;
            }
            
            if (_autoCloseRoutine != null)
            {
                StopCoroutine(_autoCloseRoutine);
                _autoCloseRoutine = null;
            }
        }
        private void Update()
        {
            if (!IsOpen)
                return;
            if (_inventoryService == null)
                return;
            // The key only acts here while the panel is open and an item is held. Otherwise this
            // branch does nothing.
            if (GameInput.ToggleInventoryPressed())
            {
                // Con un ítem en cursor, la tecla de inventario suelta el ítem en lugar de cerrar el panel.
                if (!string.IsNullOrEmpty(_inventoryService.SelectedItemId))
                {
                    CancelAutoClose();
                    ReleaseSelectedItem();
                    return;
                }
            }
        }
        // === MÉTODOS PÚBLICOS ===
        /// <summary>Abre el panel manualmente.</summary>
        public void Open()
        {
            // An already open panel does not reschedule auto-close.
            if (IsOpen) return;
            // No abrir si hay un ítem seleccionado (el jugador está en modo ítem).
            if (_inventoryService != null && !string.IsNullOrEmpty(_inventoryService.SelectedItemId))
            {
                // While an item is held, the panel shows a toast instead of opening.
                ShowLeaveItemToast();
                return;
            }
            IsOpen = true;
            if (panelRoot != null)
                panelRoot.SetActive(true);
            Refresh();
            OnOpenChanged?.Invoke(true);
            ScheduleAutoCloseIfEnabled();
        }
        /// <summary>Abre el panel automáticamente (para apertura por recoger ítem).</summary>
        private void OpenAutomatically()
        {
            // Unlike Open, there is no selected-item check here. ScheduleAutoCloseIfEnabled still
            // won't schedule while an item is held.
            if (IsOpen) return;
            IsOpen = true;
            if (panelRoot != null)
                panelRoot.SetActive(true);
            Refresh();
            OnOpenChanged?.Invoke(true);
            ScheduleAutoCloseIfEnabled();
        }
        /// <summary>Cierra manualmente.</summary>
        public void Close()
        {
            if (!IsOpen)
                return;
            // No cerrar si hay un ítem seleccionado (el jugador está en modo ítem).
            if (_inventoryService != null && !string.IsNullOrEmpty(_inventoryService.SelectedItemId))
            {
                ShowLeaveItemToast();
                return;
            }
            IsOpen = false;
            if (panelRoot != null)
                panelRoot.SetActive(false);
            // Slots are destroyed on close and rebuilt by Refresh on open, so a closed panel holds
            // no slot instances.
            ClearItems();
            CancelAutoClose();
            OnOpenChanged?.Invoke(false);
        }
        /// <summary>Alterna visibilidad.</summary>
        public void Toggle()
        {
            if (IsOpen)
            {
                Close();
                return;
            }
            // Toggle goes through Open and Close, so the held-item block and its toast apply in
            // both directions.
            Open();
        }
        /// <summary>Forzar estado cerrado.</summary>
        public void ResetToClosed()
        {
            if (!IsOpen)
                return;
            // Unlike Close, this ignores a held item. The selection and the cursor's item mode are
            // left as they are.
            IsOpen = false;
            if (panelRoot != null)
                panelRoot.SetActive(false);
            ClearItems();
            CancelAutoClose();
            OnOpenChanged?.Invoke(false);
        }
        /// <summary>
        /// Suelta el ítem seleccionado desde fuera del propio slot:
        /// limpia la selección, saca el cursor del modo ítem y desbloquea el movimiento del chaval.
        /// </summary>
        public void ReleaseSelectedItem()
        {
            if (_inventoryService == null)
                return;
            // The selection is cleared first because ScheduleAutoCloseIfEnabled below refuses to
            // schedule while SelectedItemId is set.
            _inventoryService.ClearSelection();
            if (_cursorManager != null && _cursorManager.IsValid)
                _cursorManager.ExitItemMode();
            if (chavalController != null)
                chavalController.SetMovementLocked(false);
            // Soltar el ítem es una acción confirmada sobre el panel: volvemos a programar
            // el autocierre usando el mismo criterio que cuando el panel se abre manualmente.
            // Así, con el ajuste activo, el panel se cierra tras el periodo configurado.
            ScheduleAutoCloseIfEnabled();
        }
        /// <summary>
        /// Cancela cualquier cuenta atrás de autocierre que esté en curso.
        ///</summary>
        public void CancelAutoClose()
        {
            // With nothing pending, this does nothing.
            if (_autoCloseRoutine == null)
                return;
            StopCoroutine(_autoCloseRoutine);
            _autoCloseRoutine = null;
        }
        /// <summary>
        /// Cancela el autocierre cuando el jugador entra en el panel.
        /// El panel no se cerrará mientras el jugador esté dentro.
        ///</summary>
        public void NotifyPanelHoverEnter()
        {
            CancelAutoClose();
        }
        /// <summary>
        /// Reanuda el autocierre cuando el jugador sale del panel.
        /// El panel se cerrará tras el periodo de autocierre.
        ///</summary>
        public void NotifyPanelHoverExit()
        {
            // Al sacar el puntero, reanudamos el contador principal de autocierre.
            ScheduleAutoCloseIfEnabled();
        }
        /// <summary>
        /// Compatibilidad con slots que todavía llamen a estos métodos.
        /// Con la regla actual, items y panel siguen la misma lógica de hover.
        ///</summary>
        public void NotifyItemHoverEnter()
        {
            NotifyPanelHoverEnter();
        }
        /// <summary>
        /// Compatibilidad con slots que todavía llamen a estos métodos.
        /// Con la regla actual, items y panel siguen la misma lógica de hover.
        ///</summary>
        public void NotifyItemHoverExit()
        {
            NotifyPanelHoverExit();
        }
        /// <summary>
        /// Recalcula el periodo de autocierre tras cambiar el amigo activo.
        /// </summary>
        public void RefreshAutoCloseSettings()
        {
            // The settings are read here only for the log. The scheduling call reads them again.
            var settings = GetAutoCloseSettings();
            if (debugLogs)
            {
                Debug.Log($"[InventoryController] Autocierre: autoClose={settings.autoClose}, seconds={settings.seconds}.");
            }
            ScheduleAutoCloseIfEnabled();
        }
        // === MÉTODOS PRIVADOS ===
        /// <summary>
        /// Programa el cierre automático del panel.
        /// - si se llama varias veces seguidas, cancela la cuenta anterior y crea una nueva;
        /// - si el panel está cerrado no programa nada;
        /// - si hay un ítem seleccionado, no se programa;
        /// - si el autocierre está desactivado o su periodo es 0, no se programa.
        ///</summary>
        private void ScheduleAutoCloseIfEnabled()
        {
            // Cancelling first means every early return below leaves no pending countdown. For
            // example, closing the panel or holding an item leaves no timer.
            CancelAutoClose();
            if (!IsOpen) return;
            if (_inventoryService != null && !string.IsNullOrEmpty(_inventoryService.SelectedItemId)) return;
            (bool autoClose, float seconds) = GetAutoCloseSettings();
            if (!autoClose || seconds <= 0f) return;
            _autoCloseRoutine = StartCoroutine(AutoCloseRoutine(seconds));
        }
        private IEnumerator AutoCloseRoutine(float seconds)
        {
            // Scaled time is used, unlike the toast, so the countdown stops while Time.timeScale
            // is 0.
            yield return new WaitForSeconds(seconds);
            // La espera ha terminado: liberar la referencia a esta corrutina.
            _autoCloseRoutine = null;
            // The state may have changed during the wait, so it is checked again before closing.
            if (!IsOpen) yield break;
            // Si el usuario ha seleccionado un ítem mientras esperaba, no se cierra.
            if (_inventoryService != null && !string.IsNullOrEmpty(_inventoryService.SelectedItemId)) yield break;
            // The settings are read again so that a change of active friend during the wait can
            // cancel the close. The new period is not waited again; it only decides whether to
            // close.
            (bool autoClose, float retrySeconds) = GetAutoCloseSettings();
            if (!autoClose || retrySeconds <= 0f) yield break;
            // Close repeats the held-item check and returns without closing if an item is held.
            Close();
        }
        /// <summary>
        /// Disabled settings give (false, 0). A negative period is clamped, for example -2 becomes
        /// 0, which turns scheduling off. Without AppRoot, friends or settings, the Inspector
        /// fallback is used and always counts as enabled.
        /// </summary>
        private (bool autoClose, float seconds) GetAutoCloseSettings()
        {
            if (AppRoot.Exists)
            {
                FriendsService friends = AppRoot.Instance.Friends;
                if (friends != null)
                {
                    FriendSettingsData settings = friends.GetActiveFriendSettings();
                    if (settings != null)
                    {
                        if (!settings.autoCloseInventory)
                        {
                            return (false, 0f);
                        }
                        return (true, Mathf.Max(0f, settings.autoCloseInventorySeconds));
                    }
                }
            }
            return (true, Mathf.Max(0f, autoCloseSecondsFallback));
        }
        private void HandleInventoryChanged()
        {
            // A closed panel has no slots. Refresh runs when it opens.
            if (!IsOpen)
                return;
            Refresh();
        }
        private void HandleItemAdded(string itemId)
        {
            if (!autoOpenOnItemAdded) return;
            if (IsOpen) return;
            // Auto-open only starts from a closed panel in the World gameplay context.
            if (_gameplayContext != null && _gameplayContext.Current != GameplayContext.World) return;
            // A new pickup restarts the delay. With openDelaySeconds 1.0, two pickups 0.5 s apart
            // open the panel 1.0 s after the second one.
            if (_autoOpenRoutine != null)
            {
                StopCoroutine(_autoOpenRoutine);
                _autoOpenRoutine = null;
            }
            _autoOpenRoutine = StartCoroutine(AutoOpenRoutine(itemId));
        }
        private IEnumerator AutoOpenRoutine(string itemId)
        {
            // With a delay of 0 or less there is no wait, and the panel opens inside the
            // StartCoroutine call.
            if (openDelaySeconds > 0f)
                yield return new WaitForSeconds(openDelaySeconds);
            // La espera ha terminado: liberar la referencia a esta corrutina.
            _autoOpenRoutine = null;
            if (IsOpen) yield break;
            // The gameplay context may have left World during the delay.
            if (_gameplayContext != null && _gameplayContext.Current != GameplayContext.World) yield break;
            OpenAutomatically();
        }
        private void HandleSelectionChanged(string selectedId)
        {
            // Al cambiar la selección desde cualquier origen, cancelar autocierre:
            // el panel no se cierra mientras haya un ítem en mano.
            CancelAutoClose();

            // Gestión del cursor (cambio de cursor del mouse)
            if (_cursorManager != null && _cursorManager.IsValid)
            {
                // When the item is not in the catalog, the cursor values stay null, zero and Auto,
                // but item mode is still entered.
                if (!string.IsNullOrEmpty(selectedId))
                {
                    // Obtener datos del ítem para el cursor
                    Sprite cursorIcon = null;
                    Texture2D cursorTexture = null;      // Estado 1
                    Texture2D cursorTextureOn = null;    // Estado 2
                    Vector2 hotspot = Vector2.zero;
                    CursorMode mode = CursorMode.Auto;
                    if (_inventoryService != null && _inventoryService.Catalog != null)
                    {
                        if (_inventoryService.Catalog.TryGet(selectedId, out ItemDefinition itemDef))
                        {
                            if (itemDef != null)
                            {
                                cursorIcon = itemDef.Icon;
                                cursorTexture = itemDef.CursorTexture;
                                cursorTextureOn = itemDef.CursorTextureOn;
                                hotspot = itemDef.CursorHotspot;
                                mode = itemDef.CursorMode;
                            }
                        }
                    }
                    // EnterItemMode ignores a second call, so a held item leaves item mode first.
                    _cursorManager.ExitItemMode();
                    _cursorManager.EnterItemMode(cursorIcon, cursorTexture, cursorTextureOn, hotspot, mode);
                }
                else
                {
                    _cursorManager.ExitItemMode();
                }
            }
            // Se itera sobre todos los slots activos para que cada ItemInventory se configure
            // según si él mismo es el seleccionado o no.
            for (int i = 0; i < _spawnedItems.Count; i++)
            {
                ItemInventory itemInventory = _spawnedItems[i];
                if (itemInventory == null) continue;
                // A null selectedId matches no slot, so every slot is deselected.
                bool isSelected = itemInventory.ItemId == selectedId;
                itemInventory.SetSelected(isSelected);
            }
        }
        private void Refresh()
        {
            // Every Refresh destroys and re-creates all slots, one for each held id.
            ClearItems();
            if (_inventoryService == null || itemSlotTemplate == null || itemsContainer == null)
                return;
            IReadOnlyList<string> items = _inventoryService.GetItems();
            if (items == null)
                return;
            for (int i = 0; i < items.Count; i++)
            {
                string id = items[i];
                // Empty ids are skipped and get no slot.
                if (string.IsNullOrEmpty(id))
                    continue;
                ItemDefinition def = null;
                if (_inventoryService.Catalog != null)
                {
                    // If the id is missing from the catalog, def stays null and the slot is still
                    // created with it.
                    _inventoryService.Catalog.TryGet(id, out def);
                }
                ItemSlot slot = Instantiate(itemSlotTemplate, itemsContainer);
                // --- Activar explícitamente la instancia (el template está desactivado) ---
                slot.gameObject.SetActive(true);
                slot.Setup(def);
                // Configurar componente ItemInventory si el slot lo tiene
                ItemInventory itemInventory = slot.GetComponent<ItemInventory>();
                // Slots without an ItemInventory are shown but not tracked, so they never show
                // selection.
                if (itemInventory != null)
                {
                    itemInventory.Setup(def, id);
                    var isSelected = (id == _inventoryService.SelectedItemId);

                    // Aplicar la selección visual siempre, también con false,
                    // para quitar un estado seleccionado previo.
                    itemInventory.SetSelected(isSelected);

                    _spawnedItems.Add(itemInventory);
                }
                _spawned.Add(slot);
            }
        }
        private void ClearItems()
        {
            for (int i = 0; i < _spawned.Count; i++)
            {
                ItemSlot slot = _spawned[i];
                if (slot != null)
                {
                    // Destroy takes effect at the end of the frame, so the old slot objects stay
                    // under itemsContainer until then.
                    Destroy(slot.gameObject);
                }
            }
            _spawned.Clear();
            // Limpiar también la lista de ItemInventory spawneados.
            _spawnedItems.Clear();
            // Al limpiar, volver a desactivar el template (ya quedó fuera de uso).
            if (itemSlotTemplate != null)
                itemSlotTemplate.gameObject.SetActive(false);
        }
        private void ShowLeaveItemToast()
        {
            if (AppRoot.Exists && AppRoot.Instance.MsgMaster != null)
            {
                // These strings are a category and a key for MsgMaster's message lookup.
                AppRoot.Instance.MsgMaster.ShowToastFromId("inventory", "leave_item_first");
            }
            else
            {
                Debug.LogWarning("[InventoryController] MsgMaster no disponible para Toast 'leave_item_first'.");
            }
        }
    }
}
