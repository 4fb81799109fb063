using UnityEngine;
using NORDERIA.GameState;

namespace NORDERIA.Characters
{
    /// <summary>
    /// Estado de Chaval. Lo guarda el GameState compartido, que recibe en Initialize.
    /// </summary>
    public sealed class ChavalState : MonoBehaviour
    {
        private GameStateService _gameState;

        public void Initialize(GameStateService gameState)
        {
            _gameState = gameState;
        }
    }
}
