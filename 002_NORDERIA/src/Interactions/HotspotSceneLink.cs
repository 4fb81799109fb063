using UnityEngine;
using UnityEngine.SceneManagement;
using NORDERIA.Bootstrap;

namespace NORDERIA.Interactions
{
    /// <summary>
    /// Hotspot clásico de tipo "ir a escena". Carga la escena destino al interaccionar.
    /// El spawn de origen se pasa a SceneTransitionService.SetNextSpawn antes de la
    /// carga por <see cref="SceneManager.LoadScene(string, LoadSceneMode)"/>.
    /// </summary>
    public sealed class HotspotSceneLink : MonoBehaviour
    {
        [Tooltip("Nombre de la escena destino (ej: 'HomeHall').")]
        [SerializeField] private string targetSceneName = "";

        [Tooltip("Si está vacío, se usa el nombre de la escena actual como origen. Rellénalo solo si quieres distinguir dos hotspots de la misma escena.")]
        [SerializeField] private string originOverride = "";

        /// <summary>
        /// Does nothing without a target scene or AppRoot, so a scene is never loaded without a
        /// recorded spawn.
        /// </summary>
        public void Execute()
        {
            if (string.IsNullOrEmpty(targetSceneName))
            {
                return;
            }

            if (!AppRoot.Exists)
            {
                return;
            }

            string origin = string.IsNullOrEmpty(originOverride)
                ? SceneManager.GetActiveScene().name
                : originOverride;

            // The origin must be recorded before LoadScene, because Single mode unloads the
            // current scene the origin name was read from.
            AppRoot.Instance.SceneTransition.SetNextSpawn(origin);
            SceneManager.LoadScene(targetSceneName, LoadSceneMode.Single);
        }
    }
}
