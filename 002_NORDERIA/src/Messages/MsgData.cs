/*
 * Defines the data asset that MsgMaster indexes: a list of named groups, each holding message
 * entries looked up by group id and key. Empty or repeated ids are allowed here and are only
 * filtered when MsgMaster builds its index.
 */
using System;
using System.Collections.Generic;
using UnityEngine;

namespace NORDERIA.Messages
{
    [Serializable]
    public sealed class MsgGroup
    {
        [Tooltip("ID del grupo. Ejemplo: 'hud', 'hotspot', 'dialogue'.")]
        public string groupId;

        [Tooltip("Entradas del grupo.")]
        public List<MsgEntry> entries = new List<MsgEntry>();
    }

    [CreateAssetMenu(fileName = "MsgData", menuName = "NORDERIA/Config/Msg Data")]
    public sealed class MsgData : ScriptableObject
    {
        [Header("Grupos de mensajes")]
        [Tooltip("Lista de grupos. Cada grupo tiene un id y una lista de entradas.")]
        public List<MsgGroup> groups = new List<MsgGroup>();
    }
}
