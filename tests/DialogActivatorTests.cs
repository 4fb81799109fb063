/*
 * Checks that DialogActivator starts the dialog for its own initiator. It also checks that Space,
 * Return or a left click first completes a partly typed line and then advances to the next one.
 * The constructor builds a one-dialog database for Guard, the dialog window and DialogLegacyInput.
 * Each test then creates an activator, runs one frame so the components start, and reads the
 * window text as frames pass and input is pressed.
 */
using System;
using SOLVERIO.EasyNodeDialogSystem;
using UnityEngine;
using UnityEngine.InputSystem;
using UnityStandIn;
using Xunit;

namespace Norderia.Tests
{
    public class DialogActivatorTests : Scene
    {
        private readonly DialogRunner _runner;
        private readonly DialogUi _ui;

        public DialogActivatorTests()
        {
            _runner = DialogRunnerFor(DialogDb(new[]
            {
                Dialog("Greet", "Guard", Begin("l1"), Say("l1", "Hello traveller", "l2"), Say("l2", "Safe travels"))
            }));
            _ui = DialogWindowScene();
            new GameObject("Input").AddComponent<DialogLegacyInput>();
        }

        /// <summary>
        /// Creates the activator on a GameObject named after its initiator and writes the same
        /// string into the private _initiator field, so the object name and the initiator always
        /// match.
        /// </summary>
        private static DialogActivator Activator(string initiator) =>
            Set(new GameObject(initiator).AddComponent<DialogActivator>(), "_initiator", initiator);

        [Fact]
        public void Starts_its_initiators_dialog_and_Space_first_reveals_the_line_then_advances()
        {
            DialogActivator guard = Activator("Guard");
            Frames(1);

            Assert.True(guard.TryStartDialog());
            // Thirteen frames are too few for "Hello traveller" to finish typing, so the window
            // still shows only part of it here.
            Frames(13, 0.1f);
            Assert.NotEqual("Hello traveller", _ui.Text.text);

            // The first Space completes the partly typed line at once. Only the second Space moves
            // on to "Safe travels".
            PressKey(Key.Space);
            Assert.Equal("Hello traveller", _ui.Text.text);
            PressKey(Key.Space);
            Frames(15, 0.1f);
            Assert.Equal("Safe travels", _ui.Text.text);
        }

        [Theory]
        [InlineData("space")]
        [InlineData("return")]
        [InlineData("click")]
        public void Space_Return_or_a_left_click_advances_a_revealed_line(string input)
        {
            DialogActivator guard = Activator("Guard");
            Frames(1);
            guard.TryStartDialog();
            // Thirty frames let the first line finish typing, so the one input below advances
            // instead of completing it.
            Frames(30, 0.1f);

            if (input == "click")
            {
                Host.SetMouseButton(0, true);
                Frames(1);
                Host.SetMouseButton(0, false);
            }
            else
            {
                PressKey(input == "space" ? Key.Space : Key.Enter);
            }
            Frames(15, 0.1f);

            Assert.Equal("Safe travels", _ui.Text.text);
        }

        [Fact]
        public void Refuses_without_an_initiator_or_while_a_dialog_runs_and_returns_false_when_none_matches()
        {
            DialogActivator unset = Activator(DialogActivator.INITIATOR_UNSET), nobody = Activator("Nobody"), guard = Activator("Guard");
            Frames(1);

            // An activator left at INITIATOR_UNSET throws. An initiator with no dialog only
            // returns false and leaves the runner idle. Starting again while a dialog runs throws
            // as well.
            Assert.Throws<InvalidOperationException>(() => unset.TryStartDialog());
            Assert.False(nobody.TryStartDialog());
            Assert.False(_runner.IsTalking);

            Assert.True(guard.TryStartDialog());
            Assert.Throws<InvalidOperationException>(() => guard.TryStartDialog());
        }
    }
}
