using System;
using UnityEngine;

namespace SOLVERIO.EasyNodeDialogSystem
{
    /// <summary>
    /// Starts a dialog for the selected initiator through <see cref="DialogRunner"/>.
    /// </summary>
    public class DialogActivator : MonoBehaviour
    {
        /// <summary>Initiator value when none is selected.</summary>
        public const string INITIATOR_UNSET = "Unset";

        /// <summary>
        /// Must be non-empty and differ from INITIATOR_UNSET for TryStartDialog to proceed.
        /// </summary>
        [Tooltip("Dialog category (initiator) used to pick a dialog from the database.")]
        [SerializeField]
        private string _initiator = INITIATOR_UNSET;

        /// <summary>Log dialog selection, condition checks, and all G variables when conversation starts.</summary>
        [Tooltip("Log dialog selection, condition checks, and all G variables when conversation starts.")]
        [SerializeField]
        private bool _logDialogSelection;

        private DialogRunner _runner;

        /// <summary>Dialog category used to look up a graph.</summary>
        public string Initiator
        {
            get { return _initiator; }
        }

        /// <summary>
        /// Throws on scene start if no runner exists, so a missing runner shows up before any
        /// dialog attempt.
        /// </summary>
        private void Start()
        {
            _runner = DialogRunner.Instance;
            if (_runner == null)
            {
                throw new InvalidOperationException(
                    "[" + name + "] DialogActivator: DialogRunner.Instance is missing - place DialogRunner in the scene.");
            }
        }

        /// <summary>
        /// Starts a dialog if an initiator is selected, DialogRunner is ready, and no dialog is already running.
        /// </summary>
        public bool TryStartDialog()
        {
            // Every failed precondition throws, so false only ever comes from the runner itself.
            // Calling this before Start also throws.
            if (_runner == null)
            {
                throw new InvalidOperationException(
                    "[" + name + "] DialogActivator: DialogRunner is not ready yet.");
            }

            if (IsInitiatorUnset(_initiator))
            {
                throw new InvalidOperationException(
                    "[" + name + "] DialogActivator: initiator is not selected.");
            }

            if (_runner.IsTalking)
            {
                throw new InvalidOperationException(
                    "[" + name + "] DialogActivator: a dialog is already running.");
            }

            return _runner.TryStartDialogForInitiator(_initiator, _logDialogSelection);
        }

        /// <summary>True when initiator is empty or equals <see cref="INITIATOR_UNSET"/>.</summary>
        public static bool IsInitiatorUnset(string initiator)
        {
            if (string.IsNullOrEmpty(initiator))
            {
                return true;
            }

            // The comparison is ordinal and case-sensitive, so "unset" counts as a selected
            // initiator.
            if (initiator == INITIATOR_UNSET)
            {
                return true;
            }

            return false;
        }
    }
}
