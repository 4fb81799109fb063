using System;
using System.Collections.Generic;
using UnityEngine;
using NORDERIA.Bootstrap;
using NORDERIA.GameState;
namespace NORDERIA.UI.Inventory
{
    /// <summary>
    /// Servicio de inventario.
    ///
    /// Responsabilidades:
    /// - Mantener la lista de ítems del jugador como fuente de verdad, vía GameStateService (Current.inventory).
    /// - Añadir / quitar ítems.
    /// - Consultar si existe un ítem.
    /// - Gestionar el ítem seleccionado.
    /// - Emitir eventos cuando el inventario cambia (otros sistemas se suscriben):
    ///   OnItemAdded, OnItemRemoved, OnInventoryChanged, OnSelectionChanged.
    ///
    /// Qué guarda un slot:
    /// - El inventario guarda SOLO ids (string). Es la fuente de verdad de "qué ítems tiene el jugador".
    /// - La información visible de cada ítem (nombre, icono) se resuelve al mostrarlo:
    ///   id → ItemCatalog → ItemDefinition. Así cambiar un artículo
    ///   se hace en un único sitio (el catálogo) y no hay que migrar guardados viejos.
    ///</summary>
    public sealed class InventoryService : MonoBehaviour
    {
        [Header("Catálogo")]
        [SerializeField] private ItemCatalog catalog;
        [Header("Debug")]
        [SerializeField] private bool debugLogs;
        // Gestor de estado de la partida.
        private GameStateService _gameState;

        // === PROPIEDADES PÚBLICAS ===
        /// <summary>Catálogo de ítems (ScriptableObject). Puede referenciarse aquí o leerse de Resources en Initialize.</summary>
        public ItemCatalog Catalog => catalog;
        /// <summary>Id del ítem actualmente seleccionado (null si no hay nada seleccionado).</summary>
        public string SelectedItemId { get; private set; }

        public event Action<string> OnItemAdded;
        public event Action<string> OnItemRemoved;
        public event Action OnInventoryChanged;
        /// <summary>Evento que se dispara cuando cambia el ítem seleccionado.</summary>
        public event Action<string> OnSelectionChanged;

        // === MÉTODOS PÚBLICOS ===
        /// <summary>Inicializa el servicio con el gestor de estado y el catálogo de ítems.</summary>
        public void Initialize(GameStateService gameState)
        {
            // On null, any earlier _gameState is kept and the catalog is not loaded.
            if (gameState == null)
            {
                Debug.LogError("[InventoryService] Initialize recibió GameStateService null.");
                return;
            }
            _gameState = gameState;
            // Cargar el catálogo del Inspector o de Resources si llega vacío.
            if (catalog == null)
            {
                // The path is relative to a Resources folder.
                catalog = Resources.Load<ItemCatalog>("Config/ItemCatalog");
                if (catalog == null)
                {
                    Debug.LogWarning("[InventoryService] ItemCatalog no encontrado (Inspector ni Resources/Config/ItemCatalog).");
                }
            }
        }
        /// <summary>Devuelve una vista de solo lectura de la lista actual de ids (desde GameStateService).</summary>
        public IReadOnlyList<string> GetItems()
        {
            if (_gameState == null || _gameState.Current == null)
            {
                return Array.Empty<string>();
            }
            // No copy is made here, so callers see later adds and removes.
            return _gameState.Current.inventory;
        }
        /// <summary>Comprueba si el jugador ya tiene un ítem con ese id.</summary>
        public bool HasItem(string id)
        {
            if (string.IsNullOrEmpty(id))
            {
                return false;
            }
            if (_gameState == null || _gameState.Current == null)
            {
                return false;
            }
            // List.Contains uses the default string equality, which is case-sensitive: "pick" and
            // "Pick" are different ids.
            return _gameState.Current.inventory.Contains(id);
        }
        /// <summary>
        /// Añade un ítem al inventario.
        /// Si ya existe uno con ese id, se ignora (devuelve false).
        /// Devuelve true si se añadió.
        ///</summary>
        public bool AddItem(string id)
        {
            if (string.IsNullOrEmpty(id))
            {
                Debug.LogWarning("[InventoryService] AddItem con id vacío.");
                return false;
            }
            if (_gameState == null || _gameState.Current == null)
            {
                Debug.LogError("[InventoryService] AddItem sin GameState inicializado.");
                return false;
            }
            // Each id is held at most once. RemoveItem relies on this, since List.Remove drops
            // only the first match.
            if (_gameState.Current.inventory.Contains(id))
            {
                if (debugLogs)
                {
                    Debug.Log($"[InventoryService] AddItem('{id}'): ya existe. Ignorado.");
                }
                return false;
            }
            // Si el catálogo está enlazado, comprobar que el id exista allí (aviso, no bloqueo).
            if (catalog != null && !catalog.TryGet(id, out _))
            {
                Debug.LogWarning($"[InventoryService] AddItem('{id}'): no está en el ItemCatalog. Se añade igualmente.");
            }
            _gameState.Current.inventory.Add(id);
            if (debugLogs)
            {
                Debug.Log($"[InventoryService] AddItem('{id}').");
            }
            // OnItemAdded is raised before OnInventoryChanged.
            OnItemAdded?.Invoke(id);
            OnInventoryChanged?.Invoke();
            return true;
        }
        /// <summary>
        /// Quita un ítem del inventario.
        /// Devuelve true si existía y se quitó.
        /// </summary>
        public bool RemoveItem(string id)
        {
            if (string.IsNullOrEmpty(id))
            {
                return false;
            }
            if (_gameState == null || _gameState.Current == null)
            {
                return false;
            }
            if (!_gameState.Current.inventory.Remove(id))
            {
                if (debugLogs)
                {
                    Debug.Log($"[InventoryService] RemoveItem('{id}'): no existe. Ignorado.");
                }
                return false;
            }
            // Si el ítem que se quita estaba seleccionado, soltarlo también.
            if (SelectedItemId == id)
            {
                // The selection is dropped before the removal events, so listeners never see a
                // selection pointing at an id that is no longer held.
                ClearSelection();
            }
            if (debugLogs)
            {
                Debug.Log($"[InventoryService] RemoveItem('{id}').");
            }
            OnItemRemoved?.Invoke(id);
            OnInventoryChanged?.Invoke();
            return true;
        }
        /// <summary>Vacía el inventario por completo.</summary>
        public void Clear()
        {
            if (_gameState == null || _gameState.Current == null)
            {
                return;
            }
            _gameState.Current.inventory.Clear();
            // No OnItemRemoved is raised per id, only a single OnInventoryChanged.
            ClearSelection();
            OnInventoryChanged?.Invoke();
        }
        /// <summary>Selecciona un ítem del inventario. Devuelve false si el id está vacío o el ítem no existe.</summary>
        public bool SelectItem(string id)
        {
            if (string.IsNullOrEmpty(id))
            {
                return false;
            }
            // Verificar que el ítem exista en el inventario
            if (!HasItem(id))
            {
                return false;
            }
            // Si ya está seleccionado, no disparar evento
            if (SelectedItemId == id)
            {
                // Re-selecting the same id succeeds without raising OnSelectionChanged.
                return true;
            }
            SelectedItemId = id;
            if (debugLogs)
            {
                Debug.Log($"[InventoryService] SelectItem('{id}').");
            }
            // Notificar el cambio de selección
            OnSelectionChanged?.Invoke(SelectedItemId);
            return true;
        }
        /// <summary>Suelta cualquier ítem seleccionado.</summary>
        public void ClearSelection()
        {
            // SelectItem never stores an empty id, so null is the only "nothing selected" value.
            if (SelectedItemId == null)
            {
                return;
            }
            SelectedItemId = null;
            if (debugLogs)
            {
                Debug.Log("[InventoryService] ClearSelection().");
            }
            // Notificar el cambio de selección
            OnSelectionChanged?.Invoke(null);
        }
    }
}
