// Stand-in for FishNet's Writer, Reader and GenericWriter/GenericReader registration: plain little-endian binary.
using System;
using System.Buffers.Binary;
using System.Collections.Generic;
using System.Reflection;
using System.Text;
using FishNet.Connection;
using FishNet.Managing;
using FishNet.Object;
using UnityEngine;

namespace FishNet.Serializing
{
    public static class GenericWriter<T>
    {
        public static Action<Writer, T> Write { get; private set; }
        public static void SetWrite(Action<Writer, T> value) => Write = value;
    }

    public static class GenericReader<T>
    {
        public static Func<Reader, T> Read { get; private set; }
        public static void SetRead(Func<Reader, T> value) => Read = value;
    }

    static class Registrations
    {
        static bool done;

        internal static void Ensure()
        {
            if (done) return;
            done = true;
            Add((w, v) => w.WriteBoolean(v), r => r.ReadBoolean());
            Add((w, v) => w.WriteUInt8(v), r => r.ReadUInt8());
            Add((w, v) => w.WriteInt32(v), r => r.ReadInt32());
            Add((w, v) => w.WriteUInt64(v), r => r.ReadUInt64());
            Add((w, v) => w.WriteSingle(v), r => r.ReadSingle());
            Add((w, v) => w.WriteString(v), r => r.ReadStringAllocated());
            Add((w, v) => w.WriteColor(v), r => r.ReadColor());
            Add((w, v) => w.WriteVector3(v), r => r.ReadVector3());
            Add((w, v) => w.WriteVector3Int(v), r => r.ReadVector3Int());
            Add((w, v) => w.WriteNetworkConnection(v), r => r.ReadNetworkConnection());
            Add((w, v) => w.WriteNetworkBehaviour(v), r => r.ReadNetworkBehaviour());
            foreach (var assembly in AppDomain.CurrentDomain.GetAssemblies())
                foreach (var name in new[] { "FishNet.Serializing.Generated.GeneratedWriters___Internal", "FishNet.Serializing.Generated.GeneratedReaders___Internal" })
                    assembly.GetType(name)?.GetMethod("InitializeOnce", BindingFlags.Static | BindingFlags.NonPublic | BindingFlags.Public)?.Invoke(null, null);
        }

        static void Add<T>(Action<Writer, T> write, Func<Reader, T> read)
        {
            GenericWriter<T>.SetWrite(write);
            GenericReader<T>.SetRead(read);
        }
    }

    public class Writer
    {
        byte[] buffer = new byte[64];

        public int Length { get; private set; }

        public ArraySegment<byte> GetArraySegment() => new ArraySegment<byte>(buffer, 0, Length);

        Span<byte> Take(int count)
        {
            if (Length + count > buffer.Length) Array.Resize(ref buffer, Math.Max(buffer.Length * 2, Length + count));
            var span = new Span<byte>(buffer, Length, count);
            Length += count;
            return span;
        }

        public void WriteBoolean(bool value) => Take(1)[0] = value ? (byte)1 : (byte)0;
        public void WriteUInt8(byte value) => Take(1)[0] = value;
        public void WriteInt32(int value) => BinaryPrimitives.WriteInt32LittleEndian(Take(4), value);
        public void WriteUInt64(ulong value) => BinaryPrimitives.WriteUInt64LittleEndian(Take(8), value);
        public void WriteSingle(float value) => BinaryPrimitives.WriteSingleLittleEndian(Take(4), value);

        public void WriteString(string value)
        {
            if (value == null)
            {
                WriteInt32(-1);
                return;
            }
            var bytes = Encoding.UTF8.GetBytes(value);
            WriteInt32(bytes.Length);
            bytes.CopyTo(Take(bytes.Length));
        }

        public void WriteColor(Color value)
        {
            WriteSingle(value.r);
            WriteSingle(value.g);
            WriteSingle(value.b);
            WriteSingle(value.a);
        }

        public void WriteVector3(Vector3 value)
        {
            WriteSingle(value.x);
            WriteSingle(value.y);
            WriteSingle(value.z);
        }

        public void WriteVector3Int(Vector3Int value)
        {
            WriteInt32(value.x);
            WriteInt32(value.y);
            WriteInt32(value.z);
        }

        public void WriteNetworkConnection(NetworkConnection conn) => WriteInt32(conn != null ? conn.ClientId : -1);

        public void WriteNetworkBehaviour(NetworkBehaviour nb)
        {
            bool spawned = nb != null && nb.ObjectId >= 0;
            WriteInt32(spawned ? nb.ObjectId : -1);
            if (spawned) WriteInt32(nb.ComponentIndex);
        }

        public void Write<T>(T value)
        {
            Registrations.Ensure();
            var write = GenericWriter<T>.Write ?? throw new InvalidOperationException($"No writer for {typeof(T)}.");
            write(this, value);
        }

        public void WriteArray<T>(T[] value) => WriteCollection(value, value?.Length ?? 0);
        public void WriteList<T>(List<T> value) => WriteCollection(value, value?.Count ?? 0);
        public void WriteHashSet<T>(HashSet<T> value) => WriteCollection(value, value?.Count ?? 0);

        void WriteCollection<T>(IEnumerable<T> value, int count)
        {
            WriteInt32(value == null ? -1 : count);
            if (value == null) return;
            foreach (var item in value) Write(item);
        }

        public void WriteDictionary<TKey, TValue>(Dictionary<TKey, TValue> value)
        {
            WriteInt32(value == null ? -1 : value.Count);
            if (value == null) return;
            foreach (var pair in value)
            {
                Write(pair.Key);
                Write(pair.Value);
            }
        }
    }

    public class Reader
    {
        readonly ArraySegment<byte> data;
        readonly NetworkManager networkManager;

        public int Position { get; private set; }
        public int Remaining => data.Count - Position;

        public Reader(ArraySegment<byte> data, NetworkManager networkManager)
        {
            this.data = data;
            this.networkManager = networkManager;
        }

        public Reader(byte[] bytes, NetworkManager networkManager) : this(new ArraySegment<byte>(bytes), networkManager) { }

        ReadOnlySpan<byte> Take(int count)
        {
            if (count > Remaining) throw new System.IO.EndOfStreamException();
            var span = new ReadOnlySpan<byte>(data.Array, data.Offset + Position, count);
            Position += count;
            return span;
        }

        public bool ReadBoolean() => Take(1)[0] != 0;
        public byte ReadUInt8() => Take(1)[0];
        public int ReadInt32() => BinaryPrimitives.ReadInt32LittleEndian(Take(4));
        public ulong ReadUInt64() => BinaryPrimitives.ReadUInt64LittleEndian(Take(8));
        public float ReadSingle() => BinaryPrimitives.ReadSingleLittleEndian(Take(4));

        public string ReadStringAllocated()
        {
            int length = ReadInt32();
            return length < 0 ? null : Encoding.UTF8.GetString(Take(length));
        }

        public Color ReadColor() => new Color(ReadSingle(), ReadSingle(), ReadSingle(), ReadSingle());
        public Vector3 ReadVector3() => new Vector3(ReadSingle(), ReadSingle(), ReadSingle());
        public Vector3Int ReadVector3Int() => new Vector3Int(ReadInt32(), ReadInt32(), ReadInt32());

        NetworkManager Manager => networkManager != null ? networkManager : InstanceFinder.NetworkManager;

        public NetworkConnection ReadNetworkConnection()
        {
            int id = ReadInt32();
            if (id < 0) return null;
            if (Manager != null && Manager.ServerManager.Clients.TryGetValue(id, out var conn)) return conn;
            return new NetworkConnection(id, false);
        }

        public NetworkBehaviour ReadNetworkBehaviour()
        {
            int objectId = ReadInt32();
            if (objectId < 0) return null;
            int index = ReadInt32();
            if (Manager == null || !Manager.ServerManager.spawned.TryGetValue(objectId, out var nob)) return null;
            return index < nob.Behaviours.Length ? nob.Behaviours[index] : null;
        }

        public T Read<T>()
        {
            Registrations.Ensure();
            var read = GenericReader<T>.Read ?? throw new InvalidOperationException($"No reader for {typeof(T)}.");
            return read(this);
        }

        public T[] ReadArrayAllocated<T>()
        {
            int count = ReadInt32();
            if (count < 0) return null;
            var result = new T[count];
            for (int i = 0; i < count; i++) result[i] = Read<T>();
            return result;
        }

        public List<T> ReadList<T>()
        {
            int count = ReadInt32();
            if (count < 0) return null;
            var result = new List<T>(count);
            for (int i = 0; i < count; i++) result.Add(Read<T>());
            return result;
        }

        public HashSet<T> ReadHashSet<T>()
        {
            int count = ReadInt32();
            if (count < 0) return null;
            var result = new HashSet<T>();
            for (int i = 0; i < count; i++) result.Add(Read<T>());
            return result;
        }

        public Dictionary<TKey, TValue> ReadDictionary<TKey, TValue>()
        {
            int count = ReadInt32();
            if (count < 0) return null;
            var result = new Dictionary<TKey, TValue>(count);
            for (int i = 0; i < count; i++)
            {
                var key = Read<TKey>();
                result[key] = Read<TValue>();
            }
            return result;
        }
    }
}
