/*
 * First-person Rigidbody controller. Input System callbacks, looked up by action name through
 * PlayerState, store the raw move, sprint and look input and any jump request. LateUpdate applies
 * the look input: yaw to the body and pitch to the camera. FixedUpdate checks for ground, smooths
 * movement, runs buffered jumps and writes the velocity. The PlayerState flags PlayerCanMove and
 * StopCamera gate movement and look. Awake gives PlayerState the enabled controls before OnEnable
 * subscribes by name. Start loads saved binding overrides.
 */
using System;
using UnityEngine;
using UnityEngine.InputSystem;

namespace SOLVERIO.EasyNodeDialogSystem.Samples
{
    /// <summary>
    /// Движение, прыжок и мышь: действия из PlayerControls, те же подписки через PlayerState.GetAction (MOVE_NotRebinded, SPRINT_Rebinded, …).
    /// </summary>
    // Runs before default-order scripts, so PlayerState has its controls before they look up
    // actions.
    [DefaultExecutionOrder(-100)]
    public class PlayerController : MonoBehaviour
    {
        /// <summary>
        /// Created and enabled in Awake, handed to PlayerState, and disabled in OnDestroy.
        /// </summary>
        PlayerControls _controls;

        [Header("Camera")]
        [SerializeField] private Transform cameraTransform;
        [SerializeField] private float mouseSensitivity = 0.3f;
        [SerializeField] private float verticalClamp = 60f;
        /// <summary>
        /// Camera pitch in degrees, clamped each frame to plus or minus verticalClamp.
        /// </summary>
        [SerializeField] private float verticalRotation = 0f;
        /// <summary>
        /// Look deltas summed by OnHeadPerformed and consumed once per LateUpdate.
        /// </summary>
        [SerializeField] private Vector2 cameraInput = Vector2.zero;

        [Header("Movement")]
        [SerializeField] private float _moveSpeed = 2f;
        [SerializeField] private float _sprintSpeed = 3.5f;
        /// <summary>
        /// How fast, in input units per second, smoothed input approaches raw input.
        /// </summary>
        [SerializeField] private float acceleration = 8f;
        [SerializeField] private bool _isSprinting;
        [SerializeField] private Vector2 _rawInput;
        private Vector2 _smoothedInput = Vector2.zero;
        private Vector3 _movement = Vector3.zero;

        [Header("Jump")]
        [SerializeField] private float jumpForce = 5f;
        [SerializeField] private float groundCheckRadius = 0.28f;
        [SerializeField] private float groundCheckDistance = 0.18f;
        /// <summary>
        /// Smallest upward normal component that counts as ground; 0.5 accepts slopes up to 60
        /// degrees.
        /// </summary>
        [SerializeField] private float groundNormalMinY = 0.5f;
        [SerializeField] private float coyoteTime = 0.12f;
        /// <summary>
        /// ~0 sets every bit, so all layers are tested.
        /// </summary>
        [SerializeField] private LayerMask groundLayers = ~0;

        [Header("Misc")]
        [SerializeField] private Rigidbody rb;

        private const float INPUT_THRESHOLD = 0.1f;
        /// <summary>
        /// Lifts the cast start so ground touching the sphere's bottom at rest is still hit. It is
        /// also added to the cast length.
        /// </summary>
        private const float GROUND_CAST_LIFT = 0.05f;

        private bool _isGrounded;
        private bool _jumpRequested;
        /// <summary>
        /// The -999 value makes the coyote check fail until the first real ground contact.
        /// </summary>
        private float _lastGroundedTime = -999f;

        private void Awake()
        {
            _controls = new PlayerControls();
            _controls.Enable();

            // Must run before any Subscribe call, since GetAction resolves actions from these
            // controls.
            PlayerState.InitializeControls(_controls);
        }

        private void Start()
        {
            PlayerState.PlayerCanMove = true;
            PlayerState.StopCamera = false;
            PlayerState.SetCursorLocked(true);
            LoadBindings();
        }

        private void OnEnable()
        {
            PlayerState.StopCamera = false;
            PlayerState.IsCursorLocked = true;
            PlayerState.SetCursorLocked(true);

            Subscribe("JUMP_Rebinded", OnJump);
            Subscribe("MOVE_NotRebinded", OnBaseMovePerformed, OnBaseMoveCanceled);
            Subscribe("SPRINT_Rebinded", OnSprintPerformed, OnSprintCanceled);
            Subscribe("HEAD_NotRebinded", OnHeadPerformed, OnHeadCanceled);
        }

        private void OnDisable()
        {
            Unsubscribe("JUMP_Rebinded", OnJump);
            Unsubscribe("MOVE_NotRebinded", OnBaseMovePerformed, OnBaseMoveCanceled);
            Unsubscribe("SPRINT_Rebinded", OnSprintPerformed, OnSprintCanceled);
            Unsubscribe("HEAD_NotRebinded", OnHeadPerformed, OnHeadCanceled);
        }

        private void OnDestroy()
        {
            if (_controls != null)
            {
                _controls.Disable();
            }
            Cursor.lockState = CursorLockMode.None;
            Cursor.visible = true;
        }

        private void Update()
        {
        }

        private void LateUpdate()
        {
            // Pending look input is dropped, not kept, so the view does not jump when the camera
            // resumes.
            if (PlayerState.StopCamera)
            {
                cameraInput = Vector2.zero;
                return;
            }

            Vector2 look = cameraInput;
            cameraInput = Vector2.zero;

            if (look.sqrMagnitude <= 0f)
            {
                return;
            }

            // Yaw turns the whole body, while pitch only turns the camera locally. Example: look.y
            // 10 at sensitivity 0.3 lowers the pitch angle by 3 degrees.
            transform.Rotate(0f, look.x * mouseSensitivity, 0f);
            verticalRotation -= look.y * mouseSensitivity;
            verticalRotation = Mathf.Clamp(verticalRotation, -verticalClamp, verticalClamp);
            cameraTransform.localRotation = Quaternion.Euler(verticalRotation, 0f, 0f);
        }

        private void FixedUpdate()
        {
            UpdateGroundedState();

            if (PlayerState.PlayerCanMove)
            {
                // Example: acceleration 8 and fixedDeltaTime 0.02 give 0.16 per step, so going
                // from 0 to 1 takes 7 steps.
                _smoothedInput.x = Mathf.MoveTowards(_smoothedInput.x, _rawInput.x, acceleration * Time.fixedDeltaTime);
                _smoothedInput.y = Mathf.MoveTowards(_smoothedInput.y, _rawInput.y, acceleration * Time.fixedDeltaTime);

                float speed;
                // Sprint speed applies only while the forward component is above 0.1. Strafing or
                // moving backward uses walk speed.
                if (_isSprinting && _smoothedInput.y > INPUT_THRESHOLD)
                {
                    speed = _sprintSpeed;
                }
                else
                {
                    speed = _moveSpeed;
                }

                Vector3 move = transform.forward * _smoothedInput.y + transform.right * _smoothedInput.x;
                // Capping the length at 1 keeps diagonal movement at the same speed as straight
                // movement, while partial or decaying input moves slower.
                _movement = (move.sqrMagnitude > 1f ? move.normalized : move) * speed;
            }

            // A jump request from a callback is handled in the next physics step. It is cleared
            // even when TryJump refuses, so it is not retried later.
            if (_jumpRequested)
            {
                TryJump();
                _jumpRequested = false;
            }

            if (PlayerState.PlayerCanMove)
            {
                // Keeps the current vertical velocity so that gravity and jumps are not
                // overwritten by the horizontal move.
                _movement.y = rb.linearVelocity.y;
                rb.linearVelocity = _movement;
            }
            else
            {
                // While frozen, horizontal velocity is zeroed but falling continues.
                rb.linearVelocity = new Vector3(0f, rb.linearVelocity.y, 0f);
            }
        }

        private void UpdateGroundedState()
        {
            _isGrounded = false;

            // The defaults put the origin 0.33 above the body's position and cast 0.23 down, so
            // the sphere's bottom sweeps from 0.05 above to 0.18 below.
            Vector3 origin = rb.position + Vector3.up * (groundCheckRadius + GROUND_CAST_LIFT);
            float castDistance = groundCheckDistance + GROUND_CAST_LIFT;

            RaycastHit[] hits = Physics.SphereCastAll(
                origin,
                groundCheckRadius,
                Vector3.down,
                castDistance,
                groundLayers,
                QueryTriggerInteraction.Ignore);

            for (int i = 0; i < hits.Length; i++)
            {
                RaycastHit hit = hits[i];

                if (hit.collider == null)
                {
                    continue;
                }

                // Hits on the player's own collider or on its children are skipped, so the body
                // never counts as its own ground.
                if (hit.collider.attachedRigidbody == rb)
                {
                    continue;
                }

                if (hit.collider.transform == transform)
                {
                    continue;
                }

                if (hit.collider.transform.IsChildOf(transform))
                {
                    continue;
                }

                if (hit.normal.y < groundNormalMinY)
                {
                    continue;
                }

                _isGrounded = true;
                break;
            }

            if (_isGrounded)
            {
                _lastGroundedTime = Time.time;
            }
        }

        private void TryJump()
        {
            if (!PlayerState.PlayerCanMove)
            {
                return;
            }

            // Example: the player leaves the ground at t=10.00 with coyoteTime 0.12. A jump at
            // 10.10 is allowed, while one at 10.13 is refused.
            bool hasCoyote = (Time.time - _lastGroundedTime) <= coyoteTime;

            if (!_isGrounded && !hasCoyote)
            {
                return;
            }

            Vector3 vel = rb.linearVelocity;
            // Downward speed is zeroed so a jump inside the coyote window gets full height. Upward
            // speed is kept.
            if (vel.y < 0f)
            {
                vel.y = 0f;
            }
            rb.linearVelocity = vel;

            rb.AddForce(Vector3.up * jumpForce, ForceMode.Impulse);

            _isGrounded = false;
            // Clearing the grounded time stops a second jump from using the same coyote window.
            _lastGroundedTime = -999f;
        }

        private void LoadBindings()
        {
            if (_controls == null)
            {
                return;
            }

            string rebinds = PlayerPrefs.GetString("InputBindings", "");
            if (!string.IsNullOrEmpty(rebinds))
            {
                // The true argument removes existing overrides before applying the saved ones.
                _controls.LoadBindingOverridesFromJson(rebinds, true);
                Debug.Log("Bindings loaded in PlayerController!", this);
            }
        }

        private static void Subscribe(string actionName, Action<InputAction.CallbackContext> handler)
        {
            InputAction action = PlayerState.GetAction(actionName);
            if (action == null)
            {
                return;
            }

            // The single-handler overload listens to started, which fires when the press begins.
            action.started += handler;
        }

        private static void Unsubscribe(string actionName, Action<InputAction.CallbackContext> handler)
        {
            InputAction action = PlayerState.GetAction(actionName);
            if (action == null)
            {
                return;
            }

            action.started -= handler;
        }

        private static void Subscribe(string actionName, Action<InputAction.CallbackContext> performed, Action<InputAction.CallbackContext> canceled)
        {
            InputAction action = PlayerState.GetAction(actionName);
            if (action == null)
            {
                return;
            }

            // Move, sprint and look use performed and canceled, so a release resets their state.
            action.performed += performed;
            action.canceled += canceled;
        }

        private static void Unsubscribe(string actionName, Action<InputAction.CallbackContext> performed, Action<InputAction.CallbackContext> canceled)
        {
            InputAction action = PlayerState.GetAction(actionName);
            if (action == null)
            {
                return;
            }

            action.performed -= performed;
            action.canceled -= canceled;
        }

        private void OnJump(InputAction.CallbackContext context)
        {
            if (!PlayerState.PlayerCanMove)
            {
                return;
            }

            _jumpRequested = true;
        }
        private void OnBaseMovePerformed(InputAction.CallbackContext ctx)
        {
            // Stored raw here; smoothing toward it happens in FixedUpdate.
            _rawInput = ctx.ReadValue<Vector2>();
        }

        private void OnBaseMoveCanceled(InputAction.CallbackContext ctx)
        {
            _rawInput = Vector2.zero;
        }

        private void OnSprintPerformed(InputAction.CallbackContext ctx) => _isSprinting = true;
        private void OnSprintCanceled(InputAction.CallbackContext ctx) => _isSprinting = false;
        /// <summary>
        /// Uses += so that several mouse events in one frame add up.
        /// </summary>
        private void OnHeadPerformed(InputAction.CallbackContext ctx) => cameraInput += ctx.ReadValue<Vector2>();
        private void OnHeadCanceled(InputAction.CallbackContext ctx) { }
    }
}
