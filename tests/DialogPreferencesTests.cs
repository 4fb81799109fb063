/*
 * Covers two things: language selection through DialogPreferences and on-screen error reporting
 * through DialogDebugger. The language tests store a code under LANGUAGE_PLAYER_PREFS_KEY, build
 * the preferences, a database and a runner, and check that the saved code reaches the database.
 * They also check that a code outside the listed languages falls back, and that a newly chosen
 * code survives Host.Reset. The debugger tests use TextBarScene and check that a failed start puts
 * a message on the window's text bar and freezes play until dismissed. A removed variable inside a
 * running dialog is reported on the separate diagnostic line instead.
 */
using System.Collections.Generic;
using System.Linq;
using SOLVERIO.EasyNodeDialogSystem;
using SOLVERIO.EasyNodeDialogSystem.Samples;
using UnityEngine;
using UnityEngine.InputSystem;
using UnityStandIn;
using Xunit;
using static SOLVERIO.EasyNodeDialogSystem.ConsequenceOperation;

namespace Norderia.Tests
{
    public class DialogPreferencesTests : Scene
    {
        private static DialogPreferences Preferences(params string[] available)
        {
            // The object is deactivated before the component is added and reactivated after the
            // list is set. This way _availableLanguages already holds the test's list when the
            // component's enable-time code runs.
            var go = new GameObject("DialogPreferences");
            go.SetActive(false);
            DialogPreferences prefs = Set(go.AddComponent<DialogPreferences>(), "_availableLanguages", available.ToList());
            go.SetActive(true);
            return prefs;
        }

        [Fact]
        public void The_saved_language_is_applied_to_the_runners_database_and_a_new_one_is_kept_for_the_next_session()
        {
            // The saved code is written before the preferences exist, so it has to be read when
            // they start.
            PlayerPrefs.SetString(DialogPreferences.LANGUAGE_PLAYER_PREFS_KEY, "ru");
            DialogPreferences prefs = Preferences();
            DialogNode line = Say("l", "Hello");
            line.LineData.DialogsText.Add(new LineText { LanguageCode = "ru", Text = "Privet" });
            DialogDatabase db = DialogDb(new[] { Dialog("D", "Ann", Begin("l"), line) });
            db.AvailableLanguages = new List<string> { "ru", "en", "de" };
            DialogRunner runner = DialogRunnerFor(db);
            DialogUi ui = DialogWindowScene();
            Frames(1);
            // One frame is enough for the saved "ru" to reach the database, because the database
            // lists "ru".
            Assert.Equal("ru", db.CurrentLanguage);

            runner.TryStartDialogForInitiator("Ann");
            Frames(20, 0.1f);
            Assert.Equal("Privet", ui.Text.text);

            Assert.True(prefs.SetLanguage("de"));
            Assert.Equal("de", db.CurrentLanguage);
            // SaveLanguage stores "de" under the same key. The new preferences made after
            // Host.Reset read it back as the current language.
            prefs.SaveLanguage();

            Host.Reset();
            Assert.Equal("de", Preferences().CurrentLanguage);
        }

        [Fact]
        public void A_saved_language_the_database_does_not_list_falls_back_once_the_database_registers()
        {
            PlayerPrefs.SetString(DialogPreferences.LANGUAGE_PLAYER_PREFS_KEY, "ru");
            // These preferences list no languages, so the saved "ru" is kept at first. It is
            // replaced only when the database registers with its own list, "en" and "es", which
            // lacks "ru".
            DialogPreferences prefs = Preferences();
            DialogDatabase db = DialogDb(new[] { Dialog("D", "Ann", Begin("l"), Say("l", "Hello")) });
            db.AvailableLanguages = new List<string> { "en", "es" };
            DialogRunner runner = DialogRunnerFor(db);
            DialogUi ui = DialogWindowScene();
            Frames(1);

            runner.TryStartDialogForInitiator("Ann");
            Frames(20, 0.1f);

            Assert.Equal("en", prefs.CurrentLanguage);
            Assert.Equal("Hello", ui.Text.text);
        }

        [Theory]
        [InlineData("ru,en", "de", "en")]
        [InlineData("ru,de", "fr", "ru")]
        [InlineData("", "fr", "fr")]
        public void A_language_outside_the_list_falls_back_to_the_fallback_then_to_the_first_listed(string available, string code, string expected)
        {
            // Worked cases. "de" is not in "ru,en", so it falls back to "en". "fr" is not in
            // "ru,de" and "en" is not listed either, so the first listed, "ru", wins. With an
            // empty list, SplitOptions.RemoveEmptyEntries yields no entries and "fr" is taken as
            // given.
            DialogPreferences prefs = Preferences(available.Split(',', System.StringSplitOptions.RemoveEmptyEntries));

            Assert.True(prefs.SetLanguage(code));

            Assert.Equal(expected, prefs.CurrentLanguage);
        }

        /// <summary>A runner with no dialog for "Ghost" or "Nobody", the window, the debugger and the freeze bridge, play unfrozen.</summary>
        private static (DialogRunner, DialogUi) TextBarScene()
        {
            DialogRunner runner = DialogRunnerFor(DialogDb(new[] { Dialog("D", "Guard", Begin("l"), Say("l", "Hi")) }));
            DialogUi ui = DialogWindowScene();
            new GameObject("DialogDebugger").AddComponent<DialogDebugger>();
            new GameObject("Bridge").AddComponent<DialogRunnerToGameplayBridge>();
            // Play is unfrozen here, so any freeze seen later comes from the debugger's message
            // and not from the setup.
            PlayerState.FreezePlayer(false, false);
            Frames(1);
            return (runner, ui);
        }

        [Fact]
        public void The_debugger_shows_a_failed_start_on_the_text_bar_and_play_stays_frozen_until_a_click_dismisses_it()
        {
            var (runner, ui) = TextBarScene();

            // The start still returns false, but the debugger opens the window with the message
            // and freezes play.
            Assert.False(runner.TryStartDialogForInitiator("Ghost"));
            Frames(12, 0.1f);
            Assert.True(ui.Canvas.activeSelf);
            Assert.Equal("No matching dialog for \"Ghost\".", ui.Text.text);
            Assert.False(PlayerState.PlayerCanMove);

            Host.SetMouseButton(0, true);
            Frames(1);
            Host.SetMouseButton(0, false);
            Frames(12, 0.1f);
            Assert.False(ui.Canvas.activeSelf);
            Assert.True(PlayerState.PlayerCanMove);
        }

        [Fact]
        public void A_second_message_while_one_shows_or_closes_keeps_play_frozen_until_it_is_dismissed()
        {
            var (runner, ui) = TextBarScene();
            WithTheFreezeQuery(() =>
            {
                runner.TryStartDialogForInitiator("Ghost");
                Frames(12, 0.1f);
                // The second failed start arrives while the first message shows, and Space then
                // begins closing it. "Nobody" arrives during that close, so the window must stay
                // open and play stay frozen until the last Space.
                runner.TryStartDialogForInitiator("Ghost");
                Frames(12, 0.1f);
                PressKey(Key.Space);
                Frames(2, 0.1f);
                runner.TryStartDialogForInitiator("Nobody");
                Frames(12, 0.1f);
                Assert.True(ui.Canvas.activeSelf);
                Assert.False(PlayerState.PlayerCanMove);

                PressKey(Key.Space);
                Frames(12, 0.1f);
            });

            Assert.False(ui.Canvas.activeSelf);
            Assert.True(PlayerState.PlayerCanMove);
        }

        [Fact]
        public void A_dialog_started_over_a_message_that_froze_play_unfreezes_it_at_its_end()
        {
            var (runner, ui) = TextBarScene();
            WithTheFreezeQuery(() =>
            {
                runner.TryStartDialogForInitiator("Ghost");
                Frames(12, 0.1f);
                // Guard's dialog replaces the message that froze play. Ending that dialog with
                // Advance must still unfreeze play.
                runner.TryStartDialogForInitiator("Guard");
                Frames(20, 0.1f);
                Assert.Equal("Hi", ui.Text.text);
                runner.Advance();
                Frames(12, 0.1f);
            });

            Assert.False(runner.IsTalking);
            Assert.True(PlayerState.PlayerCanMove);
        }

        [Fact]
        public void During_a_dialog_the_debugger_puts_the_report_on_the_diagnostic_line_until_the_next_line()
        {
            ChoiceConsequence removed = Effect("gold", Add, 5);
            removed.ReferenceState = DialogReferenceState.Missing;
            removed.MissingReferenceLabel = "gold";
            DialogRunner runner = DialogRunnerFor(DialogDb(new[]
            {
                Dialog("D", "Guard", Begin("c1"), Ask("c1", Opt("Pay", "c2", removed)), Ask("c2", Opt("Leave", "l")), Say("l", "Bye"))
            }));
            DialogUi ui = DialogWindowScene();
            new GameObject("DialogDebugger").AddComponent<DialogDebugger>();
            Frames(1);
            runner.TryStartDialogForInitiator("Guard");
            Frames(12, 0.1f);

            // Picking "Pay" runs the consequence on the removed "gold". The report goes to the
            // diagnostic line while the next choice's buttons appear.
            ui.Click(0);
            Frames(1);
            Assert.True(ui.Diagnostic.gameObject.activeSelf);
            Assert.Equal("ApplyChoiceConsequences: variable was removed (gold).", ui.Diagnostic.text);
            Assert.Equal("Leave", Assert.Single(ui.Buttons).Label.text);

            // Picking the next choice hides the diagnostic line again.
            ui.Click(0);
            Assert.False(ui.Diagnostic.gameObject.activeSelf);
        }
    }
}
