/*
 * Exercises CursorManager, which picks the texture used as the system cursor from a CursorConfig
 * and its current state. That state covers context, hover, selection, override, item mode and
 * pause. Init boots the app and gives the root's manager a config of named textures. Each test
 * then reads the applied texture's name to see which entry, and which of its off or on textures,
 * was chosen. The precedence tested is pause over override over item over selection, with hover
 * choosing the on texture when one exists. One test uses the shipped config together with a
 * hotspot and the main menu binder.
 */
using NORDERIA.Bootstrap;
using NORDERIA.Gameplay;
using NORDERIA.GameState;
using NORDERIA.Interactions;
using NORDERIA.Menu;
using NORDERIA.UI.Cursor;
using UnityEngine;
using UnityEngine.SceneManagement;
using UnityStandIn;
using Xunit;

namespace Norderia.Tests
{
    /// <summary>
    /// Job 13: CursorManager picks the OS cursor from CursorConfig. The shipped config's textures are
    /// blank placeholders by name; most tests hand AppRoot's CursorManager a config of their own.
    /// </summary>
    public sealed class CursorTests : Scene
    {
        private CursorManager _cursor;

        /// <summary>
        /// Texture names follow name_off and name_on; with glow false the on texture is null, which
        /// tests the fallback to off.
        /// </summary>
        private static CursorEntry Entry(string name, bool glow = true) => new CursorEntry
        {
            textureOff = new Texture2D { name = name + "_off" },
            textureOn = glow ? new Texture2D { name = name + "_on" } : null
        };

        /// <summary>
        /// Name of the texture last applied as the cursor, or null when none has been set.
        /// </summary>
        private static string Shown => Host.CursorTexture?.name;

        private void Init(bool talkGlow = true)
        {
            AppRoot root = Boot();
            var config = ScriptableObject.CreateInstance<CursorConfig>();
            config.pauseCursor = Entry("pause");
            config.inGameAction = Entry("action");
            config.inGamePerceive = Entry("perceive");
            config.inGameTalk = Entry("talk", talkGlow);
            config.outGameCursor = Entry("out");
            config.itemCursor = Entry("item");
            _cursor = root.CursorManager;
            // Right after Initialize the first assertion shows the out-of-game entry, so that is
            // the starting context.
            _cursor.Initialize(root.GameState, config);
        }

        private void InGame()
        {
            Init();
            _cursor.SetContext(CursorContext.InGame);
        }

        [Fact]
        public void ShippedConfig_ShowsTheActionCursor_ItsGlowOverAHotspot_AndTheMenuCursorInMainMenu()
        {
            Boot();
            HotspotTests.GameplayScene();
            Assert.Equal("cursor_action_off", Shown);

            GameObject door = HotspotTests.HotspotObject("puerta", 3f);
            // The door gets a hotspot wired to an event behaviour and is activated only
            // afterwards, so the controller starts with its fields set.
            Wire<HotspotController>(door, ("actionEventBehaviour", Wire<UnityEventHotspotEvent>(door)), ("executeActionEvent", true));
            door.SetActive(true);
            // Pointing the mouse at the hotspot at x 3 and running a frame is expected to switch
            // the action entry to its glow texture.
            Host.SetMousePosition(HotspotTests.ScreenOf(3f, 0f));
            Frames(1);
            Assert.Equal("cursor_action_on", Shown);

            SceneManager.LoadScene("MainMenu");
            // Binding the menu context as OutGame swaps to the menu entry without a frame passing.
            Wire<MenuSceneBinder>(new GameObject("MenuSceneBinder"), ("menuContext", MenuContext.OutGame));
            Assert.Equal("cursor_menu_off", Shown);
        }

        [Fact]
        public void Cursor_FollowsContextHoverSelectionOverrideItemAndPause()
        {
            Init();
            Assert.Equal("out_off", Shown);
            _cursor.SetHoverState(CursorHoverState.Available);
            Assert.Equal("out_on", Shown);

            _cursor.SetContext(CursorContext.InGame);
            Assert.Equal("action_off", Shown);
            _cursor.SetHoverState(CursorHoverState.Available);
            Assert.Equal("action_on", Shown);
            _cursor.SetHoverState(CursorHoverState.NotAvailable);
            Assert.Equal("action_off", Shown);

            _cursor.CycleCursor(1);
            Assert.Equal("perceive_off", Shown);

            _cursor.SetOverrideCursor(CursorType.Talk, false);
            Assert.Equal("talk_off", Shown);
            // Clearing the override with null returns to the selected cursor, Perceive, not to
            // Action.
            _cursor.SetOverrideCursor(null);
            Assert.Equal("perceive_off", Shown);

            _cursor.EnterItemMode(null, new Texture2D { name = "pick" }, new Texture2D { name = "pick_glow" }, Vector2.zero, CursorMode.Auto);
            Assert.Equal("pick", Shown);
            _cursor.SetItemHoverAvailable(true);
            Assert.Equal("pick_glow", Shown);

            // Pause takes over even while item mode shows its hover glow.
            _cursor.SetGameplayContext(GameplayContext.Pause);
            Assert.Equal("pause_off", Shown);
        }

        [Theory]
        [InlineData(true, true, true, "pause_off")]
        [InlineData(false, true, true, "talk_on")]
        [InlineData(false, false, true, "item_off")]
        [InlineData(false, false, false, "action_off")]
        public void Precedence_IsPauseThenOverrideThenItemThenSelection(bool pause, bool overridden, bool item, string expected)
        {
            InGame();
            // The layers are applied from lowest to highest: item, then override, then pause. With
            // no flag set, the selected Action cursor shows, and item mode with null textures
            // falls back to the config's item entry.
            if (item) _cursor.EnterItemMode(null, null, null, Vector2.zero, CursorMode.Auto);
            if (overridden) _cursor.SetOverrideCursor(CursorType.Talk);
            if (pause) _cursor.SetPauseMode(true);

            Assert.Equal(expected, Shown);
        }

        [Fact]
        public void GlowWithoutAnOnTexture_ShowsTheOffTexture()
        {
            Init(talkGlow: false);

            // Glow is requested but the talk entry has no on texture, so the off texture is shown.
            _cursor.SetOverrideCursor(CursorType.Talk, useGlow: true);

            Assert.Equal("talk_off", Shown);
        }

        [Theory]
        [InlineData(true, true, true, "pick_glow")]
        [InlineData(true, true, false, "pick")]
        [InlineData(false, true, true, "pick")]
        [InlineData(false, false, true, "item_off")]
        public void ItemMode_UsesTheItemsTextures_ElseTheConfigsItemCursor(bool hasGlow, bool hasBase, bool hoverAvailable, string expected)
        {
            InGame();
            // Row one shows the glow texture when hovered, and row two the base texture when not
            // hovered. Row three shows the base texture when hovered without a glow texture. Row
            // four has no base texture, so it shows the config's item entry even though a glow
            // texture exists.
            _cursor.EnterItemMode(null, hasBase ? new Texture2D { name = "pick" } : null, hasGlow ? new Texture2D { name = "pick_glow" } : null, Vector2.zero, CursorMode.Auto);

            _cursor.SetItemHoverAvailable(hoverAvailable);

            Assert.Equal(expected, Shown);
        }

        [Fact]
        public void ExitItemMode_RestoresTheSelectedCursor()
        {
            InGame();
            // Stepping back from Action wraps round to Talk, and leaving item mode must bring that
            // selection back.
            _cursor.CycleCursor(-1);
            _cursor.EnterItemMode(null, new Texture2D { name = "pick" }, null, Vector2.zero, CursorMode.Auto);

            _cursor.ExitItemMode();

            Assert.Equal("talk_off", Shown);
            Assert.Equal(CursorType.Talk, _cursor.SelectedCursor);
        }

        [Fact]
        public void BackToWorld_DropsTheOverride_AndShowsTheWorldCursorOneFrameLater()
        {
            InGame();
            _cursor.SetGameplayContext(GameplayContext.Dialogue);
            _cursor.SetOverrideCursor(CursorType.Talk, false);

            // Switching back to World leaves the talk override on screen for now; after one frame
            // the override is gone and the Action cursor shows.
            _cursor.SetGameplayContext(GameplayContext.World);
            Assert.Equal("talk_off", Shown);
            Frames(1);

            Assert.Equal("action_off", Shown);
            Assert.Equal(CursorType.Action, _cursor.SelectedCursor);
        }

        [Theory]
        [InlineData(1, new[] { CursorType.Perceive, CursorType.Talk, CursorType.Action })]
        [InlineData(-1, new[] { CursorType.Talk, CursorType.Perceive, CursorType.Action })]
        public void CycleCursor_StepsActionPerceiveTalk_ByTheSignOfTheDirection(int direction, CursorType[] expected)
        {
            InGame();
            var seen = new CursorType[3];
            // Three steps from Action visit every type and end back on Action: Perceive, Talk
            // forward, and the reverse order backward.
            for (int i = 0; i < 3; i++)
            {
                _cursor.CycleCursor(direction);
                seen[i] = _cursor.SelectedCursor;
            }

            Assert.Equal(expected, seen);
        }

        [Theory]
        [InlineData("outGame")]
        [InlineData("pause")]
        [InlineData("item")]
        [InlineData("override")]
        public void CycleCursor_IsIgnored_OutOfGamePausedInItemModeOrOverridden(string state)
        {
            Init();
            // Each row sets one state that blocks cycling. Clearing the override afterwards lets
            // the selection be read with nothing on top of it.
            if (state != "outGame") _cursor.SetContext(CursorContext.InGame);
            if (state == "pause") _cursor.SetPauseMode(true);
            if (state == "item") _cursor.EnterItemMode(null, null, null, Vector2.zero, CursorMode.Auto);
            if (state == "override") _cursor.SetOverrideCursor(CursorType.Talk);

            _cursor.CycleCursor(1);
            _cursor.SetOverrideCursor(null);

            Assert.Equal(CursorType.Action, _cursor.SelectedCursor);
        }
    }
}
