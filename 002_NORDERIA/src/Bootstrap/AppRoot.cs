/*
 * Builds the game's single persistent service hub. One AppRoot object survives scene loads and
 * adds every gameplay service to itself as a component. It then loads the config assets from
 * Resources and wires services and configs together through their Initialize methods. Other code
 * reaches the services through the static Instance. Creation runs fully before initialization, so
 * every Initialize call receives components that already exist.
 */
using UnityEngine;
using NORDERIA.Cameras;
using NORDERIA.Characters;
using NORDERIA.Config;
using NORDERIA.Friends;
using NORDERIA.GameState;
using NORDERIA.Gameplay;
using NORDERIA.Menu;
using NORDERIA.Messages;
using NORDERIA.Save;
using NORDERIA.Speak;
using NORDERIA.UI;
using NORDERIA.UI.Cursor;
using NORDERIA.UI.Inventory;

namespace NORDERIA.Bootstrap
{
    public sealed class AppRoot : MonoBehaviour
    {
        /// <summary>
        /// Set in Awake by the first AppRoot and cleared in OnDestroy; it is null before bootstrap
        /// and after the hub is destroyed.
        /// </summary>
        public static AppRoot Instance { get; private set; }

        public static bool Exists => Instance != null;

        public GameStateService GameState { get; private set; }
        public GameClock GameClock { get; private set; }
        public ChavalState ChavalState { get; private set; }
        public CursorManager CursorManager { get; private set; }
        public GameplayContextController GameplayContext { get; private set; }
        public SpeakVariablesProvider SpeakVariablesProvider { get; private set; }
        public SpeakService SpeakService { get; private set; }
        public InventoryService InventoryService { get; private set; }
        public MenuFlowController MenuFlow { get; private set; }
        public SaveService Save { get; private set; }
        public FriendsService Friends { get; private set; }
        public MessagesData Messages { get; private set; }
        public MsgData MsgData { get; private set; }
        public MsgMaster MsgMaster { get; private set; }
        public UITheme UITheme { get; private set; }
        public GameConfig Config { get; private set; }
        public CursorConfig CursorConfig { get; private set; }
        public SceneTransitionContext SceneTransition { get; private set; }

        /// <summary>
        /// A second AppRoot, such as one placed in a scene, destroys its whole GameObject and
        /// stops, so the first instance and its services stay the only ones.
        /// </summary>
        private void Awake()
        {
            if (Instance != null && Instance != this)
            {
                Destroy(gameObject);
                return;
            }

            Instance = this;
            DontDestroyOnLoad(gameObject);

            SceneTransition = new SceneTransitionContext();

            // Phase 1: crear servicios sin depender de Resources
            CreateServices();

            // Phase 2: cargar Resources e inicializar todos los servicios
            InitializeServices();
        }

        /// <summary>
        /// Each AddComponent lands on this persistent GameObject, so the services share its
        /// lifetime and survive scene loads with it. Unity runs a component's Awake as it is added,
        /// which is before any Initialize call in InitializeServices.
        /// </summary>
        private void CreateServices()
        {
            GameState = gameObject.AddComponent<GameStateService>();
            GameClock = gameObject.AddComponent<GameClock>();
            ChavalState = gameObject.AddComponent<ChavalState>();
            CursorManager = gameObject.AddComponent<CursorManager>();
            GameplayContext = gameObject.AddComponent<GameplayContextController>();
            MsgMaster = gameObject.AddComponent<MsgMaster>();
            SpeakVariablesProvider = gameObject.AddComponent<SpeakVariablesProvider>();
            SpeakService = gameObject.AddComponent<SpeakService>();
            InventoryService = gameObject.AddComponent<InventoryService>();
            MenuFlow = gameObject.AddComponent<MenuFlowController>();
            Save = gameObject.AddComponent<SaveService>();
            Friends = gameObject.AddComponent<FriendsService>();
            // Added without a stored reference and not initialized here; no property of the hub
            // exposes it.
            gameObject.AddComponent<SaveHotkeysHandler>();
        }

        private void InitializeServices()
        {
            // A missing asset only logs a warning: the property stays null, and that null is still
            // passed to the Initialize calls below.
            Messages = Resources.Load<MessagesData>("Config/MessagesData");
            if (Messages == null)
                Debug.LogWarning("[AppRoot] MessagesData no encontrado en Resources/Config/.");

            MsgData = Resources.Load<MsgData>("Config/MsgData");
            if (MsgData == null)
                Debug.LogWarning("[AppRoot] MsgData no encontrado en Resources/Config/.");

            UITheme = Resources.Load<UITheme>("Config/UITheme");
            if (UITheme == null)
                Debug.LogWarning("[AppRoot] UITheme no encontrado en Resources/Config/.");

            Config = Resources.Load<GameConfig>("Config/GameConfig");
            if (Config == null)
                Debug.LogWarning("[AppRoot] GameConfig no encontrado en Resources/Config/.");

            CursorConfig = Resources.Load<CursorConfig>("Config/CursorConfig");
            if (CursorConfig == null)
                Debug.LogWarning("[AppRoot] CursorConfig no encontrado en Resources/Config/.");

            // Friends necesita Messages, así que se inicializa aquí
            var repository = new JsonFileSaveRepository(Application.persistentDataPath);
            // Save is initialized before Friends because Friends.Initialize takes the Save
            // service; the repository writes under Application.persistentDataPath.
            Save.Initialize(repository);
            Friends.Initialize(Save, Messages);

            // GameState, GameClock, GameplayContext and MenuFlow get no Initialize call here; the
            // first three are instead passed into other services' Initialize calls.
            ChavalState.Initialize(GameState);
            CursorManager.Initialize(GameState, CursorConfig);
            MsgMaster.Initialize(MsgData, UITheme);
            SpeakVariablesProvider.Initialize(GameState, GameClock);
            SpeakService.Initialize(GameplayContext, CursorManager, SpeakVariablesProvider);
            InventoryService.Initialize(GameState);
        }

        private void OnDestroy()
        {
            // Only the registered instance clears the static slot, so destroying a rejected
            // duplicate leaves the live hub in place.
            if (Instance == this)
            {
                Instance = null;
            }
        }
    }
}
