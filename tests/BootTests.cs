/*
 * Checks start-up. Boot hands back the AppRoot, and a BootstrapSceneStarter placed in the
 * Bootstrap scene switches to the main menu once a frame has run. A second AppRoot removes itself,
 * so Instance keeps pointing at the first. The first test also reads the services and
 * config-driven values the root exposes. The last test shows that a blank menu scene name leaves
 * Bootstrap active.
 */
using NORDERIA.Bootstrap;
using UnityEngine;
using UnityEngine.SceneManagement;
using Xunit;

namespace Norderia.Tests
{
    public class BootTests : Scene
    {
        [Fact]
        public void BootCreatesAppRootWithServicesAndConfigThenLoadsMainMenu()
        {
            AppRoot root = Boot();
            SceneManager.LoadScene("Bootstrap");
            new GameObject("BootstrapSceneStarter").AddComponent<BootstrapSceneStarter>();

            // The test expects the scene switch only after a frame has run, not during
            // AddComponent.
            Frames(1);

            Assert.Equal("MainMenu", SceneManager.GetActiveScene().name);
            Assert.True(AppRoot.Exists);
            Assert.Same(root, AppRoot.Instance);
            Assert.NotNull(root.GameState);
            Assert.NotNull(root.GameClock);
            Assert.NotNull(root.MenuFlow);
            Assert.NotNull(root.SpeakService);
            Assert.NotNull(root.GetComponent<NORDERIA.Save.SaveHotkeysHandler>());
            Assert.True(root.Save.IsReady);
            Assert.True(root.CursorManager.IsValid);
            Assert.Equal("Partida guardada", root.Messages.saveSuccessMessage);
            Assert.Equal("Opción no disponible", root.MsgMaster.Resolve("hotspot", "unavailable_action"));
            Assert.NotNull(root.UITheme);
            Assert.Equal("Púa", root.InventoryService.Catalog.Get("pick").DisplayName);
        }

        [Fact]
        public void BootingAgainKeepsTheOneAppRoot()
        {
            AppRoot root = Boot();
            // Boot returning the same object shows that a repeated boot reuses the live root
            // rather than building another.
            Assert.Same(root, Boot());

            // A second AppRoot (e.g. one placed in a scene) destroys itself and leaves the live one.
            var duplicate = new GameObject("AppRoot2").AddComponent<AppRoot>();
            Frames(1);

            // Unity's overloaded == reports a destroyed object as null even though the C#
            // reference is still set, so this passes once the duplicate has destroyed itself.
            Assert.True(duplicate == null);
            Assert.Same(root, AppRoot.Instance);
        }

        [Fact]
        public void EmptyMainMenuNameLoadsNothing()
        {
            Boot();
            SceneManager.LoadScene("Bootstrap");
            var go = new GameObject("BootstrapSceneStarter");
            // The object stays inactive while the field is set, so the component's start-up
            // callbacks see the blank name rather than the default; reactivating it lets them run.
            go.SetActive(false);
            // A single space is fed, and the assertion below expects whitespace alone to count as
            // no scene name.
            Set(go.AddComponent<BootstrapSceneStarter>(), "mainMenuSceneName", " ");
            go.SetActive(true);

            Frames(1);

            Assert.Equal("Bootstrap", SceneManager.GetActiveScene().name);
        }
    }
}
