/*
 * Pairs an item with a count that defaults to one. On the wire the item's own record comes first,
 * then the count as a 32-bit unsigned value.
 */
using ClientPackets;
using ServerPackets;
using System.IO;

public class QuestItemReward
{
    public ItemInfo Item;
    public uint Count = 1;

    public QuestItemReward() { }

    public QuestItemReward(BinaryReader reader)
    {
        Item = new ItemInfo(reader, int.MaxValue, int.MaxValue, false);
        Count = reader.ReadUInt32();
    }

    public void Save(BinaryWriter writer)
    {
        Item.Save(writer);
        writer.Write(Count);
    }


}
