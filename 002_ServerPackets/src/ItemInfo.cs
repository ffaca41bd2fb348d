/// <summary>
/// The data of one kind of item. The reader constructor reads exactly what Save writes.
/// </summary>
public class ItemInfo
{
    public int Index;
    public ItemType Type;
    public byte Effect;
    public ushort Image; // TEMP
    public bool AllowLvlSys; // TEMP
    public ushort[] LevelItemLooks = new ushort[10]; // TEMP
    public byte[] LevelItemGlow = new byte[10]; // TEMP

    public ItemInfo() { }

    public ItemInfo(BinaryReader reader, int version = int.MaxValue, int customVersion = int.MaxValue, bool client = true)
    {
        Index = reader.ReadInt32();
        Type = (ItemType)reader.ReadByte();
        Effect = reader.ReadByte();
    }

    public void Save(BinaryWriter writer)
    {
        writer.Write(Index);
        writer.Write((byte)Type);
        writer.Write(Effect);
    }
}
