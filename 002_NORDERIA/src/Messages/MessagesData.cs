/*
 * A ScriptableObject holding the Spanish UI strings for the main menu, friends popup, Others
 * screen, save/load cassettes, confirmation popups and HUD. Each string is an Inspector-editable
 * field with a default value, grouped under a header per screen. Some texts contain a {0}
 * composite-format placeholder for a name such as a cassette. Others begin with a newline so they
 * can be appended to another message as an extra line.
 */
using UnityEngine;

namespace NORDERIA.Messages
{
    [CreateAssetMenu(fileName = "MessagesData", menuName = "NORDERIA/Messages Data")]
    public sealed class MessagesData : ScriptableObject
    {
        [Header("MainMenu — Botones")]
        public string mainMenuButtonStart   = "Iniciar";
        public string mainMenuButtonFriends = "Amigos de Chaval";
        public string mainMenuButtonOthers  = "Otros";
        public string mainMenuButtonExit    = "Salir";

        [Header("MainMenu — Estado de amigos")]
        public string mainMenuFriendsNone    = "Necesito, al menos, un amigo en esta vida...";
        /// <summary>
        /// These defaults match friendsNoneFeedback and friendsPresentFeedback, but the fields are
        /// separate, so editing one set does not change the other.
        /// </summary>
        public string mainMenuFriendsPresent = "Gracias a los amigos, que se cuentan con 1 mano";

        [Header("FriendsPopup — Título y botones")]
        public string friendsPopupTitle      = "¿Qué amigos me ayudarán?";
        public string friendsPopupButtonEdit  = "Editar";
        public string friendsPopupButtonApply = "Aplicar";

        [Header("FriendsPopup — Validación de nombre")]
        public string friendEmptyName              = "Todos tenemos un nombre, por ejemplo, El Cartones";
        /// <summary>
        /// The limit of 15 exists only in this text; nothing in this asset enforces it, so the
        /// wording must be kept in step with the real rule by hand.
        /// </summary>
        public string friendTooLongName             = "El nombre no puede pasar de 15 caracteres.";
        public string friendForbiddenChars          = "El nombre contiene caracteres no permitidos.";
        public string friendDuplicateName           = "Ya existe un amigo con ese nombre.";
        /// <summary>
        /// As with the name length, the count of 4 is plain text and must be edited by hand if the
        /// limit changes.
        /// </summary>
        public string friendMaxReached              = "Máximo 4 amigos.";
        public string friendNotFound                = "Amigo no encontrado.";
        public string friendServiceUnavailable      = "FriendsService no disponible.";

        [Header("FriendsPopup — Feedback")]
        public string friendsNoneFeedback    = "Necesito, al menos, un amigo en esta vida...";
        public string friendsPresentFeedback = "Gracias a los amigos, que se cuentan con 1 mano";

        [Header("Others — Título y amigo activo")]
        public string othersTitle             = "Otros";
        public string othersActiveFriendLabel = "Amigo activo:";

        [Header("Others — Pestañas")]
        public string othersTabOptions     = "Opciones";
        public string othersTabSaveLoad    = "Guardar/Cargar";
        public string othersTabAchievements = "Logros";
        public string othersTabCredits     = "Créditos";

        [Header("Others — Botones inferiores")]
        public string othersButtonVolver     = "Volver";
        public string othersButtonMenuStart  = "Menú Start";

        [Header("SaveLoad — Título y cassettes")]
        public string saveLoadTitle   = "Selecciona Cassette:";
        /// <summary>
        /// These are three fixed display names, one per cassette slot, editable separately from the
        /// messages that mention them.
        /// </summary>
        public string cassetteName1   = "Cassette 1";
        public string cassetteName2   = "Cassette 2";
        public string cassetteName3   = "Cassette 3";

        [Header("SaveLoad — Estados de cassette")]
        public string cassetteStateActive  = "Grabando...";
        public string cassetteStateRecorded= "Usado";
        public string cassetteStateEmpty   = "Virgen";

        [Header("SaveLoad — Botones de acción")]
        public string saveLoadButtonSave   = "Guardar";
        public string saveLoadButtonLoad   = "Cargar";
        public string saveLoadButtonDelete = "Borrar";

        [Header("SaveLoad — Feedback")]
        public string saveLoadNoSelection = "Selecciona un cassette primero.";
        public string cassetteEmptyFeedback = "Esta cinta está virgen.";

        [Header("SaveLoad — Cambio de cassette activo (REC)")]
        public string confirmChangeRecordingTitle   = "Cambiar cassette de grabado";
        public string confirmChangeRecordingMessage  = "¿Cambiar cassette de grabado?";
        /// <summary>
        /// {0} is the placeholder for the current cassette's name inside the toggle label; the same
        /// pattern applies to toastRecordingIn.
        /// </summary>
        public string confirmChangeRecordingSaveToggleLabel = "Guardar progreso en cassette actual ({0})";
        public string toastRecordingIn              = "Grabando en {0}";

        [Header("SaveLoad — Grabar")]
        public string confirmSaveToCassetteTitle    = "Grabar progreso";
        public string confirmSaveToCassetteMessage  = "¿Grabar en {0}?";
        /// <summary>
        /// This variant marks the target as the active cassette, while confirmSaveToCassetteMessage
        /// uses the same {0} for any other slot.
        /// </summary>
        public string confirmSaveToActiveMessage    = "¿Grabar en {0} (activo)?";
        /// <summary>
        /// Because it starts with a newline, this suffix can be appended to a save confirmation so
        /// the overwrite warning appears on its own line.
        /// </summary>
        public string confirmSaveOverwriteSuffix    = "\n(Se sobrescribirá)";

        [Header("SaveLoad — Cargar")]
        public string confirmLoadFromCassetteTitle  = "Cargar progreso";
        public string confirmLoadFromCassetteMessage = "¿Cargar progreso de {0}?";
        public string confirmLoadLastTitle          = "Cargar último progreso";
        public string confirmLoadLastMessage         = "¿Cargar último progreso grabado?";
        /// <summary>
        /// Like the overwrite suffix, this starts with a newline so it can be appended under either
        /// load confirmation message.
        /// </summary>
        public string confirmLoadWarning             = "\nPerderás tu progreso actual";

        [Header("SaveLoad — Borrar")]
        public string confirmDeleteTitle            = "Borrar cassette";
        /// <summary>
        /// {0} takes the name of the cassette being erased.
        /// </summary>
        public string confirmDeleteMessage           = "Vas a borrar la {0} y empezar un nuevo progreso";

        [Header("Popups — Confirmación genérica")]
        public string popupDefaultTitle = "Confirmación";
        /// <summary>
        /// The generic title, message and Yes/No labels serve as fallbacks for confirmations that
        /// supply no text of their own.
        /// </summary>
        public string popupDefaultMessage = "¿Estás seguro?";
        public string popupDefaultYesLabel = "Sí";
        public string popupDefaultNoLabel = "No";

        [Header("Popups — Exit")]
        public string exitTitle = "Salir del juego";
        public string exitMessage = "¿Seguro que quieres cerrar el juego?";

        [Header("Popups — Return to MainMenu")]
        public string returnToMainMenuTitle = "Volver al Menú Start";
        public string returnToMainMenuMessage = "¿Volver al Menú Start?";
        /// <summary>
        /// This label belongs to a toggle in the return-to-menu popup, following the same pattern
        /// as the cassette-change save toggle.
        /// </summary>
        public string returnToMainMenuSaveToggleLabel = "Guardar progreso al volver al Menú Start";

        [Header("Popups — Borrar amigo")]
        public string deleteFriendTitle = "¿Seguro?";
        public string deleteFriendMessage = "Las amistades son eternas... pero se cuentan con los dedos de 1 mano.";

        [Header("HUD — Botones")]
        public string hudButtonPause     = "Pausa";
        public string hudButtonBloc      = "Bloc";
        public string hudButtonInventory = "Inventario";

        [Header("HUD — Toasts")]
        public string saveSuccessMessage   = "Partida guardada";
        public string saveFailMessage      = "No se pudo guardar";
        /// <summary>
        /// This is a distinct save-failure text for a damaged slot, separate from the plain failure
        /// message above.
        /// </summary>
        public string saveCorruptedMessage = "No se pudo guardar (slot dañado)";
        public string saveLoadSaved       = "Progreso guardado";
        public string saveLoadLoaded      = "Cassette cargado";
        public string saveLoadDeleted     = "Cassette borrado";
    }
}
