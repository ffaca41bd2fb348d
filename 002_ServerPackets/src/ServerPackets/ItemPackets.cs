/*
 * Sends item definitions and the player's item containers. UserInventory writes three slot arrays
 * through shared helpers. The helpers prefix each array with its length and each slot with a
 * presence flag, so empty slots keep their positions when the array is rebuilt. The helpers are
 * internal static, so they can be called from elsewhere in the assembly.
 */
using System.IO;

namespace ServerPackets
{
    /// <summary>
    /// One entry of the item list the client binds items to.
    /// </summary>
    public sealed class NewItemInfo : Packet
    {
        public override short Index => (short)ServerPacketIds.NewItemInfo;

        public ItemInfo Info = new ItemInfo();

        protected override void ReadPacket(BinaryReader reader)
        {
            Info = new ItemInfo(reader);
        }

        protected override void WritePacket(BinaryWriter writer)
        {
            Info.Save(writer);
        }
    }

    /// <summary>
    /// The player's inventory, equipment and craft bag (an empty slot is null), and the weight the bag holds.
    /// </summary>
    public sealed class UserInventory : Packet
    {
        public override short Index => (short)ServerPacketIds.UserInventory;

        public UserItem[] Inventory = new UserItem[0], Equipment = new UserItem[0], CraftBag = new UserItem[0];
        public int MaxBagWeight;

        protected override void ReadPacket(BinaryReader reader)
        {
            Inventory = ReadItems(reader);
            Equipment = ReadItems(reader);
            CraftBag = ReadItems(reader);
            MaxBagWeight = reader.ReadInt32();
        }

        protected override void WritePacket(BinaryWriter writer)
        {
            WriteItems(writer, Inventory);
            WriteItems(writer, Equipment);
            WriteItems(writer, CraftBag);
            writer.Write(MaxBagWeight);
        }

        /// <summary>
        /// Allocates the array from the Int32 length, then fills only the slots whose flag is true;
        /// the others stay null. A negative length makes the allocation throw.
        /// </summary>
        internal static UserItem[] ReadItems(BinaryReader reader)
        {
            UserItem[] items = new UserItem[reader.ReadInt32()];
            for (int i = 0; i < items.Length; i++)
                if (reader.ReadBoolean()) items[i] = new UserItem(reader);
            return items;
        }

        internal static void WriteItems(BinaryWriter writer, UserItem[] items)
        {
            // A null array is sent as length 0, so it reads back as an empty array, not null.
            // Example: [item, null] writes 2, true, the item's bytes, then false.
            writer.Write(items?.Length ?? 0);
            foreach (UserItem item in items ?? new UserItem[0])
            {
                writer.Write(item != null);
                item?.Save(writer);
            }
        }
    }
}
