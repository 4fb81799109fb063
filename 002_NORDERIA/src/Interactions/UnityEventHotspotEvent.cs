using UnityEngine;
using UnityEngine.Events;

namespace NORDERIA.Interactions
{
    /// Implementación de IHotspotEvent basada en UnityEvent.
    /// Genérico: sirve para cualquier hostpot de la demo.
    public sealed class UnityEventHotspotEvent : MonoBehaviour, IHotspotEvent
    {
        [SerializeField]
        [Tooltip("Evento que se dispara al ejecutar este evento.")]
        private UnityEvent onExecute;

        public void Execute(HotspotEventContext context)
        {
            // The context is ignored; an event with no listeners does nothing.
            onExecute?.Invoke();
        }
    }
}
