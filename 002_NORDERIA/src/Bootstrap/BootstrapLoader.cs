/*
 * Creates the AppRoot hub automatically before the first scene loads, unless one already exists,
 * so whichever scene starts the game already has the services.
 */
using UnityEngine;

namespace NORDERIA.Bootstrap
{
    public static class BootstrapLoader
    {
        [RuntimeInitializeOnLoadMethod(RuntimeInitializeLoadType.BeforeSceneLoad)]
        private static void Initialize()
        {
            if (AppRoot.Exists)
            {
                return;
            }

            GameObject root = new GameObject("AppRoot");
            root.AddComponent<AppRoot>();

            Object.DontDestroyOnLoad(root);
        }
    }
}
