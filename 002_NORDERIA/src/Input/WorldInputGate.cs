using UnityEngine;

namespace NORDERIA.Input
{
    /// <summary>
    /// Gate central que controla si el mundo puede procesar input.
    /// Se activa durante 1 frame para absorber el click de apertura.
    ///
    /// Regla canónica: "Cerrar con click NO debe disparar acción tras cerrar."
    /// </summary>
    public sealed class WorldInputGate : MonoBehaviour
    {
        private bool _consumeNextInput;

        public bool CanProcessWorldInput => !_consumeNextInput;

        public void ConsumeNextInput()
        {
            _consumeNextInput = true;
        }

        public void ClearConsumption()
        {
            _consumeNextInput = false;
        }

        /// <summary>
        /// Clears the flag after every Update of the frame. World input is therefore blocked only
        /// between ConsumeNextInput and the end of that frame.
        /// </summary>
        private void LateUpdate()
        {
            _consumeNextInput = false;
        }
    }
}
