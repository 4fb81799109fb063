/*
 * Serializable snapshot of a running game's state, filled from and written back to the live
 * GameState by SaveService and stored as the gameState part of each save slot.
 */
using System;
using System.Collections.Generic;
using NORDERIA.GameState;

namespace NORDERIA.Save
{
    [Serializable]
    public sealed class GameStateData
    {
        public int day = 1;
        public TimeState timeState;
        public float timeRemaining = 0f;
        public string currentMapId;
        public List<string> inventory = new();
        public SerializableDictionary<string, bool> flags = new();
        public List<string> notes = new();
        public int progress = 0;
        public ChavalMood chavalMood = ChavalMood.Balance;
        public ChavalMood baseMood = ChavalMood.Balance;
    }
}
