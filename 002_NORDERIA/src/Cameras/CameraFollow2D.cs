/*
 * Makes the camera follow a target horizontally inside bounds supplied by the required
 * CameraBounds2D; only x changes, while y and z stay as placed. Each LateUpdate recalculates the
 * bounds, clamps the target's x into them, then moves the camera by the chosen mode.
 */
using UnityEngine;

namespace NORDERIA.Cameras
{
    [DisallowMultipleComponent]
    [RequireComponent(typeof(CameraBounds2D))]
    public sealed class CameraFollow2D : MonoBehaviour
    {
        [Header("Referencias")]
        [SerializeField] private Transform target;
        [SerializeField] private CameraBounds2D boundsSource;

        [Header("Modo de seguimiento")]
        [SerializeField] private CameraFollowMode mode;

        [Tooltip("Solo EdgeThreshold. Distancia mínima (unidades de mundo) que debe alejarse Chaval del centro de la cámara para que ésta se mueva.")]
        [SerializeField] private float edgeThreshold = 2f;

        [Tooltip("Solo Smooth. Tiempo aproximado (segundos) que tarda la cámara en alcanzar el objetivo.")]
        [SerializeField] private float smoothTime = 0.15f;

        /// <summary>
        /// Carries SmoothDamp's velocity from frame to frame; only Smooth mode reads or writes it.
        /// </summary>
        private float _smoothVelocity;
        /// <summary>
        /// Limits the missing-reference warning to one log; it is re-armed after any frame with
        /// valid bounds.
        /// </summary>
        private bool _warningShown;

        private void Awake()
        {
            if (boundsSource == null)
            {
                boundsSource = GetComponent<CameraBounds2D>();
            }
        }

        /// <summary>
        /// Runs in LateUpdate so the target has already moved this frame.
        /// </summary>
        private void LateUpdate()
        {
            if (target == null || boundsSource == null)
            {
                if (!_warningShown)
                {
                    Debug.LogWarning("[CameraFollow2D] Falta target o boundsSource. Cámara no se moverá.");
                    _warningShown = true;
                }
                return;
            }

            bool bounded = boundsSource.Recalculate();
            if (!bounded)
            {
                // Rango degenerado: no movemos la cámara para no "saltar" de repente.
                return;
            }

            _warningShown = false;

            Vector3 pos = transform.position;
            float clampedTargetX = Mathf.Clamp(target.position.x, boundsSource.MinX, boundsSource.MaxX);

            switch (mode)
            {
                case CameraFollowMode.Rigid:
                    pos.x = clampedTargetX;
                    break;

                case CameraFollowMode.EdgeThreshold:
                    // Snaps straight to the clamped target once it is more than edgeThreshold
                    // away. With the camera at 0 and a threshold of 2, a target at 1.9 leaves it
                    // still, and one at 2.5 moves it to 2.5.
                    if (Mathf.Abs(clampedTargetX - pos.x) > edgeThreshold)
                    {
                        pos.x = clampedTargetX;
                    }
                    break;

                case CameraFollowMode.Smooth:
                    float smoothed = Mathf.SmoothDamp(pos.x, clampedTargetX, ref _smoothVelocity, smoothTime);
                    // Clamped again because the starting x may lie outside freshly recalculated
                    // bounds, and the damped value between it and the target could too.
                    pos.x = Mathf.Clamp(smoothed, boundsSource.MinX, boundsSource.MaxX);
                    break;
            }

            transform.position = pos;
        }
    }
}
