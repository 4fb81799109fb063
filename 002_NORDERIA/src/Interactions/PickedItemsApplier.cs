using UnityEngine;
using NORDERIA.Bootstrap;

namespace NORDERIA.Interactions
{
    /// <summary>
    /// Aplica el estado visual de los ítems ya recogidos al cargar la escena.
    /// Recorre los <see cref="TakeItemHotspotEvent"/> de sus hijos consultando GameState por
    /// <see cref="TakeItemHotspotEvent.TakenFlag"/> y aplicando el estado visual cuando el flag está activo.
    /// <para>
    /// Se ejecuta en <c>Start()</c>, posterior a <c>Awake()</c> de los eventos de la escena.
    /// </para>
    /// </summary>
    public sealed class PickedItemsApplier : MonoBehaviour
    {
        [Header("Debug")]
        [SerializeField] private bool debugLogs;

        private void Start()
        {
            ApplyPickedState();
        }

        /// <summary>
        /// Aplica el estado visual de "ya cogido" a todos los TakeItemHotspotEvent
        /// cuyo flag correspondiente ya esté activado en GameState. Punto de entrada
        /// público para reutilizar el mismo método desde otros sitios de la escena.
        /// </summary>
        public void ApplyPickedState()
        {
            // Without AppRoot or a current state nothing is applied, and items keep their
            // scene-authored look.
            var gameState = AppRoot.Exists ? AppRoot.Instance.GameState : null;
            if (gameState == null || gameState.Current == null)
            {
                if (debugLogs)
                {
                    Debug.Log("[PickedItemsApplier] GameState no disponible. No se aplica estado.", this);
                }
                return;
            }

            // Inactive children are included, so disabled hotspots are restored too. Only this
            // object's hierarchy is scanned.
            var events = GetComponentsInChildren<TakeItemHotspotEvent>(true);
            if (events == null || events.Length == 0)
            {
                if (debugLogs)
                {
                    Debug.Log("[PickedItemsApplier] No hay TakeItemHotspotEvent en OBJECTS.", this);
                }
                return;
            }

            for (int i = 0; i < events.Length; i++)
            {
                var evt = events[i];
                if (evt == null) continue;
                // Events without an ItemId are skipped even if their flag is set.
                if (string.IsNullOrEmpty(evt.ItemId)) continue;

                string flag = evt.TakenFlag;
                // A missing flag counts as not taken. Only a stored true applies the taken state,
                // and every repeated call applies it again.
                bool taken = gameState.Current.flags.TryGetValue(flag, out bool on) && on;

                if (!taken) continue;

                evt.ApplyTakenState();
                if (debugLogs)
                {
                    Debug.Log($"[PickedItemsApplier] '{evt.ItemId}' ya cogido. ApplyTakenState aplicado.", evt);
                }
            }
        }
    }
}
