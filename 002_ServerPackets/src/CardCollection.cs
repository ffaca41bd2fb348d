/*
 * Stores a named collection of card sets as a list of set indices. It is read and written as
 * Index, Name, an int count, and then that many ints.
 */
using System.Collections.Generic;
using System.IO;

public class CardCollection
{
    public int Index;
    public string Name = string.Empty;
    public List<int> Sets = new List<int>();

    public CardCollection()
    {
    }

    public CardCollection(BinaryReader reader, int version = int.MaxValue, int Customversion = int.MaxValue)
    {
        Index = reader.ReadInt32();
        Name = reader.ReadString();
        // This count decides how many ints follow. A count of 0 leaves Sets empty.
        int setCount = reader.ReadInt32();
        for (int i = 0; i < setCount; i++)
            Sets.Add(reader.ReadInt32());
    }

    public void Save(BinaryWriter writer)
    {
        writer.Write(Index);
        writer.Write(Name);

        // The count is written before the items so that the reading loop knows when to stop.
        writer.Write(Sets.Count);
        for (int i = 0; i < Sets.Count; i++)
            writer.Write(Sets[i]);
    }

    public override string ToString()
    {
        return $"{Index}: {Name}";
    }
}
