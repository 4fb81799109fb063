/*
 * Builds a toast view by hand and drives the message master's toast and resolve calls, checking
 * the view's text, style and visibility over frames. Visibility is read from the canvas group's
 * alpha, which starts at 0. The master applies the theme's style to the text, looks entries up by
 * group and key, and keeps or replaces the current toast by priority. Some tests use the app's own
 * message data, while others initialize the master with small groups built here.
 */
using System.Collections.Generic;
using NORDERIA.Bootstrap;
using NORDERIA.Messages;
using NORDERIA.UI;
using TMPro;
using UnityEngine;
using Xunit;

namespace Norderia.Tests
{
    /// <summary>
    /// Job 12: MsgMaster resolves MsgData entries and raises toasts by priority; the scene's
    /// ToastView shows them in the UITheme style.
    /// </summary>
    public sealed class MessageTests : Scene
    {
        private AppRoot _root;
        private TMP_Text _text;
        private CanvasGroup _group;

        private void BuildToast()
        {
            _root = Boot();
            var go = new GameObject("Toast", typeof(RectTransform));
            // Inactive while the group and text fields are set, so the view's startup sees them;
            // the white, size-10 text shows that the theme is what restyles it.
            go.SetActive(false);
            ToastView view = go.AddComponent<ToastView>();
            _group = go.AddComponent<CanvasGroup>();
            _group.alpha = 0f;
            _text = go.AddComponent<TMP_Text>();
            _text.color = Color.white;
            _text.fontSize = 10f;
            Set(view, "group", _group);
            Set(view, "text", _text);
            go.SetActive(true);
        }

        /// <summary>Group "t": one entry a priority (keyed by its name) and a second Normal one, 2 s each.</summary>
        private void UsePriorityMessages()
        {
            var data = ScriptableObject.CreateInstance<MsgData>();
            var group = new MsgGroup { groupId = "t" };
            foreach (MessagePriority p in new[] { MessagePriority.Low, MessagePriority.Normal, MessagePriority.High })
            {
                // Each entry's key is its priority's name, so Low, Normal and High can be
                // requested by name.
                group.entries.Add(new MsgEntry { key = p.ToString(), text = p + " text", priority = p });
            }
            group.entries.Add(new MsgEntry { key = "Normal2", text = "Normal2 text", priority = MessagePriority.Normal });
            data.groups.Add(group);
            _root.MsgMaster.Initialize(data, _root.UITheme);
        }

        private bool Shown => _group.alpha == 1f;

        [Fact]
        public void ToastFromId_ShowsTheEntryText_InTheThemeStyle_ThenHides()
        {
            BuildToast();

            _root.MsgMaster.ShowToastFromId("hotspot", "unavailable_action");

            // The theme turns the text black at size 36.
            Assert.Equal("Opción no disponible", _text.text);
            Assert.True(Shown);
            Assert.Equal(36f, _text.fontSize);
            Assert.Equal(Color.black, _text.color);
            // Shown after 110 frames and hidden by 125, so near two seconds at sixty frames a
            // second.
            Frames(110);
            Assert.True(Shown);
            Frames(15);
            Assert.False(Shown);
        }

        [Theory]
        [InlineData("Low", "Normal text")]
        [InlineData("Normal2", "Normal2 text")]
        public void WhileAToastShows_LowerPriorityIsDropped_EqualOrHigherReplaces(string next, string expected)
        {
            BuildToast();
            UsePriorityMessages();
            _root.MsgMaster.ShowToastFromId("t", "Normal");

            _root.MsgMaster.ShowToastFromId("t", next);

            Assert.Equal(expected, _text.text);
        }

        [Fact]
        public void OnceTheToastHidesByItself_ALowToastIsShownAgain()
        {
            BuildToast();
            UsePriorityMessages();
            _root.MsgMaster.ShowToastFromId("t", "High");
            // 130 frames outlast the High toast's two seconds, so it has hidden itself and its
            // priority no longer blocks Low.
            Frames(130);

            _root.MsgMaster.ShowToastFromId("t", "Low");

            Assert.Equal("Low text", _text.text);
            Assert.True(Shown);
        }

        [Fact]
        public void UnknownId_ShowsAMissingMarker()
        {
            BuildToast();

            _root.MsgMaster.ShowToastFromId("hud", "nope");

            // An unknown group and key give a marker naming both instead of an empty toast.
            Assert.Equal("[MISSING: hud/nope]", _text.text);
        }

        [Theory]
        [InlineData(-1f, 100, true)]  // the entry's 2 s
        [InlineData(-1f, 125, false)]
        [InlineData(5f, 290, true)]   // the caller's duration wins
        [InlineData(5f, 305, false)]
        public void Duration_IsTheCallersWhenPositive_ElseTheEntrys(float duration, int frames, bool shown)
        {
            BuildToast();

            // A duration of -1 is not positive, so the entry's own two seconds apply.
            _root.MsgMaster.ShowToastFromId("speak", "exit_to_continue", duration);
            Frames(frames);

            Assert.Equal(shown, Shown);
        }

        [Fact]
        public void ToastHides_EvenWithTheGamePaused()
        {
            BuildToast();
            // With time stopped the toast still hides after 125 frames, so its timer does not run
            // on scaled time.
            Time.timeScale = 0f;

            _root.MsgMaster.ShowToastFromId("speak", "exit_to_continue");
            Frames(125);

            Assert.False(Shown);
        }

        [Fact]
        public void Resolve_KeepsTheFirstOfRepeatedGroupsAndKeys_AndFallsBackToTheCallersText()
        {
            _root = Boot();
            var data = ScriptableObject.CreateInstance<MsgData>();
            data.groups.Add(new MsgGroup { groupId = "g", entries = new List<MsgEntry> { new MsgEntry { key = "k", text = "first" }, new MsgEntry { key = "k", text = "second" }, new MsgEntry { key = "", text = "nameless" } } });
            data.groups.Add(new MsgGroup { groupId = "g", entries = new List<MsgEntry> { new MsgEntry { key = "other", text = "late group" } } });
            data.groups.Add(null);
            _root.MsgMaster.Initialize(data, _root.UITheme);

            // The first entry for k wins; the later group g is ignored, so other is missing and
            // the caller's fallback comes back; an empty key gives the marker even though an entry
            // has that key; the null group is skipped.
            Assert.Equal("first", _root.MsgMaster.Resolve("g", "k"));
            Assert.Equal("fallback", _root.MsgMaster.Resolve("g", "other", "fallback"));
            Assert.Equal("[MISSING: g/]", _root.MsgMaster.Resolve("g", ""));
        }
    }
}
