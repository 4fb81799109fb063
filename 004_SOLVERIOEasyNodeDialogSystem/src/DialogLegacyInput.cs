/*
 * Polls legacy Input every frame and advances the running dialog on a left click, Space or Return.
 * It does nothing while the runner is not talking. Start throws if no DialogRunner exists.
 * RequestAdvance lets other code trigger the same advance.
 */
using System;
using UnityEngine;

namespace SOLVERIO.EasyNodeDialogSystem
{
    // Input via Input.GetMouseButtonDown, Input.GetKeyDown (KeyCode.Space, KeyCode.Return).
    public sealed class DialogLegacyInput : MonoBehaviour
    {
        private DialogRunner _runner;

        public void RequestAdvance()
        {
            RequestAdvanceImpl();
        }

        private void Start()
        {
            _runner = DialogRunner.Instance;
            if (_runner == null)
            {
                throw new InvalidOperationException("DialogLegacyInput: DialogRunner.Instance is missing - place DialogRunner in the scene.");
            }
        }

        private void RequestAdvanceImpl()
        {
            if (!_runner.IsTalking)
            {
                return;
            }

            _runner.Advance();
        }

        // Advance with keyboard Space / Enter or mouse left button.
        private void Update()
        {
            // The null check keeps Update silent if Start found no runner and threw.
            if (_runner == null || !_runner.IsTalking)
            {
                return;
            }

            // Only the frame a button goes down counts, so holding a key advances once.
            if (!Input.GetMouseButtonDown(0) &&
                !Input.GetKeyDown(KeyCode.Space) &&
                !Input.GetKeyDown(KeyCode.Return))
            {
                return;
            }

            _runner.Advance();
        }
    }
}
