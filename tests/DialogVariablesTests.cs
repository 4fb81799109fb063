/*
 * Tests storing dialog variables in save.json under DataPath. It checks loading at start and
 * saving when a dialog ends or is cancelled through DialogSave. It also checks the direct load and
 * save calls on G, and seeding values from a database's definitions. The Shop dialog and Buy run
 * one purchase through the runner the same way a view would, so each Buy changes the values that a
 * save then writes. SavedCoins reads the stored coins entry straight from the JSON to check what
 * reached the file.
 */
using System;
using System.IO;
using System.Linq;
using Newtonsoft.Json.Linq;
using SOLVERIO.EasyNodeDialogSystem;
using UnityEngine;
using Xunit;
using static SOLVERIO.EasyNodeDialogSystem.ConsequenceOperation;

namespace Norderia.Tests
{
    public class DialogVariablesTests : Scene
    {
        private static readonly DialogEntry[] NoDialogs = new DialogEntry[0];

        private string SavePath => Path.Combine(DataPath, "save.json");

        private void WriteSave(string json)
        {
            Directory.CreateDirectory(DataPath);
            File.WriteAllText(SavePath, json);
        }

        /// <summary>
        /// Each purchase subtracts 5 from "coins" and assigns false to "met". Both start at their
        /// defaults, 0 and false.
        /// </summary>
        private static DialogRunner Shop() => DialogRunnerFor(DialogDb(new[]
        {
            Dialog("Shop", "Trader", Begin("c"), Ask("c", Opt("Buy", null, Effect("coins", Subtract, 5), Effect("met", Assign, false))))
        }, ("coins", 0), ("met", false)));

        /// <summary>The dialog as the view runs it: opened, the choice clicked, closed.</summary>
        private static void Buy(DialogRunner runner)
        {
            runner.TryStartDialogForInitiator("Trader");
            runner.NotifySessionOpened();
            runner.SelectChoice(0);
            runner.NotifySessionClosed();
        }

        /// <summary>
        /// Finds the "coins" entry in the file's intVars array by its "k" key and returns its "v".
        /// It throws if there is not exactly one such entry.
        /// </summary>
        private int SavedCoins() =>
            (int)JObject.Parse(File.ReadAllText(SavePath))["intVars"].Single(e => (string)e["k"] == "coins")["v"];

        [Fact]
        public void DialogSave_loads_save_json_on_start_and_saves_G_there_when_a_dialog_ends()
        {
            WriteSave("{\"saveVersion\":1,\"intVars\":[{\"k\":\"coins\",\"v\":7}],\"boolVars\":[{\"k\":\"met\",\"v\":true}]}");
            DialogRunner runner = Shop();
            Set(new GameObject("DialogSave").AddComponent<DialogSave>(), "_autoSaveOnDialogEnded", true);
            Frames(1);
            // After one frame the file's 7 and true have replaced the defaults 0 and false.
            Assert.Equal((7, true), (G.GetInt("coins"), G.GetBool("met")));

            Buy(runner);

            JObject saved = JObject.Parse(File.ReadAllText(SavePath));
            Assert.Equal(1, (int)saved["saveVersion"]);
            // The loaded 7 minus the purchase's 5 gives the saved 2.
            Assert.Equal(2, SavedCoins());
            Assert.False((bool)saved["boolVars"].Single(e => (string)e["k"] == "met")["v"]);
        }

        [Fact]
        public void DialogSave_with_autosave_on_saves_when_a_dialog_is_cancelled()
        {
            DialogRunner runner = Shop();
            new GameObject("DialogSave").AddComponent<DialogSave>().Configure(false, true);
            Frames(1);
            runner.TryStartDialogForInitiator("Trader");

            runner.CancelDialog();

            Assert.True(File.Exists(SavePath));
        }

        [Fact]
        public void With_its_flags_off_DialogSave_neither_loads_nor_saves_until_autosave_is_configured_on()
        {
            WriteSave("{\"intVars\":[{\"k\":\"coins\",\"v\":7}]}");
            DialogRunner runner = Shop();
            DialogSave save = new GameObject("DialogSave").AddComponent<DialogSave>();
            save.Configure(false, false);
            Frames(1);
            // With both flags off the file is not loaded, so "coins" keeps its default 0.
            Assert.Equal(0, G.GetInt("coins"));

            Buy(runner);
            // The first purchase takes coins to -5 in memory only, so the file still holds 7.
            Assert.Equal(7, SavedCoins());

            save.Configure(false, true);
            Buy(runner);
            // Once autosave is on, the second purchase takes coins from -5 to -10, and that value
            // is written.
            Assert.Equal(-10, SavedCoins());
        }

        [Theory]
        [InlineData(null, true, 0, 2)]
        [InlineData("{\"intVars\":[{\"k\":\"coins\",\"v\":4}]}", true, 1, 4)]
        [InlineData("{\"saveVersion\":7,\"intVars\":[{\"k\":\"coins\",\"v\":4}],\"future\":[1]}", true, 7, 4)]
        [InlineData("{\"saveVersion\":1,\"intVars\":[{\"k\":\"coins\",\"v\":4},null]}", false, 0, 2)]
        [InlineData("{\"intVars\":[{\"k\":\"coins\",\"v\":4}],\"floatVars\":[{\"k\":\"speed\",\"v\":\"NaN\"}]}", false, 0, 2)]
        [InlineData("not json", false, 0, 2)]
        public void Loading_takes_any_save_version_keeps_defaults_without_a_file_and_rejects_a_faulty_file_whole(string json, bool success, int version, int coins)
        {
            G.InitializeFromDefinitions(DialogDb(NoDialogs, ("coins", 2), ("speed", 1f)));
            if (json != null) WriteSave(json);

            G.FileResult result = G.TryLoadGame();

            // Worked cases. With no file the load succeeds as Missing with version 0. A file
            // without saveVersion reads as version 1. Version 7 and an unknown "future" field are
            // accepted. A null entry, a "NaN" float or text that is not JSON fail the whole load,
            // so coins keeps its default 2 even though the file holds 4.
            Assert.Equal((success, json == null, version), (result.Success, result.Missing, result.Version));
            Assert.Equal(coins, G.GetInt("coins"));
        }

        [Fact]
        public void Loading_overwrites_only_names_defined_with_the_same_type()
        {
            G.InitializeFromDefinitions(DialogDb(NoDialogs, ("coins", 2), ("name", "Ann")));
            // "ghost" is not defined and "coins" is stored as a string, not an int, so only "name"
            // is taken. The names of each type stay as the definitions list them.
            WriteSave("{\"intVars\":[{\"k\":\"ghost\",\"v\":9}],\"stringVars\":[{\"k\":\"coins\",\"v\":\"lots\"},{\"k\":\"name\",\"v\":\"Bea\"}]}");

            G.LoadGame();

            Assert.Equal((2, "Bea"), (G.GetInt("coins"), G.GetString("name")));
            Assert.Equal(new[] { "coins" }, G.GetIntVariableNames());
            Assert.Equal(new[] { "name" }, G.GetStringVariableNames());
        }

        [Fact]
        public void Saving_a_non_finite_float_fails_and_leaves_the_previous_file()
        {
            G.InitializeFromDefinitions(DialogDb(NoDialogs, ("speed", 1f)));
            G.SaveGame();
            string before = File.ReadAllText(SavePath);
            G.SetFloat("speed", float.NaN);

            // NaN cannot be saved, so the attempt fails and save.json keeps the text written by
            // the first save.
            G.FileResult result = G.TrySaveGame();

            Assert.False(result.Success);
            Assert.Equal(before, File.ReadAllText(SavePath));
        }

        [Fact]
        public void Seeding_keeps_runtime_values_for_the_same_database_replaces_them_for_another_and_rejects_a_bad_row_untouched()
        {
            DialogDatabase first = DialogDb(NoDialogs, ("coins", 2));
            G.EnsureInitialized(first);
            G.SetInt("coins", 9);
            G.EnsureInitialized(first);
            Assert.Equal(9, G.GetInt("coins"));

            // The row with an empty name makes seeding throw before anything changes. Both the
            // value 9 and the definition source stay as they were.
            Assert.Throws<InvalidOperationException>(() => G.EnsureInitialized(DialogDb(NoDialogs, ("lives", 3), ("", 1))));
            Assert.Equal(9, G.GetInt("coins"));
            Assert.Same(first, G.DefinitionSource);

            G.EnsureInitialized(DialogDb(NoDialogs, ("lives", 3)));
            // A different database replaces the values, so "coins" disappears and only "lives"
            // remains, with its default 3.
            Assert.Equal(new[] { "lives" }, G.GetIntVariableNames());
            Assert.Equal(3, G.GetInt("lives"));
        }
    }
}
