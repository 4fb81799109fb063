using UnityEngine;

namespace SOLVERIO.EasyNodeDialogSystem.Samples
{
    /// <summary>
    /// Subscribes to DialogRunner.GameplayFreezeRequested and applies PlayerState
    /// (i.e. stops gameplay input while dialog keeps running).
    /// </summary>
    public class DialogRunnerToGameplayBridge : MonoBehaviour
    {
        /// <summary>
        /// The event is static. Unsubscribing on disable keeps it from calling handlers of disabled
        /// or destroyed bridges.
        /// </summary>
        private void OnEnable()
        {
            DialogRunner.GameplayFreezeRequested += HandleGameplayFreezeRequested;
        }

        private void OnDisable()
        {
            DialogRunner.GameplayFreezeRequested -= HandleGameplayFreezeRequested;
        }

        /// <summary>
        /// Both flags are passed through unchanged.
        /// </summary>
        private static void HandleGameplayFreezeRequested(bool freeze, bool showCursor)
        {
            PlayerState.FreezePlayer(freeze, showCursor);
        }
    }
}
