using System.Collections.Generic;
using UnityEngine;
namespace NORDERIA.UI.Inventory
{
    /// <summary>
    /// Catálogo central de ítems (ScriptableObject).
    /// Mapea un id string (el que se guarda en el inventario y se usa
    /// en los triggers del mapa) a su definición (ItemDefinition).
    /// Pensado para vivir en Resources y cargarse desde InventoryService
    /// si no se referencia por el Inspector.
    /// </summary>
    [CreateAssetMenu(fileName = "ItemCatalog", menuName = "NORDERIA/Inventory/Item Catalog")]
    public sealed class ItemCatalog : ScriptableObject
    {
        [Header("Ítems")]
        [Tooltip("Lista de todos los ItemDefinition del juego. El id debe ser único.")]
        [SerializeField] private List<ItemDefinition> items = new List<ItemDefinition>();

        /// <summary>
        /// Null until OnEnable or the first TryGet builds it.
        /// </summary>
        private Dictionary<string, ItemDefinition> _index;

        /// <summary>Lista de ítems definidos en el catálogo.</summary>
        public IReadOnlyList<ItemDefinition> Items => items;

        private void OnEnable()
        {
            // Changes to items after this are not seen until RebuildIndex is called.
            RebuildIndex();
        }

        /// <summary>Reconstruye el índice por id. Llamar si se modifica la lista en PlayMode.</summary>
        public void RebuildIndex()
        {
            _index = new Dictionary<string, ItemDefinition>();
            if (items == null)
            {
                return;
            }
            for (int i = 0; i < items.Count; i++)
            {
                var def = items[i];
                if (def == null)
                    continue;
                // Entries with a null or empty id can never be found.
                if (string.IsNullOrEmpty(def.Id))
                    continue;
                // The first entry wins: with two "pick" entries, the one earlier in the list is
                // returned.
                if (_index.ContainsKey(def.Id))
                {
                    Debug.LogWarning($"[ItemCatalog] Id duplicado: '{def.Id}'. Se mantiene el primero.");
                    continue;
                }
                _index[def.Id] = def;
            }
        }

        /// <summary>Intenta obtener la definición por id.</summary>
        public bool TryGet(string id, out ItemDefinition item)
        {
            item = null;
            if (string.IsNullOrEmpty(id))
            {
                return false;
            }
            // This covers a lookup that arrives before OnEnable has built the index.
            if (_index == null)
            {
                RebuildIndex();
            }
            // The default comparer is ordinal and case-sensitive, matching the comparison in
            // InventoryService.
            return _index.TryGetValue(id, out item);
        }

        /// <summary>Devuelve la definición o null si no existe.</summary>
        public ItemDefinition Get(string id)
        {
            if (TryGet(id, out var item))
                return item;
            return null;
        }
    }
}
