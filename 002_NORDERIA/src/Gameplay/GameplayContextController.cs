/*
 * Holds the current gameplay context (World, Bloc, Pause or Dialogue) and changes it only along
 * allowed transitions, raising OnContextChanged with the previous and new values after each
 * change. TrySetContext returns false silently for a same-context request and with a warning for
 * an illegal transition. ForceWorld bypasses the transition table, so any context can return to
 * World.
 */
using System;
using UnityEngine;

namespace NORDERIA.Gameplay
{
    public sealed class GameplayContextController : MonoBehaviour
    {
        public GameplayContext Current { get; private set; } = GameplayContext.World;

        public event Action<GameplayContext, GameplayContext> OnContextChanged;

        public bool IsWorld => Current == GameplayContext.World;
        public bool IsBloc => Current == GameplayContext.Bloc;
        public bool IsPause => Current == GameplayContext.Pause;
        public bool IsDialogue => Current == GameplayContext.Dialogue;

        public bool TrySetContext(GameplayContext context)
        {
            // A no-op request neither logs nor fires the event.
            if (context == Current)
                return false;

            if (!IsValidTransition(Current, context))
            {
                Debug.LogWarning($"[GameplayContext] Transición no válida: {Current} → {context}.");
                return false;
            }

            var previous = Current;
            Current = context;
            // Current is already updated when listeners run, so they can read the new context from
            // it.
            OnContextChanged?.Invoke(previous, context);
            return true;
        }

        public void ForceWorld()
        {
            if (Current == GameplayContext.World) return;

            var previous = Current;
            Current = GameplayContext.World;
            OnContextChanged?.Invoke(previous, GameplayContext.World);
        }

        /// <summary>
        /// Example: Pause may only go back to World, so Pause to Bloc is refused, while World to
        /// Pause is allowed. Any value outside the four handled cases is refused.
        /// </summary>
        private static bool IsValidTransition(GameplayContext from, GameplayContext to)
        {
            switch (from)
            {
                case GameplayContext.World:
                    return to == GameplayContext.Bloc
                        || to == GameplayContext.Pause
                        || to == GameplayContext.Dialogue;
                case GameplayContext.Bloc:
                    return to == GameplayContext.World || to == GameplayContext.Dialogue;
                case GameplayContext.Pause:
                    return to == GameplayContext.World;
                case GameplayContext.Dialogue:
                    return to == GameplayContext.World || to == GameplayContext.Bloc;
                default:
                    return false;
            }
        }
    }
}
