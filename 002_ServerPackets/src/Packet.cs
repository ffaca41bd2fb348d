using System.Reflection;

/// <summary>
/// Base of every packet. On the wire a packet is one frame: an Int32 length of the whole frame,
/// the Int16 id (Index), then the body that WritePacket writes.
/// </summary>
public abstract class Packet
{
    public const int HeaderSize = sizeof(int) + sizeof(short);

    public abstract short Index { get; }

    protected abstract void ReadPacket(BinaryReader reader);
    protected abstract void WritePacket(BinaryWriter writer);

    public byte[] GetPacketBytes()
    {
        using (MemoryStream stream = new MemoryStream())
        using (BinaryWriter writer = new BinaryWriter(stream))
        {
            writer.Write(0);
            writer.Write(Index);
            WritePacket(writer);
            writer.Seek(0, SeekOrigin.Begin);
            writer.Write((int)stream.Length);
            return stream.ToArray();
        }
    }

    /// <summary>
    /// Reads the first frame of rawBytes. Returns null, with extra = rawBytes, while the frame is not
    /// whole yet; otherwise extra holds the bytes after the frame.
    /// </summary>
    public static Packet ReceivePacket(byte[] rawBytes, Func<short, Packet> create, out byte[] extra)
    {
        extra = rawBytes;
        if (rawBytes.Length < HeaderSize) return null;

        int length = BitConverter.ToInt32(rawBytes, 0);
        if (length < HeaderSize) throw new InvalidDataException($"Bad packet length {length}.");
        if (rawBytes.Length < length) return null;

        short id = BitConverter.ToInt16(rawBytes, sizeof(int));
        Packet packet = create(id) ?? throw new InvalidDataException($"Unknown packet id {id}.");

        using (MemoryStream stream = new MemoryStream(rawBytes, HeaderSize, length - HeaderSize))
        using (BinaryReader reader = new BinaryReader(stream))
        {
            packet.ReadPacket(reader);
            if (stream.Position != stream.Length)
                throw new InvalidDataException($"Packet {packet.GetType().Name} left {stream.Length - stream.Position} bytes unread.");
        }

        extra = new byte[rawBytes.Length - length];
        Buffer.BlockCopy(rawBytes, length, extra, 0, extra.Length);
        return packet;
    }
}

namespace MirNetwork
{
    /// <summary>
    /// Creates the packet class for an id: client packets are the classes of the ClientPackets
    /// namespace, server packets those of ServerPackets, each keyed by its Index.
    /// </summary>
    public static class PacketFactory
    {
        private static readonly Dictionary<short, Type> ClientTypes = Find("ClientPackets");
        private static readonly Dictionary<short, Type> ServerTypes = Find("ServerPackets");

        public static Packet GetClientPacket(short index) => Create(ClientTypes, index);
        public static Packet GetServerPacket(short index) => Create(ServerTypes, index);

        private static Packet Create(Dictionary<short, Type> types, short index)
        {
            return types.TryGetValue(index, out Type type) ? (Packet)Activator.CreateInstance(type) : null;
        }

        private static Dictionary<short, Type> Find(string space)
        {
            return typeof(Packet).Assembly.GetTypes()
                .Where(t => t.Namespace == space && !t.IsAbstract && typeof(Packet).IsAssignableFrom(t))
                .ToDictionary(t => ((Packet)Activator.CreateInstance(t)).Index);
        }
    }
}
