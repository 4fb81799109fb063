/*
 * A serializable container for the per-game data that GameStateService holds and GameClock edits
 * in place; the field initializers give a new game day 1, balanced moods and empty collections.
 */
using System;
using System.Collections.Generic;

namespace NORDERIA.GameState
{
    [Serializable]
    public sealed class GameState
    {
        public float timeRemaining;
        public TimeState timeState;
        public string currentMapId;
        public int progress;
        public int day = 1;
        public ChavalMood chavalMood = ChavalMood.Balance;
        public ChavalMood baseMood = ChavalMood.Balance;
        public List<string> inventory = new List<string>();
        public SerializableDictionary<string, bool> flags = new SerializableDictionary<string, bool>();
        public List<string> notes = new List<string>();
    }
}
