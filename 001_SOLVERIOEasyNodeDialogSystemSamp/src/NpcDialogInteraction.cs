/*
 * Starts dialog with the focused NPC when the interaction key is pressed. Focus is kept from NPC's
 * static range event. Only one instance is kept: a later one destroys its whole GameObject in
 * Awake. Presses are ignored when no NPC is focused, when no DialogRunner exists, or when one is
 * already talking.
 */
using UnityEngine;

namespace SOLVERIO.EasyNodeDialogSystem.Samples
{
    public class NpcDialogInteraction : MonoBehaviour
    {
        [SerializeField] private KeyCode _interactionKey = KeyCode.E;

        public static NpcDialogInteraction Instance { get; private set; }

        private NPC _focusedNpc;

        public KeyCode InteractionKey => _interactionKey;

        private void OnEnable()
        {
            NPC.InteractionRangeChanged += HandleNpcInteractionRangeChanged;
        }

        private void OnDisable()
        {
            NPC.InteractionRangeChanged -= HandleNpcInteractionRangeChanged;
        }

        private void Awake()
        {
            if (Instance != null && Instance != this)
            {
                Destroy(gameObject);
                return;
            }

            Instance = this;
        }

        private void OnDestroy()
        {
            if (Instance == this)
            {
                Instance = null;
            }
        }

        private void Update()
        {
            if (!Input.GetKeyDown(_interactionKey))
            {
                return;
            }

            if (_focusedNpc == null)
            {
                return;
            }

            if (DialogRunner.Instance == null)
            {
                return;
            }

            if (DialogRunner.Instance.IsTalking)
            {
                return;
            }

            _focusedNpc.InitiateDialog();
        }

        private void HandleNpcInteractionRangeChanged(NPC npc, bool inRange)
        {
            if (npc == null)
            {
                return;
            }

            if (inRange)
            {
                // The NPC that most recently reported being in range takes focus, replacing any
                // earlier one.
                _focusedNpc = npc;
                return;
            }

            // An exit from another NPC leaves focus alone. For example, enter A, enter B, exit A
            // keeps B. After B then exits, nothing is focused even while still inside A.
            if (_focusedNpc == npc)
            {
                _focusedNpc = null;
            }
        }
    }
}
