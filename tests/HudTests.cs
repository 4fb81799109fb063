/*
 * Drives HUD buttons, their panel bindings and the gameplay-context controller by calling pointer
 * handlers directly, then checks sprites, cursor state and context. Each test boots the app root
 * first. The button tests also build a gameplay scene so the cursor is in game. They wire the bloc
 * and inventory controllers to their panels and join them to the buttons through
 * HudButtonBindings, whose fields are filled by reflection. The context tests watch the
 * controller's OnContextChanged event and the cursor manager's copy of the context.
 */
using System.Collections.Generic;
using NORDERIA.Bootstrap;
using NORDERIA.Gameplay;
using NORDERIA.GameState;
using NORDERIA.UI.Bloc;
using NORDERIA.UI.Cursor;
using NORDERIA.UI.HUD;
using NORDERIA.UI.Inventory;
using UnityEngine;
using UnityEngine.EventSystems;
using UnityEngine.UI;
using Xunit;

namespace Norderia.Tests
{
    /// <summary>
    /// Job 18: HUD buttons joined to their panels, and the gameplay context with its bindings to
    /// the cursor.
    /// </summary>
    public sealed class HudTests : Scene
    {
        /// <summary>
        /// Three distinct sprites, so each assertion on Image.sprite tells which of the button's
        /// three states is shown.
        /// </summary>
        private static readonly Sprite Normal = new Sprite { name = "normal" }, Hover = new Sprite { name = "hover" }, InUse = new Sprite { name = "inUse" };

        /// <summary>
        /// Builds pointer data for a direct handler call; the button defaults to Left, and the
        /// right-button form checks that only left clicks act.
        /// </summary>
        private static PointerEventData Pointer(PointerEventData.InputButton button = PointerEventData.InputButton.Left) =>
            new PointerEventData(EventSystem.current) { button = button };

        private static HudButton HudButtonScene(string name)
        {
            var go = new GameObject(name, typeof(RectTransform));
            // The object stays inactive while the sprite fields are set, so the component's Awake
            // and OnEnable, which Unity defers until activation, already see all three sprites.
            go.SetActive(false);
            HudButton button = go.AddComponent<HudButton>();
            Set(button, "spriteNormal", Normal);
            Set(button, "spriteHover", Hover);
            Set(button, "spriteInUse", InUse);
            go.SetActive(true);
            return button;
        }

        [Fact]
        public void HudButtons_TogglePanelsThroughTheBindings_InUseWhileOpen_HoverShowsTheActionCursor()
        {
            AppRoot root = Boot();
            HotspotTests.GameplayScene(withChaval: false);
            CursorManager cursor = root.CursorManager;
            // Changes the selected cursor before any hover, so the checks below can tell the
            // hover's visual Action cursor apart from the selection, which ends as Perceive.
            cursor.CycleCursor(1);
            HudButton blocButton = HudButtonScene("HudBlocButton"), inventoryButton = HudButtonScene("HudInventoryButton");
            var bloc = Wire<BlocController>(Ui("UI_Bloc"), ("panelRoot", Ui("Panel")));
            var inventory = Wire<InventoryController>(Ui("UI_Inventory"), ("panelRoot", Ui("Panel")));
            // The bindings join each button to its controller; the buttons still start Normal, so
            // binding alone does not mark a panel as in use.
            Wire<HudButtonBindings>(new GameObject("HudButtonBindings"), ("inventoryButton", inventoryButton), ("inventory", inventory),
                ("blocButton", blocButton), ("bloc", bloc));
            Image image = blocButton.GetComponent<Image>();
            Assert.Equal(Normal, image.sprite);

            blocButton.OnPointerEnter(Pointer());
            Assert.Equal(Hover, image.sprite);
            Assert.Equal(CursorType.Action, cursor.CurrentVisualCursor);
            // A right click is ignored and the bloc stays closed.
            blocButton.OnPointerClick(Pointer(PointerEventData.InputButton.Right));
            Assert.False(bloc.IsOpen);
            blocButton.OnPointerClick(Pointer());
            Assert.Equal(GameplayContext.Bloc, root.GameplayContext.Current);
            Assert.Equal(InUse, image.sprite);
            // Leaving while the panel is open keeps InUse rather than falling back to Normal, and
            // the hover has not changed the selected cursor.
            blocButton.OnPointerExit(Pointer());
            Assert.Equal(InUse, image.sprite);
            Assert.Equal(CursorType.Perceive, cursor.SelectedCursor);

            // A second left click on the same button closes the panel, returns the context to
            // World and restores Normal.
            blocButton.OnPointerClick(Pointer());
            Assert.False(bloc.IsOpen);
            Assert.Equal(GameplayContext.World, root.GameplayContext.Current);
            Assert.Equal(Normal, image.sprite);

            inventoryButton.OnPointerClick(Pointer());
            Assert.True(inventory.IsOpen);
            Assert.Equal(InUse, inventoryButton.GetComponent<Image>().sprite);
            inventoryButton.OnPointerClick(Pointer());
            Assert.False(inventory.IsOpen);
            Assert.Equal(Normal, inventoryButton.GetComponent<Image>().sprite);
        }

        [Fact]
        public void NotClickableHudButton_IgnoresHoverAndClicks_AndAHoverBegunBeforeEndsOnExit()
        {
            AppRoot root = Boot();
            root.CursorManager.SetContext(CursorContext.InGame);
            root.CursorManager.CycleCursor(1);
            HudButton button = HudButtonScene("HudInventoryButton");
            int clicks = 0;
            button.OnClick += () => clicks++;
            // The hover starts while the button is still clickable; turning clickability off
            // mid-hover must not strand the Hover sprite or the Action cursor, so the exit still
            // ends it.
            button.OnPointerEnter(Pointer());
            button.SetClickable(false);
            button.OnPointerExit(Pointer());

            // Once not clickable, a new enter changes nothing and a click raises no OnClick, so
            // clicks stays 0.
            button.OnPointerEnter(Pointer());
            button.OnPointerClick(Pointer());

            Assert.Equal(Normal, button.GetComponent<Image>().sprite);
            Assert.Equal(CursorType.Perceive, root.CursorManager.CurrentVisualCursor);
            Assert.Equal(0, clicks);
        }

        [Fact]
        public void ContextBindings_ForceWorldOnEnable_ThenCarryEachContextChangeToTheCursor()
        {
            AppRoot root = Boot();
            GameplayContextController context = root.GameplayContext;
            // Sets up a state the bindings must undo on enable: Bloc context, a Bloc cursor
            // context with a Talk override, and time stopped.
            context.TrySetContext(GameplayContext.Bloc);
            root.CursorManager.SetGameplayContext(GameplayContext.Bloc);
            root.CursorManager.SetOverrideCursor(CursorType.Talk);
            Time.timeScale = 0f;

            // Adding the component to an active object runs OnEnable at once, so the forced World,
            // timeScale 1 and the cursor's World context with the override gone are visible on the
            // next lines.
            var bindings = new GameObject("GameplayContextBindings").AddComponent<GameplayContextBindings>();
            Assert.Equal(GameplayContext.World, context.Current);
            Assert.Equal(1f, Time.timeScale);
            Assert.Equal(GameplayContext.World, root.CursorManager.CurrentGameplayContext);
            Assert.Equal(CursorType.Action, root.CursorManager.CurrentVisualCursor);

            // While the bindings are enabled, each context change reaches the cursor: Pause marks
            // it paused and shows the Pause cursor.
            context.TrySetContext(GameplayContext.Pause);
            Assert.True(root.CursorManager.IsPaused);
            Assert.Equal(CursorType.Pause, root.CursorManager.CurrentVisualCursor);
            context.TrySetContext(GameplayContext.World);
            Assert.Equal(GameplayContext.World, root.CursorManager.CurrentGameplayContext);

            // Disabled bindings stop forwarding, so the Dialogue change leaves the cursor's
            // context at World.
            bindings.enabled = false;
            context.TrySetContext(GameplayContext.Dialogue);
            Assert.Equal(GameplayContext.World, root.CursorManager.CurrentGameplayContext);
        }

        /// <summary>
        /// Setting the current context again is not a change; World may go to Pause and Bloc to
        /// Dialogue, while Pause cannot go straight to Bloc.
        /// </summary>
        [Theory]
        [InlineData(GameplayContext.World, GameplayContext.World, false)]
        [InlineData(GameplayContext.World, GameplayContext.Pause, true)]
        [InlineData(GameplayContext.Bloc, GameplayContext.Dialogue, true)]
        [InlineData(GameplayContext.Pause, GameplayContext.Bloc, false)]
        public void ContextTransitions_FollowTheTable(GameplayContext from, GameplayContext to, bool allowed)
        {
            GameplayContextController context = Boot().GameplayContext;
            context.TrySetContext(from);
            var changes = new List<(GameplayContext, GameplayContext)>();
            // Subscribed after the setup move, so only the transition under test is recorded.
            context.OnContextChanged += (a, b) => changes.Add((a, b));

            Assert.Equal(allowed, context.TrySetContext(to));

            Assert.Equal(allowed ? to : from, context.Current);
            // An allowed change raises exactly one event with its (from, to) pair; a refused one
            // raises none and keeps the old context.
            Assert.Equal(allowed ? new[] { (from, to) } : new (GameplayContext, GameplayContext)[0], changes);
        }

        [Fact]
        public void ForceWorld_LeavesAnyContext_WithOneChangeEvent()
        {
            GameplayContextController context = Boot().GameplayContext;
            context.TrySetContext(GameplayContext.Pause);
            int changes = 0;
            context.OnContextChanged += (_, _) => changes++;

            context.ForceWorld();
            // The second call starts in World and raises no event, so the count stays 1.
            context.ForceWorld();

            Assert.Equal(GameplayContext.World, context.Current);
            Assert.Equal(1, changes);
        }
    }
}
