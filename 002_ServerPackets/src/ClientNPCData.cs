/*
 * Sends an NPC's object id and map position. The Quests list is not part of the stream, so it is
 * empty after reading.
 */
using System.Collections.Generic;
using System.Drawing;
using System.IO;

public class ClientNPCData
{
    public uint ObjectID;
    public Point Location;
    public List<ClientQuestInfo> Quests = new List<ClientQuestInfo>();

    public ClientNPCData() { }

    public ClientNPCData(BinaryReader reader)
    {
        ObjectID = reader.ReadUInt32();
        Location = new Point(reader.ReadInt32(), reader.ReadInt32());
    }

    public void Save(BinaryWriter writer)
    {
        writer.Write(ObjectID);
        writer.Write(Location.X);
        writer.Write(Location.Y);
    }
}
