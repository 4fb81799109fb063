/*
 * Keeps the cursor state for menus and gameplay and pushes it to the OS cursor through
 * UnityEngine.Cursor.SetCursor. That state is the main context, the gameplay sub-context, hover,
 * the selected tool cursor, an optional override and a drag-and-drop item mode. The public setters
 * update fields and then call ApplyCursorVisual, which picks one image in this order: Pause,
 * override, item mode, OutGame, then the selected in-game cursor. Initialize must succeed with a
 * non-null GameStateService and CursorConfig before anything is drawn; until then the setters
 * still change state. Returning to World from another gameplay context sets a one-frame
 * suppression flag, and Update applies the pending visual on the next frame.
 */
using System;
using UnityEngine;
using NORDERIA.GameState;
using NORDERIA.Gameplay;

namespace NORDERIA.UI.Cursor
{
    public sealed class CursorManager : MonoBehaviour
    {
        [Header("Debug")]
        [SerializeField] private bool debugLogs = false;

        private GameStateService _gameState;
        private CursorConfig    _config;
        /// <summary>
        /// True only after Initialize received both a service and a config; ApplyCursorVisual and
        /// the setters check it, so a failed Initialize leaves the OS cursor untouched.
        /// </summary>
        private bool            _isValid;

        private CursorContext  _currentContext = CursorContext.OutGame;
        private CursorHoverState _hoverState   = CursorHoverState.None;

        private GameplayContext _gameplayContext = GameplayContext.World;
        private CursorType?     _overrideCursor;      // null = sin override
        /// <summary>
        /// Chooses textureOn for the override entry; reset to true whenever the override is
        /// cleared.
        /// </summary>
        private bool            _overrideUseGlow = true;

        private CursorType      _selectedCursor = CursorType.Action;
        /// <summary>
        /// Makes the first successful Initialize run a full ResetToWorld; later calls keep the
        /// current state and only redraw it.
        /// </summary>
        private bool            _initializedOnce;
        /// <summary>
        /// Set when the gameplay context returns to World. While it is true, ApplyCursorVisual and
        /// the setters skip drawing, and Update clears it and draws on the next frame.
        /// </summary>
        private bool            _suppressVisualUntilNextFrame;

        // Modo item (drag&drop)
        private bool            _isItemMode;
        private Sprite          _itemIconSprite;
        private Texture2D _itemCursorTexture;
        private Texture2D _itemCursorTextureOn;
        private Vector2         _itemCursorHotspot;
        private CursorMode _itemCursorMode;
        private bool            _itemHoverAvailable;
        private CursorType      _cursorBeforeItemMode = CursorType.Action;

        public CursorContext CurrentContext => _currentContext;
        public CursorHoverState CurrentHoverState => _hoverState;
        public bool IsValid => _isValid;
        public GameplayContext CurrentGameplayContext => _gameplayContext;
        public bool IsPaused => _gameplayContext == GameplayContext.Pause;
        public bool IsItemMode => _isItemMode;

        /// <summary>
        /// Reports the override when one is set, otherwise the tool cursor; unlike
        /// CurrentVisualCursor it ignores Pause and item mode.
        /// </summary>
        public CursorType SelectedCursor => _overrideCursor ?? _selectedCursor;

        /// <summary>
        /// Follows the same order as ApplyCursorVisual for Pause, override and item mode, but has
        /// no OutGame case, so in OutGame with no pause, override or item mode it returns
        /// _selectedCursor.
        /// </summary>
        public CursorType CurrentVisualCursor =>
            IsPaused           ? CursorType.Pause :
            _overrideCursor.HasValue ? _overrideCursor.Value :
            _isItemMode        ? CursorType.Item :
                               _selectedCursor;

        public event Action<CursorType> OnCursorChanged;

        /// <summary>
        /// A null service clears _isValid before _gameState is stored, while a null config stores
        /// the service first; in both cases any earlier config stays in _config, but the false
        /// _isValid stops all drawing.
        /// </summary>
        public void Initialize(GameStateService gameState, CursorConfig config)
        {
            if (gameState == null)
            {
                Debug.LogError("[CursorManager] Initialize recibió GameStateService null.");
                _isValid = false;
                return;
            }

            _gameState = gameState;

            if (config == null)
            {
                Debug.LogError("[CursorManager] CursorConfig null. Cursor del sistema intacto.");
                _isValid = false;
                return;
            }

            _config  = config;
            _isValid = true;

            if (!_initializedOnce)
            {
                _initializedOnce = true;
                ResetToWorld();
            }
            else
            {
                ApplyCursorVisual();
            }
        }

        /// <summary>
        /// Runs the deferred draw one frame after SetGameplayContext(World) set the flag, using
        /// whatever state the setters stored in the meantime.
        /// </summary>
        private void Update()
        {
            if (_suppressVisualUntilNextFrame)
            {
                _suppressVisualUntilNextFrame = false;
                if (debugLogs)
                    Debug.Log($"[DEBUG CM] Flag levantado. Aplicando visual. override={_overrideCursor}, hover={_hoverState}, context={_gameplayContext}, itemMode={_isItemMode}.");
                ApplyCursorVisual();
            }
        }

        // ── API GameStateService (contexto principal: OutGame / InGame) ────
        public void SetContext(CursorContext context)
        {
            // A real change also resets hover to None; this method does not raise OnCursorChanged.
            if (_currentContext == context)
                return;

            _currentContext = context;
            _hoverState     = CursorHoverState.None;

            if (_isValid)
                ApplyCursorVisual();
        }

        // ── API GameplayContextController (sub-contexto) ─────────────────────

        public void SetGameplayContext(GameplayContext context)
        {
            if (_gameplayContext == context)
                return;

            GameplayContext oldContext = _gameplayContext;
            _gameplayContext = context;

            // Al entrar en Pause: limpiar hover.
            if (context == GameplayContext.Pause)
            {
                _hoverState = CursorHoverState.None;
            }

            // Any sub-context change discards the override, so an override has to be set again
            // once the new context is in place.
            if (_overrideCursor.HasValue)
            {
                _overrideCursor = null;
                _overrideUseGlow = true;
                if (debugLogs) Debug.Log("[DEBUG CM] Override limpiado al cambiar de contexto.");
            }

            // Al volver a World desde otro contexto: delay de 1 frame antes de aplicar el visual.
            if (context == GameplayContext.World && oldContext != GameplayContext.World)
            {
                // For example, going from Pause to World clears the override, draws nothing now,
                // and the World cursor appears when Update runs next frame; entering Pause or Bloc
                // draws at once.
                _suppressVisualUntilNextFrame = true;
                if (debugLogs) Debug.Log($"[DEBUG CM] Flag activado. SetGameplayContext(World) desde {oldContext}.");
                return;
            }

            if (_isValid)
                ApplyCursorVisual();
        }

        /// <summary>
        /// Unpausing acts only when the sub-context is Pause, so SetPauseMode(false) while in Bloc
        /// leaves Bloc in place.
        /// </summary>
        public void SetPauseMode(bool isPaused)
        {
            if (isPaused)
                SetGameplayContext(GameplayContext.Pause);
            else if (_gameplayContext == GameplayContext.Pause)
                SetGameplayContext(GameplayContext.World);
        }

        public void SetOverrideCursor(CursorType? cursor, bool useGlow = true)
        {
            // Compares nullable values, so setting null twice, or the same type with the same
            // glow, is a no-op and raises no event.
            if (_overrideCursor == cursor && _overrideUseGlow == useGlow)
                return;

            _overrideCursor   = cursor;
            _overrideUseGlow  = useGlow;

            // Con flag de delay activo, no aplicar. Update lo aplicará en el próximo frame.
            if (_suppressVisualUntilNextFrame)
            {
                if (debugLogs) Debug.Log($"[DEBUG CM] SetOverrideCursor({cursor}) con flag activo. No aplica visual aún.");
                return;
            }

            if (_isValid)
                ApplyCursorVisual();

            // Reached only when the visual was not deferred; SelectedCursor yields the override if
            // there is one.
            OnCursorChanged?.Invoke(SelectedCursor);
        }

        // ── Modo Item (drag&drop) ────────────────────────────────────────────

        public void EnterItemMode(Sprite icon, Texture2D cursorTexture, Texture2D cursorTextureOn, Vector2 hotspot, CursorMode mode)
        {
            // A second entry is ignored, so another drag cannot replace the textures until
            // ExitItemMode runs.
            if (_isItemMode)
                return;

            _cursorBeforeItemMode = _selectedCursor;
            _isItemMode           = true;
            _itemIconSprite       = icon;
            _itemCursorTexture    = cursorTexture;
            _itemCursorTextureOn  = cursorTextureOn;
            _itemCursorHotspot    = hotspot;
            _itemCursorMode       = mode;
            // Hover starts off, so the base item texture shows first.
            _itemHoverAvailable   = false;

            // Limpiar override si estaba activo.
            _overrideCursor  = null;
            // Cleared because ApplyCursorVisual ranks the override above item mode, and a leftover
            // override would hide the item cursor.
            _overrideUseGlow = true;

            if (debugLogs)
                Debug.Log($"[DEBUG CM] EnterItemMode. previous={_cursorBeforeItemMode}, icon={(icon != null ? icon.name : "null")}, cursorTexture={(cursorTexture != null ? cursorTexture.name : "null")}, cursorTextureOn={(cursorTextureOn != null ? cursorTextureOn.name : "null")}, hotspot={hotspot}, mode={mode}.");

            // Under the deferral flag the textures are stored and Update draws them next frame,
            // but OnCursorChanged(Item) is not raised.
            if (_suppressVisualUntilNextFrame)
                return;

            if (_isValid)
                ApplyCursorVisual();

            OnCursorChanged?.Invoke(CursorType.Item);
        }

        public void ExitItemMode()
        {
            if (!_isItemMode)
                return;

            _isItemMode        = false;
            _itemIconSprite    = null;
            _itemCursorTexture   = null;
            _itemCursorTextureOn = null;
            _itemHoverAvailable  = false;

            if (debugLogs)
                Debug.Log($"[DEBUG CM] ExitItemMode. Restaurando cursor={_cursorBeforeItemMode}.");

            if (_suppressVisualUntilNextFrame)
                return;

            if (_isValid)
                ApplyCursorVisual();

            // Announces the tool cursor kept from before the drag, since item mode does not change
            // _selectedCursor.
            OnCursorChanged?.Invoke(_selectedCursor);
        }

        /// <summary>Hover sobre elemento válido durante item mode. Activa Item_On.</summary>
        public void SetItemHoverAvailable(bool available)
        {
            // Ignored outside item mode, so hover calls from drop targets have no effect after the
            // drag ends.
            if (!_isItemMode)
                return;

            if (_itemHoverAvailable == available)
                return;

            _itemHoverAvailable = available;

            if (debugLogs)
                Debug.Log($"[DEBUG CM] SetItemHoverAvailable({available}).");

            if (_suppressVisualUntilNextFrame)
                return;

            if (_isValid)
                ApplyCursorVisual();
        }

        public void CycleCursor(int direction)
        {
            if (direction == 0)
                return;

            // Cycling works only in game, unpaused, outside item mode and with no override; each
            // blocked case returns without raising OnCursorChanged.
            if (_currentContext != CursorContext.InGame)
                return;

            if (IsPaused)
                return;

            if (_isItemMode)
            {
                if (debugLogs)
                    Debug.Log($"[DEBUG CM] CycleCursor({direction}) ignorado: Item mode activo.");
                return;
            }

            if (_overrideCursor.HasValue)
            {
                if (debugLogs)
                    Debug.Log($"[DEBUG CM] CycleCursor({direction}) ignorado: override activo ({_overrideCursor}).");
                return;
            }

            // A positive direction moves Action to Perceive to Talk to Action, and a negative one
            // goes the other way. Only the sign matters, so CycleCursor(5) equals CycleCursor(1).
            // Any other current value resets to Action.
            _selectedCursor = _selectedCursor switch
            {
                CursorType.Action => direction > 0 ? CursorType.Perceive : CursorType.Talk,
                CursorType.Perceive => direction > 0 ? CursorType.Talk : CursorType.Action,
                CursorType.Talk => direction > 0 ? CursorType.Action : CursorType.Perceive,
                _ => CursorType.Action
            };

            // Hover is reset, so the new cursor is drawn without glow until the next
            // SetHoverState.
            _hoverState = CursorHoverState.None;

            if (_isValid)
                ApplyCursorVisual();

            OnCursorChanged?.Invoke(_selectedCursor);
        }

        public void CycleCursor()
        {
            CycleCursor(1);
        }

        /// <summary>Actualiza el estado de hover (feedback visual).</summary>
        public void SetHoverState(CursorHoverState state)
        {
            // Only Available turns on glow; any other state draws the plain texture. In item mode
            // this value is not used, because SetItemHoverAvailable drives the item glow.
            if (_hoverState == state)
                return;

            if (debugLogs)
                Debug.Log($"[DEBUG CM] SetHoverState({state}). Antes: hover={_hoverState}, context={_gameplayContext}, paused={IsPaused}, itemMode={_isItemMode}.");

            _hoverState = state;

            // Con flag de delay activo, no aplicar. Update lo aplicará en el próximo frame.
            if (_suppressVisualUntilNextFrame)
            {
                if (debugLogs) Debug.Log($"[DEBUG CM] SetHoverState({state}) con flag activo. No aplica visual aún.");
                return;
            }

            if (_isValid)
                ApplyCursorVisual();
        }

        /// <summary>
        /// Clears all transient state, including the deferral flag, so the World cursor is drawn at
        /// once, then raises OnCursorChanged(Action); _currentContext is left unchanged.
        /// </summary>
        public void ResetToWorld()
        {
            _overrideCursor        = null;
            _overrideUseGlow       = true;
            _hoverState            = CursorHoverState.None;
            _gameplayContext       = GameplayContext.World;
            _selectedCursor        = CursorType.Action;
            _suppressVisualUntilNextFrame = false;
            _isItemMode            = false;
            _itemIconSprite        = null;
            _itemCursorTexture     = null;
            _itemCursorTextureOn   = null;
            _itemHoverAvailable    = false;
            _cursorBeforeItemMode  = CursorType.Action;

            if (_isValid)
                ApplyCursorVisual();

            OnCursorChanged?.Invoke(_selectedCursor);
        }

        /// <summary>Reset al entrar en bloc: limpia estado y aplica cursor actual al SO (para que actualice en el mismo frame).</summary>
        public void ResetInBloc()
        {
            _overrideCursor        = null;
            _overrideUseGlow       = true;
            _hoverState            = CursorHoverState.None;
            _gameplayContext       = GameplayContext.Bloc;
            _selectedCursor        = CursorType.Action;
            _isItemMode            = false;
            _itemIconSprite        = null;
            _itemCursorTexture     = null;
            _itemCursorTextureOn   = null;
            _itemHoverAvailable    = false;
            _cursorBeforeItemMode  = CursorType.Action;

            if (_isValid)
                ApplyCursorVisual();

            OnCursorChanged?.Invoke(_selectedCursor);
        }

        /// <summary>
        /// Keeps override, item mode and context, so the drawn cursor changes only when none of
        /// them ranks above the tool cursor.
        /// </summary>
        public void ResetSelectedCursor()
        {
            _selectedCursor = CursorType.Action;
            _hoverState     = CursorHoverState.None;

            if (_isValid)
                ApplyCursorVisual();

            OnCursorChanged?.Invoke(_selectedCursor);
        }

        // ── Aplicación visual (única fuente de verdad) ───────────────────────

        private void ApplyCursorVisual()
        {
            // Returns without drawing until Initialize has succeeded.
            if (!_isValid || _config == null)
                return;

            // No aplicar visual si el flag de delay está activo (evita cursor intermedio al exitar Pause).
            if (_suppressVisualUntilNextFrame)
                return;

            // 0) Pausa: cursor Pause fijo, con glow si hay hovering.
            if (IsPaused)
            {
                bool useGlowPause = _hoverState == CursorHoverState.Available;
                if (debugLogs) Debug.Log($"[DEBUG CM] ApplyCursorVisual: Pause. hover={_hoverState}, useGlowPause={useGlowPause}.");
                ApplyEntry(_config.pauseCursor, useGlowPause);
                return;
            }

            // 1) Override explícito: toma precedencia total.
            if (_overrideCursor.HasValue)
            {
                // Maps only the three tool types; any other override value, such as Item, draws
                // the Action entry.
                var overrideEntry = _overrideCursor.Value switch
                {
                    CursorType.Action   => _config.inGameAction,
                    CursorType.Perceive => _config.inGamePerceive,
                    CursorType.Talk     => _config.inGameTalk,
                    _                 => _config.inGameAction
                };
                ApplyEntry(overrideEntry, _overrideUseGlow);
                return;
            }

            // 2) Modo Item tiene precedencia sobre el contexto y Action/Perceive/Talk.
            if (_isItemMode)
            {
                ApplyItemCursor();
                return;
            }

            // 3) OutGame / Menú: outGameCursor (Out_Interactive si hover).
            if (_currentContext == CursorContext.OutGame)
            {
                bool useGlowOut = _hoverState == CursorHoverState.Available;
                ApplyEntry(_config.outGameCursor, useGlowOut);
                return;
            }

            // 4) InGame: cursor seleccionado (Action / Perceive / Talk), con glow si hay hover.
            var entry = _selectedCursor switch
            {
                CursorType.Perceive => _config.inGamePerceive,
                CursorType.Talk     => _config.inGameTalk,
                _                 => _config.inGameAction
            };

            // For example, Talk with hover Available draws inGameTalk.textureOn, or its textureOff
            // if textureOn is unassigned.
            bool useGlow = _hoverState == CursorHoverState.Available;
            ApplyEntry(entry, useGlow);
        }

        /// <summary>
        /// Tries four sources in order: the glow texture (only while item hover is available), the
        /// base texture, the icon sprite's texture, then a config entry. Each texture must pass
        /// IsValidCursorTexture, otherwise the next source is tried.
        /// </summary>
        private void ApplyItemCursor()
        {
            // Hotspot: usar el del CursorManager o defaults de CursorConfig.
            Vector2 hotspot = _itemCursorHotspot;
            CursorMode mode = _itemCursorMode;

            // A zero hotspot and CursorMode.Auto count as unset and take the config's itemCursor
            // values, so an exact (0,0) hotspot cannot be requested while itemCursor exists.
            if (hotspot == Vector2.zero && _config.itemCursor != null)
                hotspot = _config.itemCursor.hotspot;
            if (mode == CursorMode.Auto && _config.itemCursor != null)
                mode = _config.itemCursor.cursorMode;

            // 1) Item_On si hover sobre elemento válido y la textura está disponible.
            if (_itemHoverAvailable && IsValidCursorTexture(_itemCursorTextureOn))
            {
                UnityEngine.Cursor.SetCursor(_itemCursorTextureOn, hotspot, mode);
                if (debugLogs)
                    Debug.Log("[DEBUG CM] ApplyItemCursor: cursorTextureOn (glow).");
                return;
            }

            // 2) Item base si la textura está disponible.
            if (IsValidCursorTexture(_itemCursorTexture))
            {
                UnityEngine.Cursor.SetCursor(_itemCursorTexture, hotspot, mode);
                if (debugLogs)
                    Debug.Log("[DEBUG CM] ApplyItemCursor: cursorTexture.");
                return;
            }

            // 3) Textura del Icon del ITEMDATA.
            if (_itemIconSprite != null && IsValidCursorTexture(_itemIconSprite.texture))
            {
                // Sprite.texture is the whole texture the sprite lives on, so an icon packed in an
                // atlas shows the full sheet.
                UnityEngine.Cursor.SetCursor(_itemIconSprite.texture, hotspot, mode);
                if (debugLogs)
                    Debug.Log("[DEBUG CM] ApplyItemCursor: sprite del Icon.");
                return;
            }

            // 4) Fallback: textura Item del CursorConfig.
            var entry = _config.itemCursor ?? _config.inGameAction;
            // Without an itemCursor entry the Action entry is drawn, always without glow.
            ApplyEntry(entry, false);

            if (debugLogs)
                Debug.Log("[DEBUG CM] ApplyItemCursor: fallback CursorConfig.");
        }

        /// <summary>Comprueba que la textura sea válida para usar como cursor.</summary>
        private static bool IsValidCursorTexture(Texture2D tex)
        {
            // A texture qualifies only if it is non-null, CPU-readable, RGBA32 and has at most one
            // mip level; a compressed or non-readable import fails, and the caller moves to its
            // next source.
            if (tex == null) return false;
            if (!tex.isReadable) return false;
            if (tex.format != TextureFormat.RGBA32) return false;
            if (tex.mipmapCount > 1) return false;
            return true;
        }

        private void ApplyEntry(CursorEntry entry, bool useGlow = false)
        {
            if (entry == null)
                return;

            // Glow falls back to textureOff when textureOn is missing.
            Texture2D tex = useGlow && entry.textureOn != null
                ? entry.textureOn
                : entry.textureOff;

            // A missing textureOff leaves the current OS cursor as it was.
            if (tex == null)
                return;

            UnityEngine.Cursor.SetCursor(tex, entry.hotspot, entry.cursorMode);
        }
    }
}
