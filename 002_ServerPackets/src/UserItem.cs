/// <summary>
/// One item a character holds. The reader constructor reads exactly what Save writes.
/// </summary>
public class UserItem
{
    public ulong UniqueID;
    public int ItemIndex;
    public uint Count;
    public ushort CurrentDura;
    public UserItem[] Slots = new UserItem[0];
    public bool Locked;
    public byte LvlSystem;
    public byte QualityCount;

    // Set by the client: a row of the NPC's own stock rather than one a player sold.
    public bool IsShopItem;

    // Not sent: bound on the client from the item list.
    public ItemInfo Info;

    public ushort Image => Info?.Image ?? 0;
    public string FriendlyName => Info?.FriendlyName ?? string.Empty;
    public int Weight => Info?.Weight ?? 0;

    // The price of Count units.
    public uint Price()
    {
        return Info == null ? 0 : Info.Price * Count;
    }

    public UserItem Clone()
    {
        UserItem item = (UserItem)MemberwiseClone();
        item.Slots = Slots.Select(x => x?.Clone()).ToArray();
        return item;
    }

    public UserItem() { }

    public UserItem(ItemInfo info)
    {
        Info = info;
        ItemIndex = info.Index;
        Count = 1;
        CurrentDura = info.Durability;
    }

    public UserItem(BinaryReader reader, int version = int.MaxValue, int customVersion = int.MaxValue)
    {
        UniqueID = reader.ReadUInt64();
        ItemIndex = reader.ReadInt32();
        Count = reader.ReadUInt32();
        CurrentDura = reader.ReadUInt16();
        Locked = reader.ReadBoolean();
        QualityCount = reader.ReadByte();
        Slots = new UserItem[reader.ReadInt32()];
        for (int i = 0; i < Slots.Length; i++)
            if (reader.ReadBoolean()) Slots[i] = new UserItem(reader);
        LvlSystem = reader.ReadByte();
    }

    public void Save(BinaryWriter writer)
    {
        writer.Write(UniqueID);
        writer.Write(ItemIndex);
        writer.Write(Count);
        writer.Write(CurrentDura);
        writer.Write(Locked);
        writer.Write(QualityCount);
        writer.Write(Slots.Length);
        foreach (UserItem slot in Slots)
        {
            writer.Write(slot != null);
            slot?.Save(writer);
        }
        writer.Write(LvlSystem);
    }
}
