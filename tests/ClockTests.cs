/*
 * Drives the GameClock owned by AppRoot through countdowns of set lengths, using frames of fixed
 * duration. After each run it checks the TimeState, the remaining time and the running flag. A
 * HudClockIcon wired with two sprites should follow that state: the ok sprite while Normal,
 * swapping on each half-second frame during Warning, and held on the timeout sprite once Expired.
 * StartClock records each OnTimeStateChanged value in _changes, so tests can check which states
 * were raised and how often. Other cases cover pausing, a zero time scale, custom thresholds, a
 * zero duration, and a state restored through Save.
 */
using System.Collections.Generic;
using NORDERIA.Bootstrap;
using NORDERIA.GameState;
using NORDERIA.UI.HUD;
using UnityEngine;
using UnityEngine.UI;
using Xunit;

namespace Norderia.Tests
{
    public class ClockTests : Scene
    {
        private readonly Sprite _ok = new Sprite { name = "Watch_ok" };
        private readonly Sprite _timeout = new Sprite { name = "Watch_timeout" };
        /// <summary>
        /// Collects each reported state in order; the expiry test expects exactly Normal then
        /// Expired.
        /// </summary>
        private readonly List<TimeState> _changes = new List<TimeState>();

        private GameClock StartClock(float seconds)
        {
            Boot();
            GameClock clock = AppRoot.Instance.GameClock;
            // Subscribing before StartCountdown means the first Normal report is captured too.
            clock.OnTimeStateChanged += _changes.Add;
            clock.StartCountdown(seconds);
            return clock;
        }

        [Fact]
        public void CountdownTurnsWarningThenExpiredAndTheHudIconShowsIt()
        {
            Boot();
            GameClock clock = AppRoot.Instance.GameClock;
            var icon = Wire<HudClockIcon>(Ui("ClockIcon"), ("spriteOk", _ok), ("spriteTimeout", _timeout));
            Image image = icon.GetComponent<Image>();
            clock.StartCountdown(11f);

            // One 0.5 s frame takes 11 to 10.5, still Normal, and the game state's timeRemaining
            // holds the same figure.
            Frames(1, 0.5f);
            Assert.Equal(TimeState.Normal, clock.CurrentTimeState);
            Assert.Equal(10.5f, AppRoot.Instance.GameState.Current.timeRemaining);

            Frames(1, 0.5f);
            // At 10 s left the state turns Warning, so this clock's threshold is at 10 or above
            // but below 10.5.
            Assert.Equal(TimeState.Warning, clock.CurrentTimeState);
            // The blink begins on the ok sprite and swaps on every following half-second frame.
            Assert.Same(_ok, image.sprite);
            Frames(1, 0.5f);
            Assert.Same(_timeout, image.sprite);
            Frames(1, 0.5f);
            Assert.Same(_ok, image.sprite);

            // Twenty more half-second frames cover the 9 s left (11 − 4 × 0.5). Once Expired, the
            // clock stops, reads 0 rather than going negative, and the icon stays on timeout with
            // no further swaps.
            Frames(20, 0.5f);
            Assert.Equal(TimeState.Expired, clock.CurrentTimeState);
            Assert.Equal(0f, clock.TimeRemaining);
            Assert.False(clock.IsRunning);
            Assert.Same(_timeout, image.sprite);
            Frames(3, 0.5f);
            Assert.Same(_timeout, image.sprite);
        }

        [Fact]
        public void IconShownLaterTakesTheCurrentStateAndBackToNormalStopsTheBlink()
        {
            GameClock clock = StartClock(5f);
            // One 1 s frame leaves 4 s, already Warning, before the icon exists; the icon must
            // take up the blink from the current state without waiting for a change event.
            Frames(1, 1f);
            var icon = Wire<HudClockIcon>(Ui("ClockIcon"), ("spriteOk", _ok), ("spriteTimeout", _timeout));
            Image image = icon.GetComponent<Image>();
            Frames(1, 0.5f);
            Assert.Same(_timeout, image.sprite);

            // Restarting at 60 s returns the clock to Normal, and four frames later the icon must
            // rest on ok instead of still alternating.
            clock.StartCountdown(60f);
            Frames(4, 0.5f);
            Assert.Same(_ok, image.sprite);
        }

        [Fact]
        public void IconHiddenAndShownAgainDuringWarningKeepsBlinking()
        {
            GameClock clock = StartClock(10f);
            Frames(1, 1f);
            var icon = Wire<HudClockIcon>(Ui("ClockIcon"), ("spriteOk", _ok), ("spriteTimeout", _timeout));
            Image image = icon.GetComponent<Image>();
            Assert.Equal(TimeState.Warning, clock.CurrentTimeState);

            // Switching the icon off and on during Warning must not stop the blink: the next
            // frames still go timeout, then ok.
            icon.gameObject.SetActive(false);
            icon.gameObject.SetActive(true);
            Frames(1, 0.5f);
            Assert.Same(_timeout, image.sprite);
            Frames(1, 0.5f);
            Assert.Same(_ok, image.sprite);
        }

        [Fact]
        public void ExpiredStaysUntilANewCountdown()
        {
            GameClock clock = StartClock(1f);
            Frames(2, 1f);
            Assert.Equal(new[] { TimeState.Normal, TimeState.Expired }, _changes);

            // Resuming after expiry is expected to change nothing: the state stays Expired and no
            // further change is reported.
            clock.ResumeCountdown();
            Frames(2, 1f);
            Assert.Equal(TimeState.Expired, clock.CurrentTimeState);
            Assert.Equal(2, _changes.Count);

            clock.StartCountdown(30f);
            Frames(1, 1f);
            Assert.Equal(TimeState.Normal, clock.CurrentTimeState);
            // A fresh 30 s countdown starts Normal again, and one 1 s frame leaves 29.
            Assert.Equal(29f, clock.TimeRemaining);
        }

        [Fact]
        public void PauseAndFrozenTimeHoldTheCountdown()
        {
            GameClock clock = StartClock(30f);
            // Pausing holds 30 s across five 1 s frames. Resuming with Time.timeScale at 0 holds
            // it too, so the countdown follows scaled time. Back at scale 1, five frames bring it
            // to 25.
            clock.PauseCountdown();
            Frames(5, 1f);
            Assert.Equal(30f, clock.TimeRemaining);

            clock.ResumeCountdown();
            Time.timeScale = 0f;
            Frames(5, 1f);
            Assert.Equal(30f, clock.TimeRemaining);

            Time.timeScale = 1f;
            Frames(5, 1f);
            Assert.Equal(25f, clock.TimeRemaining);
        }

        /// <summary>
        /// In row one, a negative threshold never triggers Warning, so 3 s left is still Normal. In
        /// row two, a threshold of 4 is met with exactly 4 s left, so the check is inclusive.
        /// </summary>
        [Theory]
        [InlineData(-5f, 3f, TimeState.Normal)]
        [InlineData(4f, 4f, TimeState.Warning)]
        public void WarningStartsAtTheThresholdInclusive(float threshold, float left, TimeState expected)
        {
            GameClock clock = StartClock(10f);
            clock.SetWarningThreshold(threshold);
            Frames(1, 10f - left);
            Assert.Equal(expected, clock.CurrentTimeState);

            // At 0 it is always Expired, never Warning first with a threshold of 0.
            Frames(1, left);
            Assert.Equal(TimeState.Expired, clock.CurrentTimeState);
            // Warning appears among the recorded changes only in the row that reached it, so with
            // the negative threshold the clock goes straight from Normal to Expired.
            Assert.Equal(expected == TimeState.Warning, _changes.Contains(TimeState.Warning));
        }

        [Fact]
        public void ZeroDurationExpiresOnTheNextFrame()
        {
            // A zero-length countdown starts Normal and expires only when the next frame runs.
            GameClock clock = StartClock(0f);
            Assert.Equal(TimeState.Normal, clock.CurrentTimeState);
            Frames(1);
            Assert.Equal(TimeState.Expired, clock.CurrentTimeState);
        }

        [Fact]
        public void ClockCountsDownARestoredState()
        {
            GameClock clock = StartClock(60f);
            // Restoring saved data mid-run replaces the live 60 s countdown with 5 s in Warning.
            // The clock keeps counting from the restored value, so one second later 4 s remain.
            AppRoot.Instance.Save.RestoreGameStateData(new NORDERIA.Save.GameStateData { timeRemaining = 5f, timeState = TimeState.Warning });
            Frames(1, 1f);
            Assert.Equal(4f, clock.TimeRemaining);
            Assert.Equal(TimeState.Warning, clock.CurrentTimeState);

            // ResetClock zeroes the time, returns the state to Normal and stops the clock; expiry,
            // by contrast, leaves the state Expired.
            clock.ResetClock();
            Assert.Equal(0f, clock.TimeRemaining);
            Assert.Equal(TimeState.Normal, clock.CurrentTimeState);
            Assert.False(clock.IsRunning);
        }
    }
}
