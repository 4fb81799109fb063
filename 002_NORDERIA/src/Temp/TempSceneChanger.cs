using UnityEngine;
using UnityEngine.SceneManagement;
using UnityEngine.UI;

namespace NORDERIA.Temp
{
    /// <summary>
    /// Carga la escena indicada por el Inspector al pulsar el botón.
    /// NO usa AppRoot ni MenuFlow: es un cambio de escena directo.
    /// </summary>
    [RequireComponent(typeof(Button))]
    public sealed class TempSceneChanger : MonoBehaviour
    {
        [SerializeField] private string targetScene = "";

        private void Awake()
        {
            GetComponent<Button>().onClick.AddListener(OnClick);
        }

        private void OnDestroy()
        {
            GetComponent<Button>().onClick.RemoveListener(OnClick);
        }

        private void OnClick()
        {
            // An empty target makes the click a no-op instead of a load error.
            if (string.IsNullOrEmpty(targetScene))
            {
                return;
            }

            // Single mode unloads every loaded scene, this one included.
            SceneManager.LoadScene(targetScene, LoadSceneMode.Single);
        }
    }
}
