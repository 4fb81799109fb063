/*
 * Checks where and for how long MindBubbleBridge.Show puts a thought on the shared MindBubble. The
 * anchor's world position becomes the Panel's anchored position, clamped so the bubble stays
 * inside the canvas. The anchor is anchorOverride if set, else Chaval's head anchor from
 * ClickToMoveController, else the bridge's own transform. BuildScene sets up the camera, the
 * optional Chaval, the bubble and the bridge, in that order, before any Show call.
 */
using NORDERIA.Characters;
using NORDERIA.Interactions;
using TMPro;
using UnityEngine;
using Xunit;

namespace Norderia.Tests
{
    /// <summary>
    /// Job 17: MindBubbleBridge shows a thought on UI_Gameplay's MindBubble at Chaval's head. The
    /// overlay canvas sits at the screen centre; the main camera (orthographicSize 5) at the
    /// origin, so one world unit is 108 canvas units.
    /// </summary>
    public sealed class ThoughtTests : Scene
    {
        private MindBubble _bubble;
        private Transform _head;

        /// <summary>
        /// Panel is the bubble's child RectTransform whose anchoredPosition the bridge sets.
        /// </summary>
        private RectTransform Panel => (RectTransform)_bubble.transform.Find("Panel");

        private MindBubbleBridge BuildScene(bool withChaval = true, Transform anchorOverride = null)
        {
            // Tagged MainCamera and placed at z -10, looking at the origin where the
            // world-to-canvas conversion is centred.
            var cam = new GameObject("Main Camera") { tag = "MainCamera" };
            cam.transform.position = new Vector3(0f, 0f, -10f);
            cam.AddComponent<Camera>();
            if (withChaval)
            {
                var chaval = new GameObject("Chaval");
                chaval.SetActive(false);
                _head = new GameObject("AnchorHead").transform;
                _head.SetParent(chaval.transform);
                // The head at (2, 3) maps to (216, 324): 2 × 108 and 3 × 108.
                _head.position = new Vector3(2f, 3f, 0f);
                Set(chaval.AddComponent<ClickToMoveController>(), "headAnchor", _head);
                chaval.SetActive(true);
            }
            _bubble = MindBubbleUi("UI_Gameplay");
            // The bubble's root is placed at the screen centre, where the overlay canvas sits.
            _bubble.transform.position = new Vector3(960f, 540f, 0f);

            var go = new GameObject("Thoughts");
            // The bridge's own position (-4, -1) is the fallback anchor when there is no Chaval or
            // override.
            go.transform.position = new Vector3(-4f, -1f, 0f);
            go.SetActive(false);
            MindBubbleBridge bridge = go.AddComponent<MindBubbleBridge>();
            // A null override leaves the bridge to look for Chaval's head.
            Set(bridge, "anchorOverride", anchorOverride);
            go.SetActive(true);
            return bridge;
        }

        [Fact]
        public void Show_PutsTheThoughtAtChavalsHead_ForItsDuration()
        {
            MindBubbleBridge bridge = BuildScene();

            bridge.Show("Qué frío hace.");
            Frames(1);

            Assert.True(_bubble.IsOpen);
            Assert.Equal("Qué frío hace.", _bubble.GetComponentInChildren<TMP_Text>().text);
            Assert.Equal(new Vector2(216f, 324f), Panel.anchoredPosition);
            // With the pivot at bottom centre, the bubble rises above the anchor point instead of
            // covering it.
            Assert.Equal(new Vector2(0.5f, 0f), Panel.pivot);
            // Still open after 291 frames and closed by 306, which brackets the thought's display
            // time.
            Frames(290);
            Assert.True(_bubble.IsOpen);
            Frames(15);
            Assert.False(_bubble.IsOpen);
        }

        [Fact]
        public void AnchorOverride_WinsOverChavalsHead()
        {
            var post = new GameObject("Post").transform;
            post.position = new Vector3(-1f, 0f, 0f);
            MindBubbleBridge bridge = BuildScene(anchorOverride: post);

            bridge.Show("Un poste.");
            Frames(1);

            // The post at (-1, 0) gives (-108, 0), even though Chaval's head exists.
            Assert.Equal(new Vector2(-108f, 0f), Panel.anchoredPosition);
        }

        [Fact]
        public void WithoutChaval_TheBridgesOwnTransformIsTheAnchor()
        {
            MindBubbleBridge bridge = BuildScene(withChaval: false);

            bridge.Show("Nadie.");
            Frames(1);

            // (-4, -1) × 108 gives (-432, -108).
            Assert.Equal(new Vector2(-432f, -108f), Panel.anchoredPosition);
        }

        /// <summary>
        /// For the third case, -20 × 108 = -2160 clamps to -960 + 20 + 50 = -890, and -6 × 108 =
        /// -648 clamps to -540 + 20 = -520. The bottom needs only the margin, because the pivot
        /// sits on the bubble's bottom edge.
        /// </summary>
        [Theory]
        [InlineData(20f, 0f, 890f, 0f)]     // margin 20 + half the 100 width from the right edge
        [InlineData(0f, 6f, 0f, 420f)]      // top edge minus margin and bubble height
        [InlineData(-20f, -6f, -890f, -520f)]
        public void TheThought_StaysInsideTheCanvas(float headX, float headY, float x, float y)
        {
            MindBubbleBridge bridge = BuildScene();
            // The head is moved after BuildScene and before Show, so Show reads the new position.
            _head.position = new Vector3(headX, headY, 0f);

            bridge.Show("Lejos.");
            Frames(1);

            Assert.Equal(new Vector2(x, y), Panel.anchoredPosition);
        }

        [Fact]
        public void ANewThought_ReplacesTheTextAndRestartsTheTimer()
        {
            MindBubbleBridge bridge = BuildScene();
            bridge.Show("Uno.");
            // 240 frames is short of the 291 to 306 frame window in which the first thought
            // closes.
            Frames(240);

            bridge.Show("Dos.");
            // At 360 frames after the first Show the bubble is still open, so the second Show
            // restarted the timer.
            Frames(120);

            Assert.True(_bubble.IsOpen);
            Assert.Equal("Dos.", _bubble.GetComponentInChildren<TMP_Text>().text);
        }

        [Fact]
        public void AnEmptyThought_IsIgnored()
        {
            MindBubbleBridge bridge = BuildScene();

            // An empty string opens nothing, even after a frame.
            bridge.Show("");
            Frames(1);

            Assert.False(_bubble.IsOpen);
        }
    }
}
