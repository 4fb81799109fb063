/*
 * Wires two button and panel pairs while this component is enabled: a button's OnClick calls its
 * panel's Toggle, and that panel's OnOpenChanged event calls the button's SetInUse. A pair is
 * skipped when either of its references is unassigned. OnDisable removes exactly the handlers that
 * OnEnable added, under the same checks.
 */
using UnityEngine;
using NORDERIA.UI.Bloc;
using NORDERIA.UI.Inventory;

namespace NORDERIA.UI.HUD
{
    /// <summary>
    /// Une los botones del HUD con sus paneles: el click abre o cierra el panel y el panel
    /// abierto muestra su botón en uso.
    /// </summary>
    public sealed class HudButtonBindings : MonoBehaviour
    {
        [SerializeField] private HudButton inventoryButton;
        [SerializeField] private InventoryController inventory;
        [SerializeField] private HudButton blocButton;
        [SerializeField] private BlocController bloc;

        private void OnEnable()
        {
            if (inventoryButton != null && inventory != null)
            {
                inventoryButton.OnClick += inventory.Toggle;
                inventory.OnOpenChanged += inventoryButton.SetInUse;
            }

            if (blocButton != null && bloc != null)
            {
                blocButton.OnClick += bloc.Toggle;
                bloc.OnOpenChanged += blocButton.SetInUse;
            }
        }

        /// <summary>
        /// Unsubscribing here leaves one handler per pair across enable cycles. Without it, each
        /// re-enable would add another handler. The panels' events would also keep calling into the
        /// buttons after this component is gone.
        /// </summary>
        private void OnDisable()
        {
            if (inventoryButton != null && inventory != null)
            {
                inventoryButton.OnClick -= inventory.Toggle;
                inventory.OnOpenChanged -= inventoryButton.SetInUse;
            }

            if (blocButton != null && bloc != null)
            {
                blocButton.OnClick -= bloc.Toggle;
                bloc.OnOpenChanged -= blocButton.SetInUse;
            }
        }
    }
}
