/*
 * Builds a small talk scene by hand and plays dialogs through it. A talk hotspot, or a direct
 * Execute call, starts a dialog through AppRoot's SpeakService; the DialogRunner walks the node
 * graph, SpeakAdapter sends each line to the speaker's MindBubble, and SpeakBox shows the choices.
 * Tests move time forward with Frames and clicks, then read bubble text, option buttons, the
 * gameplay context and whether SpeakService is active. BuildScene must run first, because it boots
 * AppRoot and fills the fields every helper reads.
 */
using System.Collections.Generic;
using System.Linq;
using NORDERIA.Bootstrap;
using NORDERIA.Characters;
using NORDERIA.Gameplay;
using NORDERIA.GameState;
using NORDERIA.Interactions;
using NORDERIA.Speak;
using NORDERIA.UI;
using SOLVERIO.EasyNodeDialogSystem;
using TMPro;
using UnityEngine;
using UnityEngine.EventSystems;
using UnityEngine.UI;
using UnityStandIn;
using Xunit;

namespace Norderia.Tests
{
    /// <summary>
    /// Job 10: a talk hotspot starts the dialog through SpeakService and SpeakAdapter; the scene
    /// holds the DialogRunner (SpeakManager), the NPC's SpeakBubble, Chaval's MindBubble, the
    /// SpeakBox with its presenter and SpeakInput.
    /// </summary>
    public sealed class SpeakTests : Scene
    {
        /// <summary>
        /// Filled by BuildScene and read by every assert; tests that never call BuildScene cannot
        /// use them.
        /// </summary>
        private AppRoot _root;
        private DialogRunner _runner;
        private MindBubble _npcBubble, _chavalBubble;
        private SpeakBox _box;
        private Transform _options;

        /// <summary>
        /// Returns null for a closed bubble, so a text assert also proves the bubble is open; the
        /// true flag also finds a label that is currently inactive.
        /// </summary>
        private static string TextOf(MindBubble b) => b.IsOpen ? b.GetComponentInChildren<TMP_Text>(true).text : null;

        /// <summary>
        /// Without includeInactive, the inactive OptionTemplate is skipped, so only the option
        /// buttons built for the current choice are counted.
        /// </summary>
        private SpeakOptionButton[] Options => _options.GetComponentsInChildren<SpeakOptionButton>();

        private static void Press(Button b) => b.OnPointerClick(new PointerEventData(EventSystem.current) { button = PointerEventData.InputButton.Left });

        /// <summary>
        /// Waits 30 frames and then left-clicks the screen centre; in the tests below, one call
        /// moves the dialog on by one line.
        /// </summary>
        private static void Advance()
        {
            Frames(30);
            LeftClickAt(new Vector2(960f, 540f));
        }

        /// <summary>
        /// Order matters: AppRoot and the gameplay bubble come first, then the runner, the NPC, the
        /// adapter, the speak UI and the hotspot last. The returned talk event lets tests call
        /// Execute directly and skip the walk and click.
        /// </summary>
        private SpeakHotspotEvent BuildScene(DialogDatabase db, string initiator = "Guitarrista", string forceSpeakText = null, SpeakOrigin origin = SpeakOrigin.World, bool autoAdvance = true)
        {
            _root = Boot();
            _chavalBubble = HotspotTests.GameplayScene().Bubble;
            _runner = DialogRunnerFor(db);

            // The NPC gets its own MindBubble, separate from Chaval's, so the tests can tell which
            // speaker a line went to.
            _npcBubble = MindBubbleUi("NpcBubble");
            var npc = new GameObject("Guitarrista");
            // Each object is built inactive and switched on only after its fields are set, so its
            // enable-time code sees them.
            npc.SetActive(false);
            var npcHead = new GameObject("AnchorHead").transform;
            npcHead.SetParent(npc.transform);
            SpeakBubble speakBubble = npc.AddComponent<SpeakBubble>();
            Set(speakBubble, "speakerId", "Guitarrista");
            Set(speakBubble, "anchorHead", npcHead);
            Set(speakBubble, "bubble", _npcBubble);
            npc.SetActive(true);

            var manager = new GameObject("SpeakManager");
            manager.SetActive(false);
            SpeakAdapter adapter = manager.AddComponent<SpeakAdapter>();
            Set(adapter, "runner", _runner);
            Set(adapter, "chavalBubble", _chavalBubble);
            Set(adapter, "bubbles", new List<SpeakBubble> { speakBubble });
            // When autoAdvance is false, lines wait for a click instead of moving on by
            // themselves; see WithoutAutoAdvance_EachClickAdvancesOneLine.
            Set(adapter, "useAutoAdvance", autoAdvance);
            manager.SetActive(true);

            // UI_Speak: the box is disabled between dialogues.
            var boxGo = new GameObject("UI_Speak", typeof(RectTransform));
            boxGo.SetActive(false);
            // Makes a child with a RectTransform; worldPositionStays is false, so it keeps its
            // local layout under the UI parent.
            GameObject Part(string name, Transform parent)
            {
                var go = new GameObject(name, typeof(RectTransform));
                go.transform.SetParent(parent, false);
                return go;
            }
            _options = Part("Options", boxGo.transform).transform;
            GameObject template = Part("OptionTemplate", _options);
            // The template stays inactive, so it never shows up as an option itself.
            template.SetActive(false);
            Set(template.AddComponent<SpeakOptionButton>(), "label", Part("Label", template.transform).AddComponent<TMP_Text>());
            // boxGo is never activated here; the dialog has to switch the box on, which is what
            // the activeSelf asserts check.
            _box = boxGo.AddComponent<SpeakBox>();
            Set(_box, "windowCanvasGroup", boxGo.AddComponent<CanvasGroup>());
            Set(_box, "statusText", Part("Status", boxGo.transform).AddComponent<TMP_Text>());
            Set(_box, "optionsContainer", _options);
            Set(_box, "optionTemplate", template);
            Set(_box, "exitButton", Part("Exit", boxGo.transform).AddComponent<Button>());

            var ui = new GameObject("SpeakUI");
            ui.SetActive(false);
            Set(ui.AddComponent<SpeakPresenter>(), "speakBox", _box);
            ui.AddComponent<SpeakInput>();
            ui.SetActive(true);

            // The hotspot sits at world x 3, the same point TalkClick aims at with ScreenOf(3f,
            // 0f).
            GameObject hotspot = HotspotTests.HotspotObject("Hotspot_Guitarrista", 3f);
            // forceSpeakText may be null; origin decides which gameplay context the dialog is
            // allowed to start from.
            SpeakHotspotEvent talk = Wire<SpeakHotspotEvent>(hotspot, ("initiator", initiator), ("forceSpeakText", forceSpeakText), ("origin", origin));
            // The controller reaches the talk event through talkEventBehaviour, so a click with
            // the Talk cursor runs it.
            Wire<HotspotController>(hotspot, ("descriptionText", "Guitarrista"), ("talkEventBehaviour", talk));
            hotspot.SetActive(true);
            return talk;
        }

        /// <summary>The Talk cursor (one scroll down) and a click on the guitarist; Chaval walks to him first.</summary>
        private static void TalkClick()
        {
            Host.SetMousePosition(HotspotTests.ScreenOf(3f, 0f));
            // One scroll step down switches the cursor to Talk before the click.
            Host.SetMouseScroll(new Vector2(0f, -1f));
            Frames(2);
            LeftClickAt(HotspotTests.ScreenOf(3f, 0f));
            // The 120 frames give Chaval time to reach the guitarist and the first line time to
            // open.
            Frames(120);
        }

        /// <summary>
        /// Graph: n1 (guitarist) leads to n2 (Chaval), then the choice at n3; "Toca algo" goes on
        /// to n4 "Vale." and "Adiós" has no next node, so it ends the talk.
        /// </summary>
        private static DialogDatabase GuitaristTalk() => DialogDb(new[]
        {
            Dialog("Guitarrista_1", "Guitarrista",
                Begin("n1"),
                Say("n1", "Hola, chaval.", "n2", "Guitarrista"),
                Say("n2", "Qué bien suena.", "n3", "Chaval"),
                Ask("n3", Opt("Toca algo", "n4"), Opt("Adiós", null)),
                Say("n4", "Vale.", null, "Guitarrista"))
        });

        [Fact]
        public void TalkHotspot_RunsTheDialogOnTheBubblesAndSpeakBox_ThenReturnsToWorld()
        {
            BuildScene(GuitaristTalk());

            TalkClick();
            Assert.Equal(GameplayContext.Dialogue, _root.GameplayContext.Current);
            Assert.Equal(CursorType.Talk, _root.CursorManager.CurrentVisualCursor);
            Assert.True(_box.gameObject.activeSelf);
            Assert.Equal("Hola, chaval.", TextOf(_npcBubble));

            Advance();
            Assert.Equal("Qué bien suena.", TextOf(_chavalBubble));
            // Only the current speaker's bubble stays open; the NPC's closes when Chaval speaks.
            Assert.False(_npcBubble.IsOpen);

            Advance();
            Assert.Equal(new[] { "Toca algo", "Adiós" }, Options.Select(o => o.GetComponentInChildren<TMP_Text>().text));

            Press(Options[0].GetComponent<Button>());
            // The chosen option is spoken at once on Chaval's bubble, before the reply node.
            Assert.Equal("Toca algo", TextOf(_chavalBubble));
            // The reply only shows after the pause that follows a choice; compare
            // ClickDuringTheChoicePause_ShowsTheNpcReplyAtOnce.
            Frames(120);
            Assert.Equal("Vale.", TextOf(_npcBubble));
            Assert.False(_chavalBubble.IsOpen);

            Advance();
            Assert.Equal(GameplayContext.World, _root.GameplayContext.Current);
            // The cursor manager must follow the context back to World, not just the context
            // service.
            Assert.Equal(GameplayContext.World, _root.CursorManager.CurrentGameplayContext);
            Assert.False(_box.gameObject.activeSelf);
            Assert.False(_npcBubble.IsOpen);
        }

        /// <summary>
        /// Here the only option leads to a Chaval line (n3), so Chaval speaks twice in a row across
        /// the choice.
        /// </summary>
        private static DialogDatabase ChavalAnswersAfterTheChoice() => DialogDb(new[]
        {
            Dialog("Guitarrista_2", "Guitarrista",
                Begin("n1"),
                Say("n1", "¿Vuelves mañana?", "n2", "Guitarrista"),
                Ask("n2", Opt("Vale", "n3")),
                Say("n3", "Mañana vuelvo, entonces.", "n4", "Chaval"),
                Say("n4", "Hasta mañana.", null, "Guitarrista"))
        });

        [Fact]
        public void ChavalLineAfterAChoice_TheTalkPlaysToItsEnd()
        {
            BuildScene(ChavalAnswersAfterTheChoice());
            TalkClick();
            Advance();
            Press(Options[0].GetComponent<Button>());
            Frames(30);
            // After 30 frames Chaval's bubble already shows n3 and not the option text "Vale".
            Assert.Equal("Mañana vuelvo, entonces.", TextOf(_chavalBubble));

            Advance();
            Assert.Equal("Hasta mañana.", TextOf(_npcBubble));
            // The service stays active while the last line is on screen; it ends only on the click
            // after it.
            Assert.True(_root.SpeakService.IsActive);

            Advance();
            Assert.False(_runner.IsTalking);
            Assert.False(_root.SpeakService.IsActive);
            Assert.Equal(GameplayContext.World, _root.GameplayContext.Current);
        }

        [Fact]
        public void WithoutAutoAdvance_EachClickAdvancesOneLine()
        {
            BuildScene(ChavalAnswersAfterTheChoice(), autoAdvance: false);
            TalkClick();
            // 600 frames with no click must not advance anything when auto-advance is off.
            Frames(600);
            Assert.Equal("¿Vuelves mañana?", TextOf(_npcBubble));

            Advance();
            Press(Options[0].GetComponent<Button>());
            Frames(30);
            Advance();
            Assert.Equal("Hasta mañana.", TextOf(_npcBubble));
            // The final line also stays up with no end in sight until it is clicked.
            Frames(600);
            Assert.True(_root.SpeakService.IsActive);

            Advance();
            Assert.Equal(GameplayContext.World, _root.GameplayContext.Current);
        }

        [Fact]
        public void DayAndTimeState_AreDialogVariables_WhenTheDialogIsPicked()
        {
            DialogEntry late = Dialog("Late", "Guitarrista", Begin("a"), Say("a", "Ya es tarde.", null, "Guitarrista"));
            // This dialog is only eligible when day is 3 and timeState is Warning.
            late.conditions.Add(Cond("day", 3));
            late.conditions.Add(Cond("timeState", "Warning"));
            // Default comes first, so picking Late proves that conditions win over the order of
            // entries.
            DialogDatabase db = DialogDb(new[]
            {
                Dialog("Default", "Guitarrista", Begin("b"), Say("b", "Hola.", null, "Guitarrista")), late
            });
            SpeakHotspotEvent talk = BuildScene(db);
            _root.GameState.Current.day = 3;
            // The countdown and the frame after it are what the asserts expect to give timeState
            // the value Warning.
            _root.GameClock.StartCountdown(5f);
            Frames(1);

            // Execute is called directly with an empty context, so no click or walk is involved.
            talk.Execute(new HotspotEventContext());
            Frames(30);

            Assert.Equal(3, G.GetInt("day"));
            Assert.Equal("Warning", G.GetString("timeState"));
            Assert.Equal("Ya es tarde.", TextOf(_npcBubble));
        }

        [Fact]
        public void ForceSpeakText_StartsThatDialogByName_OverTheInitiator()
        {
            // Intro belongs to Nadie, not to the initiator, and Guitarrista_1 would otherwise be
            // the match.
            DialogDatabase db = DialogDb(new[]
            {
                Dialog("Guitarrista_1", "Guitarrista", Begin("a"), Say("a", "Hola.", null, "Guitarrista")),
                Dialog("Intro", "Nadie", Begin("b"), Say("b", "Bienvenido.", null, "Guitarrista"))
            });
            SpeakHotspotEvent talk = BuildScene(db, forceSpeakText: "Intro");

            talk.Execute(new HotspotEventContext());
            Frames(30);

            Assert.Equal("Bienvenido.", TextOf(_npcBubble));
        }

        [Fact]
        public void NoDialogForTheInitiator_ShowsNothingToSay_AndStaysInWorld()
        {
            // Camarero has no dialog in GuitaristTalk, so no dialog can be found.
            SpeakHotspotEvent talk = BuildScene(GuitaristTalk(), initiator: "Camarero");
            var toastGo = new GameObject("Toast");
            toastGo.SetActive(false);
            ToastView toast = toastGo.AddComponent<ToastView>();
            // Set hands back its target, so the component's TMP_Text is read from the same object.
            TMP_Text toastText = Set(toast, "text", toastGo.AddComponent<TMP_Text>()).GetComponent<TMP_Text>();
            toastGo.SetActive(true);

            talk.Execute(new HotspotEventContext());

            // Nothing starts: the toast text is the only result, and the box stays inactive.
            Assert.Equal("No hay nada que decir.", toastText.text);
            Assert.Equal(GameplayContext.World, _root.GameplayContext.Current);
            Assert.False(_box.gameObject.activeSelf);
        }

        [Theory]
        [InlineData(GameplayContext.Bloc, SpeakOrigin.World)]
        [InlineData(GameplayContext.World, SpeakOrigin.Bloc)]
        public void StartIsRefused_WhenTheContextDoesNotMatchTheOrigin(GameplayContext current, SpeakOrigin origin)
        {
            // The context is changed after building and before Execute, so origin and context
            // disagree.
            SpeakHotspotEvent talk = BuildScene(GuitaristTalk(), origin: origin);
            _root.GameplayContext.TrySetContext(current);

            talk.Execute(new HotspotEventContext());
            Frames(30);

            // A refused start leaves the context as it was.
            Assert.Equal(current, _root.GameplayContext.Current);
            Assert.False(_npcBubble.IsOpen);
            Assert.False(_root.SpeakService.IsActive);
        }

        [Fact]
        public void LinesAdvanceByThemselves_AfterLineSeconds()
        {
            SpeakHotspotEvent talk = BuildScene(GuitaristTalk());
            talk.Execute(new HotspotEventContext());

            // After 60 frames the first line is still up.
            Frames(60);
            Assert.Equal("Hola, chaval.", TextOf(_npcBubble));
            // By 240 frames in all, it has moved on to Chaval's line with no click at all.
            Frames(180);
            Assert.Equal("Qué bien suena.", TextOf(_chavalBubble));
        }

        [Fact]
        public void ClickWhileTyping_CompletesTheLine_AndTheNextClickAdvances()
        {
            SpeakHotspotEvent talk = BuildScene(GuitaristTalk());
            talk.Execute(new HotspotEventContext());

            // A click while the line is still typing completes it instead of advancing.
            LeftClickAt(Vector2.zero);
            Assert.False(_npcBubble.IsTyping);
            // maxVisibleCharacters at int.MaxValue means every character of the line is shown.
            Assert.Equal(int.MaxValue, _npcBubble.GetComponentInChildren<TMP_Text>(true).maxVisibleCharacters);
            Assert.Equal("Hola, chaval.", TextOf(_npcBubble));

            LeftClickAt(Vector2.zero);
            // Only the second click moves on to the next line.
            Assert.Equal("Qué bien suena.", TextOf(_chavalBubble));
        }

        [Fact]
        public void WhileOptionsAreOpen_ClicksDoNotAdvance_AndTheBackdropAsksForExit()
        {
            SpeakHotspotEvent talk = BuildScene(GuitaristTalk());
            var backdrop = new GameObject("Backdrop");
            backdrop.SetActive(false);
            Set(backdrop.AddComponent<SpeakBackdropClick>(), "speakBox", _box);
            backdrop.SetActive(true);
            string toast = null;
            talk.Execute(new HotspotEventContext());
            // The two Advance calls bring the dialog to the choice at n3.
            Advance();
            Advance();
            // Subscribed only now, so only toasts raised from here on are caught; the two unused
            // handler arguments are discarded.
            _root.MsgMaster.OnToastRequested += (text, _, _) => toast = text;

            // A world click and 300 frames must leave the options up and the context at Dialogue.
            LeftClickAt(Vector2.zero);
            Frames(300);
            // A click on the backdrop asks for the Exit button through a toast instead of closing
            // the dialog.
            backdrop.GetComponent<SpeakBackdropClick>().OnPointerClick(new PointerEventData(EventSystem.current) { button = PointerEventData.InputButton.Left });

            Assert.Equal(2, Options.Length);
            Assert.Equal(GameplayContext.Dialogue, _root.GameplayContext.Current);
            Assert.Equal("Pulsa Salir para continuar.", toast);
        }

        [Fact]
        public void ClickDuringTheChoicePause_ShowsTheNpcReplyAtOnce()
        {
            SpeakHotspotEvent talk = BuildScene(GuitaristTalk());
            talk.Execute(new HotspotEventContext());
            Advance();
            Advance();
            Press(Options[0].GetComponent<Button>());
            // Only 30 frames have passed, so the post-choice pause that the first test waits out
            // for 120 frames is still running.
            Frames(30);

            // The click cuts that pause short, and "Vale." shows at once.
            LeftClickAt(Vector2.zero);

            Assert.Equal("Vale.", TextOf(_npcBubble));
        }

        [Fact]
        public void LastOptionWithNoReply_ClosesAfterTheChoicePause()
        {
            SpeakHotspotEvent talk = BuildScene(GuitaristTalk());
            talk.Execute(new HotspotEventContext());
            Advance();
            Advance();

            // "Adiós" is the second option and has no next node.
            Press(Options[1].GetComponent<Button>());
            Frames(30);
            Assert.Equal("Adiós", TextOf(_chavalBubble));
            Assert.Equal(GameplayContext.Dialogue, _root.GameplayContext.Current);
            // 120 frames in all after the choice: the pause has run out, and with no further node
            // the dialog ends on its own.
            Frames(90);

            Assert.Equal(GameplayContext.World, _root.GameplayContext.Current);
            Assert.False(_chavalBubble.IsOpen);
            Assert.False(_root.SpeakService.IsActive);
        }

        [Theory]
        [InlineData(SpeakOrigin.World, GameplayContext.World)]
        [InlineData(SpeakOrigin.Bloc, GameplayContext.Bloc)]
        public void ExitButton_EndsTheDialog_BackToWhereItStarted(SpeakOrigin origin, GameplayContext back)
        {
            SpeakHotspotEvent talk = BuildScene(GuitaristTalk(), origin: origin);
            // The context is set to match the origin, so the start is allowed and the end can be
            // checked against it.
            _root.GameplayContext.TrySetContext(back);
            var ended = new List<SpeakOrigin>();
            // Collects every OnDialogueEnded raise, so the assert below proves it fires exactly
            // once, with the origin.
            _root.SpeakService.OnDialogueEnded += ended.Add;
            talk.Execute(new HotspotEventContext());
            Advance();
            Advance();

            // Found by the name Part gave it under UI_Speak; it is pressed while the choice is
            // open.
            Press(_box.transform.Find("Exit").GetComponent<Button>());

            Assert.Equal(back, _root.GameplayContext.Current);
            Assert.Equal(new[] { origin }, ended);
            Assert.False(_npcBubble.IsOpen);
            Assert.False(_box.gameObject.activeSelf);
        }
    }
}
