// Stand-in for uLink (MuchDifferent networking): BitStream, the byte stream that RPC arguments travel in.
using System;
using System.Buffers.Binary;
using System.IO;
using System.Text;
using UnityEngine;

namespace uLink
{
    // Values are byte-aligned, little-endian, read back in the order written. Strings, byte arrays and
    // arrays carry an Int32 length (-1 for null). A BitStream written into another is appended as it
    // is; a BitStream read from one takes all that is left.
    public class BitStream
    {
        /// <summary>
        /// Keeps one growable byte array with a write end (_length) and a separate read position,
        /// so a stream can be filled and then read from its start. Grow appends by doubling the
        /// array, or by more when one write needs it. Take hands out the next bytes and throws
        /// EndOfStreamException on a negative count or a read past the end. Write&lt;T&gt; and
        /// Read&lt;T&gt; go through WriteObject and ReadObject, which map enums to their underlying
        /// type and arrays to a count followed by their elements, each written or read by the same
        /// rules.
        /// </summary>
        private byte[] _buffer;
        private int _length;
        private int _readPos;

        public BitStream(bool isTypeSafe)
        {
            _buffer = new byte[32];
        }

        public BitStream(byte[] data, bool isTypeSafe)
        {
            _buffer = data ?? new byte[0];
            _length = _buffer.Length;
        }

        // The bytes written so far.
        public byte[] _data => Written.ToArray();

        internal ReadOnlySpan<byte> Written => new ReadOnlySpan<byte>(_buffer, 0, _length);

        private Span<byte> Grow(int count)
        {
            if (_length + count > _buffer.Length)
            {
                Array.Resize(ref _buffer, Math.Max(_buffer.Length * 2, _length + count));
            }
            var span = new Span<byte>(_buffer, _length, count);
            _length += count;
            return span;
        }

        private ReadOnlySpan<byte> Take(int count)
        {
            if (count < 0 || _readPos + count > _length)
            {
                throw new EndOfStreamException("BitStream: read past the end (" + count + " bytes at " + _readPos + " of " + _length + ")");
            }
            var span = new ReadOnlySpan<byte>(_buffer, _readPos, count);
            _readPos += count;
            return span;
        }

        public void WriteBoolean(bool value) => Grow(1)[0] = value ? (byte)1 : (byte)0;

        public bool ReadBoolean() => Take(1)[0] != 0;

        public void WriteByte(byte value) => Grow(1)[0] = value;

        public byte ReadByte() => Take(1)[0];

        public void WriteInt16(short value) => BinaryPrimitives.WriteInt16LittleEndian(Grow(2), value);

        public short ReadInt16() => BinaryPrimitives.ReadInt16LittleEndian(Take(2));

        public void WriteUInt16(ushort value) => BinaryPrimitives.WriteUInt16LittleEndian(Grow(2), value);

        public ushort ReadUInt16() => BinaryPrimitives.ReadUInt16LittleEndian(Take(2));

        public void WriteInt32(int value) => BinaryPrimitives.WriteInt32LittleEndian(Grow(4), value);

        public int ReadInt32() => BinaryPrimitives.ReadInt32LittleEndian(Take(4));

        public void WriteUInt64(ulong value) => BinaryPrimitives.WriteUInt64LittleEndian(Grow(8), value);

        public ulong ReadUInt64() => BinaryPrimitives.ReadUInt64LittleEndian(Take(8));

        public void WriteSingle(float value) => BinaryPrimitives.WriteSingleLittleEndian(Grow(4), value);

        public float ReadSingle() => BinaryPrimitives.ReadSingleLittleEndian(Take(4));

        public void WriteString(string value)
        {
            WriteBytes(value == null ? null : Encoding.UTF8.GetBytes(value));
        }

        public string ReadString()
        {
            byte[] bytes = ReadBytes();
            return bytes == null ? null : Encoding.UTF8.GetString(bytes);
        }

        public void WriteBytes(byte[] value)
        {
            WriteInt32(value == null ? -1 : value.Length);
            value?.CopyTo(Grow(value.Length));
        }

        public byte[] ReadBytes()
        {
            int count = ReadInt32();
            return count < 0 ? null : Take(count).ToArray();
        }

        public void WriteVector3(Vector3 value)
        {
            WriteSingle(value.x);
            WriteSingle(value.y);
            WriteSingle(value.z);
        }

        public Vector3 ReadVector3() => new Vector3(ReadSingle(), ReadSingle(), ReadSingle());

        public void WriteQuaternion(Quaternion value)
        {
            WriteSingle(value.x);
            WriteSingle(value.y);
            WriteSingle(value.z);
            WriteSingle(value.w);
        }

        public Quaternion ReadQuaternion() => new Quaternion(ReadSingle(), ReadSingle(), ReadSingle(), ReadSingle());

        public void WriteNetworkViewID(NetworkViewID value)
        {
            WriteInt32(value.id);
            WriteInt32(value.owner.id);
        }

        public NetworkViewID ReadNetworkViewID() => new NetworkViewID(ReadInt32(), new NetworkPlayer(ReadInt32()));

        public void Write<T>(T value) => WriteObject(value, value == null ? typeof(T) : value.GetType());

        public T Read<T>() => (T)ReadObject(typeof(T));

        internal void WriteObject(object value, Type type)
        {
            if (value == null)
            {
                WriteInt32(-1);
                return;
            }
            if (type.IsEnum)
            {
                type = Enum.GetUnderlyingType(type);
                value = Convert.ChangeType(value, type);
            }
            switch (value)
            {
                case bool v: WriteBoolean(v); break;
                case byte v: WriteByte(v); break;
                case sbyte v: WriteByte((byte)v); break;
                case short v: WriteInt16(v); break;
                case ushort v: WriteUInt16(v); break;
                case int v: WriteInt32(v); break;
                case uint v: WriteInt32((int)v); break;
                case long v: WriteUInt64((ulong)v); break;
                case ulong v: WriteUInt64(v); break;
                case float v: WriteSingle(v); break;
                case double v: BinaryPrimitives.WriteDoubleLittleEndian(Grow(8), v); break;
                case string v: WriteString(v); break;
                case byte[] v: WriteBytes(v); break;
                case Vector3 v: WriteVector3(v); break;
                case Quaternion v: WriteQuaternion(v); break;
                case NetworkViewID v: WriteNetworkViewID(v); break;
                case NetworkPlayer v: WriteInt32(v.id); break;
                case BitStream v: v.Written.CopyTo(Grow(v._length)); break;
                case Array v:
                    WriteInt32(v.Length);
                    foreach (object item in v)
                    {
                        WriteObject(item, type.GetElementType());
                    }
                    break;
                default: throw new NotSupportedException("BitStream cannot write " + type);
            }
        }

        internal object ReadObject(Type type)
        {
            if (type.IsEnum)
            {
                return Enum.ToObject(type, ReadObject(Enum.GetUnderlyingType(type)));
            }
            if (type == typeof(bool)) return ReadBoolean();
            if (type == typeof(byte)) return ReadByte();
            if (type == typeof(sbyte)) return (sbyte)ReadByte();
            if (type == typeof(short)) return ReadInt16();
            if (type == typeof(ushort)) return ReadUInt16();
            if (type == typeof(int)) return ReadInt32();
            if (type == typeof(uint)) return (uint)ReadInt32();
            if (type == typeof(long)) return (long)ReadUInt64();
            if (type == typeof(ulong)) return ReadUInt64();
            if (type == typeof(float)) return ReadSingle();
            if (type == typeof(double)) return BinaryPrimitives.ReadDoubleLittleEndian(Take(8));
            if (type == typeof(string)) return ReadString();
            if (type == typeof(byte[])) return ReadBytes();
            if (type == typeof(Vector3)) return ReadVector3();
            if (type == typeof(Quaternion)) return ReadQuaternion();
            if (type == typeof(NetworkViewID)) return ReadNetworkViewID();
            if (type == typeof(NetworkPlayer)) return new NetworkPlayer(ReadInt32());
            if (type == typeof(BitStream)) return new BitStream(Take(_length - _readPos).ToArray(), false);
            if (type.IsArray)
            {
                int count = ReadInt32();
                if (count < 0)
                {
                    return null;
                }
                Array array = Array.CreateInstance(type.GetElementType(), count);
                for (int i = 0; i < count; i++)
                {
                    array.SetValue(ReadObject(type.GetElementType()), i);
                }
                return array;
            }
            throw new NotSupportedException("BitStream cannot read " + type);
        }
    }
}
