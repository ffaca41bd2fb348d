/// <summary>
/// One item a character holds. The reader constructor reads exactly what Save writes.
/// </summary>
public class UserItem
{
    public ulong UniqueID;
    public int ItemIndex;
    public ushort Count;
    public ItemInfo Info; // TEMP
    public byte LvlSystem; // TEMP
    public ushort Image => Info.Image; // TEMP

    public UserItem() { }

    public UserItem(BinaryReader reader, int version = int.MaxValue, int customVersion = int.MaxValue)
    {
        UniqueID = reader.ReadUInt64();
        ItemIndex = reader.ReadInt32();
        Count = reader.ReadUInt16();
    }

    public void Save(BinaryWriter writer)
    {
        writer.Write(UniqueID);
        writer.Write(ItemIndex);
        writer.Write(Count);
    }
}
