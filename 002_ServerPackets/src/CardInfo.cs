/*
 * Holds one card definition and serializes it. Reading handles older layouts by version, and Save
 * always writes the full current layout.
 */
using System.IO;

public class CardInfo
{
    public int Index;
    public string Name = string.Empty;
    public uint Image;
    public uint ShinyImage;
    public int RankingPoints;
    public int ShinyPoints;

    public CardInfo()
    {
    }

    public CardInfo(BinaryReader reader, int version = int.MaxValue, int Customversion = int.MaxValue)
    {
        Index = reader.ReadInt32();
        Name = reader.ReadString();
        Image = reader.ReadUInt32();
        // Before version 92 this slot held a bool, which is read and discarded, and ShinyImage is
        // then set to 1. Version 92 itself reads ShinyImage but not RankingPoints, because
        // RankingPoints needs a version above 92.
        if (version < 92)
        {
            reader.ReadBoolean();
            ShinyImage = 1;
        }
        else
        {
            ShinyImage = reader.ReadUInt32();
        }
        // Version 93 to 99 reads RankingPoints only. ShinyPoints needs version 100 or above.
        if (version > 92) RankingPoints = reader.ReadInt32();
        if (version > 99) ShinyPoints = reader.ReadInt32();
    }

    public void Save(BinaryWriter writer)
    {
        writer.Write(Index);
        writer.Write(Name);
        writer.Write(Image);
        writer.Write(ShinyImage);
        writer.Write(RankingPoints);
        writer.Write(ShinyPoints);
    }

    public override string ToString()
    {
        return $"{Index}: {Name}";
    }
}
