/*
 * Checks the sample PlayerController on a rigidbody standing on a wide box floor. It covers
 * keyboard movement, sprinting, slowing after release, and jumping, including a short grace period
 * after the ground disappears. It also covers mouse turning, a jump key rebound from saved prefs,
 * and freezing. Player builds the controller while its object is inactive, so the rigidbody and
 * head camera are set before it starts, then runs one frame. Tests hold keys for a number of
 * frames and compare position, velocity or rotation with fixed figures.
 */
using SOLVERIO.EasyNodeDialogSystem.Samples;
using UnityEngine;
using UnityEngine.InputSystem;
using UnityStandIn;
using Xunit;

namespace Norderia.Tests
{
    public class SamplePlayerTests : Scene
    {
        private Rigidbody _body;
        private Transform _camera;

        /// <summary>The sample's player: rigidbody, own collider, head camera and controller.</summary>
        private void Player()
        {
            var go = new GameObject("Player") { tag = "Player" };
            go.SetActive(false);
            _body = go.AddComponent<Rigidbody>();
            go.AddComponent<BoxCollider>();
            _camera = new GameObject("Camera").transform;
            _camera.SetParent(go.transform, false);
            PlayerController controller = go.AddComponent<PlayerController>();
            Set(controller, "rb", _body);
            Set(controller, "cameraTransform", _camera);
            go.SetActive(true);
            Frames(1);
        }

        /// <summary>
        /// A box 1 unit thick, centred half a unit below top, puts its upper face at top;
        /// Ground(-1f) leaves a one-unit gap under a player at the origin.
        /// </summary>
        private static BoxCollider Ground(float top)
        {
            var go = new GameObject("Ground");
            go.transform.position = new Vector3(0f, top - 0.5f, 0f);
            BoxCollider box = go.AddComponent<BoxCollider>();
            box.size = new Vector3(50f, 1f, 50f);
            return box;
        }

        /// <summary>
        /// All keys go down together, stay held for the given frames, and are released together.
        /// </summary>
        private void Hold(int frames, params Key[] keys)
        {
            foreach (Key k in keys) Host.SetKey(k, true);
            Frames(frames);
            foreach (Key k in keys) Host.SetKey(k, false);
        }

        [Fact]
        public void WASD_moves_Space_jumps_off_the_ground_and_the_mouse_turns_body_and_head()
        {
            Ground(0f);
            Player();
            // The cursor is locked once the controller is running.
            Assert.Equal(CursorLockMode.Locked, Cursor.lockState);

            Hold(60, Key.W);
            // Forward is +z, and 60 frames of W must leave the body between 1.7 and 2 along it.
            Assert.InRange(_body.position.z, 1.7f, 2f);

            PressKey(Key.Space);
            Frames(3);
            // A jump sets vertical speed to exactly 5, and the body has already risen above y 0
            // three frames later.
            Assert.Equal(5f, _body.linearVelocity.y);
            Assert.True(_body.position.y > 0f);

            Host.SetMouseDelta(new Vector2(10f, 0f));
            Frames(1);
            // A horizontal mouse delta of 10 turns the body 3 degrees about y, that is 0.3 degrees
            // per unit.
            Assert.Equal(Quaternion.Euler(0f, 3f, 0f), _body.transform.rotation);
            Host.SetMouseDelta(new Vector2(0f, 1000f));
            Frames(1);
            // A huge vertical delta pitches only the head and stops at −60 degrees, so pitch is
            // clamped there.
            Assert.Equal(Quaternion.Euler(-60f, 0f, 0f), _camera.localRotation);
        }

        /// <summary>
        /// Shift raises forward speed from 2 to 3.5, while strafing with D stays at 2 on x, so
        /// sprint applies only when moving forward.
        /// </summary>
        [Theory]
        [InlineData(Key.W, Key.None, 0f, 2f)]
        [InlineData(Key.W, Key.LeftShift, 0f, 3.5f)]
        [InlineData(Key.D, Key.LeftShift, 2f, 0f)]
        public void Left_Shift_sprints_only_when_moving_forward(Key move, Key shift, float x, float z)
        {
            Ground(0f);
            Player();

            Hold(60, move, shift);

            Assert.Equal(new Vector3(x, 0f, z), _body.linearVelocity);
        }

        [Fact]
        public void Releasing_W_slows_the_player_down_over_a_few_steps()
        {
            Ground(0f);
            Player();
            Hold(60, Key.W);

            Frames(1);

            // One frame after W is released, forward speed is between 1 and 1.9: slowed but not
            // stopped.
            Assert.InRange(_body.linearVelocity.z, 1f, 1.9f);
        }

        [Fact]
        public void Space_does_not_jump_without_ground_under_the_feet()
        {
            Ground(-1f);
            Player();

            PressKey(Key.Space);
            Frames(3);

            // With the floor's top at −1 nothing is under the feet, so Space leaves vertical speed
            // at 0.
            Assert.Equal(0f, _body.linearVelocity.y);
        }

        [Theory]
        [InlineData(3, 5f)]
        [InlineData(30, 0f)]
        public void Just_after_the_ground_goes_a_jump_is_allowed_for_a_moment_only(int framesOffGround, float jumpSpeed)
        {
            BoxCollider ground = Ground(0f);
            Player();
            Frames(5);

            ground.enabled = false;
            Frames(framesOffGround);
            PressKey(Key.Space);
            Frames(3);

            Assert.Equal(jumpSpeed, _body.linearVelocity.y);
        }

        [Fact]
        public void A_saved_binding_override_moves_jump_to_another_key()
        {
            // Saved JSON under InputBindings maps the jump action to Enter before the player is
            // built, so the controller has it when it starts; Space alone then does nothing.
            PlayerPrefs.SetString("InputBindings", "{\"bindings\":[{\"action\":\"Player/JUMP_Rebinded\",\"id\":\"1\",\"path\":\"<Keyboard>/enter\"}]}");
            Ground(0f);
            Player();

            PressKey(Key.Space);
            Frames(3);
            Assert.Equal(0f, _body.linearVelocity.y);

            PressKey(Key.Enter);
            Frames(3);
            Assert.Equal(5f, _body.linearVelocity.y);
        }

        [Fact]
        public void A_frozen_player_neither_moves_jumps_nor_turns_until_unfrozen()
        {
            Ground(0f);
            Player();

            // With both arguments true, W, Space and mouse movement leave the body at the origin
            // and unrotated, and the cursor is unlocked.
            PlayerState.FreezePlayer(true, true);
            Hold(30, Key.W, Key.Space);
            Host.SetMouseDelta(new Vector2(10f, 10f));
            Frames(1);
            Assert.Equal(Vector3.zero, _body.position);
            Assert.Equal(Quaternion.identity, _body.transform.rotation);
            Assert.Equal(CursorLockMode.None, Cursor.lockState);

            // Unfreezing relocks the cursor, and W moves the body again.
            PlayerState.FreezePlayer(false, true);
            Hold(30, Key.W);
            Assert.True(_body.position.z > 0.5f);
            Assert.Equal(CursorLockMode.Locked, Cursor.lockState);
        }
    }
}
