/*
 * A ScriptableObject asset, created from the NORDERIA menu, that holds the name of the scene to
 * load when a new game starts.
 */
using UnityEngine;

namespace NORDERIA.Config
{
    [CreateAssetMenu(fileName = "GameConfig", menuName = "NORDERIA/Game Config")]
    public sealed class GameConfig : ScriptableObject
    {
        [Header("Escenas")]
        [Tooltip("Escena que se carga al iniciar una partida nueva (primer Iniciar).")]
        public string firstPlayableScene = "Game_Empty";
    }
}
