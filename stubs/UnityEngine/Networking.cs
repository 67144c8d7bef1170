// Stand-in for UNet (UnityEngine.Networking): one host, net ids on Spawn, NetworkBehaviour, SyncVar, NetworkWriter/Reader over a byte buffer.
using System;
using System.Collections.Generic;

namespace UnityEngine.Networking
{
    [AttributeUsage(AttributeTargets.Field)]
    public sealed class SyncVarAttribute : Attribute { }

    public struct NetworkInstanceId
    {
        public NetworkInstanceId(uint value) { Value = value; }
        public uint Value { get; }
    }

    // The one host: the game sets `active` when the lobby is hosted.
    public static class NetworkServer
    {
        public static bool active { get; set; }
        private static uint nextId = 1;

        // Gives the object's NetworkIdentity the next net id (once).
        public static void Spawn(GameObject obj)
        {
            var id = obj.GetComponent<NetworkIdentity>();
            if (id.netId.Value == 0) id.netId = new NetworkInstanceId(nextId++);
        }

        public static void Destroy(GameObject obj) => Object.Destroy(obj);
    }

    public static class ClientScene
    {
        private static readonly List<GameObject> prefabs = new List<GameObject>();
        public static void RegisterPrefab(GameObject prefab) { if (prefab != null && !prefabs.Contains(prefab)) prefabs.Add(prefab); }
    }

    public sealed class NetworkIdentity : MonoBehaviour
    {
        // Not serialized: a copy gets its own id when spawned.
        public NetworkInstanceId netId { get; internal set; }
    }

    public class NetworkBehaviour : MonoBehaviour { }

    public class NetworkWriter
    {
        private readonly List<byte> buf = new List<byte>();
        public void Write(byte v) => buf.Add(v);
    }

    // No network: nothing reaches a reader, so its buffer is empty.
    public class NetworkReader
    {
        private readonly byte[] buf = new byte[0];
        private int pos;
        public byte ReadByte() => buf[pos++];
    }
}
