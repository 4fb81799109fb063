using System;
using UnityEngine;

namespace NORDERIA.Characters
{
    /// <summary>
    /// Mueve a Chaval en el plano XY hacia el destino que ordenan los hotspots y lo orienta
    /// hacia el punto de facing al llegar. Expone los anchors de cabeza y pies para las burbujas.
    /// </summary>
    public sealed class ClickToMoveController : MonoBehaviour
    {
        [Header("Movimiento")]
        [Tooltip("Velocidad de desplazamiento (unidades de mundo por segundo).")]
        [SerializeField] private float moveSpeed = 3f;

        [Header("Anchors")]
        [Tooltip("Anchor de la cabeza (burbujas de pensamiento y diálogo).")]
        [SerializeField] private Transform headAnchor;

        [Tooltip("Anchor de los pies (burbuja invertida).")]
        [SerializeField] private Transform footAnchor;

        private bool _hasOrder;
        private Vector2 _destination;
        private Vector2 _facingTarget;
        private Action _onArrived;
        private bool _movementLocked;

        public Transform HeadAnchor => headAnchor;
        public Transform FootAnchor => footAnchor;

        /// <summary>
        /// Posición de Chaval en el plano XY (la z del transform se ignora).
        /// </summary>
        public Vector2 Position => transform.position;

        /// <summary>
        /// Replaces any running order without calling its callback. While movement is locked the
        /// order is ignored, so onArrived never runs.
        /// </summary>
        public void OrderMoveTo(Vector3 destination, Vector2 facingTarget, Action onArrived)
        {
            if (_movementLocked)
            {
                return;
            }

            _destination = new Vector2(destination.x, destination.y);
            _facingTarget = facingTarget;
            _onArrived = onArrived;
            _hasOrder = true;

            // Mira hacia donde camina; al llegar se orienta hacia el facing target.
            ApplyFacing(_destination);
        }

        /// <summary>
        /// Para a Chaval donde esté sin llamar al callback de llegada.
        /// </summary>
        public void CancelCurrentOrder()
        {
            _hasOrder = false;
            _onArrived = null;
        }

        public bool IsAtPosition(Vector2 position, float threshold)
        {
            return Vector2.Distance(Position, position) <= threshold;
        }

        /// <summary>
        /// Orienta a Chaval hacia la x del objetivo volteando localScale.x. El sprite está
        /// dibujado mirando a la derecha. Con el objetivo en la misma x se mantiene la orientación.
        /// </summary>
        public void ApplyFacing(Vector2 target)
        {
            float dx = target.x - transform.position.x;
            if (dx == 0f)
            {
                return;
            }

            Vector3 scale = transform.localScale;
            scale.x = dx > 0f ? Mathf.Abs(scale.x) : -Mathf.Abs(scale.x);
            transform.localScale = scale;
        }

        /// <summary>
        /// Locking stops the running order without calling its callback, and new orders are ignored
        /// until unlocked.
        /// </summary>
        public void SetMovementLocked(bool locked)
        {
            _movementLocked = locked;

            if (locked)
            {
                CancelCurrentOrder();
            }
        }

        private void Update()
        {
            if (!_hasOrder)
            {
                return;
            }

            Vector2 current = transform.position;
            float step = moveSpeed * Time.deltaTime;
            float distance = Vector2.Distance(current, _destination);

            if (distance > step)
            {
                Vector2 next = Vector2.Lerp(current, _destination, step / distance);
                transform.position = new Vector3(next.x, next.y, transform.position.z);
                return;
            }

            // Llegada: se coloca exactamente en el destino conservando la z.
            transform.position = new Vector3(_destination.x, _destination.y, transform.position.z);
            ApplyFacing(_facingTarget);

            // The order is cleared before the callback, so the callback may issue a new one.
            Action onArrived = _onArrived;
            CancelCurrentOrder();
            onArrived?.Invoke();
        }
    }
}
