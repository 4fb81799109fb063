/*
 * Drives scene changes end to end: a door hotspot made of a HotspotSceneLink and a
 * HotspotController is run with the Action cursor. The asserts then read the active scene and the
 * spawn id that AppRoot's SceneTransition keeps for the next scene. Each test boots AppRoot (or
 * skips it), loads a starting scene, and only then builds the door, so the door lives in that
 * scene. The TempSceneChanger cases click its Button in MainMenu and check which scene ends up
 * active, including after MainMenu has been unloaded.
 */
using NORDERIA.Bootstrap;
using NORDERIA.GameState;
using NORDERIA.Interactions;
using NORDERIA.Temp;
using UnityEngine;
using UnityEngine.EventSystems;
using UnityEngine.SceneManagement;
using UnityEngine.UI;
using Xunit;

namespace Norderia.Tests
{
    /// <summary>
    /// Job 15: a door hotspot (HotspotController with its HotspotSceneLink) and the temporary
    /// scene-change button.
    /// </summary>
    public sealed class SceneChangeTests : Scene
    {
        private static HotspotController Door(string target, string originOverride = "")
        {
            var go = new GameObject("Door_Bar");
            // The object stays inactive while the private fields are set, so the components' Awake
            // and OnEnable run only once the target, the origin override and the link are all in
            // place.
            go.SetActive(false);
            HotspotSceneLink link = go.AddComponent<HotspotSceneLink>();
            Set(link, "targetSceneName", target);
            Set(link, "originOverride", originOverride);
            HotspotController hotspot = go.AddComponent<HotspotController>();
            Set(hotspot, "sceneLink", link);
            go.SetActive(true);
            return hotspot;
        }

        [Fact]
        public void DoorHotspot_RecordsTheOriginAsSpawn_AndLoadsTheTargetScene()
        {
            AppRoot root = Boot();
            SceneManager.LoadScene("Calle");
            HotspotController door = Door("Bar");

            door.ExecuteInteraction(CursorType.Action);

            Assert.Equal("Bar", SceneManager.GetActiveScene().name);
            // With no override, the spawn recorded is the name of the scene being left, here
            // Calle.
            Assert.Equal("Calle", root.SceneTransition.NextSpawnId);
            // The same AppRoot object must survive the load, not be replaced by a new instance.
            Assert.True(AppRoot.Instance == root);
        }

        [Fact]
        public void OriginOverride_IsTheSpawnRecorded()
        {
            AppRoot root = Boot();
            SceneManager.LoadScene("Calle");

            Door("Bar", originOverride: "Calle_Norte").ExecuteInteraction(CursorType.Action);

            Assert.Equal("Calle_Norte", root.SceneTransition.NextSpawnId);
            Assert.Equal("Bar", SceneManager.GetActiveScene().name);
        }

        [Theory]
        [InlineData("", true)]
        [InlineData("Bar", false)]
        public void NothingLoads_WithoutATargetOrWithoutAppRoot(string target, bool boot)
        {
            // The two cases are: booted with an empty target, and a real target with no AppRoot at
            // all; neither may change the scene.
            if (boot) Boot();
            SceneManager.LoadScene("Calle");

            Door(target).ExecuteInteraction(CursorType.Action);

            Assert.Equal("Calle", SceneManager.GetActiveScene().name);
            // This is only checked when booted, because it reads AppRoot.Instance; the spawn id
            // must stay empty since nothing was recorded.
            if (boot) Assert.Equal("", AppRoot.Instance.SceneTransition.NextSpawnId);
        }

        /// <summary>A TempSceneChanger in MainMenu; its Button comes with it.</summary>
        private static Button SceneChanger(string target)
        {
            // MainMenu is loaded first so the changer belongs to it, which the unload test below
            // depends on.
            SceneManager.LoadScene("MainMenu");
            var go = new GameObject("DebugButton", typeof(RectTransform));
            go.SetActive(false);
            Set(go.AddComponent<TempSceneChanger>(), "targetScene", target);
            go.SetActive(true);
            // The Button is not added here; it is taken from what TempSceneChanger brought with
            // it.
            return go.GetComponent<Button>();
        }

        [Theory]
        [InlineData("Game_Empty", "Game_Empty")]
        [InlineData("", "MainMenu")]
        public void TempSceneChanger_LoadsItsSceneOnClick(string target, string expected)
        {
            SceneChanger(target).OnPointerClick(new PointerEventData(EventSystem.current) { button = PointerEventData.InputButton.Left });
            // One frame lets the load asked for by the click take effect; an empty target leaves
            // MainMenu active.
            Frames(1);

            Assert.Equal(expected, SceneManager.GetActiveScene().name);
        }

        [Fact]
        public void TempSceneChanger_TakesItsListenerOffTheButton_WhenTheSceneUnloads()
        {
            Button button = SceneChanger("Game_Empty");
            // Loading Calle unloads MainMenu, where the button was created.
            SceneManager.LoadScene("Calle");

            // Invoking onClick now must not load Game_Empty, which shows the listener was taken
            // off during the unload.
            button.onClick.Invoke();

            Assert.Equal("Calle", SceneManager.GetActiveScene().name);
        }
    }
}
