/*
 * Describes a quest that a player can take. It covers the level range and the giver NPC's name,
 * map and location, and it serializes these in a fixed order.
 */
using System.Drawing;
using System.IO;

public class ClientAvailableQuests
{
    public int Index;
    public string Name;
    public string Group;
    public int MinLevel;
    public int MaxLevel;
    public string GiverNPCName = string.Empty;
    public string GiverMapName = string.Empty;
    public Point GiverLocation = Point.Empty;

    public ClientAvailableQuests() { }

    public ClientAvailableQuests(BinaryReader reader)
    {
        Index = reader.ReadInt32();
        Name = reader.ReadString();
        Group = reader.ReadString();
        MinLevel = reader.ReadInt32();
        MaxLevel = reader.ReadInt32();
        GiverNPCName = reader.ReadString();
        GiverMapName = reader.ReadString();
        // C# evaluates arguments left to right, so X is read before Y, matching the write order in
        // Save.
        GiverLocation = new Point(reader.ReadInt32(), reader.ReadInt32());
    }

    public void Save(BinaryWriter writer)
    {
        writer.Write(Index);
        // Name and Group have no empty-string fallback here. BinaryWriter.Write throws
        // ArgumentNullException if either is null, unlike the giver fields below.
        writer.Write(Name);
        writer.Write(Group);
        writer.Write(MinLevel);
        writer.Write(MaxLevel);
        writer.Write(GiverNPCName ?? string.Empty);
        writer.Write(GiverMapName ?? string.Empty);
        writer.Write(GiverLocation.X);
        writer.Write(GiverLocation.Y);
    }
}
