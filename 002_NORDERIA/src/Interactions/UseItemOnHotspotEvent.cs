/*
 * Applies the effects of using the selected inventory item on a hotspot, but only when that
 * hotspot's AcceptsItem allows the item. After the checks, the steps run in a fixed order: consume
 * the item (removing it, leaving item mode on the cursor and unlocking movement), start a dialogue
 * by name, set a flag, and invoke onUse. Each step is optional, and a missing service only skips
 * its own step with an error, so the steps after it still run.
 */
using UnityEngine;
using NORDERIA.Bootstrap;
using NORDERIA.Characters;
using NORDERIA.Speak;
using NORDERIA.UI.Inventory;

namespace NORDERIA.Interactions
{
    /// Evento de hotspot que dispara efectos al usar un ítem del inventario
    /// sobre ese hotspot.
    ///
    /// Flujo:
    /// 1) Lee el ítem seleccionado de InventoryService.SelectedItemId.
    /// 2) Si el hotspot no lo acepta (AcceptsItem), ignora.
    /// 3) Efectos: consume el ítem (si Consume), lanza SpeakText,
    ///    marca un flag, o dispara un UnityEvent (onUse).
    ///
    /// Se auto-descubre por GetComponent<UseItemOnHotspotEvent>() en
    /// Hotspot.Execute (igual que SpeakHotspotEvent).
    public sealed class UseItemOnHotspotEvent : MonoBehaviour, IHotspotEvent
    {
        [Header("Diálogo")]
        [Tooltip("Si no está vacío, se lanza este diálogo (SpeakText) al usar el ítem con éxito. Ejemplo: 'SpeakText_guitarmanPick'.")]
        [SerializeField] private string speakText;

        [Header("Flag")]
        [Tooltip("Si no está vacío, se marca este flag (GameState.flags[flag] = true) al usar el ítem con éxito.")]
        [SerializeField] private string flagToSet;

        [Header("Consumo")]
        [Tooltip("Si true, el ítem se consume (se quita del inventario) al usarlo con éxito en el hotspot.")]
        [SerializeField] private bool consumeItem = true;

        [Header("Evento adicional")]
        [Tooltip("Evento opcional que se dispara al usar el ítem con éxito (para cosas simples que no necesitan código).")]
        [SerializeField] private UnityEngine.Events.UnityEvent onUse;

        [Header("Referencias (opcional)")]
        [Tooltip("ClickToMoveController de Chaval. Si está vacío, se busca con FindFirstObjectByType. Se usa para desbloquear el movimiento tras consumir el ítem.")]
        [SerializeField] private ClickToMoveController chavalController;

        [Header("Debug")]
        [SerializeField] private bool debugLogs = false;

        /// <summary>
        /// Runs synchronously with no waiting, so every effect is applied within this call.
        /// </summary>
        public void Execute(HotspotEventContext context)
        {
            // The hotspot in the context is needed for the AcceptsItem check, so without it
            // nothing happens.
            if (context == null || context.Hotspot == null)
            {
                if (debugLogs) Debug.Log("[UseItemOnHotspotEvent] Contexto o hotspot nulo. Ignorando.", this);
                return;
            }

            var svc = AppRoot.Exists ? AppRoot.Instance.InventoryService : null;
            if (svc == null)
            {
                Debug.LogError("[UseItemOnHotspotEvent] AppRoot.Instance.InventoryService no disponible.", this);
                return;
            }

            // An empty or null selection means no item is in use, and the call is ignored without
            // an error.
            var itemId = svc.SelectedItemId;
            if (string.IsNullOrEmpty(itemId))
            {
                if (debugLogs) Debug.Log("[UseItemOnHotspotEvent] No hay ítem seleccionado. Ignorando.", this);
                return;
            }

            // Acceptance is decided by the hotspot, so an item it does not list simply does
            // nothing here.
            if (!context.Hotspot.AcceptsItem(itemId))
            {
                if (debugLogs) Debug.Log($"[UseItemOnHotspotEvent] El hotspot '{context.Hotspot.name}' no acepta '{itemId}'. Ignorando.", this);
                return;
            }

            if (debugLogs) Debug.Log($"[UseItemOnHotspotEvent] Usando '{itemId}' en '{context.Hotspot.name}'.");

            // 1) Consumir el ítem y desbloquear el movimiento
            if (consumeItem)
            {
                // Happens before the dialogue, the flag and onUse, so whatever they trigger
                // already sees the item gone from the inventory.
                svc.RemoveItem(itemId);

                var cursorMgr = AppRoot.Exists ? AppRoot.Instance.CursorManager : null;
                // The cursor is only taken out of item mode when the manager reports itself valid.
                // Either way, movement is still unlocked below.
                if (cursorMgr != null && cursorMgr.IsValid)
                {
                    cursorMgr.ExitItemMode();
                }

                // Only on the consume path. With consumeItem false, this method leaves both item
                // mode and the movement lock as they are.
                UnlockChavalMovement();
            }

            // 2) Lanzar diálogo SpeakText
            if (!string.IsNullOrEmpty(speakText))
            {
                var speakSvc = AppRoot.Exists ? AppRoot.Instance.SpeakService : null;
                if (speakSvc != null)
                {
                    // Looked up by name with SpeakOrigin.World. An empty speakText skips this step
                    // without an error.
                    speakSvc.StartDialogueByName(speakText, SpeakOrigin.World);
                }
                else
                {
                    Debug.LogError("[UseItemOnHotspotEvent] SpeakService no disponible. No se lanza el diálogo.", this);
                }
            }

            // 3) Marcar flag
            if (!string.IsNullOrEmpty(flagToSet))
            {
                var gs = AppRoot.Exists ? AppRoot.Instance.GameState : null;
                if (gs != null && gs.Current != null)
                {
                    // Adds the flag or overwrites an existing one, so using the item twice leaves
                    // it true.
                    gs.Current.flags[flagToSet] = true;
                    if (debugLogs) Debug.Log($"[UseItemOnHotspotEvent] Flag '{flagToSet}' = true.", this);
                }
                else
                {
                    Debug.LogError("[UseItemOnHotspotEvent] GameStateService no disponible. No se marca el flag.", this);
                }
            }

            // 4) UnityEvent opcional
            onUse?.Invoke();

            if (debugLogs) Debug.Log("[UseItemOnHotspotEvent] Efecto aplicado.", this);
        }

        private void UnlockChavalMovement()
        {
            if (chavalController == null)
            {
                // Includes inactive objects, and the result is stored in the field, so later calls
                // skip the search.
                chavalController = FindFirstObjectByType<ClickToMoveController>(FindObjectsInactive.Include);
            }

            if (chavalController != null)
            {
                // Unlocks unconditionally, even if nothing locked the movement.
                chavalController.SetMovementLocked(false);
                if (debugLogs) Debug.Log("[UseItemOnHotspotEvent] Movimiento de Chaval desbloqueado.", this);
            }
            else
            {
                Debug.LogWarning("[UseItemOnHotspotEvent] ClickToMoveController no encontrado. No se pudo desbloquear el movimiento.", this);
            }
        }
    }
}
