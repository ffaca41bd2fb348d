/*
 * Pairs an item with a chance bonus byte. The item is written first and the byte after it, and
 * they are read back in that order.
 */
using System.IO;

public class ClientRecipeBoostInfo
{
    public UserItem Item;
    public byte ChanceBonus;

    public ClientRecipeBoostInfo() { }

    public ClientRecipeBoostInfo(BinaryReader reader)
    {
        Item = new UserItem(reader);
        ChanceBonus = reader.ReadByte();
    }

    public void Save(BinaryWriter writer)
    {
        Item.Save(writer);
        writer.Write(ChanceBonus);
    }
}
