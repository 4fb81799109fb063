/*
 * Abstract serializable base that gives dialog blocks a string id, hidden in the Inspector and
 * still loaded from data saved under the old field name.
 */
using System;
using UnityEngine;

namespace SOLVERIO.EasyNodeDialogSystem
{
    [Serializable]
    public abstract class DialogBlockData
    {
        // BlockId.
        [UnityEngine.Serialization.FormerlySerializedAs("BlockId")]
        [SerializeField, HideInInspector]
        private string _blockId;

        public string BlockId { get => _blockId; set => _blockId = value; }
    }
}
