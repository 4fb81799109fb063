/*
 * On Start, loads the configured main menu scene in place of every loaded scene; a blank or
 * whitespace name logs an error and nothing loads.
 */
using UnityEngine;
using UnityEngine.SceneManagement;

namespace NORDERIA.Bootstrap
{
    public sealed class BootstrapSceneStarter : MonoBehaviour
    {
        [SerializeField] private string mainMenuSceneName = "MainMenu";

        private void Start()
        {
            if (string.IsNullOrWhiteSpace(mainMenuSceneName))
            {
                Debug.LogError("[BootstrapSceneStarter] mainMenuSceneName está vacío.");
                return;
            }

            SceneManager.LoadScene(mainMenuSceneName, LoadSceneMode.Single);
        }
    }
}
