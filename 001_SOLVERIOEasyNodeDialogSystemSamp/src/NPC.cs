/*
 * Tracks whether the tagged Player collider is inside this NPC's dialog zone, reports each change,
 * and starts dialog through the required DialogActivator. The zone is either a child relay, bound
 * in Awake, that calls SetPlayerInRange, or this object's own trigger collider. The own trigger is
 * ignored whenever a relay is assigned. SetPlayerInRange raises the instance event and the static
 * event only on a real change. OnDestroy sends a final out-of-range notice to static listeners.
 */
using System;
using SOLVERIO.EasyNodeDialogSystem;
using UnityEngine;

namespace SOLVERIO.EasyNodeDialogSystem.Samples
{
    [RequireComponent(typeof(DialogActivator))]
    public class NPC : MonoBehaviour
    {
        private const string PLAYER_TAG = "Player";
        [Tooltip("Dialog zone on a child object (NpcInteractionTriggerRelay + trigger collider). Empty - OnTriggerEnter on this object.")]
        [SerializeField] private NpcInteractionTriggerRelay _triggerZone;
        [SerializeField] private bool _playerInRange;

        private DialogActivator _dialogActivator;

        public static event Action<NPC, bool> InteractionRangeChanged;

        public event Action<bool> PlayerInRangeChange;

        public bool PlayerInRange => _playerInRange;

        private void Awake()
        {
            _dialogActivator = GetComponent<DialogActivator>();

            if (_triggerZone != null)
            {
                _triggerZone.Bind(this);
            }
        }

        private void OnDestroy()
        {
            if (_triggerZone != null)
            {
                _triggerZone.Unbind(this);
            }

            // Without this notice, a static listener could keep a reference to a destroyed NPC as
            // its focus.
            if (_playerInRange)
            {
                NotifyInteractionRangeChanged(false);
            }
        }

        internal void SetPlayerInRange(bool inRange)
        {
            // Repeated enter or exit reports return here, so listeners only ever see transitions.
            if (_playerInRange == inRange)
            {
                return;
            }

            _playerInRange = inRange;
            PlayerInRangeChange?.Invoke(inRange);
            NotifyInteractionRangeChanged(inRange);
        }

        private void NotifyInteractionRangeChanged(bool inRange)
        {
            InteractionRangeChanged?.Invoke(this, inRange);
        }

        public void InitiateDialog()
        {
            _dialogActivator.TryStartDialog();
        }

        private void OnTriggerEnter(Collider other)
        {
            // With a relay assigned, range is reported by the relay instead, so contacts with this
            // object's own collider are ignored.
            if (_triggerZone != null)
            {
                return;
            }

            if (other.CompareTag(PLAYER_TAG))
            {
                SetPlayerInRange(true);
            }
        }

        private void OnTriggerExit(Collider other)
        {
            if (_triggerZone != null)
            {
                return;
            }

            if (other.CompareTag(PLAYER_TAG))
            {
                SetPlayerInRange(false);
            }
        }
    }
}
