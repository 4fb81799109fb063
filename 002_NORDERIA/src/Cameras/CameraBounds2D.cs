using UnityEngine;

namespace NORDERIA.Cameras
{
    /// <summary>
    /// Límites horizontales del centro de la cámara: los bordes izquierdo y derecho del
    /// escenario menos la media anchura visible de la cámara ortográfica.
    /// </summary>
    [DisallowMultipleComponent]
    public sealed class CameraBounds2D : MonoBehaviour
    {
        [Header("Límites del escenario (x en mundo)")]
        [Tooltip("Borde izquierdo del escenario en unidades de mundo.")]
        [SerializeField] private float leftLimit = -10f;

        [Tooltip("Borde derecho del escenario en unidades de mundo.")]
        [SerializeField] private float rightLimit = 10f;

        [Header("Referencias")]
        [Tooltip("Cámara ortográfica cuyo ancho se descuenta. Si está vacía, se usa la de este GameObject.")]
        [SerializeField] private Camera targetCamera;

        public float MinX { get; private set; }
        public float MaxX { get; private set; }

        private void Awake()
        {
            if (targetCamera == null)
            {
                targetCamera = GetComponent<Camera>();
            }
        }

        /// <summary>
        /// Recomputed on every call, so a change of resolution is picked up. For example, limits
        /// -10 and 10 with a visible width of 8 give MinX -6 and MaxX 6. Returns false without a
        /// camera or when the scene is narrower than the view.
        /// </summary>
        public bool Recalculate()
        {
            if (targetCamera == null)
            {
                return false;
            }

            float screenLeft = targetCamera.ScreenToWorldPoint(new Vector3(0f, 0f, 0f)).x;
            float screenRight = targetCamera.ScreenToWorldPoint(new Vector3(Screen.width, 0f, 0f)).x;
            float halfWidth = (screenRight - screenLeft) * 0.5f;

            MinX = leftLimit + halfWidth;
            MaxX = rightLimit - halfWidth;

            return MinX <= MaxX;
        }
    }
}
