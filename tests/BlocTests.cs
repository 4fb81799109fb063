using NORDERIA.Bootstrap;
using NORDERIA.Gameplay;
using NORDERIA.UI.Bloc;
using UnityEngine;
using UnityEngine.EventSystems;
using UnityEngine.UI;
using Xunit;

namespace Norderia.Tests
{
    /// <summary>
    /// Job 11: the notebook panel (UI_Bloc) with its window, X button and ClickOutsideCloser.
    /// </summary>
    public sealed class BlocTests : Scene
    {
        private AppRoot _root;
        private GameObject _panel;
        private Button _close;

        private BlocController BuildBloc()
        {
            _root = Boot();
            var go = new GameObject("UI_Bloc", typeof(RectTransform));
            go.SetActive(false);
            _panel = new GameObject("Panel", typeof(RectTransform));
            _panel.transform.SetParent(go.transform, false);
            _panel.SetActive(false);
            var window = new GameObject("Window", typeof(RectTransform));
            window.transform.SetParent(_panel.transform, false);
            window.transform.position = new Vector3(960f, 540f, 0f);
            ((RectTransform)window.transform).sizeDelta = new Vector2(800f, 600f);
            var x = new GameObject("X", typeof(RectTransform));
            x.transform.SetParent(window.transform, false);
            _close = x.AddComponent<Button>();

            BlocController bloc = go.AddComponent<BlocController>();
            Set(bloc, "panelRoot", _panel);
            Set(bloc, "windowRoot", window.transform);
            Set(bloc, "closeButton", _close);
            Set(bloc, "clickOutsideCloser", _panel.AddComponent<ClickOutsideCloser>());
            go.SetActive(true);
            return bloc;
        }

        [Fact]
        public void MiddleClick_OpensTheBlocIntoTheBlocContext_AndTheXButtonClosesItBackToWorld()
        {
            Boot();
            HotspotTests.Gameplay g = HotspotTests.GameplayScene();
            BlocController bloc = BuildBloc();
            Set(g.Input, "blocController", bloc);
            bool? changed = null;
            bloc.OnOpenChanged += open => changed = open;

            UnityStandIn.Host.SetMouseButton(2, true);
            Frames(1);
            UnityStandIn.Host.SetMouseButton(2, false);
            Assert.True(_panel.activeSelf);
            Assert.Equal(GameplayContext.Bloc, _root.GameplayContext.Current);
            Assert.True(changed);

            _close.OnPointerClick(new PointerEventData(EventSystem.current) { button = PointerEventData.InputButton.Left });
            Assert.False(bloc.IsOpen);
            Assert.False(_panel.activeSelf);
            Assert.Equal(GameplayContext.World, _root.GameplayContext.Current);
            Assert.False(changed);
        }

        [Theory]
        [InlineData(960f, 540f, true)]   // centre of the window
        [InlineData(1365f, 540f, false)] // just right of it
        public void LeftClick_OutsideTheWindowCloses_InsideKeepsItOpen(float x, float y, bool staysOpen)
        {
            BlocController bloc = BuildBloc();
            bloc.Open();
            Frames(1);

            LeftClickAt(new Vector2(x, y));

            Assert.Equal(staysOpen, bloc.IsOpen);
            Assert.Equal(staysOpen, _panel.activeSelf);
            Assert.Equal(staysOpen ? GameplayContext.Bloc : GameplayContext.World, _root.GameplayContext.Current);
        }

        [Fact]
        public void RightClickOutside_DoesNotClose()
        {
            BlocController bloc = BuildBloc();
            bloc.Open();
            Frames(1);

            UnityStandIn.Host.SetMousePosition(new Vector2(100f, 100f));
            UnityStandIn.Host.SetMouseButton(1, true);
            Frames(1);

            Assert.True(bloc.IsOpen);
        }

        [Fact]
        public void Open_IsRefusedDuringPause()
        {
            BlocController bloc = BuildBloc();
            _root.GameplayContext.TrySetContext(GameplayContext.Pause);

            bloc.Open();

            Assert.False(bloc.IsOpen);
            Assert.False(_panel.activeSelf);
            Assert.Equal(GameplayContext.Pause, _root.GameplayContext.Current);
        }

        [Fact]
        public void Close_IsRefusedWhileADialogueStartedFromTheBlocRuns()
        {
            BlocController bloc = BuildBloc();
            bloc.Open();
            _root.GameplayContext.TrySetContext(GameplayContext.Dialogue);

            _close.OnPointerClick(new PointerEventData(EventSystem.current) { button = PointerEventData.InputButton.Left });
            LeftClickAt(new Vector2(100f, 100f));

            Assert.True(bloc.IsOpen);
            Assert.True(_panel.activeSelf);
            Assert.Equal(GameplayContext.Dialogue, _root.GameplayContext.Current);
        }
    }
}
