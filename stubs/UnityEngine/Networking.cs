// Stand-in for Unity's networking (UNet) on a single-player host: the server is always active and
// every object has authority. NetworkWriter/NetworkReader really write and read bytes.
using System;
using System.Collections.Generic;
using System.IO;

namespace UnityEngine.Networking
{
    /// <summary>
    /// Imitates UNet attributes, dirty-bit tracking and a byte writer and reader for round-trip
    /// tests.
    /// </summary>
    [AttributeUsage(AttributeTargets.Field)] public class SyncVarAttribute : Attribute { }
    [AttributeUsage(AttributeTargets.Method)] public class ServerAttribute : Attribute { }

    public class NetworkIdentity : MonoBehaviour { public bool localPlayerAuthority; }

    public static class NetworkServer
    {
        /// <summary>
        /// Always true here, unlike UNet, where active is true only while a server runs; Spawn
        /// below does nothing.
        /// </summary>
        public static bool active => true;
        public static void Spawn(GameObject obj) { }
    }

    public class NetworkBehaviour : MonoBehaviour
    {
        public uint syncVarDirtyBits { get; private set; }
        protected void SetSyncVar<T>(T value, ref T fieldValue, uint dirtyBit)
        {
            if (!EqualityComparer<T>.Default.Equals(value, fieldValue)) syncVarDirtyBits |= dirtyBit;
            fieldValue = value;
        }
        public void ClearAllDirtyBits() => syncVarDirtyBits = 0;
        public virtual bool OnSerialize(NetworkWriter writer, bool initialState) => false;
        public virtual void OnDeserialize(NetworkReader reader, bool initialState) { }
    }

    /// <summary>Packed integers are written seven bits a byte, low bits first.</summary>
    public class NetworkWriter
    {
        readonly MemoryStream stream = new MemoryStream();
        public void WritePackedUInt32(uint value)
        {
            for (; value >= 0x80; value >>= 7) stream.WriteByte((byte)(value | 0x80));
            stream.WriteByte((byte)value);
        }
        public void Write(bool value) => stream.WriteByte(value ? (byte)1 : (byte)0);
        public byte[] ToArray() => stream.ToArray();
    }

    public class NetworkReader
    {
        readonly byte[] buffer;
        int position;
        public NetworkReader(byte[] buffer) { this.buffer = buffer; }
        byte Next() => position < buffer.Length ? buffer[position++] : throw new EndOfStreamException();
        public uint ReadPackedUInt32()
        {
            uint value = 0;
            for (int shift = 0; ; shift += 7)
            {
                byte b = Next();
                value |= (uint)(b & 0x7F) << shift;
                if (b < 0x80) return value;
            }
        }
        public bool ReadBoolean() => Next() != 0;
    }
}
