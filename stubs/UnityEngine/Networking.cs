// Stand-in for UNet (UnityEngine.Networking): one host, net ids on Spawn, NetworkBehaviour, SyncVar, NetworkWriter/Reader over a real byte buffer.
using System;
using System.Collections.Generic;
using System.Text;

namespace UnityEngine.Networking
{
    [AttributeUsage(AttributeTargets.Field)]
    public sealed class SyncVarAttribute : Attribute { public string hook; }

    [Serializable]
    public struct NetworkInstanceId : IEquatable<NetworkInstanceId>
    {
        [SerializeField] private uint m_Value;
        public NetworkInstanceId(uint value) { m_Value = value; }
        public uint Value => m_Value;
        public bool IsEmpty() => m_Value == 0;
        public static NetworkInstanceId Invalid => new NetworkInstanceId(uint.MaxValue);
        public bool Equals(NetworkInstanceId o) => m_Value == o.m_Value;
        public override bool Equals(object o) => o is NetworkInstanceId n && Equals(n);
        public override int GetHashCode() => (int)m_Value;
        public static bool operator ==(NetworkInstanceId a, NetworkInstanceId b) => a.m_Value == b.m_Value;
        public static bool operator !=(NetworkInstanceId a, NetworkInstanceId b) => a.m_Value != b.m_Value;
        public override string ToString() => m_Value.ToString();
    }

    // The one host: the game sets `active` when the lobby is hosted.
    public static class NetworkServer
    {
        public static bool active { get; set; }
        private static uint nextId = 1;
        private static readonly Dictionary<NetworkInstanceId, NetworkIdentity> spawned = new Dictionary<NetworkInstanceId, NetworkIdentity>();
        public static IReadOnlyDictionary<NetworkInstanceId, NetworkIdentity> objects => spawned;

        // Gives the object's NetworkIdentity the next net id, then OnStartServer and (the host is a client too) OnStartClient.
        public static void Spawn(GameObject obj)
        {
            if (obj == null) { Debug.LogError("NetworkServer.Spawn: object is null"); return; }
            if (!active) { Debug.LogError($"SpawnObject for {obj.name}, NetworkServer is not active. Cannot spawn objects without an active server."); return; }
            var id = obj.GetComponent<NetworkIdentity>();
            if (id == null) { Debug.LogError($"SpawnObject {obj.name} has no NetworkIdentity. Please add a NetworkIdentity to {obj.name}"); return; }
            if (!id.netId.IsEmpty()) return;
            id.SetNetId(new NetworkInstanceId(nextId++));
            spawned[id.netId] = id;
            foreach (var b in obj.GetComponents<NetworkBehaviour>()) b.OnStartServer();
            foreach (var b in obj.GetComponents<NetworkBehaviour>()) b.OnStartClient();
        }

        public static void Destroy(GameObject obj)
        {
            if (obj == null) return;
            var id = obj.GetComponent<NetworkIdentity>();
            if (id != null) Forget(id);
            Object.Destroy(obj);
        }

        internal static void Forget(NetworkIdentity id)
        {
            if (!id.netId.IsEmpty() && spawned.TryGetValue(id.netId, out var o) && ReferenceEquals(o, id)) spawned.Remove(id.netId);
        }

        public static GameObject FindLocalObject(NetworkInstanceId netId)
        {
            if (spawned.TryGetValue(netId, out var id) && id != null) return id.gameObject;
            return null;
        }

        // Ends hosting: inactive, spawned objects forgotten, ids start at 1 again.
        public static void Shutdown() { active = false; spawned.Clear(); nextId = 1; }
    }

    public static class NetworkClient
    {
        private static bool connected;
        // The host is its own client.
        public static bool active { get => connected || NetworkServer.active; set => connected = value; }
    }

    public static class ClientScene
    {
        public static readonly List<GameObject> prefabs = new List<GameObject>();
        public static void RegisterPrefab(GameObject prefab) { if (prefab != null && !prefabs.Contains(prefab)) prefabs.Add(prefab); }
        public static GameObject FindLocalObject(NetworkInstanceId netId) => NetworkServer.FindLocalObject(netId);
    }

    [DisallowMultipleComponent]
    public sealed class NetworkIdentity : MonoBehaviour
    {
        public bool localPlayerAuthority, serverOnly;
        // Not serialized: a copy gets its own id when spawned.
        private NetworkInstanceId id;
        public NetworkInstanceId netId => id;
        internal void SetNetId(NetworkInstanceId v) => id = v;
        // One host that controls everything.
        public bool isServer => NetworkServer.active;
        public bool isClient => NetworkClient.active;
        public bool hasAuthority => true;
        public bool isLocalPlayer { get; set; }
        private void OnDestroy() => NetworkServer.Forget(this);
    }

    public class NetworkBehaviour : MonoBehaviour
    {
        public NetworkIdentity netIdentity => GetComponent<NetworkIdentity>();
        public bool isServer => NetworkServer.active;
        public bool isClient => NetworkClient.active;
        public bool hasAuthority => true;
        public bool localPlayerAuthority { get { var i = netIdentity; return i != null && i.localPlayerAuthority; } }
        public bool isLocalPlayer { get { var i = netIdentity; return i != null && i.isLocalPlayer; } }
        public NetworkInstanceId netId { get { var i = netIdentity; return i != null ? i.netId : default; } }
        public uint syncVarDirtyBits { get; private set; }
        public void SetDirtyBit(uint bits) => syncVarDirtyBits |= bits;
        public void ClearAllDirtyBits() => syncVarDirtyBits = 0;
        public virtual void OnStartServer() { }
        public virtual void OnStartClient() { }
        public virtual void OnStartAuthority() { }
        public virtual void OnNetworkDestroy() { }
        public virtual bool OnSerialize(NetworkWriter writer, bool initialState) => false;
        public virtual void OnDeserialize(NetworkReader reader, bool initialState) { }
    }

    // A growing little-endian byte buffer; strings are a ushort UTF-8 byte count then the bytes.
    public class NetworkWriter
    {
        private byte[] buf = new byte[64];
        private int pos, len;

        public NetworkWriter() { }
        public NetworkWriter(byte[] buffer) { buf = (byte[])buffer.Clone(); len = buffer.Length; }
        public int Position => pos;
        public int Length => len;
        public void SeekZero() => pos = 0;
        public byte[] ToArray() { var a = new byte[len]; Array.Copy(buf, a, len); return a; }
        public byte[] AsArray() => buf;

        private void Put(byte b)
        {
            if (pos >= buf.Length) Array.Resize(ref buf, buf.Length * 2);
            buf[pos++] = b;
            if (pos > len) len = pos;
        }
        private void PutLE(ulong v, int bytes) { for (int i = 0; i < bytes; i++) Put((byte)(v >> (8 * i))); }

        public void Write(byte v) => Put(v);
        public void Write(sbyte v) => Put((byte)v);
        public void Write(char v) => PutLE(v, 2);
        public void Write(bool v) => Put(v ? (byte)1 : (byte)0);
        public void Write(short v) => PutLE((ushort)v, 2);
        public void Write(ushort v) => PutLE(v, 2);
        public void Write(int v) => PutLE((uint)v, 4);
        public void Write(uint v) => PutLE(v, 4);
        public void Write(long v) => PutLE((ulong)v, 8);
        public void Write(ulong v) => PutLE(v, 8);
        public void Write(float v) => Write(BitConverter.ToUInt32(BitConverter.GetBytes(v), 0));
        public void Write(double v) => Write((ulong)BitConverter.DoubleToInt64Bits(v));
        public void Write(string v)
        {
            if (v == null) { Write((ushort)0); return; }
            byte[] b = Encoding.UTF8.GetBytes(v);
            if (b.Length > ushort.MaxValue) throw new IndexOutOfRangeException("Serialize(string) too long: " + b.Length);
            Write((ushort)b.Length);
            foreach (byte x in b) Put(x);
        }
        public void Write(Vector2 v) { Write(v.x); Write(v.y); }
        public void Write(Vector3 v) { Write(v.x); Write(v.y); Write(v.z); }
        public void Write(Vector4 v) { Write(v.x); Write(v.y); Write(v.z); Write(v.w); }
        public void Write(Quaternion v) { Write(v.x); Write(v.y); Write(v.z); Write(v.w); }
        public void Write(Color v) { Write(v.r); Write(v.g); Write(v.b); Write(v.a); }
        public void Write(NetworkInstanceId v) => WritePackedUInt32(v.Value);
        // A game object goes as its net id (0 when it has none).
        public void Write(GameObject go)
        {
            var id = go != null ? go.GetComponent<NetworkIdentity>() : null;
            WritePackedUInt32(id != null ? id.netId.Value : 0u);
        }
        public void Write(byte[] buffer, int count) => Write(buffer, 0, count);
        public void Write(byte[] buffer, int offset, int count) { for (int i = 0; i < count; i++) Put(buffer[offset + i]); }
        public void WriteBytesFull(byte[] buffer)
        {
            if (buffer == null) { Write((ushort)0); return; }
            Write((ushort)buffer.Length);
            Write(buffer, buffer.Length);
        }
        // Packed integers: 7 bits a byte, high bit set while more follow.
        public void WritePackedUInt64(ulong v) { do { byte b = (byte)(v & 0x7f); v >>= 7; Put(v != 0 ? (byte)(b | 0x80) : b); } while (v != 0); }
        public void WritePackedUInt32(uint v) => WritePackedUInt64(v);
    }

    public class NetworkReader
    {
        private readonly byte[] buf;
        private int pos;

        public NetworkReader() : this(new byte[0]) { }
        public NetworkReader(byte[] buffer) { buf = buffer ?? new byte[0]; }
        public NetworkReader(NetworkWriter writer) : this(writer.ToArray()) { }
        public int Position => pos;
        public int Length => buf.Length;
        public void SeekZero() => pos = 0;

        private byte Get()
        {
            if (pos >= buf.Length) throw new IndexOutOfRangeException($"ReadByte out of range: {pos} of {buf.Length}");
            return buf[pos++];
        }
        private ulong GetLE(int bytes) { ulong v = 0; for (int i = 0; i < bytes; i++) v |= (ulong)Get() << (8 * i); return v; }

        public byte ReadByte() => Get();
        public sbyte ReadSByte() => (sbyte)Get();
        public char ReadChar() => (char)GetLE(2);
        public bool ReadBoolean() => Get() != 0;
        public short ReadInt16() => (short)GetLE(2);
        public ushort ReadUInt16() => (ushort)GetLE(2);
        public int ReadInt32() => (int)GetLE(4);
        public uint ReadUInt32() => (uint)GetLE(4);
        public long ReadInt64() => (long)GetLE(8);
        public ulong ReadUInt64() => GetLE(8);
        public float ReadSingle() => BitConverter.ToSingle(BitConverter.GetBytes(ReadUInt32()), 0);
        public double ReadDouble() => BitConverter.Int64BitsToDouble(ReadInt64());
        public string ReadString()
        {
            int n = ReadUInt16();
            if (n == 0) return "";
            return Encoding.UTF8.GetString(ReadBytes(n));
        }
        public byte[] ReadBytes(int count)
        {
            if (count < 0 || pos + count > buf.Length) throw new IndexOutOfRangeException($"ReadBytes out of range: ({count}) {pos} of {buf.Length}");
            var a = new byte[count];
            Array.Copy(buf, pos, a, 0, count);
            pos += count;
            return a;
        }
        public byte[] ReadBytesAndSize() { int n = ReadUInt16(); return n == 0 ? new byte[0] : ReadBytes(n); }
        public Vector2 ReadVector2() => new Vector2(ReadSingle(), ReadSingle());
        public Vector3 ReadVector3() => new Vector3(ReadSingle(), ReadSingle(), ReadSingle());
        public Vector4 ReadVector4() => new Vector4(ReadSingle(), ReadSingle(), ReadSingle(), ReadSingle());
        public Quaternion ReadQuaternion() => new Quaternion(ReadSingle(), ReadSingle(), ReadSingle(), ReadSingle());
        public Color ReadColor() => new Color(ReadSingle(), ReadSingle(), ReadSingle(), ReadSingle());
        public NetworkInstanceId ReadNetworkId() => new NetworkInstanceId(ReadPackedUInt32());
        public GameObject ReadGameObject() { uint id = ReadPackedUInt32(); return id == 0 ? null : NetworkServer.FindLocalObject(new NetworkInstanceId(id)); }
        public ulong ReadPackedUInt64()
        {
            ulong v = 0;
            for (int shift = 0; ; shift += 7)
            {
                if (shift > 63) throw new IndexOutOfRangeException("ReadPackedUInt64: bad packed value");
                byte b = Get();
                v |= (ulong)(b & 0x7f) << shift;
                if ((b & 0x80) == 0) return v;
            }
        }
        public uint ReadPackedUInt32() => checked((uint)ReadPackedUInt64());
    }
}
