/*
 * Exercises the inventory panel, the inventory service and the use of held items on hotspots
 * inside a booted gameplay scene. GameScene boots, can create a friend profile, and adds items
 * through the service. It then builds UI_Inventory, whose controller clones a hidden slot template
 * into the items container for each held item. Input goes through the host's mouse state and
 * one-frame steps, and time is counted in frames at sixty per second, so 60 frames are one second
 * of panel timers. The controller keeps a scene-change snapshot in a static field, so each test
 * instance clears it before its test runs.
 */
using System.Collections.Generic;
using System.Linq;
using System.Reflection;
using NORDERIA.Bootstrap;
using NORDERIA.Gameplay;
using NORDERIA.GameState;
using NORDERIA.Interactions;
using NORDERIA.UI.Cursor;
using NORDERIA.UI.Inventory;
using TMPro;
using UnityEngine;
using UnityEngine.Events;
using UnityEngine.EventSystems;
using UnityEngine.UI;
using UnityStandIn;
using Xunit;
using static Norderia.Tests.HotspotTests;

namespace Norderia.Tests
{
    public class InventoryTests : Scene
    {
        /// <summary>
        /// Set by InventoryScene, which each test reaches through GameScene; a second call replaces
        /// them with the new scene's objects.
        /// </summary>
        private InventoryController _inventory;
        private GameObject _panel;
        private Transform _items;

        private static InventoryService Service => AppRoot.Instance.InventoryService;
        private static CursorManager Cursor => AppRoot.Instance.CursorManager;

        /// <summary>
        /// Only the cloned slots under the items container: the template is inactive and
        /// GetComponentsInChildren skips inactive objects by default, so a closed, inactive panel
        /// gives an empty array.
        /// </summary>
        private ItemInventory[] Slots => _items.GetComponentsInChildren<ItemInventory>();

        /// <summary>
        /// xUnit builds a new instance for each test, so this reset runs before every one.
        /// </summary>
        public InventoryTests()
        {
            // A run starts without an earlier run's scene-change snapshot (a static of the controller).
            typeof(InventoryController).GetField("s_hasSceneTransitionSnapshot", BindingFlags.Static | BindingFlags.NonPublic).SetValue(null, false);
        }

        /// <summary>
        /// Reads the text the panel wrote into the clone's Name label, found by the same child name
        /// as in the template.
        /// </summary>
        private static string SlotName(ItemInventory slot) => slot.transform.Find("Name").GetComponent<TMP_Text>().text;

        /// <summary>Boots with profile Paco (optionally holding items) and builds the gameplay scene with UI_Inventory.</summary>
        private Gameplay GameScene(bool withFriend = true, params string[] items)
        {
            Boot();
            if (withFriend) AppRoot.Instance.Friends.TryCreateFriend("Paco", out _);
            foreach (string id in items) Service.AddItem(id);
            Gameplay g = GameplayScene();
            InventoryScene(g);
            return g;
        }

        /// <summary>UI_Inventory: controller, panel, items container and the ItemSlot template (icon, name, canvas group).</summary>
        private void InventoryScene(Gameplay g)
        {
            var root = Ui("UI_Inventory");
            _panel = Ui("Panel", root.transform);
            _items = Ui("Items", _panel.transform).transform;
            var template = Ui("ItemSlot", _items);
            // The template is inactive so it is never listed itself; it carries both ItemSlot,
            // which the controller takes as its template, and ItemInventory, which handles picking
            // and reaches the mind bubble and the character controller.
            template.SetActive(false);
            var icon = Ui("Icon", template.transform).AddComponent<Image>();
            var name = Ui("Name", template.transform).AddComponent<TMP_Text>();
            var group = template.AddComponent<CanvasGroup>();
            var slot = Wire<ItemSlot>(template, ("icon", icon), ("nameLabel", name));
            Wire<ItemInventory>(template, ("icon", icon), ("nameLabel", name), ("canvasGroup", group),
                ("mindBubble", g.Bubble), ("chavalController", g.Chaval));
            _inventory = Wire<InventoryController>(root, ("panelRoot", _panel), ("itemsContainer", _items),
                ("itemSlotTemplate", slot), ("chavalController", g.Chaval));
            // Pointer enter and exit on the panel go to this component, which holds and restarts
            // the auto-close timer.
            Wire<InventoryPanelHover>(_panel, ("inventoryController", _inventory));
            // The scene's inspector reference from the world input to the inventory.
            Set(g.Input, "inventoryController", _inventory);
            // One frame lets the new components start before the test acts.
            Frames(1);
        }

        private static void RightClick()
        {
            // The button is held for one frame and then released, so the world input sees a single
            // right click.
            Host.SetMouseButton(1, true);
            Frames(1);
            Host.SetMouseButton(1, false);
        }

        /// <summary>
        /// Calls the slot's click handler directly with default pointer data, whose button is Left.
        /// </summary>
        private static void Pick(ItemInventory slot) => slot.OnPointerClick(new PointerEventData(EventSystem.current));

        [Fact]
        public void PanelListsItemsPickingOneEntersItemModeAndAutoCloseFollowsTheProfile()
        {
            Gameplay g = GameScene(true, "pick");

            // A right click in the world opens the panel, which lists the one held item under its
            // display name.
            RightClick();
            Assert.True(_inventory.IsOpen);
            Assert.True(_panel.activeSelf);
            ItemInventory slot = Assert.Single(Slots);
            Assert.Equal("pick", slot.ItemId);
            Assert.Equal("Púa", SlotName(slot));

            // Picking selects the item in the service, puts the cursor in item mode with the Item
            // cursor and dims the picked slot to half alpha.
            Pick(slot);
            Assert.Equal("pick", Service.SelectedItemId);
            Assert.True(Cursor.IsItemMode);
            Assert.Equal(CursorType.Item, Cursor.CurrentVisualCursor);
            Assert.True(slot.IsSelected);
            Assert.Equal(0.5f, slot.GetComponent<CanvasGroup>().alpha);

            // Five seconds pass with the panel still open: while an item is in hand the auto-close
            // does not run.
            Frames(300);
            Assert.True(_inventory.IsOpen);

            // A right click now drops the item instead of closing the panel, and the auto-close
            // counts from here.
            RightClick();
            Assert.Null(Service.SelectedItemId);
            Assert.False(Cursor.IsItemMode);
            Assert.True(_inventory.IsOpen);

            // The new profile's default closes the panel near three seconds: still open after 170
            // frames, closed by 185, and the clones are gone with it.
            Frames(170);
            Assert.True(_inventory.IsOpen);
            Frames(15);
            Assert.False(_inventory.IsOpen);
            Assert.False(_panel.activeSelf);
            Assert.Empty(Slots);
        }

        /// <summary>
        /// Cases: a profile on with 1 s closes near 1.1 s; auto-close off never closes; 0 s never
        /// closes; with no profile the fallback closes near 3.1 s.
        /// </summary>
        [Theory]
        [InlineData(true, true, 1f, 1.1f)]
        [InlineData(true, false, 1f, 0f)]
        [InlineData(true, true, 0f, 0f)]
        [InlineData(false, true, 0f, 3.1f)]
        public void AutoCloseUsesTheActiveProfileOrTheFallback(bool withFriend, bool autoClose, float seconds, float closesAfter)
        {
            GameScene(withFriend, "pick");
            if (withFriend)
            {
                var settings = AppRoot.Instance.Friends.GetActiveFriendSettings();
                settings.autoCloseInventory = autoClose;
                settings.autoCloseInventorySeconds = seconds;
            }

            _inventory.Open();
            if (closesAfter > 0f)
            {
                // Checks 0.2 s before the expected close and again 12 frames later; for 1.1 s that
                // is open after 54 frames and closed by 66.
                Frames((int)((closesAfter - 0.2f) * 60f));
                Assert.True(_inventory.IsOpen);
                Frames(12);
                Assert.False(_inventory.IsOpen);
            }
            else
            {
                Frames(600);
                Assert.True(_inventory.IsOpen);
                // An open panel with auto-close off is what a scene change brings back, so it is
                // reset before the test ends.
                _inventory.ResetToClosed();
            }
        }

        [Fact]
        public void PointerOverThePanelHoldsAutoCloseAndLeavingRestartsIt()
        {
            GameScene(true, "pick");
            _inventory.Open();
            // Two of the three seconds pass before the pointer enters.
            Frames(120);

            // SendMessage reaches the panel's InventoryPanelHover handler as the event system
            // would.
            Host.SendMessage(_panel, "OnPointerEnter", new PointerEventData(EventSystem.current));
            Frames(300);
            Assert.True(_inventory.IsOpen);

            // Leaving restarts the full countdown instead of resuming the one second left: still
            // open after 170 frames, closed by 185.
            Host.SendMessage(_panel, "OnPointerExit", new PointerEventData(EventSystem.current));
            Frames(170);
            Assert.True(_inventory.IsOpen);
            Frames(15);
            Assert.False(_inventory.IsOpen);
        }

        [Fact]
        public void NewItemOpensThePanelAfterItsDelayOnlyInWorld()
        {
            GameScene();
            // Outside World a new item does not open the panel, even after a second and a half.
            AppRoot.Instance.GameplayContext.TrySetContext(GameplayContext.Dialogue);
            Service.AddItem("pick");
            Frames(90);
            Assert.False(_inventory.IsOpen);

            AppRoot.Instance.GameplayContext.ForceWorld();
            Service.AddItem("cassette");
            // Back in World the panel opens after a delay: closed at 50 frames, open by 65.
            Frames(50);
            Assert.False(_inventory.IsOpen);
            Frames(15);
            Assert.True(_inventory.IsOpen);
            // Slots follow the order in which the items were added; the second slot shows the raw
            // id with its icon disabled.
            Assert.Equal(new[] { "Púa", "cassette" }, Slots.Select(SlotName));
            Assert.False(Slots[1].transform.Find("Icon").GetComponent<Image>().enabled);
        }

        [Fact]
        public void WithAnItemInHandThePanelNeitherClosesNorOpens()
        {
            Gameplay g = GameScene(true, "pick");
            _inventory.Open();
            Pick(Slots[0]);

            // While the item is held, Close is refused and a toast is shown instead.
            _inventory.Close();
            Assert.True(_inventory.IsOpen);
            Assert.Equal("Primero deja el objeto que llevas en la mano.", g.Toast.text);

            // A restored save closes the panel anyway; the item stays in hand.
            AppRoot.Instance.Save.RestoreGameStateData(new NORDERIA.Save.GameStateData { inventory = new List<string> { "pick" } });
            // The restore goes round that refusal, and with the item still held, Open does nothing
            // either.
            Assert.False(_inventory.IsOpen);
            _inventory.Open();
            Assert.False(_inventory.IsOpen);
        }

        [Fact]
        public void PickingAnotherItemWhileOneIsHeldTakesTheNewItemsCursor()
        {
            GameScene(true, "cassette", "pick");
            // Gives the second item its own cursor texture so the switch shows in the host's
            // cursor.
            Set(Service.Catalog.Get("pick"), "cursorTexture", new Texture2D { name = "pick_cursor" });
            _inventory.Open();
            // Slot 0 is the first item added; picking slot 1 while it is held replaces the
            // selection instead of being refused.
            Pick(Slots[0]);

            Pick(Slots[1]);

            Assert.Equal("pick", Service.SelectedItemId);
            Assert.Equal("pick_cursor", Host.CursorTexture?.name);
        }

        [Fact]
        public void PanelOpenWithoutAutoCloseReopensAfterASceneChange()
        {
            Gameplay g = GameScene(true, "pick");
            // With auto-close off, the panel's open state survives the scene rebuild below.
            AppRoot.Instance.Friends.GetActiveFriendSettings().autoCloseInventory = false;
            _inventory.Open();

            // Builds a fresh gameplay scene and inventory UI; the new controller reopens the panel
            // and lists the item again.
            g = GameplayScene();
            InventoryScene(g);

            Assert.True(_inventory.IsOpen);
            Assert.Equal("Púa", SlotName(Assert.Single(Slots)));
            _inventory.ResetToClosed();
        }

        [Fact]
        public void ServiceKeepsEachIdOnceAndSelectsOnlyHeldItems()
        {
            Boot();
            // A repeated or empty id fails to add, any other non-empty id is accepted, and the
            // game state keeps the order of insertion.
            Assert.True(Service.AddItem("pick"));
            Assert.False(Service.AddItem("pick"));
            Assert.False(Service.AddItem(""));
            Assert.True(Service.AddItem("no_en_catalogo"));
            Assert.Equal(new[] { "pick", "no_en_catalogo" }, AppRoot.Instance.GameState.Current.inventory);

            // Selection is case-sensitive and works only for held ids; removing the selected item
            // also clears the selection.
            Assert.False(Service.SelectItem("Pick"));
            Assert.False(Service.SelectItem("llave"));
            Assert.True(Service.SelectItem("pick"));
            Assert.False(Service.RemoveItem("llave"));
            Assert.True(Service.RemoveItem("pick"));
            Assert.Null(Service.SelectedItemId);
            Assert.False(Service.HasItem("pick"));
        }

        // ---- Use an item on a hotspot (UseItemOnHotspotEvent)

        private HotspotController Guitarist(List<string> runs, bool consume = true)
        {
            // A hotspot at x = 3 that accepts only pick: its use event sets pick_given, consumes
            // the item when asked and records used, while its ordinary action records action.
            GameObject go = HotspotObject("Guitarrista", 3f);
            var onUse = new UnityEvent();
            onUse.AddListener(() => runs.Add("used"));
            var onAction = new UnityEvent();
            onAction.AddListener(() => runs.Add("action"));
            Wire<UseItemOnHotspotEvent>(go, ("flagToSet", "pick_given"), ("consumeItem", consume), ("onUse", onUse));
            var action = Wire<UnityEventHotspotEvent>(go, ("onExecute", onAction));
            var hotspot = Wire<HotspotController>(go, ("descriptionText", "guitarrista"), ("actionHoverText", "Hablar con"),
                ("actionEventBehaviour", action), ("executeActionEvent", true), ("acceptsItemIds", new List<string> { "pick" }));
            go.SetActive(true);
            return hotspot;
        }

        /// <summary>The scene and the guitarist, with itemId picked from the open panel and the mouse over him.</summary>
        private Gameplay HoldOverTheGuitarist(string itemId, List<string> runs, bool consume = true)
        {
            Gameplay g = GameScene(true, itemId);
            Guitarist(runs, consume);
            RightClick();
            Pick(Slots[0]);
            // Moves the pointer onto the hotspot's screen position and lets one frame update the
            // hover label.
            Host.SetMousePosition(ScreenOf(3f, 0f));
            Frames(1);
            return g;
        }

        [Fact]
        public void ItemUsedOnAHotspotThatAcceptsItIsConsumedAndRunsItsResult()
        {
            var runs = new List<string>();
            Gameplay g = HoldOverTheGuitarist("pick", runs);
            // Hovering an accepting hotspot with the item in hand shows the use label with the
            // item's display name.
            Assert.Equal("Usar Púa", g.Label.text);

            LeftClickAt(ScreenOf(3f, 0f));

            // Only the use result runs, not the hotspot's action; the consumed item leaves the
            // service, the selection, item mode and the panel, and the flag is set.
            Assert.Equal(new[] { "used" }, runs);
            Assert.Empty(Service.GetItems());
            Assert.Null(Service.SelectedItemId);
            Assert.False(Cursor.IsItemMode);
            Assert.True(AppRoot.Instance.GameState.Current.flags["pick_given"]);
            Assert.Empty(Slots);
            // The character starts at x = -4; moving toward 0 for ten frames shows it is not held
            // in place after the use.
            g.Chaval.OrderMoveTo(new Vector3(0f, 0f, 0f), Vector2.zero, null);
            Frames(10);
            Assert.True(g.Chaval.Position.x > -4f);
        }

        [Fact]
        public void RejectedItemStaysInHandAndNothingRuns()
        {
            var runs = new List<string>();
            Gameplay g = HoldOverTheGuitarist("cassette", runs);
            // A rejected item gets the hotspot's ordinary hover text, and the click neither runs
            // anything nor walks the character, which is still at x = -4 after two seconds.
            Assert.Equal("Hablar con guitarrista", g.Label.text);
            LeftClickAt(ScreenOf(3f, 0f));
            Frames(120);

            Assert.Empty(runs);
            Assert.Equal("cassette", Service.SelectedItemId);
            Assert.True(Cursor.IsItemMode);
            Assert.Equal(new Vector2(-4f, 0f), g.Chaval.Position);
            Assert.Empty(AppRoot.Instance.GameState.Current.flags.Keys);
        }

        [Fact]
        public void ItemNotConsumedStaysSelectedButTheResultRuns()
        {
            var runs = new List<string>();
            HoldOverTheGuitarist("pick", runs, consume: false);

            LeftClickAt(ScreenOf(3f, 0f));

            // Without consumption the result and the flag still happen, but the item stays
            // selected and the cursor stays in item mode.
            Assert.Equal(new[] { "used" }, runs);
            Assert.Equal("pick", Service.SelectedItemId);
            Assert.True(Cursor.IsItemMode);
            Assert.True(AppRoot.Instance.GameState.Current.flags["pick_given"]);
        }
    }
}
