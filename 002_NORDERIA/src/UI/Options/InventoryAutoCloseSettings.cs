/*
 * Binds a toggle and a seconds field to the inventory auto-close fields of the active friend's
 * settings, reached through AppRoot and FriendsService. OnEnable fills the UI from those settings,
 * or from the inspector defaults when there are none. Each user edit writes the value, asks
 * FriendsService to persist, then tells the InventoryController to reload. With no AppRoot,
 * FriendsService or active settings, edits are dropped and the UI keeps what the user entered.
 */
using System;
using System.Globalization;
using TMPro;
using UnityEngine;
using UnityEngine.UI;
using NORDERIA.Bootstrap;
using NORDERIA.Friends;
using NORDERIA.Save;
using NORDERIA.UI.Inventory;

namespace NORDERIA.UI.Options
{
    /// <summary>
    /// Panel de opciones para los ajustes de auto-close del inventario.
    /// Se conecta al UI (Toggle + InputField) y al FriendSettingsData activo.
    /// Al cambiar, persiste los ajustes y notifica al InventoryController.
    /// </summary>
    public sealed class InventoryAutoCloseSettings : MonoBehaviour
    {
        [Header("UI")]
        [SerializeField] private Toggle autoCloseToggle;
        [SerializeField] private TMP_InputField secondsInput;
        [SerializeField] private TMP_Text toggleLabel;
        [SerializeField] private TMP_Text secondsLabel;

        [Header("Valores por defecto (si no hay FriendSettingsData)")]
        [SerializeField] private bool AutoCloseDefaultState = true;
        [SerializeField] private float AutoCloseDefaultSeconds = 3f;

        [Header("Debug")]
        [SerializeField] private bool debugLogs = false;

        private void Awake()
        {
            if (autoCloseToggle != null)
                autoCloseToggle.onValueChanged.AddListener(OnToggleChanged);

            if (secondsInput != null)
                secondsInput.onEndEdit.AddListener(OnSecondsChanged);
        }

        private void OnDestroy()
        {
            if (autoCloseToggle != null)
                autoCloseToggle.onValueChanged.RemoveListener(OnToggleChanged);

            if (secondsInput != null)
                secondsInput.onEndEdit.RemoveListener(OnSecondsChanged);
        }

        private void OnEnable()
        {
            // Re-reads on every enable, so changes made while the panel was hidden show up when it
            // reopens.
            Refresh();
        }

        /// <summary>
        /// Lee el estado actual del FriendSettingsData y actualiza la UI.
        /// </summary>
        public void Refresh()
        {
            FriendSettingsData settings = GetSettings();

            bool enabled = settings != null ? settings.autoCloseInventory : AutoCloseDefaultState;
            // The default seconds are clamped to zero or more; a stored value is shown as it is.
            float seconds = settings != null ? settings.autoCloseInventorySeconds : Mathf.Max(0f, AutoCloseDefaultSeconds);

            if (autoCloseToggle != null)
                autoCloseToggle.SetIsOnWithoutNotify(enabled);

            if (secondsInput != null)
                secondsInput.SetTextWithoutNotify(seconds.ToString("0.##", CultureInfo.InvariantCulture));

            if (toggleLabel != null)
                toggleLabel.text = "Inventario (auto)";

            if (secondsLabel != null)
                secondsLabel.text = "segundos";
        }

        private void OnToggleChanged(bool value)
        {
            FriendSettingsData settings = GetSettings();
            if (settings == null)
                return;

            settings.autoCloseInventory = value;
            Persist();
            NotifyInventoryController();

            if (debugLogs)
                Debug.Log($"[{nameof(InventoryAutoCloseSettings)}] autoCloseInventory = {value}.");
        }

        private void OnSecondsChanged(string value)
        {
            FriendSettingsData settings = GetSettings();
            if (settings == null)
                return;

            // Commas become dots, so "2,5" parses as 2.5 under the invariant culture, and
            // negatives clamp to 0. Unparsable text such as "abc" leaves the stored value
            // unchanged.
            if (float.TryParse((value ?? string.Empty).Replace(',', '.'), NumberStyles.Float, CultureInfo.InvariantCulture, out float seconds))
            {
                if (seconds < 0f)
                    seconds = 0f;

                settings.autoCloseInventorySeconds = seconds;
            }

            if (secondsInput != null)
                secondsInput.SetTextWithoutNotify(settings.autoCloseInventorySeconds.ToString("0.##", CultureInfo.InvariantCulture));

            // Persists and notifies even when parsing failed and nothing changed.
            Persist();
            NotifyInventoryController();

            if (debugLogs)
                Debug.Log($"[{nameof(InventoryAutoCloseSettings)}] autoCloseInventorySeconds = {settings.autoCloseInventorySeconds}.");
        }

        private FriendSettingsData GetSettings()
        {
            if (!AppRoot.Exists)
                return null;

            FriendsService friends = AppRoot.Instance.Friends;
            if (friends == null)
                return null;

            return friends.GetActiveFriendSettings();
        }

        private void Persist()
        {
            if (!AppRoot.Exists)
                return;

            FriendsService friends = AppRoot.Instance.Friends;
            if (friends == null)
                return;

            friends.PersistSettings();
        }

        private void NotifyInventoryController()
        {
            if (!AppRoot.Exists)
                return;

            // Notifica al InventoryController (incluso inactivo) para que relea los ajustes.
            InventoryController inv = UnityEngine.Object.FindFirstObjectByType<InventoryController>(FindObjectsInactive.Include);
            if (inv != null)
                inv.RefreshAutoCloseSettings();
        }
    }
}
