using UnityEngine;
using NORDERIA.Characters;

namespace NORDERIA.Interactions
{
    /// <summary>
    /// Puente mínimo entre la leyenda de después de leer un item y la cápsula mental ya existente.
    /// DirectionalHotspot no debe crear otro sistema de bocadillos ni otra animación propia.
    /// </summary>
    public sealed class MindBubbleBridge : MonoBehaviour
    {
        [SerializeField] private MindBubble mindBubble;

        [Tooltip("Duración del mensaje en segundos.")]
        [SerializeField] private float duration = 5f;

        [Tooltip("Si está vacío, usa el HeadAnchor de Chaval (si existe) o el transform de este GameObject.")]
        [SerializeField] private Transform anchorOverride;

        private ClickToMoveController _chaval;

        private void Awake()
        {
            if (mindBubble == null)
            {
                // Falls back to the first MindBubble found in the loaded scenes.
                mindBubble = FindFirstObjectByType<MindBubble>();
            }

            // If the character is not found now, Show looks for it again, for example when it
            // appears later.
            _chaval = FindFirstObjectByType<ClickToMoveController>();
        }

        /// <summary>
        /// Muestra la leyenda después de leer un ítem, usando la cápsula mental existente.
        /// </summary>
        public void Show(string message)
        {
            if (mindBubble == null)
            {
                Debug.LogWarning("[MindBubbleBridge] MindBubble no asignado ni encontrado.", this);
                return;
            }

            if (_chaval == null)
            {
                _chaval = FindFirstObjectByType<ClickToMoveController>();
            }

            Transform anchor = anchorOverride;

            if (anchor == null)
            {
                // Anchor priority is the override, then Chaval's HeadAnchor, then this object's
                // transform.
                anchor = _chaval != null && _chaval.HeadAnchor != null
                    ? _chaval.HeadAnchor
                    : transform;
            }

            mindBubble.Show(
                message: message,
                duration: duration,
                anchorNormal: anchor);
        }
    }
}
