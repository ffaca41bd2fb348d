/// <summary>
/// A spell the player knows, as the spell book and the skill bars show it. Key is the bound key code:
/// 0 none, 1-12 F1-F12, 13-24 Ctrl+F1-F12.
/// </summary>
public class ClientMagic
{
    public string Name = string.Empty;
    public Spell Spell;
    public byte Level, Key, Icon;

    public ClientMagic() { }

    public ClientMagic(BinaryReader reader)
    {
        Name = reader.ReadString();
        Spell = (Spell)reader.ReadByte();
        Level = reader.ReadByte();
        Key = reader.ReadByte();
        Icon = reader.ReadByte();
    }

    public void Save(BinaryWriter writer)
    {
        writer.Write(Name ?? string.Empty);
        writer.Write((byte)Spell);
        writer.Write(Level);
        writer.Write(Key);
        writer.Write(Icon);
    }
}
