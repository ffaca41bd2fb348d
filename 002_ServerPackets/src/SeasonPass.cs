/*
 * Defines a season pass and its per-level rewards, and stores them in a binary format. A pass
 * writes its index, name, dates and then a counted list of items, and the reader consumes them in
 * the same order. Reading fills in only item indexes. Item and PremiumItem stay null until
 * something else links them, and saving prefers a linked item's index.
 */
using System;
using System.Collections.Generic;
using System.IO;


public class SeasonPassInfo
{
    public int Index;
    public string Name = string.Empty;
    public DateTime StartDate;
    public DateTime EndDate;
    public List<SeasonPassItemInfo> Items = new List<SeasonPassItemInfo>();

    public SeasonPassInfo()
    {
        // A new pass starts at today's local date and runs for one month.
        StartDate = DateTime.Now.Date;
        EndDate = StartDate.AddMonths(1);
    }

    public SeasonPassInfo(BinaryReader reader, int version = int.MaxValue, int Customversion = int.MaxValue)
    {
        Index = reader.ReadInt32();
        Name = reader.ReadString();
        // Dates round-trip through DateTime.ToBinary and FromBinary, which keeps their Kind.
        StartDate = DateTime.FromBinary(reader.ReadInt64());
        EndDate = DateTime.FromBinary(reader.ReadInt64());

        int count = reader.ReadInt32();
        for (int i = 0; i < count; i++)
            Items.Add(new SeasonPassItemInfo(reader, version, Customversion));
    }

    public void Save(BinaryWriter writer)
    {
        writer.Write(Index);
        writer.Write(Name);
        writer.Write(StartDate.ToBinary());
        writer.Write(EndDate.ToBinary());

        writer.Write(Items.Count);
        foreach (var item in Items)
            item.Save(writer);
    }

    public override string ToString()
    {
        return $"{Index}: {Name}";

    }


}

public class SeasonPassItemInfo
{
    public int ItemIndex;
    public int PremiumItemIndex;

    public ItemInfo Item;
    public ItemInfo PremiumItem;

    public short Level;

    public SeasonPassItemInfo()
    { }

    public SeasonPassItemInfo(BinaryReader reader, int version = int.MaxValue, int Customversion = int.MaxValue)
    {
        ItemIndex = reader.ReadInt32();
        PremiumItemIndex = reader.ReadInt32();
        Level = reader.ReadInt16();

    }

    public void Save(BinaryWriter writer)
    {
        // A linked item's index is written when one is present, otherwise the index read from the
        // stream.
        writer.Write(Item?.Index ?? ItemIndex);
        writer.Write(PremiumItem?.Index ?? PremiumItemIndex);
        writer.Write(Level);
    }
}
