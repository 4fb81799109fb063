/*
 * Swaps a HUD Image between normal, hover and in-use sprites and raises OnClick on left clicks.
 * Pointer enter and exit set a hover flag. Through the CursorManager cached from AppRoot in
 * OnEnable, they also push and clear an Action cursor override. Callers drive the in-use look with
 * SetInUse and can gate interaction with SetClickable. Every state change ends in UpdateSprite,
 * where in-use outranks hover.
 */
using System;
using UnityEngine;
using UnityEngine.EventSystems;
using UnityEngine.UI;
using NORDERIA.Bootstrap;
using NORDERIA.GameState;
using NORDERIA.UI.Cursor;

namespace NORDERIA.UI.HUD
{
    [RequireComponent(typeof(Image))]
    public sealed class HudButton : MonoBehaviour,
        IPointerEnterHandler,
        IPointerExitHandler,
        IPointerClickHandler
    {
        [Header("Configuración")]
        [SerializeField] private bool isClickable = true;

        [Header("Sprites")]
        [SerializeField] private Sprite spriteNormal;
        [SerializeField] private Sprite spriteHover;
        [SerializeField] private Sprite spriteInUse;

        [Header("Debug")]
        [SerializeField] private bool debugLogs = false;

        private Image _image;
        private bool _isHovered;
        private bool _inUse;
        private CursorManager _cursorManager;

        public event Action OnClick;

        private void Awake()
        {
            _image = GetComponent<Image>();
            UpdateSprite();
        }

        private void OnEnable()
        {
            // Re-read on each enable; without AppRoot it stays null, so hovering still swaps
            // sprites but leaves the cursor alone.
            _cursorManager = AppRoot.Exists ? AppRoot.Instance.CursorManager : null;
        }

        public void SetInUse(bool inUse)
        {
            // Repeated calls with the same value do nothing; a change refreshes the sprite at
            // once, even in the middle of a hover.
            if (_inUse == inUse) return;
            _inUse = inUse;
            UpdateSprite();
        }

        public void SetClickable(bool clickable)
        {
            // Only gates future pointer enters and clicks. A hover begun before still ends on the
            // pointer's exit, which restores the sprite and clears the cursor override.
            isClickable = clickable;
        }

        // ================== INTERFACES ==================

        public void OnPointerEnter(PointerEventData eventData)
        {
            if (!isClickable) return;
            _isHovered = true;
            UpdateSprite();

            // Override: forzar cursor Action mientras el ratón está sobre este botón
            // (sin tocar el cursor seleccionado del CursorPanel).
            if (_cursorManager != null && _cursorManager.IsValid)
            {
                _cursorManager.SetOverrideCursor(CursorType.Action, useGlow: true);
                if (debugLogs) Debug.Log($"[HudButton] Hover enter: override Action en '{name}'.");
            }
        }

        public void OnPointerExit(PointerEventData eventData)
        {
            // Lets the exit through when the button is clickable or still marked hovered;
            // otherwise the sprite and cursor override are left untouched.
            if (!isClickable && !_isHovered) return;
            _isHovered = false;
            UpdateSprite();

            if (_cursorManager != null && _cursorManager.IsValid)
            {
                _cursorManager.SetOverrideCursor(null, useGlow: true);
                if (debugLogs) Debug.Log($"[HudButton] Hover exit: override quitado en '{name}'.");
            }
        }

        public void OnPointerClick(PointerEventData eventData)
        {
            if (!isClickable) return;
            // Right and middle clicks are ignored; with no subscribers, OnClick is a no-op.
            if (eventData.button != PointerEventData.InputButton.Left) return;
            OnClick?.Invoke();
        }

        // ================== INTERNAL ==================

        private void UpdateSprite()
        {
            if (_image == null) return;
            // In-use wins over hover: with both true the in-use sprite shows, falling back to the
            // hover sprite when no in-use sprite is assigned.
            if (_inUse)
            {
                _image.sprite = spriteInUse != null ? spriteInUse : spriteHover;
                return;
            }
            // Hover shows only when a hover sprite exists; for example, hovered with spriteHover
            // unset gives spriteNormal.
            _image.sprite = _isHovered && spriteHover != null ? spriteHover : spriteNormal;
        }
    }
}
