/*
 * Keeps a per-master kill count that is replicated from server to clients. The count is raised by
 * Hook's death handler when a body this master's character marked dies, and read by the stat hook
 * to scale bonuses. Serialization uses the same dirty-bit layout as BarBehaviour.
 */
using RoR2;
using UnityEngine;
using UnityEngine.Networking;

namespace Liberator
{
    class KillTracker : NetworkBehaviour
    {
        /// <summary>
        /// Dirty bit 1 is this field, and it is changed through NetworkkillCount so that the change
        /// is sent.
        /// </summary>
        [SyncVar]
        public int killCount = 0;

        public int NetworkkillCount
        {
            get
            {
                return killCount;
            }
            set
            {
                SetSyncVar(value, ref killCount, 1u);
            }
        }

        /// <summary>
        /// A full sync writes only the count. A delta writes the dirty mask, then the count if bit
        /// 1 is set, and returns whether the count changed.
        /// </summary>
        public override bool OnSerialize(NetworkWriter writer, bool forceAll)
        {
            if (forceAll)
            {
                writer.WritePackedUInt32((uint)killCount);
                return true;
            }
            bool wroteDirtyBits = false;
            if ((syncVarDirtyBits & 1u) != 0u)
            {
                writer.WritePackedUInt32(syncVarDirtyBits);
                wroteDirtyBits = true;
                writer.WritePackedUInt32((uint)killCount);
            }
            if (!wroteDirtyBits)
            {
                writer.WritePackedUInt32(syncVarDirtyBits);
            }
            return wroteDirtyBits;
        }

        /// <summary>
        /// Mirrors OnSerialize, reading the count in the initial state or when dirty bit 1 is
        /// present.
        /// </summary>
        public override void OnDeserialize(NetworkReader reader, bool initialState)
        {
            if (initialState)
            {
                killCount = (int)reader.ReadPackedUInt32();
                return;
            }
            int dirtyBits = (int)reader.ReadPackedUInt32();
            if ((dirtyBits & 1) != 0)
            {
                killCount = (int)reader.ReadPackedUInt32();
            }
        }
    }
}
