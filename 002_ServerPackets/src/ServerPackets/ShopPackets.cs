/*
 * Server packets for NPC dialogue and trade, currencies, crafting, the wardrobe and the codex.
 * Each writes its fields with a BinaryWriter and reads them back in the same order. Counted lists
 * are an Int32 count followed by entries, and nested records such as UserItem, ClientRecipeInfo
 * and CodexInfo load and save themselves on the same stream. ReadPacket methods that fill lists
 * create fresh lists first, so a read replaces earlier contents. WritePacket methods treat a null
 * list field or a null string field as empty. The three craft packets carry plain ids and
 * durations with no nested records.
 */
using System.Collections.Generic;
using System.IO;

namespace ServerPackets
{
    /// <summary>
    /// The page of the NPC the player talks to.
    /// </summary>
    public sealed class NPCResponse : Packet
    {
        public override short Index => (short)ServerPacketIds.NPCResponse;

        public uint ObjectID;
        public string Name = string.Empty;
        public List<string> Page = new List<string>();

        protected override void ReadPacket(BinaryReader reader)
        {
            ObjectID = reader.ReadUInt32();
            Name = reader.ReadString();
            Page = new List<string>();
            // Each page line is a length-prefixed string; a count of zero or less leaves Page
            // empty.
            for (int i = reader.ReadInt32(); i > 0; i--) Page.Add(reader.ReadString());
        }

        protected override void WritePacket(BinaryWriter writer)
        {
            writer.Write(ObjectID);
            writer.Write(Name ?? string.Empty);
            // A null Page is sent as count 0 with no entries, so the reader builds an empty list,
            // never null.
            writer.Write(Page?.Count ?? 0);
            foreach (string x in Page ?? new List<string>()) writer.Write(x);
        }
    }

    /// <summary>
    /// The NPC's goods; the first ShopItemCount rows are its own stock (-1: all). Prices are multiplied by Rate.
    /// </summary>
    public sealed class NPCGoods : Packet
    {
        public override short Index => (short)ServerPacketIds.NPCGoods;

        public List<UserItem> List = new List<UserItem>();
        /// <summary>
        /// Defaults to 1, which leaves prices unchanged; sent as a 4-byte float.
        /// </summary>
        public float Rate = 1F;
        public bool UsePearls;
        public bool ShowAllInstances;
        /// <summary>
        /// Defaults to -1 and is written last, after the item list and three other fields. Example:
        /// with 12 items and ShopItemCount 8, rows 0–7 are the NPC's own stock and rows 8–11 are
        /// not.
        /// </summary>
        public int ShopItemCount = -1;

        protected override void ReadPacket(BinaryReader reader)
        {
            // Rebuilds the list, then reads UserItems until the leading count runs out. Each
            // UserItem reads its own bytes, so that read must match UserItem.Save.
            List = new List<UserItem>();
            for (int i = reader.ReadInt32(); i > 0; i--) List.Add(new UserItem(reader));
            Rate = reader.ReadSingle();
            UsePearls = reader.ReadBoolean();
            ShowAllInstances = reader.ReadBoolean();
            ShopItemCount = reader.ReadInt32();
        }

        protected override void WritePacket(BinaryWriter writer)
        {
            writer.Write(List?.Count ?? 0);
            // Each item saves itself in turn; the count written just before comes from the same
            // list, so it always matches the records that follow.
            foreach (UserItem x in List ?? new List<UserItem>()) x.Save(writer);
            writer.Write(Rate);
            writer.Write(UsePearls);
            writer.Write(ShowAllInstances);
            writer.Write(ShopItemCount);
        }
    }

    /// <summary>
    /// Items players sold to the NPC, added after its own goods.
    /// </summary>
    public sealed class NPCUsedGoods : Packet
    {
        public override short Index => (short)ServerPacketIds.NPCUsedGoods;

        public List<UserItem> List = new List<UserItem>();

        protected override void ReadPacket(BinaryReader reader)
        {
            List = new List<UserItem>();
            // Same layout as NPCGoods' item list: an Int32 count, then UserItem records.
            for (int i = reader.ReadInt32(); i > 0; i--) List.Add(new UserItem(reader));
        }

        protected override void WritePacket(BinaryWriter writer)
        {
            writer.Write(List?.Count ?? 0);
            foreach (UserItem x in List ?? new List<UserItem>()) x.Save(writer);
        }
    }

    /// <summary>
    /// The NPC buys items: of the given types only, unless the list is empty.
    /// </summary>
    public sealed class NPCSell : Packet
    {
        public override short Index => (short)ServerPacketIds.NPCSell;

        public bool IsSellAll;
        public List<ItemType> AcceptedTypes = new List<ItemType>();

        protected override void ReadPacket(BinaryReader reader)
        {
            IsSellAll = reader.ReadBoolean();
            AcceptedTypes = new List<ItemType>();
            // Each ItemType is one byte, cast back unchecked. A count of zero or less gives an
            // empty list, the no-restriction case.
            for (int i = reader.ReadInt32(); i > 0; i--) AcceptedTypes.Add((ItemType)reader.ReadByte());
        }

        protected override void WritePacket(BinaryWriter writer)
        {
            writer.Write(IsSellAll);
            writer.Write(AcceptedTypes?.Count ?? 0);
            // Types are narrowed to byte on write, so only values 0–255 survive the round trip.
            foreach (ItemType x in AcceptedTypes ?? new List<ItemType>()) writer.Write((byte)x);
        }
    }

    /// <summary>
    /// The answer to a sale.
    /// </summary>
    public sealed class SellItem : Packet
    {
        public override short Index => (short)ServerPacketIds.SellItem;

        /// <summary>
        /// Fixed 13-byte body: a UInt64 id, a UInt32 count and a one-byte flag.
        /// </summary>
        public ulong UniqueID;
        public uint Count;
        public bool Success;

        protected override void ReadPacket(BinaryReader reader)
        {
            UniqueID = reader.ReadUInt64();
            Count = reader.ReadUInt32();
            Success = reader.ReadBoolean();
        }

        protected override void WritePacket(BinaryWriter writer)
        {
            writer.Write(UniqueID);
            writer.Write(Count);
            writer.Write(Success);
        }
    }

    public sealed class UserCurrencies : Packet
    {
        public override short Index => (short)ServerPacketIds.UserCurrencies;

        /// <summary>
        /// Six UInt32 amounts, 24 bytes, in the order Gold, Pearls, Wood, Minerals, Herbs, Meat.
        /// Reader and writer must keep that order, because nothing labels the values.
        /// </summary>
        public uint Gold;
        public uint Pearls;
        public uint Wood;
        public uint Minerals;
        public uint Herbs;
        public uint Meat;

        protected override void ReadPacket(BinaryReader reader)
        {
            Gold = reader.ReadUInt32();
            Pearls = reader.ReadUInt32();
            Wood = reader.ReadUInt32();
            Minerals = reader.ReadUInt32();
            Herbs = reader.ReadUInt32();
            Meat = reader.ReadUInt32();
        }

        protected override void WritePacket(BinaryWriter writer)
        {
            writer.Write(Gold);
            writer.Write(Pearls);
            writer.Write(Wood);
            writer.Write(Minerals);
            writer.Write(Herbs);
            writer.Write(Meat);
        }
    }

    /// <summary>
    /// The recipes the player can craft and the order of their categories.
    /// </summary>
    public sealed class CraftGoods : Packet
    {
        public override short Index => (short)ServerPacketIds.CraftGoods;

        public List<UserItem> List = new List<UserItem>();
        public List<string> Categories = new List<string>();

        protected override void ReadPacket(BinaryReader reader)
        {
            // Reads the recipe list first, then the category names, each behind its own count.
            List = new List<UserItem>();
            for (int i = reader.ReadInt32(); i > 0; i--) List.Add(new UserItem(reader));
            Categories = new List<string>();
            for (int i = reader.ReadInt32(); i > 0; i--) Categories.Add(reader.ReadString());
        }

        protected override void WritePacket(BinaryWriter writer)
        {
            writer.Write(List?.Count ?? 0);
            foreach (UserItem x in List ?? new List<UserItem>()) x.Save(writer);
            writer.Write(Categories?.Count ?? 0);
            foreach (string x in Categories ?? new List<string>()) writer.Write(x);
        }
    }

    public sealed class RecipeInfo : Packet
    {
        public override short Index => (short)ServerPacketIds.RecipeInfo;

        /// <summary>
        /// ClientRecipeInfo reads and saves all of its own fields; this packet adds nothing around
        /// it.
        /// </summary>
        public ClientRecipeInfo Info = new ClientRecipeInfo();

        protected override void ReadPacket(BinaryReader reader)
        {
            Info = new ClientRecipeInfo(reader);
        }

        protected override void WritePacket(BinaryWriter writer)
        {
            Info.Save(writer);
        }
    }

    public sealed class CraftStarted : Packet
    {
        public override short Index => (short)ServerPacketIds.CraftStarted;

        /// <summary>
        /// CraftStarted, CraftComplete and CraftFailed all put CraftId first and also carry
        /// ItemIndex. CraftStarted adds DurationSeconds and RecipeUniqueID between the two.
        /// </summary>
        public int CraftId;
        public uint DurationSeconds;
        public ulong RecipeUniqueID;
        public int ItemIndex;

        protected override void ReadPacket(BinaryReader reader)
        {
            // The body is 20 bytes: Int32, UInt32, UInt64 and Int32, in that order.
            CraftId = reader.ReadInt32();
            DurationSeconds = reader.ReadUInt32();
            RecipeUniqueID = reader.ReadUInt64();
            ItemIndex = reader.ReadInt32();
        }

        protected override void WritePacket(BinaryWriter writer)
        {
            writer.Write(CraftId);
            writer.Write(DurationSeconds);
            writer.Write(RecipeUniqueID);
            writer.Write(ItemIndex);
        }
    }

    public sealed class CraftComplete : Packet
    {
        public override short Index => (short)ServerPacketIds.CraftComplete;

        public int CraftId;
        public int ItemIndex;

        protected override void ReadPacket(BinaryReader reader)
        {
            CraftId = reader.ReadInt32();
            ItemIndex = reader.ReadInt32();
        }

        protected override void WritePacket(BinaryWriter writer)
        {
            writer.Write(CraftId);
            writer.Write(ItemIndex);
        }
    }

    public sealed class CraftFailed : Packet
    {
        public override short Index => (short)ServerPacketIds.CraftFailed;

        public int CraftId;
        public int ItemIndex;

        protected override void ReadPacket(BinaryReader reader)
        {
            CraftId = reader.ReadInt32();
            ItemIndex = reader.ReadInt32();
        }

        protected override void WritePacket(BinaryWriter writer)
        {
            writer.Write(CraftId);
            writer.Write(ItemIndex);
        }
    }

    /// <summary>
    /// The appearances the player has unlocked, and the one shown per wardrobe category (-1: none).
    /// </summary>
    public sealed class WardrobeUnlocks : Packet
    {
        public override short Index => (short)ServerPacketIds.WardrobeUnlocks;

        public List<int> Unlocks = new List<int>();
        /// <summary>
        /// A value of -1 in a category slot means nothing is shown there, so -1 must stay outside
        /// the range of real appearance ids.
        /// </summary>
        public List<int> Equipped = new List<int>();

        protected override void ReadPacket(BinaryReader reader)
        {
            Unlocks = new List<int>();
            for (int i = reader.ReadInt32(); i > 0; i--) Unlocks.Add(reader.ReadInt32());
            Equipped = new List<int>();
            // Equipped is read as a plain counted list, so its length is whatever the writer sent.
            for (int i = reader.ReadInt32(); i > 0; i--) Equipped.Add(reader.ReadInt32());
        }

        protected override void WritePacket(BinaryWriter writer)
        {
            writer.Write(Unlocks?.Count ?? 0);
            foreach (int x in Unlocks ?? new List<int>()) writer.Write(x);
            writer.Write(Equipped?.Count ?? 0);
            foreach (int x in Equipped ?? new List<int>()) writer.Write(x);
        }
    }

    public sealed class CodexCategories : Packet
    {
        public override short Index => (short)ServerPacketIds.CodexCategories;

        public List<string> Categories = new List<string>();

        protected override void ReadPacket(BinaryReader reader)
        {
            Categories = new List<string>();
            // A count of zero or less leaves Categories empty.
            for (int i = reader.ReadInt32(); i > 0; i--) Categories.Add(reader.ReadString());
        }

        protected override void WritePacket(BinaryWriter writer)
        {
            writer.Write(Categories?.Count ?? 0);
            // Names go out in list order, which the reader keeps; a null list is sent as count 0.
            foreach (string x in Categories ?? new List<string>()) writer.Write(x);
        }
    }

    /// <summary>
    /// The entries of one codex category.
    /// </summary>
    public sealed class CodexInfos : Packet
    {
        public override short Index => (short)ServerPacketIds.CodexInfos;

        public string Category = string.Empty;
        public List<CodexInfo> Infos = new List<CodexInfo>();

        protected override void ReadPacket(BinaryReader reader)
        {
            // Category comes before the entries, so the reader knows which category the following
            // CodexInfo records belong to before reading them.
            Category = reader.ReadString();
            Infos = new List<CodexInfo>();
            for (int i = reader.ReadInt32(); i > 0; i--) Infos.Add(new CodexInfo(reader));
        }

        protected override void WritePacket(BinaryWriter writer)
        {
            writer.Write(Category ?? string.Empty);
            writer.Write(Infos?.Count ?? 0);
            foreach (CodexInfo x in Infos ?? new List<CodexInfo>()) x.Save(writer);
        }
    }

    /// <summary>
    /// The player's progress on one codex entry (see CodexInfo).
    /// </summary>
    public sealed class CodexStatus : Packet
    {
        public override short Index => (short)ServerPacketIds.CodexStatus;

        public int CodexIndex;
        /// <summary>
        /// Status is one raw byte, with no enum or range check in this packet.
        /// </summary>
        public byte Status;

        protected override void ReadPacket(BinaryReader reader)
        {
            // Five bytes in all: the Int32 index, then the status byte.
            CodexIndex = reader.ReadInt32();
            Status = reader.ReadByte();
        }

        protected override void WritePacket(BinaryWriter writer)
        {
            writer.Write(CodexIndex);
            writer.Write(Status);
        }
    }
}
