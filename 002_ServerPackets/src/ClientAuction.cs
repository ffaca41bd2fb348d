/*
 * Carries one auction listing to the client. The item is embedded through UserItem's own read and
 * save, so this record's byte length depends on that item's layout.
 */
using System;
using System.IO;

public class ClientAuction
{
    public ulong AuctionID;
    public UserItem Item;
    public string Seller = string.Empty;
    public uint Price;
    public DateTime ConsignmentDate = DateTime.MinValue;
    public MarketItemType ItemType;
    public ClientAuction() { }

    public ClientAuction(BinaryReader reader)
    {
        AuctionID = reader.ReadUInt64();

        Item = new UserItem(reader);

        Seller = reader.ReadString();
        Price = reader.ReadUInt32();
        // ToBinary and FromBinary round-trip the ticks together with the DateTimeKind, so the date
        // comes back in the same kind it was saved in.
        ConsignmentDate = DateTime.FromBinary(reader.ReadInt64());
        ItemType = (MarketItemType)reader.ReadByte();
    }

    public void Save(BinaryWriter writer)
    {
        writer.Write(AuctionID);

        // Item must be set before saving. A null Item throws NullReferenceException here.
        Item.Save(writer);

        writer.Write(Seller);
        writer.Write(Price);
        writer.Write(ConsignmentDate.ToBinary());
        writer.Write((byte)ItemType);
    }
}
