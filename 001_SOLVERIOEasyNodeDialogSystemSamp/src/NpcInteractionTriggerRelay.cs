/*
 * Trigger collider that forwards Player enter and exit contacts to its bound NPC and raises its
 * own event for prompt components. It reports nothing while unbound. Unbind clears the binding
 * only when asked by the NPC that is bound.
 */
using System;
using UnityEngine;

namespace SOLVERIO.EasyNodeDialogSystem.Samples
{
    [RequireComponent(typeof(Collider))]
    public class NpcInteractionTriggerRelay : MonoBehaviour
    {
        private const string PLAYER_TAG = "Player";

        private NPC _npc;

        public event Action<bool> PlayerInRangeChanged;

        public void Bind(NPC npc)
        {
            _npc = npc;
        }

        public void Unbind(NPC npc)
        {
            if (_npc == npc)
            {
                _npc = null;
            }
        }

        private void OnTriggerEnter(Collider other)
        {
            // An unbound relay also skips its own event, so prompts get no reports either.
            if (_npc == null)
            {
                return;
            }

            if (!other.CompareTag(PLAYER_TAG))
            {
                return;
            }

            // The NPC is updated before the local event fires, so its range state is already
            // current when prompt handlers run.
            _npc.SetPlayerInRange(true);
            PlayerInRangeChanged?.Invoke(true);
        }

        private void OnTriggerExit(Collider other)
        {
            if (_npc == null)
            {
                return;
            }

            if (!other.CompareTag(PLAYER_TAG))
            {
                return;
            }

            _npc.SetPlayerInRange(false);
            PlayerInRangeChanged?.Invoke(false);
        }
    }
}
