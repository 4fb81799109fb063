/*
 * Adds the item id "pick" to the shared inventory service at start, logging the result, or warns
 * when the app root or service is missing.
 */
using UnityEngine;
using NORDERIA.Bootstrap;
namespace NORDERIA.UI.Inventory
{
    /// <summary>
    /// Test del inventario: mete la pick en el inventario al arrancar.
    ///</summary>
    public sealed class InventoryTest : MonoBehaviour
    {
        [SerializeField] private bool debugLogs = true;

        private void Start()
        {
            if (AppRoot.Exists && AppRoot.Instance.InventoryService != null)
            {
                // False when the id is already held, since AddItem ignores duplicates.
                bool added = AppRoot.Instance.InventoryService.AddItem("pick");
                if (debugLogs)
                {
                    Debug.Log($"[InventoryTest] AddItem('pick') → {added}.");
                }
            }
            else
            {
                Debug.LogWarning("[InventoryTest] AppRoot o InventoryService no disponible.");
            }
        }
    }
}
