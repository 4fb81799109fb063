/*
 * Fills a plain slot's icon and name label from an ItemDefinition, with no pointer handling.
 */
using UnityEngine;
using UnityEngine.UI;
using TMPro;

namespace NORDERIA.UI.Inventory
{
    public sealed class ItemSlot : MonoBehaviour
    {
        [Header("UI")]
        [Tooltip("Icono del ítem (Image).")]
        [SerializeField] private Image icon;
        [Tooltip("Nombre del ítem (TMP_Text).")]
        [SerializeField] private TMP_Text nameLabel;

        public void Setup(ItemDefinition item)
        {
            // A null item leaves the slot unchanged.
            if (item == null) return;
            if (icon != null)
            {
                icon.sprite = item.Icon;
                icon.enabled = item.Icon != null;
            }
            // A blank display name falls back to the item id.
            if (nameLabel != null)
                nameLabel.text = string.IsNullOrEmpty(item.DisplayName) ? item.Id : item.DisplayName;
        }
    }
}
