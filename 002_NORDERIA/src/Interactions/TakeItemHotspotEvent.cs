/*
 * Moves an item from the world into the inventory, with optional thought-bubble comments before
 * and after. Execute runs every check at once (no run in progress, a non-empty id, an inventory
 * service, an item not already held, an item present in the catalog) and only then starts
 * ExecuteRoutine. The routine locks the controller's movement, waits out the optional
 * before-comment, adds the item, writes the taken flag, hides the object and shows the optional
 * after-comment. ApplyTakenState reads the same TakenFlag that the routine writes, so calling it
 * after a save loads hides an item that was already taken.
 */
using System.Collections;
using UnityEngine;
using NORDERIA.Bootstrap;
using NORDERIA.Characters;
using NORDERIA.GameState;
using NORDERIA.UI.Inventory;

namespace NORDERIA.Interactions
{
    /// Evento de hotspot que hace que Chaval coja un ítem del mundo.
    ///
    /// Flujo:
    /// 1) Si useCommentBeforePick → Chaval "piensa" el comentario antes de coger.
    /// 2) El ítem se añade al inventario (AddItem con catálogo).
    /// 3) Se marca flag taken_<itemId> en GameState.
    /// 4) Si disableOnTaken → se desactiva el GameObject (o el Collider2D).
    /// 5) Si useCommentAfterPick → Chaval "piensa" el comentario después.
    ///
    /// Se auto-descubre por GetComponent<TakeItemHotspotEvent>() en Hotspot.Execute
    /// (igual que SpeakHotspotEvent y PlayerMoveToHotspotEvent).
    public sealed class TakeItemHotspotEvent : MonoBehaviour, IHotspotEvent
    {
        [Header("Ítem")]
        [Tooltip("ID del ítem a coger (snake_case). Debe existir en el ItemCatalog. Ejemplo: 'pick'.")]
        [SerializeField] private string itemId;

        /// <summary>
        /// Read only through TakenFlag, both when the item is picked up and in ApplyTakenState, so
        /// changing it on an object that already has saves makes it forget that it was taken.
        /// </summary>
        [Tooltip("Flag que se marca al coger el ítem. Si se deja vacío, se usa 'taken_<itemId>'.")]
        [SerializeField] private string takenFlag;

        [Header("Desactivación del objeto")]
        [Tooltip("Si true, el objeto se desactiva al cogerlo (no se puede volver a pinchar).")]
        [SerializeField] private bool disableOnTaken = true;

        /// <summary>
        /// Only has an effect while disableOnTaken is true, because DisableObject returns early
        /// otherwise.
        /// </summary>
        [Tooltip("Si true, solo se desactiva el Collider2D (el sprite sigue visible). Si false, se desactiva el GameObject entero.")]
        [SerializeField] private bool disableColliderOnly = false;

        [Header("Comentario antes de coger")]
        [Tooltip("Si true, se muestra el comentario antes de coger el ítem.")]
        [SerializeField] private bool useCommentBeforePick = false;

        [Tooltip("Texto del comentario antes de coger. Ejemplo: '¡Una púa, cómo mola!'.")]
        [TextArea(2, 5)]
        [SerializeField] private string commentBeforePick;

        /// <summary>
        /// Used twice: as the bubble's display time and as the coroutine's wait before AddItem, so
        /// the item is added only once the bubble's time has run out.
        /// </summary>
        [Tooltip("Duración del comentario antes de coger (segundos).")]
        [SerializeField] private float commentBeforePickDuration = 1f;

        [Header("Comentario después de coger")]
        [Tooltip("Si true, se muestra el comentario después de coger el ítem.")]
        [SerializeField] private bool useCommentAfterPick = false;

        [Tooltip("Texto del comentario después de coger. Ejemplo: 'Me la quedo.'.")]
        [TextArea(2, 5)]
        [SerializeField] private string commentAfterPick;

        /// <summary>
        /// Only passed to the bubble. The routine does not wait for it, so movement is unlocked
        /// while this comment is still on screen.
        /// </summary>
        [Tooltip("Duración del comentario después de coger (segundos).")]
        [SerializeField] private float commentAfterPickDuration = 1f;

        [Header("Referencias (Chaval)")]
        [Tooltip("MindBubble de Chaval (el de UI_Gameplay). Hay varios MindBubble en escena (Chaval, guitarra, guitarrista); referenciar evita que FindFirstObjectByType encuentre el equivocado.")]
        [SerializeField] private MindBubble mindBubble;

        /// <summary>
        /// If left empty, movement is never locked and ShowComment finds no anchor, so neither
        /// comment is shown.
        /// </summary>
        [Tooltip("ClickToMoveController de Chaval (para el anchor del MindBubble y para bloquear el movimiento durante la secuencia).")]
        [SerializeField] private ClickToMoveController chavalController;

        [Header("Debug")]
        [SerializeField] private bool debugLogs = false;

        /// <summary>
        /// Set to true by the coroutine before its first yield. StartCoroutine runs it up to that
        /// point during the call, so a second Execute in the same frame is already refused.
        /// </summary>
        private bool _isRunning;

        public string ItemId => itemId;
        /// <summary>
        /// With takenFlag empty and itemId "pick", this gives "taken_pick".
        /// </summary>
        public string TakenFlag => !string.IsNullOrEmpty(takenFlag) ? takenFlag : "taken_" + itemId;

        public void Execute(HotspotEventContext context)
        {
            // Prevents two overlapping routines, which would each call AddItem for the same item.
            if (_isRunning)
            {
                if (debugLogs) Debug.Log("[TakeItemHotspotEvent] Ya hay una ejecución en curso. Ignorando.", this);
                return;
            }

            if (string.IsNullOrEmpty(itemId))
            {
                Debug.LogError("[TakeItemHotspotEvent] Item Id vacío. No se coge nada.", this);
                return;
            }

            var svc = AppRoot.Exists ? AppRoot.Instance.InventoryService : null;
            if (svc == null)
            {
                Debug.LogError("[TakeItemHotspotEvent] AppRoot.Instance.InventoryService no disponible.", this);
                return;
            }

            // Refusing an item that is already held means the flag and the object's state are only
            // written when the item is really picked up.
            if (svc.HasItem(itemId))
            {
                Debug.LogError($"[TakeItemHotspotEvent] El ítem '{itemId}' ya está en el inventario. No se coge de nuevo. Revisa la configuración del hotspot.", this);
                return;
            }

            // Checking the catalog here means a bad id is rejected before movement is locked or a
            // comment is shown.
            if (svc.Catalog == null || !svc.Catalog.TryGet(itemId, out _))
            {
                Debug.LogError($"[TakeItemHotspotEvent] El ítem '{itemId}' no existe en el ItemCatalog. No se coge nada.", this);
                return;
            }

            // The checks above all run synchronously, so a rejected call leaves no lock, flag or
            // bubble behind.
            StartCoroutine(ExecuteRoutine());
        }

        private IEnumerator ExecuteRoutine()
        {
            _isRunning = true;

            if (chavalController != null)
                chavalController.SetMovementLocked(true);

            // The finally block also runs on both yield break paths, so a failed AddItem or a lost
            // service still unlocks movement and clears _isRunning.
            try
            {
                if (useCommentBeforePick && !string.IsNullOrEmpty(commentBeforePick))
                {
                    ShowComment(commentBeforePick, commentBeforePickDuration);
                    yield return new WaitForSeconds(commentBeforePickDuration);
                }

                // Fetched again because the wait may span several frames, and the service checked
                // in Execute may no longer be there.
                var svc = AppRoot.Exists ? AppRoot.Instance.InventoryService : null;
                if (svc == null)
                {
                    Debug.LogError("[TakeItemHotspotEvent] InventoryService se perdió durante la corrutina.", this);
                    yield break;
                }

                // The flag and the hiding depend on this result, so a failed add leaves the object
                // clickable for another try.
                if (!svc.AddItem(itemId))
                {
                    Debug.LogError($"[TakeItemHotspotEvent] AddItem('{itemId}') falló. No se marca flag ni se desactiva el objeto.", this);
                    yield break;
                }

                MarkFlag(TakenFlag);
                // After this call no yield follows, so even if the parent, and with it this
                // object, is deactivated, the routine still runs on to its finally in the same
                // step.
                DisableObject();

                if (useCommentAfterPick && !string.IsNullOrEmpty(commentAfterPick))
                {
                    ShowComment(commentAfterPick, commentAfterPickDuration);
                }

                if (debugLogs) Debug.Log($"[TakeItemHotspotEvent] Cogido '{itemId}'. Flag '{TakenFlag}' marcado. Objeto desactivado.", this);
            }
            finally
            {
                // Unconditional: this unlocks movement even if it was locked by something else
                // before the routine started.
                if (chavalController != null)
                    chavalController.SetMovementLocked(false);

                _isRunning = false;
            }
        }

        private void MarkFlag(string flag)
        {
            var gs = AppRoot.Exists ? AppRoot.Instance.GameState : null;
            if (gs == null || gs.Current == null)
            {
                Debug.LogError("[TakeItemHotspotEvent] GameStateService no disponible. No se marca el flag.", this);
                return;
            }

            // The indexer adds the key or overwrites an existing one, so marking the same flag
            // twice is harmless.
            gs.Current.flags[flag] = true;
            if (debugLogs) Debug.Log($"[TakeItemHotspotEvent] Flag '{flag}' = true.", this);
        }

        /// Comprueba si el flag taken_<itemId> está marcado. Si sí,
        /// desactiva el objeto (para ignorarlo al recargar el save).
        public void ApplyTakenState()
        {
            // Without an id, TakenFlag would be just "taken_", so the method does nothing instead.
            if (string.IsNullOrEmpty(itemId))
                return;

            var gs = AppRoot.Exists ? AppRoot.Instance.GameState : null;
            if (gs == null || gs.Current == null)
                return;

            var flag = TakenFlag;
            // A missing key and a stored false are both treated as not taken.
            if (!gs.Current.flags.TryGetValue(flag, out var taken) || !taken)
                return;

            // Goes through the same rules as a live pickup, so with disableOnTaken false nothing
            // is hidden even when the flag is set.
            DisableObject();
            if (debugLogs) Debug.Log($"[TakeItemHotspotEvent] ApplyTakenState: '{itemId}' ya cogido. Objeto desactivado.", this);
        }

        private void DisableObject()
        {
            if (!disableOnTaken)
                return;

            // Looks for the collider first on this object, then on its direct parent. A collider
            // placed further up is not found and only produces a warning.
            if (disableColliderOnly)
            {
                var col = GetComponent<Collider2D>();
                if (col != null)
                {
                    col.enabled = false;
                    if (debugLogs) Debug.Log("[TakeItemHotspotEvent] Collider2D desactivado.", this);
                }
                else
                {
                    // El collider puede estar en el padre
                    var parentCol = transform.parent != null ? transform.parent.GetComponent<Collider2D>() : null;
                    if (parentCol != null)
                    {
                        parentCol.enabled = false;
                        if (debugLogs) Debug.Log("[TakeItemHotspotEvent] Collider2D del padre desactivado.", this);
                    }
                    else
                    {
                        Debug.LogWarning("[TakeItemHotspotEvent] DisableColliderOnly activado pero no hay Collider2D en este GO ni en el padre.", this);
                    }
                }
                return;
            }

            // Desactivar el padre (el visual completo)
            var targetGo = transform.parent != null ? transform.parent.gameObject : gameObject;
            // Deactivates the parent when there is one, which also deactivates this object, or
            // this object when it has no parent. The activeSelf check skips a redundant call.
            if (targetGo.activeSelf)
                targetGo.SetActive(false);

            if (debugLogs) Debug.Log($"[TakeItemHotspotEvent] GameObject '{targetGo.name}' desactivado.", this);
        }

        private void ShowComment(string text, float duration)
        {
            if (string.IsNullOrEmpty(text)) return;

            if (mindBubble == null)
            {
                Debug.LogError("[TakeItemHotspotEvent] MindBubble no asignado en el inspector. Asigna el MindBubble de Chaval (UI_Gameplay). Comentario no mostrado.", this);
                return;
            }

            // Prefers the head anchor and falls back to the foot anchor. An anchor is needed to
            // place the bubble, so without one nothing is shown.
            var anchor = chavalController != null ? chavalController.HeadAnchor : null;
            if (anchor == null && chavalController != null)
                anchor = chavalController.FootAnchor;

            if (anchor == null)
            {
                Debug.LogError("[TakeItemHotspotEvent] ClickToMoveController de Chaval no asignado (o sin anchors). Comentario no mostrado.", this);
                return;
            }

            mindBubble.Show(text, duration, anchor, null);

            if (debugLogs) Debug.Log($"[TakeItemHotspotEvent] Comentario mostrado ({duration}s): {text}", this);
        }
    }
}
