/*
 * Lets the player save with F5 during gameplay. Each frame it looks for a fresh F5 press and asks
 * CanSave whether the scene and UI state allow saving. If they do, it has AppRoot's SaveService
 * autosave the active friend's active slot and shows the outcome as a toast through the static
 * ShowToast.
 */
using UnityEngine;
using UnityEngine.InputSystem;
using UnityEngine.SceneManagement;
using NORDERIA.Bootstrap;

namespace NORDERIA.Save
{
    public sealed class SaveHotkeysHandler : MonoBehaviour
    {
        private void Update()
        {
            // Keyboard.current is null when no keyboard device is present, and the handler then
            // does nothing.
            if (Keyboard.current == null) return;

            if (!Keyboard.current.f5Key.wasPressedThisFrame) return;

            if (!CanSave()) return;

            AppRoot appRoot = AppRoot.Instance;
            if (appRoot == null || appRoot.Save == null || appRoot.Friends == null) return;

            string friendId = appRoot.Friends.ActiveFriendId;
            int slotNumber = appRoot.Friends.ActiveSaveSlot;
            string currentScene = SceneManager.GetActiveScene().name;

            // Friend id and slot are not checked here; RequestAutoSave returns Failed for an empty
            // friend id or a slot outside 1 to MaxSaveSlots.
            SaveResult result = appRoot.Save.RequestAutoSave(friendId, slotNumber, currentScene);

            ShowToast(appRoot, result);
        }

        public static void ShowToast(AppRoot appRoot, SaveResult result)
        {
            if (appRoot == null || appRoot.MenuFlow == null) return;

            var toast = appRoot.MenuFlow.Toast;
            if (toast == null)
            {
                Debug.LogWarning("[SaveHotkeysHandler] Toast no asignado en el MenuSceneBinder de la escena. No se muestra feedback de guardado.");
                return;
            }

            var messages = appRoot.Messages;
            if (messages == null)
            {
                Debug.LogWarning("[SaveHotkeysHandler] MessagesData no disponible. No se puede componer el mensaje del toast.");
                return;
            }

            // Only Success and SlotCorrupted have their own messages; any other result, including
            // Failed, uses saveFailMessage.
            string text = result switch
            {
                SaveResult.Success => messages.saveSuccessMessage,
                SaveResult.SlotCorrupted => messages.saveCorruptedMessage,
                _ => messages.saveFailMessage,
            };

            // An empty or missing message text silently skips the toast.
            if (!string.IsNullOrEmpty(text))
            {
                toast.Show(text, -1f);
            }
        }

        public bool CanSave()
        {
            string currentScene = SceneManager.GetActiveScene().name;
            if (currentScene == "Bootstrap" || currentScene == "MainMenu")
            {
                return false;
            }

            AppRoot appRoot = AppRoot.Instance;
            if (appRoot == null) return false;

            if (appRoot.MenuFlow != null && appRoot.MenuFlow.IsOthersOpen)
            {
                return false;
            }

            if (appRoot.GameplayContext != null && appRoot.GameplayContext.IsDialogue)
            {
                return false;
            }

            return true;
        }
    }
}
