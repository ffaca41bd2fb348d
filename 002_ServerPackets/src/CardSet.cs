/*
 * Defines a card set: its cards as a list of card indices, a back image, a shiny flag and a group
 * of buff values. Reading fills in whatever each stream version carries, and Save writes every
 * field in the newest layout.
 */
using System.Collections.Generic;
using System.IO;

public class CardSet
{
    public int Index;
    public string Name = string.Empty;
    public int BackImage;
    public bool NoShinies;
    public List<int> Cards = new List<int>();

    public int ExpBuff;
    public int DropBuff;
    public int DCBuff;
    public int MCBuff;
    public int SCBuff;
    public int ACBuff;
    public int MACBuff;
    public int GoldBuff;
    
    public CardSet()
    {
    }

    public CardSet(BinaryReader reader, int version = int.MaxValue, int Customversion = int.MaxValue)
    {
        Index = reader.ReadInt32();
        Name = reader.ReadString();
        // Streams at version 99 or below carry no back image, so it falls back to 26.
        if (version > 99) BackImage = reader.ReadInt32();
        else BackImage = 26;
        int cardCount = reader.ReadInt32();
        for (int i = 0; i < cardCount; i++)
            Cards.Add(reader.ReadInt32());
        // The seven stat and drop buffs arrive as one block, only above version 113. GoldBuff
        // needs a version above 121 and NoShinies a version above 155. Older data leaves these
        // fields at 0 or false.
        if (version > 113)
        {
            ExpBuff = reader.ReadInt32();
            DropBuff = reader.ReadInt32();
            DCBuff = reader.ReadInt32();
            MCBuff = reader.ReadInt32();
            SCBuff = reader.ReadInt32();
            ACBuff = reader.ReadInt32();
            MACBuff = reader.ReadInt32();
        }
        if (version > 121) GoldBuff = reader.ReadInt32();
        if (version > 155) NoShinies = reader.ReadBoolean();
    }

    /// <summary>
    /// Writes every field in the same order that a reader above version 155 expects. A stream saved
    /// here must therefore be read back at such a version.
    /// </summary>
    public void Save(BinaryWriter writer)
    {
        writer.Write(Index);
        writer.Write(Name);
        writer.Write(BackImage);

        writer.Write(Cards.Count);
        for (int i = 0; i < Cards.Count; i++)
            writer.Write(Cards[i]);
        writer.Write(ExpBuff);
        writer.Write(DropBuff);
        writer.Write(DCBuff);
        writer.Write(MCBuff);
        writer.Write(SCBuff);
        writer.Write(ACBuff);
        writer.Write(MACBuff);
        writer.Write(GoldBuff);
        writer.Write(NoShinies);
    }

    public override string ToString()
    {
        return $"{Index}: {Name}";
    }
}
