/*
 * Describes one quest for the client: who gives and finishes it, where, and its text. The reader
 * constructor consumes fields in exactly the order Save writes them. The four text lists go
 * through the shared ReadLines and WriteLines pair, which ClientQuestProgress also uses. A
 * default-constructed object has empty strings and lists, so Save can write it as it stands.
 */
using System.Drawing;
using System.IO;

public class ClientQuestInfo
{
    public int Index;
    public string Name = string.Empty;
    public string GiverNPCName = string.Empty, GiverMapName = string.Empty;
    public string FinishNPCName = string.Empty, FinishMapName = string.Empty;
    public Point GiverLocation, FinishLocation;
    public uint FinishNPCIndex;
    public bool SameFinishNPC;
    public List<string> Description = new List<string>(), TaskDescription = new List<string>(),
        ReturnDescription = new List<string>(), CompletionDescription = new List<string>();

    public ClientQuestInfo() { }

    public ClientQuestInfo(BinaryReader reader)
    {
        Index = reader.ReadInt32();
        Name = reader.ReadString();
        GiverNPCName = reader.ReadString();
        GiverMapName = reader.ReadString();
        // Points travel as two Int32 values, X then Y, which is the order Save uses.
        GiverLocation = new Point(reader.ReadInt32(), reader.ReadInt32());
        FinishNPCName = reader.ReadString();
        FinishMapName = reader.ReadString();
        FinishLocation = new Point(reader.ReadInt32(), reader.ReadInt32());
        FinishNPCIndex = reader.ReadUInt32();
        SameFinishNPC = reader.ReadBoolean();
        Description = ReadLines(reader);
        TaskDescription = ReadLines(reader);
        ReturnDescription = ReadLines(reader);
        CompletionDescription = ReadLines(reader);
    }

    public void Save(BinaryWriter writer)
    {
        writer.Write(Index);
        writer.Write(Name ?? string.Empty);
        writer.Write(GiverNPCName ?? string.Empty);
        writer.Write(GiverMapName ?? string.Empty);
        writer.Write(GiverLocation.X);
        writer.Write(GiverLocation.Y);
        writer.Write(FinishNPCName ?? string.Empty);
        writer.Write(FinishMapName ?? string.Empty);
        writer.Write(FinishLocation.X);
        writer.Write(FinishLocation.Y);
        writer.Write(FinishNPCIndex);
        writer.Write(SameFinishNPC);
        WriteLines(writer, Description);
        WriteLines(writer, TaskDescription);
        WriteLines(writer, ReturnDescription);
        WriteLines(writer, CompletionDescription);
    }

    /// <summary>
    /// A count, then the strings.
    /// </summary>
    public static List<string> ReadLines(BinaryReader reader)
    {
        // A negative count makes the List constructor throw ArgumentOutOfRangeException before any
        // string is read.
        int count = reader.ReadInt32();
        List<string> lines = new List<string>(count);
        for (int i = 0; i < count; i++)
            lines.Add(reader.ReadString());
        return lines;
    }

    public static void WriteLines(BinaryWriter writer, List<string> lines)
    {
        // A null list writes count 0 and stops, so it reads back as an empty list. A null entry
        // becomes an empty string, so {"a", null} writes 2, "a", "".
        writer.Write(lines?.Count ?? 0);
        if (lines == null) return;
        foreach (string line in lines)
            writer.Write(line ?? string.Empty);
    }
}
