/*
 * Builds a main camera that carries follow and bounds components aimed at a target transform. It
 * then checks where the camera sits after frames under the Rigid, EdgeThreshold and Smooth modes.
 * Each test moves the target and compares the camera's x with the clamp edge derived from the
 * visible width. BuildCamera keeps the camera inactive during setup, so the bounds and follow
 * fields are set before the components start.
 */
using NORDERIA.Cameras;
using UnityEngine;
using Xunit;

namespace Norderia.Tests
{
    /// <summary>
    /// Job 16: the main camera follows Chaval along x within the stage's limits. With Screen
    /// 1920x1080 and orthographicSize 5 the visible width is 160/9, so limits -20..20 leave the
    /// camera centre within ±(20 - 80/9).
    /// </summary>
    public sealed class CameraTests : Scene
    {
        /// <summary>
        /// Half the visible width is 80/9 ≈ 8.889, so the centre may reach 20 − 8.889 ≈ 11.111
        /// before the view's right side passes the right limit of 20.
        /// </summary>
        private const float Edge = 20f - 80f / 9f;
        private Transform _chaval;

        private Transform BuildCamera(CameraFollowMode mode, float left = -20f, float right = 20f)
        {
            _chaval = new GameObject("Chaval").transform;
            var go = new GameObject("Main Camera") { tag = "MainCamera" };
            go.SetActive(false);
            go.transform.position = new Vector3(0f, 1f, -10f);
            go.AddComponent<Camera>();
            CameraFollow2D follow = go.AddComponent<CameraFollow2D>();
            // No CameraBounds2D is added by hand; the test relies on one being present once
            // CameraFollow2D is on the object.
            CameraBounds2D bounds = go.GetComponent<CameraBounds2D>();
            Set(bounds, "leftLimit", left);
            Set(bounds, "rightLimit", right);
            Set(follow, "target", _chaval);
            Set(follow, "mode", mode);
            go.SetActive(true);
            return go.transform;
        }

        [Fact]
        public void Camera_FollowsChaval_AndStopsAtTheStageEdges()
        {
            Transform cam = BuildCamera(CameraFollowMode.Rigid);

            _chaval.position = new Vector3(5f, -2f, 0f);
            Frames(1);
            // Only x follows the target: y stays at the starting 1 and z at −10, even though the
            // target sits at y −2.
            Assert.Equal(new Vector3(5f, 1f, -10f), cam.position);

            _chaval.position = new Vector3(30f, 0f, 0f);
            Frames(1);
            Assert.Equal(Edge, cam.position.x, 4);

            _chaval.position = new Vector3(-30f, 0f, 0f);
            Frames(1);
            Assert.Equal(-Edge, cam.position.x, 4);
        }

        /// <summary>
        /// The camera stays at 0 for a target 1.5 away but centres on a target 2.5 away, so the
        /// threshold lies between those two distances.
        /// </summary>
        [Theory]
        [InlineData(1.5f, 0f)]
        [InlineData(2.5f, 2.5f)]
        public void EdgeThreshold_MovesOnlyWhenChavalIsFartherThanTheThreshold(float chavalX, float expected)
        {
            Transform cam = BuildCamera(CameraFollowMode.EdgeThreshold);

            _chaval.position = new Vector3(chavalX, 0f, 0f);
            Frames(1);

            Assert.Equal(expected, cam.position.x, 4);
        }

        [Fact]
        public void Smooth_ApproachesTheTarget_AndArrivesWithinTheBounds()
        {
            Transform cam = BuildCamera(CameraFollowMode.Smooth);
            _chaval.position = new Vector3(50f, 0f, 0f);

            Frames(1);
            // After one frame the smooth camera is expected to be partway: past 0.01 but at least
            // 0.01 short of the edge.
            Assert.InRange(cam.position.x, 0.01f, Edge - 0.01f);
            Frames(120);

            // After 120 more frames it should settle on the clamped edge to two decimals, not on
            // the target's 50.
            Assert.Equal(Edge, cam.position.x, 2);
        }

        [Fact]
        public void StageNarrowerThanTheView_LeavesTheCameraWhereItIs()
        {
            Transform cam = BuildCamera(CameraFollowMode.Rigid, left: -5f, right: 5f);

            _chaval.position = new Vector3(3f, 0f, 0f);
            Frames(1);

            // Limits −5..5 are narrower than the 160/9 ≈ 17.78 visible width, so no centre fits,
            // and the test expects x to stay at its starting 0.
            Assert.Equal(0f, cam.position.x);
        }
    }
}
