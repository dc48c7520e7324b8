// Stand-in for UNET's messages: NetworkWriter and NetworkReader write and read real bytes, as UNET packs them.
using System;
using System.IO;
using System.Text;

namespace UnityEngine.Networking
{
    public class NetworkWriter
    {
        readonly MemoryStream stream = new MemoryStream();
        readonly BinaryWriter w;
        public NetworkWriter() { w = new BinaryWriter(stream, Encoding.UTF8, true); }
        public byte[] ToArray() => stream.ToArray();

        public void Write(bool value) => w.Write(value);
        public void Write(float value) => w.Write(value);
        public void Write(int value) => w.Write(value);
        public void Write(ushort value) => w.Write(value);
        /// <summary>
        /// The length is cast to ushort without a check, so a string over 65535 bytes writes a
        /// wrapped length, while UNET's writer throws for strings past its 32 KB limit.
        /// </summary>
        public void Write(string value)
        {
            if (value == null) { w.Write((ushort)0); return; }
            var bytes = Encoding.UTF8.GetBytes(value);
            w.Write((ushort)bytes.Length);
            w.Write(bytes);
        }
        /// <summary>
        /// The same unchecked cast applies: a buffer over 65535 bytes gets a wrapped length, where
        /// UNET logs an error and writes nothing.
        /// </summary>
        public void WriteBytesFull(byte[] buffer)
        {
            if (buffer == null) { w.Write((ushort)0); return; }
            w.Write((ushort)buffer.Length);
            w.Write(buffer);
        }

        // UNET's packed form: one byte below 241, then 2, 3, 4 or 5 bytes.
        public void WritePackedUInt32(uint value)
        {
            if (value <= 240) w.Write((byte)value);
            else if (value <= 2287) { w.Write((byte)((value - 240) / 256 + 241)); w.Write((byte)((value - 240) % 256)); }
            else if (value <= 67823) { w.Write((byte)249); w.Write((byte)((value - 2288) / 256)); w.Write((byte)((value - 2288) % 256)); }
            else if (value <= 16777215) { w.Write((byte)250); w.Write((byte)value); w.Write((byte)(value >> 8)); w.Write((byte)(value >> 16)); }
            else { w.Write((byte)251); w.Write(value); }
        }
    }

    public class NetworkReader
    {
        readonly BinaryReader r;
        public NetworkReader(byte[] buffer) { r = new BinaryReader(new MemoryStream(buffer), Encoding.UTF8); }

        public bool ReadBoolean() => r.ReadBoolean();
        public float ReadSingle() => r.ReadSingle();
        public int ReadInt32() => r.ReadInt32();
        public ushort ReadUInt16() => r.ReadUInt16();
        public string ReadString() => Encoding.UTF8.GetString(r.ReadBytes(r.ReadUInt16()));
        public byte[] ReadBytesAndSize() => r.ReadBytes(r.ReadUInt16());

        public uint ReadPackedUInt32()
        {
            byte a0 = r.ReadByte();
            if (a0 < 241) return a0;
            if (a0 <= 248) return 240 + 256 * (uint)(a0 - 241) + r.ReadByte();
            if (a0 == 249) { uint hi = r.ReadByte(); return 2288 + 256 * hi + r.ReadByte(); }
            if (a0 == 250) return r.ReadByte() | ((uint)r.ReadByte() << 8) | ((uint)r.ReadByte() << 16);
            return r.ReadUInt32();
        }
    }

    public abstract class MessageBase
    {
        public virtual void Serialize(NetworkWriter writer) { }
        public virtual void Deserialize(NetworkReader reader) { }
    }

    public class MsgType
    {
        public const short Connect = 32;
        public const short Disconnect = 33;
        public const short Error = 34;
        public const short AddPlayer = 37;
        public const short Scene = 39;
    }

    public delegate void NetworkMessageDelegate(NetworkMessage netMsg);

    public class NetworkMessage
    {
        public NetworkConnection conn;
        public NetworkReader reader;

        public TMsg ReadMessage<TMsg>() where TMsg : MessageBase, new()
        {
            var msg = new TMsg();
            msg.Deserialize(reader);
            return msg;
        }
    }

    [AttributeUsage(AttributeTargets.Field)] public sealed class SyncVarAttribute : Attribute { public string hook; }
    [AttributeUsage(AttributeTargets.Method)] public sealed class CommandAttribute : Attribute { public int channel; }
    [AttributeUsage(AttributeTargets.Method)] public sealed class ClientRpcAttribute : Attribute { public int channel; }
    [AttributeUsage(AttributeTargets.Method)] public sealed class TargetRpcAttribute : Attribute { public int channel; }
}

namespace UnityEngine.Networking.Types
{
    public enum NetworkID : ulong { Invalid = ulong.MaxValue }
    public enum NodeID : ushort { Invalid = 0 }
}

namespace UnityEngine.Networking.NetworkSystem
{
    public class EmptyMessage : MessageBase { }
}
