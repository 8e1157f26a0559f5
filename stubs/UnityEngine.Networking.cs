// Stand-in for the engine's networking (namespace UnityEngine.Networking): one process plays the server or a client; it is not the engine's networking.
using System.IO;

namespace UnityEngine.Networking
{
    public static class NetworkServer
    {
        public static bool active { get; set; }

        /// <summary>The stand-in's clients share the server's objects, so spawning sends nothing.</summary>
        public static void Spawn(GameObject obj) { }
    }

    public class NetworkIdentity : Behaviour { }

    public class NetworkManager : MonoBehaviour
    {
        public static NetworkManager singleton { get; private set; }
        /// <summary>The scene the server last changed to.</summary>
        public string networkSceneName;

        public void Awake() => singleton = this;

        public void ServerChangeScene(string newSceneName) => networkSceneName = newSceneName;
    }

    public class NetworkWriter
    {
        readonly MemoryStream stream = new MemoryStream();
        readonly BinaryWriter writer;

        public NetworkWriter() => writer = new BinaryWriter(stream);

        public void Write(bool value) => writer.Write(value);
        public void Write(int value) => writer.Write(value);
        public void Write(float value) => writer.Write(value);
        public byte[] ToArray() => stream.ToArray();
    }

    public class NetworkReader
    {
        readonly BinaryReader reader;

        public NetworkReader(byte[] buffer) => reader = new BinaryReader(new MemoryStream(buffer));

        public bool ReadBoolean() => reader.ReadBoolean();
        public int ReadInt32() => reader.ReadInt32();
        public float ReadSingle() => reader.ReadSingle();
    }
}

namespace UnityEngine.Networking.NetworkSystem
{
    public class EmptyMessage { }
}
