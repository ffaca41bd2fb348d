/*
 * Holds the player's own character on the client. The constructor copies identity, guild, magics
 * and the stats record from the server's user information packet. Most stat members read that
 * record directly, so replacing Stats updates them all at once. Bag weight is copied once and then
 * recomputed from the inventory by RefreshStats. GetMaxGain and FormatMasteryBonus work from this
 * state together with Settings and GameScene.
 */
using System;
using System.Collections.Generic;
using Client.MirScenes;
using Shared;
using System.Linq;
using S = ServerPackets;

namespace Client.MirObjects
{
    /// <summary>
    /// The player's own character. Its stats are the record the server sends (the same one an
    /// inspect reply carries), read through the members below.
    /// </summary>
    public class UserObject : PlayerObject
    {
        public byte Hair, WingEffect;
        public string GuildName, GuildRankName;
        public bool UltimateSlotUnlocked;
        public List<ClientMagic> Magics;
        public ItemInfo[] WardrobeEquipment = new ItemInfo[3];
        public InspectViewData Stats;
        /// <summary>
        /// Both start as empty arrays, so the sums in RefreshStats and GetMaxGain give 0 before any
        /// items arrive.
        /// </summary>
        public UserItem[] Inventory = new UserItem[0], Equipment = new UserItem[0];
        public int MaxBagWeight, CurrentBagWeight;
        // Season pass level, and experience as a percentage of the next level.
        public int SeasonLevel, SeasonExperience;
        // AchievementValues[Index - 1]: progress of each achievement, -1 once claimed.
        public List<int> AchievementValues = new List<int>();
        public int AchievementPoints;

        // Owned cards and collectable set rewards; shiny ones are index + 10000.
        public List<int> Cards = new List<int>(), CardRewards = new List<int>();
        public int CardPoints;
        public UserItem[] CraftBag = new UserItem[0];
        public Dictionary<int, byte> CodexValues = new Dictionary<int, byte>();
        public uint PearlCount;

        public UserObject(S.UserInformation info)
        {
            ObjectID = info.ObjectID;
            Name = info.Name;
            Level = info.Level;
            Class = info.Class;
            Gender = info.Gender;
            Hair = info.Hair;
            WingEffect = info.WingEffect;
            GuildName = info.GuildName;
            GuildRankName = info.GuildRankName;
            UltimateSlotUnlocked = info.UltimateSlotUnlocked;
            Magics = info.Magics;
            Stats = info.Stats;
            // Bag weights are copied rather than read through Stats, so RefreshStats can change
            // CurrentBagWeight locally.
            MaxBagWeight = Stats.MaxBagWeight;
            CurrentBagWeight = Stats.CurrentBagWeight;
        }

        public uint HP => Stats.HP;
        public uint MaxHP => Stats.MaxHP;
        public uint MP => Stats.MP;
        public uint MaxMP => Stats.MaxMP;
        public ushort MinAC => Stats.MinAC;
        public ushort MaxAC => Stats.MaxAC;
        public ushort MinMAC => Stats.MinMAC;
        public ushort MaxMAC => Stats.MaxMAC;
        public ushort MinDC => Stats.MinDC;
        public ushort MaxDC => Stats.MaxDC;
        public ushort MinMC => Stats.MinMC;
        public ushort MaxMC => Stats.MaxMC;
        public ushort MinSC => Stats.MinSC;
        public ushort MaxSC => Stats.MaxSC;
        public byte Accuracy => Stats.Accuracy;
        public byte Agility => Stats.Agility;
        public byte CriticalRate => Stats.CriticalRate;
        public byte CriticalDamage => Stats.CriticalDamage;
        public sbyte ASpeed => Stats.ASpeed;
        public sbyte Luck => Stats.Luck;
        public byte MagicResist => Stats.MagicResist;
        public byte PoisonResist => Stats.PoisonResist;
        public byte HealthRecovery => Stats.HealthRecovery;
        public byte SpellRecovery => Stats.SpellRecovery;
        public byte PoisonRecovery => Stats.PoisonRecovery;
        public byte Holy => Stats.Holy;
        public byte Freezing => Stats.Freezing;
        public byte PoisonAttack => Stats.PoisonAttack;
        public byte Ice => Stats.Ice;
        public byte Fire => Stats.Fire;
        public byte Force => Stats.Force;
        public byte Resilience => Stats.Resilience;
        public byte HpDrainRate => Stats.HpDrainRate;
        public byte Reflect => Stats.Reflect;
        public float ExpRateOffset => Stats.ExpRateOffset;
        public float DropRateOffset => Stats.DropRateOffset;
        public float GoldRateOffset => Stats.GoldRateOffset;
        public ushort CurrentWearWeight => Stats.CurrentWearWeight;
        public ushort MaxWearWeight => Stats.MaxWearWeight;
        public ushort CurrentHandWeight => Stats.CurrentHandWeight;
        public ushort MaxHandWeight => Stats.MaxHandWeight;
        public long Experience => Stats.Experience;
        public long MaxExperience => Stats.MaxExperience;
        /// <summary>
        /// The only stat member with a setter; it writes through to Stats.
        /// </summary>
        public ushort AbilityLevel { get { return Stats.AbilityLevel; } set { Stats.AbilityLevel = value; } }
        public long AbilityExperience => Stats.AbilityExperience;
        public long MaxAbilityExperience => Stats.MaxAbilityExperience;
        public ulong[] Statistics => Stats.Statistics;

        public ClientMagic GetMagic(Spell spell)
        {
            // Returns null when the player has no magic for that spell.
            return Magics.Find(x => x.Spell == spell);
        }

        /// <summary>
        /// The bonus of the player's mastery ranks in one stat: ranks times the stat's value per rank,
        /// rounded down; "+0" when none, with "%" for percent stats.
        /// </summary>
        public string FormatMasteryBonus(ParagonStat stat)
        {
            int index = (byte)stat;
            float[] values = Settings.ParagonValue;
            // The stat's byte value indexes Settings.ParagonValue. 7 ranks at 1.5 per rank give
            // floor(10.5) = 10, shown as "+10" or "+10%". A missing table or an index past its end
            // gives 0.
            int bonus = values == null || index >= values.Length ? 0 : (int)Math.Floor(GameScene.ParagonStats.Get(stat) * values[index]);
            if (bonus <= 0) return "+0";
            return ParagonHelper.IsPercent(stat) ? "+" + bonus + "%" : "+" + bonus;
        }

        public void RefreshStats()
        {
            // Each filled slot adds its weight times its count: a stack of 5 at weight 3 adds 15.
            CurrentBagWeight = Inventory.Where(x => x != null).Sum(x => x.Weight * (int)x.Count);
        }

        // Lowers item.Count to what the bag can still take, by weight and by room in stacks and free slots.
        public void GetMaxGain(UserItem item)
        {
            if (item.Info == null) return;

            long count = item.Count;
            // Items of weight 0 are not limited by weight. Free weight is clamped at 0, so an
            // overloaded bag allows none: 50 free at weight 12 allows 4.
            if (item.Weight > 0)
                count = Math.Min(count, Math.Max(0, MaxBagWeight - CurrentBagWeight) / item.Weight);

            // Each empty slot takes a full stack and each slot of the same ItemIndex takes its
            // stack's remaining space. With stack size 100, two empty slots and one stack of 70
            // give 230.
            long room = Inventory.Sum(x => x == null ? (long)item.Info.StackSize
                : x.ItemIndex == item.ItemIndex ? Math.Max(0, item.Info.StackSize - (long)x.Count) : 0);
            // The smaller of the two limits. The count can only fall, because it starts from
            // item.Count.
            item.Count = (uint)Math.Min(count, room);
        }
    }
}
