/*
 * Describes one party member for transfer, reading and writing the fields in declaration order.
 */
using ClientPackets;
using ServerPackets;
using System.IO;

public class GroupMember
{
    public uint ObjectID;
    public string PlayerName;
    public byte PercentHealth, PercentMagic;
    public ushort Level;
    public byte Class;

    public GroupMember() { }

    //Client
    public GroupMember(BinaryReader reader)
    {
        // The layout is a 4-byte id, a length-prefixed name, two single-byte percentages, a 2-byte
        // level and a 1-byte class.
        ObjectID = reader.ReadUInt32();
        PlayerName = reader.ReadString();
        PercentHealth = reader.ReadByte();
        PercentMagic = reader.ReadByte();
        Level = reader.ReadUInt16();
        Class = reader.ReadByte();
    }

    public void Save(BinaryWriter writer)
    {
        writer.Write(ObjectID);
        writer.Write(PlayerName);
        writer.Write(PercentHealth);
        writer.Write(PercentMagic);
        writer.Write(Level);
        writer.Write(Class);

    }
}
