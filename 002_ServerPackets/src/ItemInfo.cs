/// <summary>
/// The data of one kind of item. The reader constructor reads exactly what Save writes.
/// </summary>
public class ItemInfo
{
    public int Index;
    public string Name = string.Empty;
    public ItemType Type;
    public ItemGrade Grade;
    public ushort Image;
    public byte Effect;
    public ushort StackSize = 1;
    public ushort Durability;
    public byte Weight;
    public uint Price;
    public BindMode Bind;
    public RequiredGender RequiredGender = RequiredGender.Male | RequiredGender.Female;
    public bool Wardrobe;
    public string WardrobeToolTip = string.Empty;

    public string FriendlyName => Name;

    public ItemInfo() { }

    public ItemInfo(BinaryReader reader, int version = int.MaxValue, int customVersion = int.MaxValue, bool client = true)
    {
        Index = reader.ReadInt32();
        Name = reader.ReadString();
        Type = (ItemType)reader.ReadByte();
        Grade = (ItemGrade)reader.ReadByte();
        Image = reader.ReadUInt16();
        Effect = reader.ReadByte();
        StackSize = reader.ReadUInt16();
        Durability = reader.ReadUInt16();
        Weight = reader.ReadByte();
        Price = reader.ReadUInt32();
        Bind = (BindMode)reader.ReadInt16();
        RequiredGender = (RequiredGender)reader.ReadByte();
        Wardrobe = reader.ReadBoolean();
        WardrobeToolTip = reader.ReadString();
    }

    public void Save(BinaryWriter writer)
    {
        writer.Write(Index);
        writer.Write(Name ?? string.Empty);
        writer.Write((byte)Type);
        writer.Write((byte)Grade);
        writer.Write(Image);
        writer.Write(Effect);
        writer.Write(StackSize);
        writer.Write(Durability);
        writer.Write(Weight);
        writer.Write(Price);
        writer.Write((short)Bind);
        writer.Write((byte)RequiredGender);
        writer.Write(Wardrobe);
        writer.Write(WardrobeToolTip ?? string.Empty);
    }
}
