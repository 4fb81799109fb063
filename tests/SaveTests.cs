using System;
using System.Globalization;
using System.IO;
using System.Text.Json;
using NORDERIA.Bootstrap;
using NORDERIA.Gameplay;
using NORDERIA.GameState;
using NORDERIA.Menu;
using NORDERIA.Save;
using NORDERIA.UI;
using TMPro;
using UnityEngine;
using UnityEngine.InputSystem;
using UnityEngine.SceneManagement;
using Xunit;

namespace Norderia.Tests
{
    public class SaveTests : Scene
    {
        private TMP_Text _toastText;
        private GameObject _othersPanel;

        private static AppRoot App => AppRoot.Instance;

        private string SlotPath(string friendId, int slot) =>
            Path.Combine(DataPath, "friends", friendId, "saves", $"slot_{slot:00}.json");

        /// <summary>Boots with one profile and loads a scene holding the toast and (closed) Others menu panel.</summary>
        private string GameScene(string scene = "Game_Empty")
        {
            Boot();
            App.Friends.TryCreateFriend("Paco", out _);
            SceneManager.LoadScene(scene);
            _toastText = Ui("Text").AddComponent<TMP_Text>();
            var toast = Wire<ToastView>(Ui("Toast"), ("text", _toastText));
            _othersPanel = Ui("Panel_Others");
            _othersPanel.SetActive(false);
            Wire<MenuSceneBinder>(new GameObject("MenuSceneBinder"), ("toast", toast), ("othersPanel", _othersPanel));
            Frames(1);
            return App.Friends.ActiveFriendId;
        }

        [Fact]
        public void F5SavesSceneAndGameStateIntoTheActiveSlotAndShowsTheToast()
        {
            string id = GameScene();
            GameState state = App.GameState.Current;
            state.day = 3;
            state.inventory.Add("pick");
            state.flags["taken_pick"] = true;

            PressKey(Key.F5);

            string path = SlotPath(id, 1);
            Assert.True(File.Exists(path));
            JsonElement slot = JsonDocument.Parse(File.ReadAllText(path)).RootElement;
            Assert.Equal("Game_Empty", slot.GetProperty("currentScene").GetString());
            Assert.Equal(id, slot.GetProperty("friendId").GetString());
            Assert.Equal("slot_01", slot.GetProperty("saveId").GetString());
            Assert.Equal(3, slot.GetProperty("gameState").GetProperty("day").GetInt32());
            Assert.Equal("pick", slot.GetProperty("gameState").GetProperty("inventory")[0].GetString());
            Assert.Contains("taken_pick", slot.GetProperty("gameState").GetProperty("flags").GetRawText());
            Assert.Equal("Partida guardada", _toastText.text);
        }

        [Theory]
        [InlineData("MainMenu", "")]
        [InlineData("Game_Empty", "others menu open")]
        [InlineData("Game_Empty", "dialogue")]
        public void F5IsRefusedInMenusWithOtherMenusOpenAndDuringDialogue(string scene, string situation)
        {
            string id = GameScene(scene);
            if (situation == "others menu open") _othersPanel.SetActive(true);
            if (situation == "dialogue") Assert.True(App.GameplayContext.TrySetContext(GameplayContext.Dialogue));

            PressKey(Key.F5);

            Assert.False(File.Exists(SlotPath(id, 1)));
            Assert.Equal("", _toastText.text);
        }

        [Theory]
        [InlineData(0)]
        public void F5IntoAnInvalidSlotShowsTheFailMessage(int slot)
        {
            string id = GameScene();
            App.Friends.Friends[0].activeSaveSlot = slot;

            PressKey(Key.F5);

            Assert.False(Directory.Exists(Path.Combine(DataPath, "friends", id)));
            Assert.Equal("No se pudo guardar", _toastText.text);
        }

        [Fact]
        public void F5WithoutAProfileShowsTheFailMessage()
        {
            GameScene();
            App.Friends.TryDeleteFriend(App.Friends.ActiveFriendId);

            PressKey(Key.F5);

            Assert.False(Directory.Exists(Path.Combine(DataPath, "friends")));
            Assert.Equal("No se pudo guardar", _toastText.text);
        }

        [Fact]
        public void F5OnACorruptedSlotLeavesItAndShowsTheCorruptedMessage()
        {
            string id = GameScene();
            Directory.CreateDirectory(Path.GetDirectoryName(SlotPath(id, 1)));
            File.WriteAllText(SlotPath(id, 1), "{ broken");

            PressKey(Key.F5);

            Assert.Equal("{ broken", File.ReadAllText(SlotPath(id, 1)));
            Assert.Equal("No se pudo guardar (slot dañado)", _toastText.text);
        }

        [Fact]
        public void SlotMetadataLoadRestoreAndDelete()
        {
            Boot();
            App.Friends.TryCreateFriend("Paco", out _);
            string id = App.Friends.ActiveFriendId;
            GameState live = App.GameState.Current;
            live.day = 3;
            live.timeRemaining = 42f;
            live.timeState = TimeState.Warning;
            live.inventory.Add("pick");
            live.flags["taken_pick"] = true;
            live.chavalMood = ChavalMood.Down;
            Assert.Equal(SaveResult.Success, App.Save.RequestAutoSave(id, 2, "Game_Empty"));

            SaveSlotMetadata meta = App.Save.GetMetadata(id, 2);
            Assert.True(meta.hasData);
            Assert.Equal("Game_Empty", meta.currentScene);
            DateTime saved = DateTime.Parse(meta.timestamp, null, DateTimeStyles.RoundtripKind);
            Assert.True((DateTime.UtcNow - saved).TotalMinutes < 1);
            Assert.False(App.Save.GetMetadata(id, 1).hasData);

            App.GameState.ResetToDefaults();
            Assert.True(App.Save.TryLoadSlot(id, 2, out SaveSlotData slot));
            App.Save.RestoreGameStateData(slot.gameState);

            live = App.GameState.Current;
            Assert.Equal(3, live.day);
            Assert.Equal(42f, live.timeRemaining);
            Assert.Equal(TimeState.Warning, live.timeState);
            Assert.Equal(ChavalMood.Down, live.chavalMood);
            Assert.True(live.flags["taken_pick"]);
            Assert.Equal(new[] { "pick" }, live.inventory);
            slot.gameState.inventory.Add("other");
            Assert.Single(live.inventory);

            Assert.True(App.Save.TryDeleteSlot(id, 2));
            Assert.False(File.Exists(SlotPath(id, 2)));
            Assert.False(App.Save.HasSave(id, 2));
            Assert.False(App.Save.GetMetadata(id, 2).hasData);
            Assert.False(App.Save.TryLoadSlot(id, 2, out _));
        }

        [Fact]
        public void SavingAgainKeepsTheSlotAndReplacesSceneAndState()
        {
            Boot();
            SaveService save = App.Save;
            Assert.Equal(SaveResult.Success, save.RequestAutoSave("f1", 3, "Game_A"));
            App.GameState.Current.day = 5;

            Assert.Equal(SaveResult.Success, save.RequestAutoSave("f1", 3, "Game_B"));

            Assert.True(save.TryLoadSlot("f1", 3, out SaveSlotData slot));
            Assert.Equal("Game_B", slot.currentScene);
            Assert.Equal(5, slot.gameState.day);
            Assert.Equal(3, slot.slotNumber);
            Assert.Equal("slot_03", slot.saveId);
        }

        [Theory]
        [InlineData("f1", 0)]
        [InlineData("", 1)]
        public void InvalidSlotOrFriendIsRefusedEverywhere(string friendId, int slot)
        {
            Boot();
            SaveService save = App.Save;

            Assert.Equal(SaveResult.Failed, save.RequestAutoSave(friendId, slot, "Game"));
            Assert.False(save.TrySaveSlot(new SaveSlotData { friendId = friendId, slotNumber = slot }));
            Assert.False(save.ExistsSlot(friendId, slot));
            Assert.False(save.GetMetadata(friendId, slot).hasData);
            Assert.False(save.TryLoadSlot(friendId, slot, out _));
            Assert.False(save.TryDeleteSlot(friendId, slot));
            Assert.False(Directory.Exists(Path.Combine(DataPath, "friends")));
        }

        [Fact]
        public void SlotWithoutSceneIsNotSaved()
        {
            Boot();
            Assert.Equal(SaveResult.Failed, App.Save.RequestAutoSave("f1", 1, ""));
            Assert.False(App.Save.ExistsSlot("f1", 1));
        }

        [Fact]
        public void CorruptedSlotHasDataButNoTimestampAndDoesNotLoad()
        {
            Boot();
            Directory.CreateDirectory(Path.Combine(DataPath, "friends", "f1", "saves"));
            File.WriteAllText(Path.Combine(DataPath, "friends", "f1", "saves", "slot_01.json"), "][");

            SaveSlotMetadata meta = AppRoot.Instance.Save.GetMetadata("f1", 1);

            Assert.True(meta.hasData);
            Assert.Equal("", meta.timestamp);
            Assert.Equal("", meta.currentScene);
            Assert.False(App.Save.TryLoadSlot("f1", 1, out SaveSlotData slot));
            Assert.Null(slot);
            Assert.Equal(SaveResult.SlotCorrupted, App.Save.RequestAutoSave("f1", 1, "Game"));
        }
    }
}
