using System;
using System.Collections.Generic;
using System.Linq;
using S = ServerPackets;

namespace Client.MirObjects
{
    /// <summary>
    /// The player's own character.
    /// </summary>
    public class UserObject : PlayerObject
    {
        public UserItem[] Inventory = new UserItem[0], Equipment = new UserItem[0];
        public UserItem[] CraftBag = new UserItem[0];
        public ItemInfo[] WardrobeEquipment = new ItemInfo[3];
        public Dictionary<int, byte> CodexValues = new Dictionary<int, byte>();
        public uint PearlCount;
        public int MaxBagWeight, CurrentBagWeight;

        public UserObject(S.UserInformation info)
        {
            ObjectID = info.ObjectID;
            Name = info.Name;
            Level = info.Level;
            Class = info.Class;
            Gender = info.Gender;
        }

        public void RefreshStats()
        {
            CurrentBagWeight = Inventory.Where(x => x != null).Sum(x => x.Weight * (int)x.Count);
        }

        // Lowers item.Count to what the bag can still take, by weight and by room in stacks and free slots.
        public void GetMaxGain(UserItem item)
        {
            if (item.Info == null) return;

            long count = item.Count;
            if (item.Weight > 0)
                count = Math.Min(count, Math.Max(0, MaxBagWeight - CurrentBagWeight) / item.Weight);

            long room = Inventory.Sum(x => x == null ? (long)item.Info.StackSize
                : x.ItemIndex == item.ItemIndex ? Math.Max(0, item.Info.StackSize - (long)x.Count) : 0);
            item.Count = (uint)Math.Min(count, room);
        }
    }
}
