/*
 * Wraps one clickable option. Setup stores the index and the label text, and each click or pointer
 * enter/exit is raised again as an event carrying that stored index. Hover also switches the
 * global cursor to Talk, with glow on enter and without it on exit. The cursor is left alone when
 * the manager is missing, invalid or paused, but the hover events fire either way.
 */
using System;
using TMPro;
using UnityEngine;
using UnityEngine.EventSystems;
using UnityEngine.UI;
using NORDERIA.Bootstrap;
using NORDERIA.GameState;
using NORDERIA.UI.Cursor;

namespace NORDERIA.Speak
{
    /// <summary>
    /// RequireComponent ensures that Awake's GetComponent fallback finds a Button when the field is
    /// left unassigned.
    /// </summary>
    [RequireComponent(typeof(Button))]
    public sealed class SpeakOptionButton : MonoBehaviour, IPointerEnterHandler, IPointerExitHandler
    {
        [SerializeField] private TMP_Text label;
        [SerializeField] private Button button;

        [SerializeField] private bool debugLogs;

        private int _index;

        public event Action<int> OnClick;
        public event Action<int> OnHoverEnter;
        public event Action<int> OnHoverExit;

        public int Index => _index;

        private void Awake()
        {
            if (button == null)
                button = GetComponent<Button>();
            // Added in Awake and removed in OnDestroy, so the listener lasts exactly as long as
            // the object.
            if (button != null)
                button.onClick.AddListener(HandleClick);
        }

        private void OnDestroy()
        {
            if (button != null)
                button.onClick.RemoveListener(HandleClick);
        }

        /// <summary>
        /// Can be called again to relabel the button; later clicks report the index from the most
        /// recent call.
        /// </summary>
        public void Setup(int index, string text)
        {
            // _index is 0 until Setup runs, so a click before Setup reports 0.
            _index = index;
            if (label != null)
                label.text = text;
        }

        private void HandleClick()
        {
            OnClick?.Invoke(_index);
        }

        public void OnPointerEnter(PointerEventData eventData)
        {
            if (debugLogs)
                Debug.Log($"[SpeakOptionButton] Hover enter (index={_index}).");
            CursorManager cursorMgr = GetCursorManager();
            // A paused or invalid cursor manager leaves the cursor unchanged.
            if (cursorMgr != null && cursorMgr.IsValid && !cursorMgr.IsPaused)
                cursorMgr.SetOverrideCursor(CursorType.Talk, useGlow: true);
            OnHoverEnter?.Invoke(_index);
        }

        public void OnPointerExit(PointerEventData eventData)
        {
            if (debugLogs)
                Debug.Log($"[SpeakOptionButton] Hover exit (index={_index}).");
            CursorManager cursorMgr = GetCursorManager();
            if (cursorMgr != null && cursorMgr.IsValid && !cursorMgr.IsPaused)
                cursorMgr.SetOverrideCursor(CursorType.Talk, useGlow: false);
            OnHoverExit?.Invoke(_index);
        }

        private static CursorManager GetCursorManager()
        {
            return AppRoot.Exists ? AppRoot.Instance.CursorManager : null;
        }
    }
}
