/*
 * Owns the current GameState. Loading null or resetting installs a fresh default state, and
 * CaptureState returns the live object itself, not a copy.
 */
using UnityEngine;

namespace NORDERIA.GameState
{
    public sealed class GameStateService : MonoBehaviour
    {
        private GameState _current = new GameState();

        public GameState Current => _current;

        public void LoadState(GameState state)
        {
            _current = state ?? new GameState();
        }

        public GameState CaptureState()
        {
            return _current;
        }

        public void ResetToDefaults()
        {
            _current = new GameState();
        }
    }
}
