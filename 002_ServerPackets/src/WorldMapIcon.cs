/// <summary>
/// One marker of the world map: the image shown, its title and the map it leads to.
/// </summary>
public class WorldMapIcon
{
    public int ImageIndex;
    public string Title = string.Empty;
    public int MapIndex;

    public WorldMapIcon() { }

    public WorldMapIcon(BinaryReader reader)
    {
        ImageIndex = reader.ReadInt32();
        Title = reader.ReadString();
        MapIndex = reader.ReadInt32();
    }

    public void Save(BinaryWriter writer)
    {
        writer.Write(ImageIndex);
        writer.Write(Title ?? string.Empty);
        writer.Write(MapIndex);
    }
}
