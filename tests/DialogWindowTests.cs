/*
 * Tests the dialog window together with the portrait presenter and DialogAudioPlayer. It covers
 * typed lines with a coloured speaker name, portraits placed from character actions, voice
 * playback, choice buttons sized by their text, and instant lines. Show and Character build
 * character actions and sprite groups. Portraits wires the presenter to a container and slot
 * prefab, and returns the container so tests can count and inspect slots. Greeting combines these
 * into Ann's voiced line followed by a choice, and stores the container and voice source in fields
 * for the assertions.
 */
using System.Collections.Generic;
using System.Linq;
using SOLVERIO.EasyNodeDialogSystem;
using UnityEngine;
using UnityEngine.UI;
using Xunit;

namespace Norderia.Tests
{
    public class DialogWindowTests : Scene
    {
        /// <summary>
        /// Position defaults to the origin and zoom to 1 unless given.
        /// </summary>
        private static CharacterActionData Show(string character, string emotion, float x = 0f, float y = 0f, float zoom = 1f) =>
            new CharacterActionData { CharacterName = character, EmotionName = emotion, Action = CharacterAction.Show, PosX = x, PosY = y, Zoom = zoom };

        private static CharacterGroup Character(string name, params (string emotion, Sprite sprite)[] sprites) => new CharacterGroup
        {
            characterName = name, sprites = sprites.Select(s => new CharacterSprite { spriteName = s.emotion, sprite = s.sprite }).ToList()
        };

        /// <summary>The portrait presenter with its container and slot prefab.</summary>
        private static RectTransform Portraits()
        {
            // The slot prefab gets its Image and RectTransform through its private fields. The
            // presenter gets the container and this prefab through its own fields.
            var slot = new GameObject("Slot", typeof(RectTransform)).AddComponent<DialogCharacterPortraitSlotUI>();
            Set(slot, "_image", slot.gameObject.AddComponent<Image>());
            Set(slot, "_rectTransform", slot.transform);
            var container = (RectTransform)new GameObject("Characters", typeof(RectTransform)).transform;
            var presenter = new GameObject("Portraits").AddComponent<DialogCharacterPortraitPresenter>();
            Set(presenter, "_charactersContainer", container);
            Set(presenter, "_characterPortraitSlotPrefab", slot);
            return container;
        }

        private RectTransform _portraits;
        private AudioSource _voice;

        /// <summary>Ann's voiced line with her portrait, the window, portraits and voice player.</summary>
        private (DialogRunner, DialogUi) Greeting(Sprite smile, AudioClip clip)
        {
            DialogNode line = Say("l1", "Hello there", "c1", "Ann");
            line.LineData.DialogsText[0].VoiceClip = clip;
            line.LineData.CharacterActions.Add(Show("Ann", "smile", 100f, 20f, 2f));
            DialogDatabase db = DialogDb(new[] { Dialog("D", "Ann", Begin("l1"), line, Ask("c1", Opt("Yes", "l2"), Opt("No", null)), Say("l2", "Good.")) });
            db.CharacterGroups.Add(Character("Ann", ("smile", smile)));
            db.CharacterNameColors = new List<CharacterNameColor> { new CharacterNameColor { Name = "Ann", Color = Color.red } };
            DialogRunner runner = DialogRunnerFor(db);
            DialogUi ui = DialogWindowScene();
            _portraits = Portraits();
            _voice = new GameObject("Voice").AddComponent<AudioSource>();
            // DialogAudioPlayer plays voice clips through the AudioSource stored in _voice, so
            // tests can check isPlaying and clip.
            Set(_voice.gameObject.AddComponent<DialogAudioPlayer>(), "_voiceAudioSource", _voice);
            Frames(1);
            return (runner, ui);
        }

        [Fact]
        public void Types_the_line_with_speaker_portrait_and_voice_then_offers_the_choices_as_buttons()
        {
            Sprite smile = new Sprite();
            AudioClip clip = new AudioClip();
            var (runner, ui) = Greeting(smile, clip);
            Assert.False(ui.Canvas.activeSelf);

            runner.TryStartDialogForInitiator("Ann");
            // After twelve frames the window is open and typing has begun, but the line is not yet
            // complete.
            Frames(12, 0.1f);
            Assert.True(ui.Canvas.activeSelf);
            Assert.StartsWith("H", ui.Text.text);
            Assert.NotEqual("Hello there", ui.Text.text);
            Frames(15, 0.1f);

            Assert.Equal("Hello there", ui.Text.text);
            // The name is wrapped in a colour tag from CharacterNameColors; Color.red is written
            // as FF0000FF.
            Assert.Equal("<color=#FF0000FF>Ann</color>", ui.Name.text);
            DialogCharacterPortraitSlotUI slot = _portraits.GetComponentInChildren<DialogCharacterPortraitSlotUI>();
            Assert.Same(smile, slot.Image.sprite);
            // The portrait slot uses the action's position (100, 20) as its anchored position and
            // the zoom 2 as its scale.
            Assert.Equal((new Vector2(100f, 20f), 2f), (slot.RectTransform.anchoredPosition, slot.RectTransform.localScale.x));
            Assert.True(_voice.isPlaying);
            Assert.Same(clip, _voice.clip);

            // Advancing to the choices stops the voice.
            runner.Advance();
            Assert.Equal(new[] { "Yes", "No" }, ui.Buttons.Select(b => b.Label.text));
            Assert.False(_voice.isPlaying);

            ui.Click(0);
            Frames(10, 0.1f);
            Assert.Equal("Good.", ui.Text.text);
            Assert.Empty(ui.Buttons);
        }

        [Fact]
        public void Cancelling_mid_line_stops_the_voice_and_closes_the_window_without_portraits()
        {
            var (runner, ui) = Greeting(new Sprite(), new AudioClip());
            runner.TryStartDialogForInitiator("Ann");
            Frames(12, 0.1f);
            Assert.True(_voice.isPlaying);

            // Cancelling stops the voice and clears the text at once. The portraits and the window
            // need the frames below to go away.
            runner.CancelDialog();
            Assert.False(_voice.isPlaying);
            Assert.Equal("", ui.Text.text);
            Frames(12, 0.1f);

            Assert.Empty(_portraits.GetComponentsInChildren<DialogCharacterPortraitSlotUI>());
            Assert.False(ui.Canvas.activeSelf);
            Assert.False(runner.IsTalking);
        }

        [Fact]
        public void Each_choice_button_is_sized_by_its_lines_and_selects_its_own_choice()
        {
            ChoiceNode hidden = Opt("Secret", "ls");
            hidden.ChoiceCondition.Add(new ChoiceCondition { VariableName = "key", VariableType = ConditionVariableType.Bool, BoolValue = true });
            DialogRunner runner = DialogRunnerFor(DialogDb(new[]
            {
                Dialog("D", "Ann", Begin("c"), Ask("c", hidden, Opt("One", "l1"), Opt("Two\nlines", "l2")), Say("ls", "S"), Say("l1", "1"), Say("l2", "2"))
            }, ("key", false)));
            DialogUi ui = DialogWindowScene();
            Frames(1);
            runner.TryStartDialogForInitiator("Ann");
            Frames(12, 0.1f);

            LayoutElement[] layouts = ui.Buttons.Select(b => b.LayoutElement).ToArray();
            // The hidden "Secret" gets no button. "One" is one line and 60 high, while
            // "Two\nlines" is two lines and 115 high. Both buttons are 1280 wide.
            Assert.Equal(new[] { 60f, 115f }, layouts.Select(l => l.preferredHeight));
            Assert.All(layouts, l => Assert.Equal(1280f, l.preferredWidth));

            // Button 1 is the second visible choice, "Two\nlines", so its line "2" follows.
            ui.Click(1);
            Frames(3, 0.1f);
            Assert.Equal("2", ui.Text.text);
        }

        [Fact]
        public void A_portrait_is_kept_per_character_across_lines_and_all_are_cleared_when_the_dialog_ends()
        {
            Sprite smile = new Sprite(), sad = new Sprite(), bob = new Sprite();
            DialogNode first = Say("l1", "1", "l2"), second = Say("l2", "2");
            first.LineData.CharacterActions.AddRange(new[] { Show("Ann", "smile"), Show("Bob", "smile") });
            second.LineData.CharacterActions.AddRange(new[]
            {
                Show("Ann", "sad", 5f, 5f),
                new CharacterActionData { CharacterName = "Bob", Action = CharacterAction.Hide },
                Show("Cid", "smile")
            });
            DialogDatabase db = DialogDb(new[] { Dialog("D", "Ann", Begin("l1"), first, second) });
            db.CharacterGroups.AddRange(new[] { Character("Ann", ("smile", smile), ("sad", sad)), Character("Bob", ("smile", bob)) });
            DialogRunner runner = DialogRunnerFor(db);
            DialogWindowScene();
            RectTransform portraits = Portraits();
            Frames(1);
            runner.TryStartDialogForInitiator("Ann");
            Frames(13, 0.1f);
            DialogCharacterPortraitSlotUI[] shown = portraits.GetComponentsInChildren<DialogCharacterPortraitSlotUI>();
            // Two slots exist after the first line, Ann's with smile and Bob's with his sprite.
            Assert.Equal(new[] { smile, bob }, shown.Select(s => s.Image.sprite));

            runner.Advance();
            Frames(3, 0.1f);
            // Ann's slot is reused with the sad sprite and moved to (5, 5). Bob is hidden, and Cid
            // has no character group, so one slot remains.
            DialogCharacterPortraitSlotUI ann = Assert.Single(portraits.GetComponentsInChildren<DialogCharacterPortraitSlotUI>());
            Assert.Same(shown[0], ann);
            Assert.Same(sad, ann.Image.sprite);
            Assert.Equal(new Vector2(5f, 5f), ann.RectTransform.anchoredPosition);

            runner.Advance();
            Frames(1);
            // Advancing past the last line ends the dialog, and all slots are removed.
            Assert.Empty(portraits.GetComponentsInChildren<DialogCharacterPortraitSlotUI>());
        }

        [Fact]
        public void An_instant_line_shows_whole_at_once_and_an_empty_instant_line_keeps_the_text_before_it()
        {
            DialogNode choose = Say("i1", "Choose wisely.", "i2"), blank = Say("i2", "", "c");
            choose.LineData.isInstant = blank.LineData.isInstant = true;
            DialogRunner runner = DialogRunnerFor(DialogDb(new[] { Dialog("D", "Ann", Begin("i1"), choose, blank, Ask("c", Opt("Ok", null))) }));
            DialogUi ui = DialogWindowScene();
            Frames(1);

            runner.TryStartDialogForInitiator("Ann");
            // An instant line shows whole with no typing. The empty instant line after it leaves
            // "Choose wisely." on screen while the choice appears.
            Frames(11, 0.1f);

            Assert.Equal("Choose wisely.", ui.Text.text);
            Assert.Equal("Ok", Assert.Single(ui.Buttons).Label.text);
        }
    }
}
