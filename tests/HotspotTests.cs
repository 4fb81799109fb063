/*
 * Drives hotspot interaction in a hand-built gameplay scene. The mouse is placed and clicked at
 * screen points computed from world points, and HotspotInputController hits 2D colliders on layer
 * 8. The hit shows a hover label and cursor state, walks Chaval to the hotspot's InteractionPoint,
 * then runs its event, message or thought. Counting hotspots record every run in a list, so tests
 * can check order, timing and cancellation over a number of frames. The second half builds a
 * pickable item whose TakeItemHotspotEvent fills the inventory and sets a flag; PickedItemsApplier
 * hides the item again when the scene is rebuilt.
 */
using System.Collections.Generic;
using NORDERIA.Bootstrap;
using NORDERIA.Characters;
using NORDERIA.Gameplay;
using NORDERIA.GameState;
using NORDERIA.Interactions;
using NORDERIA.Menu;
using NORDERIA.UI;
using NORDERIA.UI.Cursor;
using TMPro;
using UnityEngine;
using UnityEngine.Events;
using UnityEngine.SceneManagement;
using UnityStandIn;
using Xunit;

namespace Norderia.Tests
{
    public class HotspotTests : Scene
    {
        /// <summary>
        /// Handles to the objects GameplayScene creates, so tests can read the label, bubble and
        /// toast and move Chaval.
        /// </summary>
        internal sealed class Gameplay
        {
            public HotspotInputController Input;
            public ClickToMoveController Chaval;
            public TMP_Text Label;
            public MindBubble Bubble;
            public TMP_Text Toast;
            public Transform SceneAnchor;
        }

        /// <summary>
        /// Hotspots go on this layer and the input mask is 1 &lt;&lt; 8 = 256, so only objects on
        /// layer 8 are hit.
        /// </summary>
        private const int HotspotLayer = 8;

        /// <summary>Screen point of a world point for the main camera at the origin (size 5: 108 px a unit).</summary>
        internal static Vector2 ScreenOf(float x, float y) => new Vector2(960f + x * 108f, 540f + y * 108f);

        /// <summary>A gameplay scene: main camera, Chaval at (-4,0) (optional), UI_Gameplay with hover label, mind bubble and toast, the hotspot input and its context bindings.</summary>
        internal static Gameplay GameplayScene(bool withChaval = true)
        {
            SceneManager.LoadScene("Game_Empty");
            var cam = new GameObject("Main Camera") { tag = "MainCamera" };
            // The camera sits at z = -10 in front of the origin, the placement ScreenOf assumes.
            cam.transform.position = new Vector3(0f, 0f, -10f);
            cam.AddComponent<Camera>();

            var g = new Gameplay { SceneAnchor = new GameObject("SceneAnchor").transform };
            if (withChaval)
            {
                var chaval = new GameObject("Chaval");
                // Chaval starts at x = -4, the position tests expect when nothing made it walk.
                chaval.transform.position = new Vector3(-4f, 0f, 0f);
                var head = new GameObject("Head");
                head.transform.SetParent(chaval.transform, false);
                g.Chaval = Wire<ClickToMoveController>(chaval, ("headAnchor", head.transform));
            }

            var canvas = Ui("UI_Gameplay");
            ((RectTransform)canvas.transform).sizeDelta = new Vector2(1920f, 1080f);
            var labelRect = Ui("Label", canvas.transform);
            g.Label = labelRect.AddComponent<TMP_Text>();
            var hover = Wire<HotspotHoverLabel>(Ui("HoverLabel", canvas.transform),
                ("labelRect", labelRect.transform), ("labelTMP", g.Label), ("canvasRect", canvas.transform));
            g.Bubble = MindBubbleUi("MindBubble", 0f);
            g.Toast = Ui("ToastText").AddComponent<TMP_Text>();
            var toast = Wire<ToastView>(Ui("Toast", canvas.transform), ("text", g.Toast));
            // The binder is told the scene is in game and receives the toast that shows messages
            // such as the unavailable-option text.
            Wire<MenuSceneBinder>(new GameObject("MenuSceneBinder"), ("menuContext", MenuContext.InGame), ("toast", toast));

            // Chaval is passed even when it is null, which is how the no-Chaval test gets the
            // thought shown on the scene anchor.
            g.Input = Wire<HotspotInputController>(new GameObject("HotspotInput"), ("targetCamera", cam.GetComponent<Camera>()),
                ("hotspotLayer", (LayerMask)(1 << HotspotLayer)), ("hoverLabel", hover), ("mindBubble", g.Bubble),
                ("chavalController", g.Chaval), ("sceneAnchor", g.SceneAnchor));
            Wire<GameplayContextBindings>(new GameObject("GameplayContextBindings"), ("hotspotInputController", g.Input));
            // One frame lets the wired components start before hotspots are added.
            Frames(1);
            return g;
        }

        /// <summary>An inactive hotspot object (2x2 collider on the hotspot layer) with an InteractionPoint 2 units to its left.
        /// The caller adds its event and HotspotController, then activates it.</summary>
        internal static GameObject HotspotObject(string name, float x, Transform parent = null)
        {
            // The object is built inactive so that components the caller adds get their field
            // values before they are first enabled.
            var go = new GameObject(name) { layer = HotspotLayer };
            go.SetActive(false);
            go.transform.SetParent(parent, false);
            // The parent is set with worldPositionStays false and the world position is set
            // afterwards, so x is in world space whatever the parent.
            go.transform.position = new Vector3(x, 0f, 0f);
            // The 2x2 box spans x - 1 to x + 1 and y = -1 to 1. For a hotspot at 3, a click at
            // ScreenOf(3, 0.5) = (1284, 594) lands inside.
            go.AddComponent<BoxCollider2D>().size = new Vector2(2f, 2f);
            var ip = new GameObject("InteractionPoint");
            ip.transform.SetParent(go.transform, false);
            // The InteractionPoint is 2 units left of the hotspot, so Chaval walks to x = 1 for a
            // hotspot at 3 and to x = -3 for one at -1.
            ip.transform.localPosition = new Vector3(-2f, 0f, 0f);
            return go;
        }

        private static HotspotController CountingHotspot(string name, float x, List<string> runs, params (string, object)[] fields)
        {
            GameObject go = HotspotObject(name, x);
            var onExecute = new UnityEvent();
            // Each run appends the hotspot's name, so the list shows how many events ran and in
            // what order.
            onExecute.AddListener(() => runs.Add(name));
            var evt = Wire<UnityEventHotspotEvent>(go, ("onExecute", onExecute));
            var hotspot = Wire<HotspotController>(go, ("descriptionText", name), ("actionHoverText", "Mirar"),
                ("actionEventBehaviour", evt), ("executeActionEvent", true));
            // Extra fields go on while the object is still inactive, before activation.
            foreach (var (field, value) in fields) Set(hotspot, field, value);
            go.SetActive(true);
            return hotspot;
        }

        /// <summary>
        /// Inactive children are included, so the text can be read whether or not the bubble is
        /// showing.
        /// </summary>
        internal static string BubbleText(Gameplay g) => g.Bubble.GetComponentInChildren<TMP_Text>(true).text;

        private static CursorManager Cursor => AppRoot.Instance.CursorManager;

        [Fact]
        public void ClickWalksChavalToTheInteractionPointThenRunsTheEventAndMessage()
        {
            Boot();
            Gameplay g = GameplayScene();
            var runs = new List<string>();
            CountingHotspot("árbol", 3f, runs, ("actionMessage", "Qué árbol más alto"));

            Host.SetMousePosition(ScreenOf(3f, 0.5f));
            Frames(1);
            Assert.True(g.Label.gameObject.activeSelf);
            Assert.Equal("Mirar árbol", g.Label.text);
            Assert.Equal(CursorHoverState.Available, Cursor.CurrentHoverState);

            LeftClickAt(ScreenOf(3f, 0.5f));
            // After 30 frames Chaval is on its way between -4 and 1, and the event has not run
            // yet.
            Frames(30);
            Assert.Empty(runs);
            Assert.InRange(g.Chaval.Position.x, -3f, 0.9f);

            Frames(90);
            // Chaval stops exactly at the InteractionPoint (1, 0) and faces the hotspot on its
            // right with a positive x scale. Then the event runs once and the message opens the
            // bubble.
            Assert.Equal(new Vector2(1f, 0f), g.Chaval.Position);
            Assert.True(g.Chaval.transform.localScale.x > 0f);
            Assert.Equal(new[] { "árbol" }, runs);
            Assert.True(g.Bubble.IsOpen);
            Assert.Equal("Qué árbol más alto", BubbleText(g));
        }

        [Fact]
        public void LeavingTheHotspotHidesTheLabelAndClickingNothingDoesNothing()
        {
            Boot();
            Gameplay g = GameplayScene();
            var runs = new List<string>();
            CountingHotspot("árbol", 3f, runs);
            Host.SetMousePosition(ScreenOf(3f, 0f));
            Frames(1);

            // (-1, 3) is outside every collider, so the label hides, the cursor leaves its hover
            // state and Chaval does not move.
            LeftClickAt(ScreenOf(-1f, 3f));
            Frames(120);

            Assert.False(g.Label.gameObject.activeSelf);
            Assert.Equal(CursorHoverState.None, Cursor.CurrentHoverState);
            Assert.Equal(new Vector2(-4f, 0f), g.Chaval.Position);
            Assert.Empty(runs);
        }

        [Fact]
        public void WithoutChavalTheThoughtShowsOnTheSceneAnchorAndTheEventWaitsItsDelays()
        {
            Boot();
            Gameplay g = GameplayScene(withChaval: false);
            var runs = new List<string>();
            CountingHotspot("cartel", 3f, runs, ("thoughtText", "Un cartel"), ("thoughtDuration", 1f), ("actionDelay", 0.5f));

            LeftClickAt(ScreenOf(3f, 0f));
            // Without Chaval, the thought appears at once on the click.
            Assert.Equal("Un cartel", BubbleText(g));

            // The event waits for the 1 s thought plus the 0.5 s delay; the test relies on 80
            // frames ending before that and 20 more ending after it.
            Frames(80);
            Assert.Empty(runs);
            Frames(20);
            Assert.Equal(new[] { "cartel" }, runs);
        }

        [Fact]
        public void ChavalAlreadyThereOrNotAskedToWalkRunsAtOnceFacingTheHotspot()
        {
            Boot();
            Gameplay g = GameplayScene();
            var runs = new List<string>();
            // lejos runs without walking. cerca at -6 has its InteractionPoint at -8, where Chaval
            // is placed, so it also runs with no walk.
            CountingHotspot("lejos", 3f, runs, ("moveToInteractionPointBeforeDescription", false));
            CountingHotspot("cerca", -6f, runs);
            g.Chaval.transform.position = new Vector3(-8f, 0f, 0f);
            // Chaval faces left at first, so a positive scale after the first click shows it
            // turned towards the hotspot.
            g.Chaval.transform.localScale = new Vector3(-1f, 1f, 1f);

            LeftClickAt(ScreenOf(3f, 0f));
            Frames(1);
            Assert.True(g.Chaval.transform.localScale.x > 0f);
            LeftClickAt(ScreenOf(-6f, 0f));
            Frames(1);

            Assert.Equal(new[] { "lejos", "cerca" }, runs);
            // Chaval never moved from -8, and cerca at -6 is still to its right, so it keeps
            // facing right.
            Assert.Equal(new Vector2(-8f, 0f), g.Chaval.Position);
            Assert.True(g.Chaval.transform.localScale.x > 0f);
        }

        [Fact]
        public void OpeningTheNotebookOverAHotspotTurnsItsHighlightOff()
        {
            Boot();
            GameplayScene();
            HotspotController tree = CountingHotspot("árbol", 3f, new List<string>());
            var highlight = tree.gameObject.AddComponent<SpriteRenderer>();
            // A HotspotVisual with its own highlight renderer is assigned after activation, and
            // hovering turns the highlight on.
            Set(tree, "visual", Wire<HotspotVisual>(tree.gameObject, ("highlightRenderer", highlight)));
            Host.SetMousePosition(ScreenOf(3f, 0f));
            Frames(1);
            Assert.True(highlight.enabled);

            // Switching to the Bloc context while the mouse is still over the hotspot must turn
            // the highlight off.
            AppRoot.Instance.GameplayContext.TrySetContext(GameplayContext.Bloc);
            Frames(1);

            Assert.False(highlight.enabled);
        }

        [Fact]
        public void ClickOnAnotherHotspotCancelsThePendingEvent()
        {
            Boot();
            Gameplay g = GameplayScene();
            var runs = new List<string>();
            // puerta waits 2 s after Chaval reaches its InteractionPoint at -3.
            CountingHotspot("puerta", -1f, runs, ("actionDelay", 2f));
            CountingHotspot("árbol", 4f, runs, ("moveToInteractionPointBeforeDescription", false));

            LeftClickAt(ScreenOf(-1f, 0f));
            Frames(60);
            // By frame 60 Chaval is at -3, so the puerta event is inside its delay.
            Assert.Equal(new Vector2(-3f, 0f), g.Chaval.Position);
            LeftClickAt(ScreenOf(4f, 0f));
            // Clicking árbol, which runs at once, cancels puerta, so after 180 more frames only
            // árbol has run.
            Frames(180);

            Assert.Equal(new[] { "árbol" }, runs);
        }

        [Fact]
        public void ChavalLeavingTheInteractionPointDropsThePendingEvent()
        {
            Boot();
            Gameplay g = GameplayScene();
            var runs = new List<string>();
            CountingHotspot("puerta", -1f, runs, ("actionDelay", 2f));
            LeftClickAt(ScreenOf(-1f, 0f));
            Frames(60);

            // Moved by something else than a hotspot click (e.g. a cutscene).
            g.Chaval.OrderMoveTo(new Vector3(-4f, 0f, 0f), Vector2.zero, null);
            // Moving Chaval away from -3 during the 2 s delay must drop the event, so nothing ever
            // runs.
            Frames(180);

            Assert.Empty(runs);
        }

        [Fact]
        public void SelectedCursorPicksTheEventAndUnavailableOnesShowTheToast()
        {
            Boot();
            Gameplay g = GameplayScene();
            var runs = new List<string>();
            HotspotController tree = CountingHotspot("árbol", 3f, runs);
            var perceive = new UnityEvent();
            perceive.AddListener(() => runs.Add("perceive"));
            Set(tree, "perceiveEventBehaviour", Wire<UnityEventHotspotEvent>(tree.gameObject, ("onExecute", perceive)));
            Set(tree, "perceiveMessage", "Huele a pino");
            Set(tree, "perceiveHoverText", "Oler");
            Host.SetMousePosition(ScreenOf(3f, 0f));

            // One scroll down selects Talk. The tree has no talk event, so the label hides and the
            // cursor reports NotAvailable.
            Host.SetMouseScroll(new Vector2(0f, -1f));
            Frames(2);
            Assert.Equal(CursorType.Talk, Cursor.SelectedCursor);
            Assert.False(g.Label.gameObject.activeSelf);
            Assert.Equal(CursorHoverState.NotAvailable, Cursor.CurrentHoverState);
            LeftClickAt(ScreenOf(3f, 0f));
            Frames(60);
            // Clicking an unavailable option shows the toast and does not send Chaval walking.
            Assert.Equal("Opción no disponible", g.Toast.text);
            Assert.Equal(new Vector2(-4f, 0f), g.Chaval.Position);

            // A second scroll down selects Perceive, whose hover text Oler comes before the
            // description.
            Host.SetMouseScroll(new Vector2(0f, -1f));
            Frames(2);
            Assert.Equal(CursorType.Perceive, Cursor.SelectedCursor);
            Assert.Equal("Oler árbol", g.Label.text);
            LeftClickAt(ScreenOf(3f, 0f));
            Frames(120);
            // Only the perceive event runs, not the action event, and the perceive message fills
            // the bubble.
            Assert.Equal(new[] { "perceive" }, runs);
            Assert.Equal("Huele a pino", BubbleText(g));
        }

        [Theory]
        [InlineData("dialogue")]
        [InlineData("frozen time")]
        [InlineData("input disabled")]
        public void WorldClicksAreIgnoredOutsideWorldPlay(string situation)
        {
            Boot();
            Gameplay g = GameplayScene();
            var runs = new List<string>();
            CountingHotspot("árbol", 3f, runs, ("moveToInteractionPointBeforeDescription", false));
            GameplayContextController context = AppRoot.Instance.GameplayContext;
            if (situation == "dialogue") context.TrySetContext(GameplayContext.Dialogue);
            if (situation == "frozen time") Time.timeScale = 0f;
            if (situation == "input disabled") g.Input.SetInputEnabled(false);

            LeftClickAt(ScreenOf(3f, 0f));
            Frames(2);

            Assert.Empty(runs);
            // A blocked click leaves no run and no hover label.
            Assert.False(g.Label.gameObject.activeSelf);
        }

        // ---- Take an item (TakeItemHotspotEvent, PickedItemsApplier)

        /// <summary>OBJECTS (PickedItemsApplier) / Pick (the visual) / PickHotspot with its TakeItemHotspotEvent.</summary>
        private static GameObject PickInScene(Gameplay g, string itemId = "pick", params (string, object)[] takeFields)
        {
            // The hierarchy is OBJECTS, then Pick, then PickHotspot. Taking the item hides Pick,
            // the visual parent, and PickedItemsApplier on OBJECTS hides it again on a rebuilt
            // scene.
            var objects = new GameObject("OBJECTS");
            var pick = new GameObject("Pick");
            pick.transform.SetParent(objects.transform, false);
            GameObject go = HotspotObject("PickHotspot", 3f, pick.transform);
            var take = Wire<TakeItemHotspotEvent>(go, ("itemId", itemId), ("mindBubble", g.Bubble), ("chavalController", g.Chaval));
            // Take fields are set while the hotspot is still inactive.
            foreach (var (field, value) in takeFields) Set(take, field, value);
            Wire<HotspotController>(go, ("descriptionText", "púa"), ("actionEventBehaviour", take), ("executeActionEvent", true));
            go.SetActive(true);
            // PickedItemsApplier is added last, after the hotspot is active.
            Wire<PickedItemsApplier>(objects);
            return pick;
        }

        private static GameState State => AppRoot.Instance.GameState.Current;

        [Fact]
        public void TakingAnItemAddsItRecordsItAndKeepsItHiddenWhenTheSceneLoadsAgain()
        {
            Boot();
            Gameplay g = GameplayScene();
            GameObject pick = PickInScene(g, "pick", ("useCommentAfterPick", true), ("commentAfterPick", "Me la quedo."));

            LeftClickAt(ScreenOf(3f, 0f));
            Frames(120);

            Assert.Equal(new[] { "pick" }, AppRoot.Instance.InventoryService.GetItems());
            // The default flag name is taken_ followed by the item id.
            Assert.True(State.flags["taken_pick"]);
            Assert.False(pick.activeSelf);
            Assert.Equal("Me la quedo.", BubbleText(g));

            // Rebuilding the scene keeps AppRoot state. Pick starts active, and one frame later
            // the applier hides it because the flag is set, while the inventory still holds the
            // item once.
            g = GameplayScene();
            pick = PickInScene(g);
            Assert.True(pick.activeSelf);
            Frames(1);

            Assert.False(pick.activeSelf);
            Assert.Equal(new[] { "pick" }, AppRoot.Instance.InventoryService.GetItems());
        }

        [Fact]
        public void CommentBeforePickLocksChavalUntilTheItemIsTaken()
        {
            Boot();
            Gameplay g = GameplayScene();
            // At x = 1, Chaval already stands on the InteractionPoint of the pick at 3, so the
            // take starts without walking.
            g.Chaval.transform.position = new Vector3(1f, 0f, 0f);
            GameObject pick = PickInScene(g, "pick", ("useCommentBeforePick", true), ("commentBeforePick", "¡Una púa!"), ("commentBeforePickDuration", 1f));

            LeftClickAt(ScreenOf(3f, 0f));
            Assert.Equal("¡Una púa!", BubbleText(g));
            // While the 1 s comment is showing, a move order leaves Chaval at 1 and the item is
            // not yet taken.
            g.Chaval.OrderMoveTo(new Vector3(-4f, 0f, 0f), Vector2.zero, null);
            Frames(30);
            Assert.Equal(new Vector2(1f, 0f), g.Chaval.Position);
            Assert.Empty(AppRoot.Instance.InventoryService.GetItems());

            // After 70 frames in total the comment is over and the item is taken, and a new move
            // order now moves Chaval.
            Frames(40);
            Assert.True(AppRoot.Instance.InventoryService.HasItem("pick"));
            Assert.False(pick.activeSelf);
            g.Chaval.OrderMoveTo(new Vector3(-4f, 0f, 0f), Vector2.zero, null);
            Frames(10);
            Assert.True(g.Chaval.Position.x < 1f);
        }

        /// <summary>
        /// When pick is already held it is not added twice; the other ids are not taken at all. In
        /// every case the pick stays visible and no flag is set.
        /// </summary>
        [Theory]
        [InlineData("pick", true)]
        [InlineData("llave_roja", false)]
        [InlineData("", false)]
        public void HeldOrUnknownItemIsNotTaken(string itemId, bool alreadyHeld)
        {
            Boot();
            Gameplay g = GameplayScene();
            g.Chaval.transform.position = new Vector3(1f, 0f, 0f);
            if (alreadyHeld) AppRoot.Instance.InventoryService.AddItem("pick");
            GameObject pick = PickInScene(g, itemId);

            LeftClickAt(ScreenOf(3f, 0f));
            Frames(5);

            Assert.True(pick.activeSelf);
            Assert.Equal(alreadyHeld ? 1 : 0, AppRoot.Instance.InventoryService.GetItems().Count);
            Assert.Empty(State.flags.Keys);
        }

        [Fact]
        public void ColliderOnlyAndCustomFlagAreKeptOnReload()
        {
            Boot();
            Gameplay g = GameplayScene();
            g.Chaval.transform.position = new Vector3(1f, 0f, 0f);
            // disableColliderOnly keeps the object shown and turns off only its collider, and
            // takenFlag replaces the default flag name.
            GameObject pick = PickInScene(g, "pick", ("disableColliderOnly", true), ("takenFlag", "pua_cogida"));

            LeftClickAt(ScreenOf(3f, 0f));
            Frames(2);
            Assert.True(State.flags["pua_cogida"]);
            Assert.True(pick.activeSelf);
            Assert.False(pick.GetComponentInChildren<BoxCollider2D>().enabled);

            g = GameplayScene();
            // On the rebuilt scene the applier finds the custom flag and disables the collider
            // again.
            pick = PickInScene(g, "pick", ("disableColliderOnly", true), ("takenFlag", "pua_cogida"));
            Frames(1);
            Assert.False(pick.GetComponentInChildren<BoxCollider2D>().enabled);
        }
    }
}
