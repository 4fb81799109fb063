/*
 * Supplies SpeakService with the current day from GameStateService and the time state name from
 * GameClock. It falls back to day 1 and Normal, the same defaults SpeakService uses, when a source
 * was not given to Initialize.
 */
using UnityEngine;
using NORDERIA.Bootstrap;
using NORDERIA.GameState;

namespace NORDERIA.Speak
{
    public sealed class SpeakVariablesProvider : MonoBehaviour, ISpeakVariablesProvider
    {
        private GameStateService _gameState;
        private GameClock _gameClock;

        public void Initialize(GameStateService gameState, GameClock gameClock)
        {
            _gameState = gameState;
            _gameClock = gameClock;
        }

        public int GetDay()
        {
            if (_gameState == null) return 1;
            return _gameState.Current.day;
        }

        public string GetTimeState()
        {
            if (_gameClock == null) return "Normal";
            return _gameClock.CurrentTimeState.ToString();
        }
    }
}
