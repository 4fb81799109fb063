/*
 * Turns a prompt object toward a camera while the player is inside the dialog zone tied to it. In
 * Awake the relay is resolved from the inspector, then from ancestors, then from the parent's
 * whole subtree. OnEnable and OnDisable add and remove the range handler. The camera falls back to
 * the main camera, looked up each LateUpdate until one is found.
 */
using UnityEngine;

namespace SOLVERIO.EasyNodeDialogSystem.Samples
{
    public class NpcInteractionPrompt : MonoBehaviour
    {
        [Tooltip("NpcInteractionTriggerRelay on the dialog zone. Empty - searched on parent or among siblings.")]
        [SerializeField] private NpcInteractionTriggerRelay _triggerRelay;
        [Tooltip("Camera to rotate the prompt toward. Empty - MainCamera by tag.")]
        [SerializeField] private Transform _cameraTarget;

        /// <summary>
        /// Stays false when no relay was found, so the prompt then never rotates.
        /// </summary>
        private bool _isPlayerInRange;

        private void Awake()
        {
            ResolveTriggerRelay();
        }

        private void OnEnable()
        {
            SubscribeToTriggerRelay();
        }

        private void OnDisable()
        {
            UnsubscribeFromTriggerRelay();
        }

        private void LateUpdate()
        {
            // The lookup repeats every frame while unset, so a main camera that appears later is
            // still picked up.
            if (_cameraTarget == null && Camera.main != null)
            {
                _cameraTarget = Camera.main.transform;
            }

            if (!_isPlayerInRange || _cameraTarget == null)
            {
                return;
            }

            // LookAt points this object's forward axis at the camera's position.
            transform.LookAt(_cameraTarget);
        }

        private void ResolveTriggerRelay()
        {
            if (_triggerRelay != null)
            {
                return;
            }

            // GetComponentInParent also checks this object itself before its ancestors.
            _triggerRelay = GetComponentInParent<NpcInteractionTriggerRelay>();

            if (_triggerRelay == null && transform.parent != null)
            {
                // Searches the parent and all its descendants, so siblings and their children are
                // found too.
                _triggerRelay = transform.parent.GetComponentInChildren<NpcInteractionTriggerRelay>();
            }

            // With no relay, the subscribe and unsubscribe calls return early and the prompt just
            // stays unrotated.
            if (_triggerRelay == null)
            {
                Debug.LogWarning(
                    $"[{name}] NpcInteractionPrompt: NpcInteractionTriggerRelay is not assigned and was not found.", this);
            }
        }

        private void SubscribeToTriggerRelay()
        {
            if (_triggerRelay == null)
            {
                return;
            }

            _triggerRelay.PlayerInRangeChanged += OnPlayerInRangeChanged;
        }

        private void UnsubscribeFromTriggerRelay()
        {
            if (_triggerRelay == null)
            {
                return;
            }

            _triggerRelay.PlayerInRangeChanged -= OnPlayerInRangeChanged;
        }

        private void OnPlayerInRangeChanged(bool isInRange)
        {
            _isPlayerInRange = isInRange;
        }
    }
}
