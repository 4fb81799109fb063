/*
 * Resolves message texts by group id and key, and requests toasts through an event. Initialize
 * must run first: it builds a two-level index from MsgData, skipping items with no id or key and
 * keeping the first of any duplicates. ShowToast applies a priority gate while a toast is marked
 * as showing, then raises OnToastRequested for a listener to display it. That listener must call
 * NotifyToastClosed, or lower-priority toasts stay blocked. There is no queue, so rejected toasts
 * are dropped.
 */
using System;
using System.Collections.Generic;
using UnityEngine;
using NORDERIA.UI;

namespace NORDERIA.Messages
{
    public sealed class MsgMaster : MonoBehaviour
    {
        public event Action<string, float, UITheme> OnToastRequested;

        private MsgData _data;
        private UITheme _theme;
        /// <summary>
        /// Maps group id to a map of key to entry. It is null before Initialize, which makes every
        /// lookup fail.
        /// </summary>
        private Dictionary<string, Dictionary<string, MsgEntry>> _index;

        // ─── Queue/Priority ───
        private MessagePriority _currentPriority;
        private bool _isShowing;

        public void Initialize(MsgData data, UITheme theme)
        {
            _data = data;
            _theme = theme;

            // The index is rebuilt on each call, so a second Initialize discards the earlier index
            // even when the new data is null.
            _index = new Dictionary<string, Dictionary<string, MsgEntry>>();

            if (_data == null)
            {
                Debug.LogWarning("[MsgMaster] MsgData null. No se cargan mensajes.");
                return;
            }

            foreach (var group in _data.groups)
            {
                if (group == null || string.IsNullOrEmpty(group.groupId))
                {
                    Debug.LogWarning("[MsgMaster] Grupo sin id. Ignorado.");
                    continue;
                }

                if (_index.ContainsKey(group.groupId))
                {
                    Debug.LogWarning($"[MsgMaster] Grupo duplicado: {group.groupId}. Se mantiene el primero.");
                    continue;
                }

                var groupMap = new Dictionary<string, MsgEntry>();

                foreach (var entry in group.entries)
                {
                    if (entry == null || string.IsNullOrEmpty(entry.key))
                    {
                        Debug.LogWarning($"[MsgMaster] Entrada sin key en grupo {group.groupId}. Ignorada.");
                        continue;
                    }

                    if (groupMap.ContainsKey(entry.key))
                    {
                        Debug.LogWarning($"[MsgMaster] Key duplicada: {group.groupId}/{entry.key}. Se mantiene la primera.");
                        continue;
                    }

                    groupMap[entry.key] = entry;
                }

                _index[group.groupId] = groupMap;
            }
        }

        public string Resolve(string groupId, string key, string localText = null)
        {
            if (TryResolve(groupId, key, out var entry))
                return entry.text;

            // A null localText yields a visible placeholder such as [MISSING: hud/pause] instead
            // of an empty string.
            return localText ?? "[MISSING: " + groupId + "/" + key + "]";
        }

        public bool TryResolve(string groupId, string key, out MsgEntry entry)
        {
            entry = null;

            if (_index == null) return false;
            if (string.IsNullOrEmpty(groupId) || string.IsNullOrEmpty(key)) return false;

            if (!_index.TryGetValue(groupId, out var groupMap))
                return false;

            if (!groupMap.TryGetValue(key, out entry))
                return false;

            return true;
        }

        public void ShowToast(string text, float duration = -1f, MessagePriority priority = MessagePriority.Normal)
        {
            if (string.IsNullOrEmpty(text))
                return;

            // Low nunca interrumpe mensajes en curso (Normal o High)
            if (_isShowing && priority < _currentPriority)
                return;

            _currentPriority = priority;
            _isShowing = true;
            // A duration of -1 is passed on unchanged; how to treat it is left to the listener.
            OnToastRequested?.Invoke(text, duration, _theme);
        }

        public void ShowToastFromId(string groupId, string key, float duration = -1f,
                                     MessagePriority priority = MessagePriority.Normal)
        {
            if (TryResolve(groupId, key, out var entry))
            {
                // A non-positive duration falls back to the entry's default; with the field
                // default, -1 becomes 2 seconds.
                float finalDuration = duration > 0f ? duration : entry.defaultDuration;
                // The entry's own priority is used here, so the priority argument only matters for
                // the missing-key toast below.
                ShowToast(entry.text, finalDuration, entry.priority);
                return;
            }

            Debug.LogWarning($"[MsgMaster] ShowToastFromId: no se encontró {groupId}/{key}.");
            ShowToast("[MISSING: " + groupId + "/" + key + "]", duration, priority);
        }

        /// <summary>
        /// Libera el estado de cola para que se acepten nuevos mensajes.
        /// </summary>
        public void NotifyToastClosed()
        {
            _isShowing = false;
            // With _isShowing cleared the gate is already open; resetting to Low also means the
            // next toast of any priority sets a fresh level.
            _currentPriority = MessagePriority.Low;
        }
    }
}
