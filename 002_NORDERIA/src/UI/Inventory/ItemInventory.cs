/*
 * Drives one inventory slot. Setup fills the icon and name from an ItemDefinition. Hover shows the
 * name on a HotspotHoverLabel and tells the parent InventoryController. A left click acts
 * according to the cursor type selected in the CursorManager: Action asks InventoryService to put
 * the item in hand and locks Chaval's movement, while Perceive and Talk resolve a line and show it
 * in a MindBubble anchored on Chaval. Services come from AppRoot in Awake, and SetSelected dims
 * the slot and stops it taking pointer input while the item is held.
 */
using UnityEngine;
using UnityEngine.EventSystems;
using UnityEngine.UI;
using TMPro;
using NORDERIA.GameState;
using NORDERIA.Bootstrap;
using NORDERIA.Interactions;
using NORDERIA.UI.Cursor;

namespace NORDERIA.UI.Inventory
{
    public sealed class ItemInventory : MonoBehaviour,
        IPointerClickHandler,
        IPointerEnterHandler,
        IPointerExitHandler,
        IPointerMoveHandler
    {
        [Header("Referencias UI")]
        [SerializeField] private Image icon;
        [SerializeField] private TMP_Text nameLabel;
        [SerializeField] private CanvasGroup canvasGroup;

        [Header("Referencias de escena")]
        [SerializeField] private HotspotHoverLabel hoverLabel;
        [SerializeField] private MindBubble mindBubble;
        [SerializeField] private NORDERIA.Characters.ClickToMoveController chavalController;

        [Header("Textos (fallback a MsgData si están vacíos)")]
        [TextArea(2, 5)] [SerializeField] private string perceiveTextOverride;
        [TextArea(2, 5)] [SerializeField] private string talkTextOverride;

        [Header("Tiempos")]
        [SerializeField] private float perceiveDuration = 1.0f;
        [SerializeField] private float talkDuration = 1.0f;

        [Header("Debug")]
        [SerializeField] private bool debugLogs = false;

        /// <summary>
        /// May be null; the icon, the name label, the hover label and the text resolvers then fall
        /// back to _itemId, a hidden icon or the default texts.
        /// </summary>
        private ItemDefinition _definition;
        private string _itemId;
        private bool _isSelected;
        private InventoryService _inventoryService;
        private CursorManager _cursorManager;
        private InventoryController _inventoryController;

        public string ItemId => _itemId;
        public bool IsSelected => _isSelected;

        private void Awake()
        {
            // Read once here, not on each enable; without AppRoot both stay null and clicks are
            // ignored, though hover still works.
            _inventoryService = AppRoot.Exists ? AppRoot.Instance.InventoryService : null;
            _cursorManager = AppRoot.Exists ? AppRoot.Instance.CursorManager : null;
            // Found on a parent, so the slot must sit under an InventoryController for hover
            // notifications to reach it.
            _inventoryController = GetComponentInParent<InventoryController>();
            if (canvasGroup == null) canvasGroup = GetComponent<CanvasGroup>();
            if (canvasGroup == null)
                Debug.LogError("[ItemInventory] Falta CanvasGroup en el ItemSlot.", this);
        }

        public void Setup(ItemDefinition definition, string itemId)
        {
            _definition = definition;
            _itemId = itemId;

            if (icon != null)
            {
                icon.sprite = definition != null ? definition.Icon : null;
                // The Image is disabled when there is no sprite, so a slot without an icon shows
                // nothing instead of a blank white box.
                icon.enabled = definition != null && definition.Icon != null;
            }
            if (nameLabel != null)
            {
                if (definition != null && !string.IsNullOrEmpty(definition.DisplayName))
                    nameLabel.text = definition.DisplayName;
                else
                    nameLabel.text = itemId;
            }

            // Each Setup starts the slot unselected, restoring full alpha and input.
            SetSelected(false);
        }

        public void SetSelected(bool selected)
        {
            _isSelected = selected;
            if (canvasGroup != null)
            {
                // Half alpha marks the held item, and turning off blocksRaycasts stops the slot
                // from receiving pointer events, so it cannot be clicked again while held.
                canvasGroup.alpha = selected ? 0.5f : 1f;
                canvasGroup.blocksRaycasts = !selected;
                canvasGroup.interactable = !selected;
            }
            if (debugLogs)
                Debug.Log($"[ItemInventory] '{_itemId}' SetSelected({selected}).");
        }

        // ================== INTERFACES ==================

        public void OnPointerEnter(PointerEventData eventData)
        {
            if (_isSelected) return;

            // Hover sobre slot: se quita cualquier override de cursor.
            if (_cursorManager != null && _cursorManager.IsValid)
                _cursorManager.SetOverrideCursor(null, useGlow: true);

            ShowHoverLabel(eventData.position);

            if (_inventoryController != null) _inventoryController.NotifyItemHoverEnter();
        }

        /// <summary>
        /// Keeps the label following the pointer while it moves inside the slot.
        /// </summary>
        public void OnPointerMove(PointerEventData eventData)
        {
            if (_isSelected) return;
            ShowHoverLabel(eventData.position);
        }

        /// <summary>
        /// Not gated by selection, so a hover that was active when the slot became selected still
        /// hides the label and notifies the controller.
        /// </summary>
        public void OnPointerExit(PointerEventData eventData)
        {
            if (hoverLabel != null) hoverLabel.Hide();
            if (_inventoryController != null) _inventoryController.NotifyItemHoverExit();
        }

        public void OnPointerClick(PointerEventData eventData)
        {
            if (_isSelected) return;
            // Both services are needed for every cursor type, so Perceive and Talk also do nothing
            // without AppRoot.
            if (_inventoryService == null || _cursorManager == null) return;
            if (eventData.button != PointerEventData.InputButton.Left) return;

            // Cursor types other than Action, Perceive and Talk fall through with no effect.
            switch (_cursorManager.SelectedCursor)
            {
                case CursorType.Action:
                    HandleAction();
                    break;
                case CursorType.Perceive:
                    HandlePerceive();
                    break;
                case CursorType.Talk:
                    HandleTalk();
                    break;
            }
        }

        // ================== HANDLERS ==================

        private void ShowHoverLabel(Vector2 screenPos)
        {
            if (hoverLabel == null || string.IsNullOrEmpty(_itemId)) return;
            string name = _definition != null && !string.IsNullOrEmpty(_definition.DisplayName)
                ? _definition.DisplayName
                : _itemId;
            // En inventario mostramos solo el nombre (la acción es el click).
            hoverLabel.Show(screenPos, name);
        }

        private void HandleAction()
        {
            // Movement is locked only when the service accepts the selection; a refused selection
            // leaves Chaval free to move.
            if (_inventoryService.SelectItem(_itemId))
            {
                // Bloquear movimiento mientras el ítem va en la mano.
                if (chavalController != null) chavalController.SetMovementLocked(true);
                if (debugLogs)
                    Debug.Log($"[ItemInventory] Acción: seleccionado '{_itemId}'.");
            }
        }

        private void HandlePerceive()
        {
            string line = ResolvePerceiveText();
            ShowComment(line, perceiveDuration);
        }

        private void HandleTalk()
        {
            string line = ResolveTalkText();
            ShowComment(line, talkDuration);
        }

        private string ResolvePerceiveText()
        {
            // Priority is this slot's override, then the definition's PerceiveText, then
            // inventory/perceive_default from MsgMaster, then a fixed line. For example, an empty
            // override with PerceiveText set returns PerceiveText without consulting MsgMaster.
            if (!string.IsNullOrEmpty(perceiveTextOverride))
                return perceiveTextOverride;
            if (_definition != null && !string.IsNullOrEmpty(_definition.PerceiveText))
                return _definition.PerceiveText;
            if (AppRoot.Exists && AppRoot.Instance.MsgMaster != null)
            {
                string fromMsg = AppRoot.Instance.MsgMaster.Resolve("inventory", "perceive_default", null);
                if (!string.IsNullOrEmpty(fromMsg)) return fromMsg;
            }
            return "No parece que haya nada especial.";
        }

        private string ResolveTalkText()
        {
            // Same order as ResolvePerceiveText, using the talk fields and inventory/talk_default.
            if (!string.IsNullOrEmpty(talkTextOverride))
                return talkTextOverride;
            if (_definition != null && !string.IsNullOrEmpty(_definition.TalkText))
                return _definition.TalkText;
            if (AppRoot.Exists && AppRoot.Instance.MsgMaster != null)
            {
                string fromMsg = AppRoot.Instance.MsgMaster.Resolve("inventory", "talk_default", null);
                if (!string.IsNullOrEmpty(fromMsg)) return fromMsg;
            }
            return "No parece que vaya a contestar.";
        }

        private void ShowComment(string text, float duration)
        {
            if (string.IsNullOrEmpty(text)) return;
            if (mindBubble == null)
            {
                Debug.LogError("[ItemInventory] MindBubble no asignado en el template. Comentario no mostrado.", this);
                return;
            }
            // The bubble anchors to Chaval's head, or to the foot anchor when there is no head
            // anchor; with neither, the comment is dropped with an error.
            Transform anchor = chavalController != null ? chavalController.HeadAnchor : null;
            if (anchor == null && chavalController != null) anchor = chavalController.FootAnchor;
            if (anchor == null)
            {
                Debug.LogError("[ItemInventory] ClickToMoveController de Chaval no asignado (o sin anchors). Comentario no mostrado.", this);
                return;
            }
            mindBubble.Show(text, duration, anchor, null);
            if (debugLogs)
                Debug.Log($"[ItemInventory] Comentario ({duration}s): {text}");
        }
    }
}
