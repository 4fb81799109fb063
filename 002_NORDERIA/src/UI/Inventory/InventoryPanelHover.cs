using UnityEngine;
using UnityEngine.EventSystems;

namespace NORDERIA.UI.Inventory
{
    /// <summary>
    /// Indica a InventoryController cuándo el puntero está sobre el panel/interior visual del inventario.
    /// Debe colocarse en GameObjects del panel que reciban raycasts UI cuando el puntero esté encima.
    ///</summary>
    public sealed class InventoryPanelHover : MonoBehaviour, IPointerEnterHandler, IPointerExitHandler
    {
        [SerializeField] private InventoryController inventoryController;

        private void Awake()
        {
            if (inventoryController == null)
            {
                // The search includes inactive objects and runs only once here. With several
                // controllers in the scene it takes the first one found, so assign the field when
                // that matters.
                inventoryController = FindFirstObjectByType<InventoryController>(FindObjectsInactive.Include);
            }
        }

        /// <summary>
        /// Entering cancels the countdown and leaving starts a full new period; it is not resumed.
        /// </summary>
        public void OnPointerEnter(PointerEventData eventData)
        {
            if (inventoryController != null)
            {
                inventoryController.NotifyPanelHoverEnter();
            }
        }

        public void OnPointerExit(PointerEventData eventData)
        {
            if (inventoryController != null)
            {
                inventoryController.NotifyPanelHoverExit();
            }
        }
    }
}
