/*
 * Exercises DialogRunner on its own, through the Trace class, which acts as a view that opens,
 * reveals and closes at once. Because of this, most tests need no frames. Together the tests cover
 * how a dialog is picked for an initiator, the walk through line, choice, condition and redirect
 * nodes, and how choice consequences change the stored variables. They also cover the reports and
 * endings for broken graphs and endless loops. The first and last tests add the window or
 * DialogRunnerToGameplayBridge, and check that play is frozen while a dialog runs and restored
 * afterwards.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using SOLVERIO.EasyNodeDialogSystem;
using SOLVERIO.EasyNodeDialogSystem.Samples;
using UnityEngine;
using UnityEngine.InputSystem;
using Xunit;
using static SOLVERIO.EasyNodeDialogSystem.ConsequenceOperation;

namespace Norderia.Tests
{
    public class DialogRunnerTests : Scene
    {
        [Fact]
        public void Picks_the_initiators_dialog_walks_it_applies_the_choice_and_freezes_play_meanwhile()
        {
            DialogEntry again = Dialog("GuardAgain", "Guard", Begin("l1"), Say("l1", "Back again?"));
            // "met" starts false, so this conditioned dialog is skipped on the first start and
            // GuardHello runs as the fallback.
            again.conditions.Add(Cond("met", true));
            DialogRunner runner = DialogRunnerFor(DialogDb(new[]
            {
                again,
                Dialog("GuardHello", "Guard", Begin("l1"), Say("l1", "Halt!", "c1"),
                    Ask("c1", Opt("Friend", "l2", Effect("met", Assign, true)), Opt("Foe", null)), Say("l2", "Pass."))
            }, ("met", false)));
            DialogUi ui = DialogWindowScene();
            new GameObject("Input").AddComponent<DialogLegacyInput>();
            new GameObject("Bridge").AddComponent<DialogRunnerToGameplayBridge>();
            PlayerState.FreezePlayer(false, false);
            Frames(1);

            Assert.True(runner.TryStartDialogForInitiator("Guard"));
            // Play is frozen as soon as the start call returns, before any frame has run.
            Assert.False(PlayerState.PlayerCanMove);
            Frames(20, 0.1f);
            Assert.Equal("Halt!", ui.Text.text);

            // After twenty frames "Halt!" has finished typing, so one Space advances to the choice
            // node and its buttons.
            PressKey(Key.Space);
            Assert.Equal(new[] { "Friend", "Foe" }, ui.Buttons.Select(b => b.Label.text));
            ui.Click(0);
            Frames(10, 0.1f);
            Assert.Equal("Pass.", ui.Text.text);
            Assert.True(G.GetBool("met"));

            PressKey(Key.Space);
            // Play unfreezes as soon as the last line is advanced past. The window needs the
            // further frames below to close and the runner to stop talking.
            Assert.True(PlayerState.PlayerCanMove);
            Frames(15, 0.1f);
            Assert.False(runner.IsTalking);
            Assert.False(ui.Canvas.activeSelf);

            // With "met" set, the conditioned dialog wins over the fallback.
            Assert.True(runner.TryStartDialogForInitiator("Guard"));
            Frames(30, 0.1f);
            Assert.Equal("Back again?", ui.Text.text);
        }

        /// <summary>The runner's events as the view sees them; the view opens, reveals and closes at once.</summary>
        private sealed class Trace
        {
            public readonly List<string> Log = new List<string>();

            public Trace(DialogRunner r)
            {
                // Each handler logs the event and then at once sends the notification the runner
                // waits for. As a result every runner call plays out in full before it returns,
                // and Log holds the events in order.
                r.DialogStarted += s => { Log.Add("start " + s.DialogName); r.NotifySessionOpened(); };
                r.LineReady += l => { Log.Add("line " + l.Text); r.NotifyLinePresentationReady(); };
                r.ChoicesReady += cs => Log.Add("choices " + string.Join(",", cs.Select(c => c.Index + ":" + c.Text)));
                r.DiagnosticReported += d => Log.Add(d.Kind + " " + d.Context);
                r.DialogEnded += s => { Log.Add("ended " + s.DialogName); r.NotifySessionClosed(); };
                r.DialogCancelled += s => { Log.Add("cancelled " + s.DialogName); r.NotifySessionClosed(); };
            }
        }

        private static (DialogRunner, Trace) Run(DialogDatabase db)
        {
            DialogRunner runner = DialogRunnerFor(db);
            return (runner, new Trace(runner));
        }

        [Theory]
        [InlineData(true, true, true, "Both")]
        [InlineData(true, true, false, "Removed")]
        [InlineData(false, false, true, "Both")]
        [InlineData(false, false, false, "Removed")]
        public void Initiator_gets_the_first_dialog_whose_AND_or_OR_conditions_hold_else_the_first_fallback(bool and, bool a, bool b, string expected)
        {
            // Worked cases. With AND on and a and b both true, Both holds. With only a true, AND
            // fails and the fallback Removed is chosen. With OR, b alone is enough for Both, and
            // with neither true Removed is chosen. Both wins over Removed even though it comes
            // later in the list. Locked is never chosen, and Other belongs to Cook.
            DialogEntry locked = Dialog("Locked", "Guard", Begin("l"), Say("l", "locked"));
            locked.isLocked = true;
            // Conditions whose variable was removed are not evaluated: the entry is a fallback.
            DialogEntry removed = Dialog("Removed", "Guard", Begin("l"), Say("l", "removed"));
            DialogCondition gone = Cond("gone", true);
            gone.ReferenceState = DialogReferenceState.Missing;
            removed.conditions.Add(gone);
            DialogEntry both = Dialog("Both", "Guard", Begin("l"), Say("l", "both"));
            both.conditions.AddRange(new[] { Cond("a", true), Cond("b", true) });
            both.isAndLogic = and;
            var (runner, trace) = Run(DialogDb(new[] { Dialog("Other", "Cook", Begin("l"), Say("l", "x")), locked, removed, both }, ("a", false), ("b", false)));
            G.SetBool("a", a);
            G.SetBool("b", b);

            Assert.True(runner.TryStartDialogForInitiator("Guard"));

            Assert.Equal("start " + expected, trace.Log[0]);
        }

        [Fact]
        public void No_usable_dialog_for_the_initiator_reports_StartFailed_and_starts_nothing()
        {
            // A dialog with no start node cannot be used. The runner reports StartFailed with the
            // initiator as context and sends no start event.
            DialogEntry empty = Dialog("Empty", "Guard");
            var (runner, trace) = Run(DialogDb(new[] { empty }));

            Assert.False(runner.TryStartDialogForInitiator("Guard"));

            Assert.Equal(new[] { "StartFailed Guard" }, trace.Log);
            Assert.False(runner.IsTalking);
        }

        [Fact]
        public void Hidden_choices_are_left_out_and_indices_count_the_visible_ones()
        {
            ChoiceNode hidden = Opt("A", "la");
            hidden.ChoiceCondition.Add(new ChoiceCondition { VariableName = "key", VariableType = ConditionVariableType.Bool, BoolValue = true });
            var (runner, trace) = Run(DialogDb(new[]
            {
                Dialog("D", "Guard", Begin("c"), Ask("c", hidden, Opt("B", "lb"), Opt("C", "lc")), Say("la", "A!"), Say("lb", "B!"), Say("lc", "C!"))
            }, ("key", false)));
            runner.TryStartDialogForInitiator("Guard");

            // "A" is hidden because "key" is false, so B and C get the indices 0 and 1.
            // SelectChoice(2) is out of range and leaves no trace, and SelectChoice(1) picks C.
            runner.SelectChoice(2);
            runner.SelectChoice(1);

            Assert.Equal(new[] { "start D", "choices 0:B,1:C", "line C!" }, trace.Log);
        }

        [Fact]
        public void A_choice_node_with_every_choice_hidden_ends_the_dialog_with_EmptyChoices()
        {
            ChoiceNode hidden = Opt("A", null);
            hidden.ChoiceCondition.Add(new ChoiceCondition { VariableName = "key", VariableType = ConditionVariableType.Bool, BoolValue = true });
            var (runner, trace) = Run(DialogDb(new[] { Dialog("D", "Guard", Begin("c"), Ask("c", hidden)) }, ("key", false)));

            runner.TryStartDialogForInitiator("Guard");

            // The only choice is hidden, so the runner reports EmptyChoices with an empty context
            // and ends the dialog without offering choices.
            Assert.Equal(new[] { "start D", "EmptyChoices ", "ended D" }, trace.Log);
            Assert.False(runner.IsTalking);
        }

        [Theory]
        [InlineData(Assign, 10, 5, 5)]
        [InlineData(Add, 10, 5, 15)]
        [InlineData(Subtract, 10, 5, 5)]
        [InlineData(Subtract, 1.5f, 2f, -0.5f)]
        [InlineData(Assign, false, true, true)]
        [InlineData(Assign, "old", "new", "new")]
        public void A_chosen_choice_applies_its_consequences_to_G(ConsequenceOperation op, object start, object value, object expected)
        {
            var (runner, _) = Run(DialogDb(new[] { Dialog("D", "Guard", Begin("c"), Ask("c", Opt("Go", null, Effect("v", op, value)))) }, ("v", start)));
            runner.TryStartDialogForInitiator("Guard");

            runner.SelectChoice(0);

            // Reads "v" back with the getter that matches the start value's type. For example,
            // Subtract on 10 and 5 gives 5, and on 1.5 and 2 gives -0.5.
            object actual = start is int ? G.GetInt("v") : start is float ? G.GetFloat("v") : start is bool ? G.GetBool("v") : (object)G.GetString("v");
            Assert.Equal(expected, actual);
        }

        [Theory]
        [InlineData(int.MaxValue, Add, 1, typeof(OverflowException))]
        [InlineData(float.MaxValue, Add, float.MaxValue, typeof(InvalidOperationException))]
        [InlineData(false, Add, true, typeof(InvalidOperationException))]
        public void A_consequence_that_overflows_or_is_unsupported_throws_after_the_earlier_ones_are_applied(object start, ConsequenceOperation op, object value, Type error)
        {
            var (runner, _) = Run(DialogDb(new[]
            {
                Dialog("D", "Guard", Begin("c"), Ask("c", Opt("Go", null, Effect("done", Assign, true), Effect("v", op, value))))
            }, ("done", false), ("v", start)));
            runner.TryStartDialogForInitiator("Guard");

            // Worked cases. int.MaxValue + 1 throws OverflowException. float.MaxValue +
            // float.MaxValue throws InvalidOperationException. Add on bools also throws
            // InvalidOperationException. In each case "done" was already assigned true, and "v"
            // keeps its start value.
            Assert.Throws(error, () => runner.SelectChoice(0));

            Assert.True(G.GetBool("done"));
            Assert.Equal(start.ToString(), start is int ? G.GetInt("v").ToString() : start is float ? G.GetFloat("v").ToString() : G.GetBool("v").ToString());
        }

        [Fact]
        public void A_consequence_on_a_removed_variable_is_reported_and_skipped()
        {
            ChoiceConsequence removed = Effect("gold", Add, 5);
            removed.ReferenceState = DialogReferenceState.Missing;
            removed.MissingReferenceLabel = "gold";
            var (runner, trace) = Run(DialogDb(new[]
            {
                Dialog("D", "Guard", Begin("c"), Ask("c", Opt("Go", "l", removed, Effect("coins", Add, 1))), Say("l", "Thanks"))
            }, ("gold", 0), ("coins", 0)));
            runner.TryStartDialogForInitiator("Guard");

            runner.SelectChoice(0);

            // The first two entries, the start and the choices, are skipped. The removed "gold" is
            // reported with the context "consequence:gold" and left at 0, while the next
            // consequence still adds 1 to "coins".
            Assert.Equal(new[] { "MissingReference consequence:gold", "line Thanks" }, trace.Log.Skip(2));
            Assert.Equal((0, 1), (G.GetInt("gold"), G.GetInt("coins")));
        }

        [Theory]
        [InlineData(10, "line rich")]
        [InlineData(3, "line poor")]
        public void A_condition_node_branches_on_G(int coins, string expected)
        {
            var check = new DialogNode { NodeType = NodeType.Condition, nodeId = "if" };
            check.ConditionData.DialogConditions.Add(Cond("coins", 5, ConditionOperator.GreaterThanOrEquals));
            check.ConditionData.TrueNodeId = "r";
            check.ConditionData.FalseNodeId = "p";
            var (runner, trace) = Run(DialogDb(new[] { Dialog("D", "Guard", Begin("if"), check, Say("r", "rich"), Say("p", "poor")) }, ("coins", 0)));
            G.SetInt("coins", coins);

            runner.TryStartDialogForInitiator("Guard");

            // coins >= 5 leads to the TrueNodeId line: 10 gives "rich" and 3 gives "poor". Log[0]
            // is the start event.
            Assert.Equal(expected, trace.Log[1]);
        }

        private static DialogNode Redirect(string target) => new DialogNode
        {
            NodeType = NodeType.Redirect, nodeId = "r", RedirectData = new RedirectNode { TargetDialogName = target }
        };

        [Fact]
        public void A_redirect_goes_on_at_the_target_dialogs_first_node()
        {
            var (runner, trace) = Run(DialogDb(new[]
            {
                Dialog("Entry", "Guard", Begin("r"), Redirect("Target")),
                Dialog("Target", "Cook", Begin("t1"), Say("t1", "Redirected"))
            }));
            runner.TryStartDialogForInitiator("Guard");

            // The runner moves into Target's first node at once. The session then carries Target's
            // name, so the end is reported as "ended Target" although the start said Entry.
            runner.Advance();

            Assert.Equal(new[] { "start Entry", "line Redirected", "ended Target" }, trace.Log);
        }

        [Theory]
        [InlineData("Nowhere")]
        [InlineData("Gated")]
        public void A_redirect_to_an_unknown_or_conditioned_dialog_throws(string target)
        {
            DialogEntry gated = Dialog("Gated", "Cook", Begin("g"), Say("g", "gated"));
            gated.conditions.Add(Cond("open", true));
            var (runner, _) = Run(DialogDb(new[] { Dialog("Entry", "Guard", Begin("r"), Redirect(target)), gated }, ("open", true)));

            // Both an unknown name and a target with conditions make the start throw. "Gated"
            // throws even though its condition holds.
            Assert.Throws<InvalidOperationException>(() => runner.TryStartDialogForInitiator("Guard"));
        }

        [Theory]
        [InlineData("missing node", "MissingNode nowhere", "D")]
        [InlineData("no line data", "MissingLineData l", "D")]
        [InlineData("removed redirect", "InvalidRedirect removed:Old", "D")]
        [InlineData("unnamed redirect", "InvalidRedirect empty_target_name", "D")]
        [InlineData("unlinked target", "InvalidRedirect no_start_link:T", "T")]
        public void A_broken_graph_reports_the_fault_and_ends_the_dialog(string fault, string report, string endedIn)
        {
            // Builds one faulty node per case: a line pointing at a missing node, a line whose
            // LineData is set to null, or a redirect. The redirect either has an empty target, a
            // target marked Missing, or targets T, whose start has no link.
            DialogNode node = fault == "missing node" ? Say("l", "x", "nowhere") : fault == "no line data" ? Say("l", "x")
                : Redirect(fault == "unlinked target" ? "T" : "");
            if (fault == "no line data") node.LineData = null;
            if (fault == "removed redirect")
            {
                node.RedirectData.DialogReferenceState = DialogReferenceState.Missing;
                node.RedirectData.MissingDialogReferenceLabel = "Old";
            }
            var (runner, trace) = Run(DialogDb(new[] { Dialog("D", "Guard", Begin(node.nodeId), node), Dialog("T", "Cook", Begin(null)) }));

            runner.TryStartDialogForInitiator("Guard");
            runner.Advance();

            // Only the last two entries are compared: the report and then the end. With "unlinked
            // target" the runner is already inside T, so the dialog ends as T.
            Assert.Equal(new[] { report, "ended " + endedIn }, trace.Log.Skip(trace.Log.Count - 2));
            Assert.False(runner.IsTalking);
        }

        [Fact]
        public void A_loop_that_never_waits_for_the_player_is_cancelled_at_the_transition_limit()
        {
            var loop = new DialogNode { NodeType = NodeType.Condition, nodeId = "if" };
            // Both branches lead back to the same node, so the walk never reaches a node that
            // waits for the player. It is cancelled after 4096 transitions, with a report naming
            // the dialog, node and limit.
            loop.ConditionData.TrueNodeId = loop.ConditionData.FalseNodeId = "if";
            var (runner, trace) = Run(DialogDb(new[] { Dialog("D", "Guard", Begin("if"), loop) }));

            runner.TryStartDialogForInitiator("Guard");

            Assert.StartsWith("TransitionLimitExceeded Dialog 'D', node 'if', limit 4096", trace.Log[1]);
            Assert.Equal("cancelled D", trace.Log[2]);
        }

        [Fact]
        public void Gameplay_already_blocked_before_the_dialog_stays_blocked_after_it()
        {
            new GameObject("Bridge").AddComponent<DialogRunnerToGameplayBridge>();
            var (runner, trace) = Run(DialogDb(new[] { Dialog("D", "Guard", Begin("l"), Say("l", "Hi")) }));
            // Play is frozen before the dialog starts, so ending the dialog must leave it frozen.
            PlayerState.FreezePlayer(true, true);
            WithTheFreezeQuery(() =>
            {
                runner.TryStartDialogForInitiator("Guard");
                runner.Advance();
            });

            Assert.Equal("ended D", trace.Log.Last());
            Assert.False(PlayerState.PlayerCanMove);
        }

        [Fact]
        public void A_dialog_started_from_a_choice_cancels_the_running_one_and_play_unfreezes_at_its_end()
        {
            new GameObject("Bridge").AddComponent<DialogRunnerToGameplayBridge>();
            var (runner, trace) = Run(DialogDb(new[]
            {
                Dialog("A", "Guard", Begin("c"), Ask("c", Opt("Smith?", null))), Dialog("B", "Smith", Begin("l"), Say("l", "Hi"))
            }));
            // Picking the choice starts Smith's dialog from inside the ChoiceSelected handler.
            // This cancels A before B starts, and the freeze taken for A is released only when B
            // ends.
            runner.ChoiceSelected += c => runner.TryStartDialogForInitiator("Smith");
            PlayerState.FreezePlayer(false, false);
            WithTheFreezeQuery(() =>
            {
                runner.TryStartDialogForInitiator("Guard");
                runner.SelectChoice(0);
                runner.Advance();
            });

            // The first two entries, "start A" and A's choices, are skipped.
            Assert.Equal(new[] { "cancelled A", "start B", "line Hi", "ended B" }, trace.Log.Skip(2));
            Assert.True(PlayerState.PlayerCanMove);
        }
    }
}
