/*
 * MonsterCacheItem carries one monster's settings as CacheableProperty-tagged properties, each a
 * plain get/set over its own field, with no checks or links between values. PityDropItemPreview
 * and PityDropEntryData carry pity-drop state to and from binary streams. Each has an empty
 * constructor for building in code, a constructor that reads from a BinaryReader, and a Write that
 * emits the same fields in the same order. An entry writes its item count and then each preview's
 * Write, so its reader constructor rebuilds the list by calling the preview constructor that many
 * times. Reads and writes must stay field-for-field in step.
 */
using System;
using System.Collections.Generic;

namespace Shared.Data
{
    /// <summary>
    /// Fields with no initializer start at 0 or false; those with one keep it until a setter runs,
    /// so a new instance already has view range 7, attack speed 2500, move speed 1800 and every
    /// Immune flag true.
    /// </summary>
    public class MonsterCacheItem
    {
        [CacheableProperty]
        public int Index
        {
            get => _index;
            set => _index = value;
        }

        /// <summary>
        /// Unlike the other backing fields this one is public, so callers can change the index
        /// without going through the property.
        /// </summary>
        public int _index;

        [CacheableProperty]
        public string Name { get; set; } = string.Empty;

        [CacheableProperty]
        public Monster Image
        {
            get => _image;
            set => _image = value;
        }

        private Monster _image;

        [CacheableProperty]
        public byte AI
        {
            get => _ai;
            set => _ai = value;
        }

        private byte _ai;

        [CacheableProperty]
        public byte Effect
        {
            get => _effect;
            set => _effect = value;
        }

        private byte _effect;

        [CacheableProperty]
        public byte ViewRange
        {
            get => _viewRange;
            set => _viewRange = value;
        }

        /// <summary>
        /// Seven is the view range a monster has when none is assigned.
        /// </summary>
        private byte _viewRange = 7;

        [CacheableProperty]
        public ushort Level
        {
            get => _level;
            set => _level = value;
        }

        private ushort _level;

        [CacheableProperty]
        public bool IsBoss
        {
            get => _isBoss;
            set => _isBoss = value;
        }

        private bool _isBoss;

        [CacheableProperty]
        public bool ExcludeScale
        {
            get => _excludeScale;
            set => _excludeScale = value;
        }

        private bool _excludeScale;

        [CacheableProperty]
        public bool IsSub
        {
            get => _isSub;
            set => _isSub = value;
        }

        private bool _isSub;

        [CacheableProperty]
        public bool IsPushable
        {
            get => _isPushable;
            set => _isPushable = value;
        }

        private bool _isPushable;

        [CacheableProperty]
        public bool IsUndead
        {
            get => _isUndead;
            set => _isUndead = value;
        }

        private bool _isUndead;

        // Stats
        [CacheableProperty]
        public uint HP
        {
            get => _hp;
            set => _hp = value;
        }

        /// <summary>
        /// HP is unsigned, so it runs from 0 to 4,294,967,295 and cannot hold a negative value.
        /// </summary>
        private uint _hp;

        [CacheableProperty]
        public byte Accuracy
        {
            get => _accuracy;
            set => _accuracy = value;
        }

        /// <summary>
        /// Stored as a byte, so 0 to 255; an int cast down in an unchecked context wraps, so 300
        /// becomes 44.
        /// </summary>
        private byte _accuracy;

        [CacheableProperty]
        public byte Agility
        {
            get => _agility;
            set => _agility = value;
        }

        private byte _agility;

        [CacheableProperty]
        public byte Light
        {
            get => _light;
            set => _light = value;
        }

        private byte _light;

        /// <summary>
        /// Nothing here keeps MinAC at or below MaxAC; the same holds for the MAC, DC, MC, SC and
        /// hunt point pairs.
        /// </summary>
        [CacheableProperty]
        public ushort MinAC
        {
            get => _minAc;
            set => _minAc = value;
        }

        private ushort _minAc;

        [CacheableProperty]
        public ushort MaxAC
        {
            get => _maxAc;
            set => _maxAc = value;
        }

        private ushort _maxAc;

        [CacheableProperty]
        public ushort MinMAC
        {
            get => _minMac;
            set => _minMac = value;
        }

        private ushort _minMac;

        [CacheableProperty]
        public ushort MaxMAC
        {
            get => _maxMac;
            set => _maxMac = value;
        }

        private ushort _maxMac;

        [CacheableProperty]
        public ushort MinDC
        {
            get => _minDc;
            set => _minDc = value;
        }

        private ushort _minDc;

        [CacheableProperty]
        public ushort MaxDC
        {
            get => _maxDc;
            set => _maxDc = value;
        }

        private ushort _maxDc;

        [CacheableProperty]
        public ushort MinMC
        {
            get => _minMc;
            set => _minMc = value;
        }

        private ushort _minMc;

        [CacheableProperty]
        public ushort MaxMC
        {
            get => _maxMc;
            set => _maxMc = value;
        }

        private ushort _maxMc;

        [CacheableProperty]
        public ushort MinSC
        {
            get => _minSc;
            set => _minSc = value;
        }

        private ushort _minSc;

        [CacheableProperty]
        public ushort MaxSC
        {
            get => _maxSc;
            set => _maxSc = value;
        }

        private ushort _maxSc;

        [CacheableProperty]
        public ushort AttackSpeed
        {
            get => _attackSpeed;
            set => _attackSpeed = value;
        }

        /// <summary>
        /// This starting value of 2500, and 1800 for move speed, apply until overwritten; ushort
        /// caps both at 65,535.
        /// </summary>
        private ushort _attackSpeed = 2500;

        [CacheableProperty]
        public ushort MoveSpeed
        {
            get => _moveSpeed;
            set => _moveSpeed = value;
        }

        private ushort _moveSpeed = 1800;

        [CacheableProperty]
        public uint Experience
        {
            get => _experience;
            set => _experience = value;
        }

        private uint _experience;

        [CacheableProperty]
        public uint MinHuntPoint
        {
            get => _minHuntPoint;
            set => _minHuntPoint = value;
        }

        private uint _minHuntPoint;

        [CacheableProperty]
        public uint MaxHuntPoint
        {
            get => _maxHuntPoint;
            set => _maxHuntPoint = value;
        }

        private uint _maxHuntPoint;

        [CacheableProperty]
        public bool CanTame
        {
            get => _canTame;
            set => _canTame = value;
        }

        /// <summary>
        /// CanTame, CanPush and AutoRev default to true, so an instance that never sets them has
        /// them on.
        /// </summary>
        private bool _canTame = true;

        [CacheableProperty]
        public bool CanPush
        {
            get => _canPush;
            set => _canPush = value;
        }

        private bool _canPush = true;

        [CacheableProperty]
        public bool AutoRev
        {
            get => _autoRev;
            set => _autoRev = value;
        }

        private bool _autoRev = true;

        [CacheableProperty]
        public bool Undead
        {
            get => _undead;
            set => _undead = value;
        }

        private bool _undead;

        [CacheableProperty]
        public bool ImmuneFreeze
        {
            get => _immuneFreeze;
            set => _immuneFreeze = value;
        }

        /// <summary>
        /// All seven Immune flags default to true; each must be set false explicitly to clear it.
        /// </summary>
        private bool _immuneFreeze = true;

        [CacheableProperty]
        public bool ImmuneGreen
        {
            get => _immuneGreen;
            set => _immuneGreen = value;
        }

        private bool _immuneGreen = true;

        [CacheableProperty]
        public bool ImmunePara
        {
            get => _immunePara;
            set => _immunePara = value;
        }

        private bool _immunePara = true;

        [CacheableProperty]
        public bool ImmuneRed
        {
            get => _immuneRed;
            set => _immuneRed = value;
        }

        private bool _immuneRed = true;

        [CacheableProperty]
        public bool ImmuneSlow
        {
            get => _immuneSlow;
            set => _immuneSlow = value;
        }

        private bool _immuneSlow = true;

        [CacheableProperty]
        public bool ImmuneStun
        {
            get => _immuneStun;
            set => _immuneStun = value;
        }

        private bool _immuneStun = true;

        [CacheableProperty]
        public bool ImmuneToxic
        {
            get => _immuneToxic;
            set => _immuneToxic = value;
        }

        private bool _immuneToxic = true;
    }

    /// <summary>
    /// One item line of a pity-drop preview, written as 9 little-endian bytes: ItemIndex and Chance
    /// as 4-byte ints, then MinimumGrade as one byte.
    /// </summary>
    public sealed class PityDropItemPreview
    {
        public int ItemIndex;
        public int Chance;
        public byte MinimumGrade;

        /// <summary>
        /// Leaves all three fields at zero for code that fills them in before calling Write.
        /// </summary>
        public PityDropItemPreview()
        {
        }

        /// <summary>
        /// Reads in the exact order Write emits; a stream that ends early makes the reader throw
        /// EndOfStreamException, and the object is never created.
        /// </summary>
        public PityDropItemPreview(System.IO.BinaryReader reader)
        {
            ItemIndex = reader.ReadInt32();
            Chance = reader.ReadInt32();
            MinimumGrade = reader.ReadByte();
        }

        public void Write(System.IO.BinaryWriter writer)
        {
            writer.Write(ItemIndex);
            writer.Write(Chance);
            writer.Write(MinimumGrade);
        }
    }

    /// <summary>
    /// Pity progress for one monster plus its item previews, serialized as 26 fixed bytes, plus the
    /// name's length prefix and characters, plus 9 bytes per item; a three-letter ASCII name and
    /// two items give 26 + 4 + 18 = 48 bytes.
    /// </summary>
    public sealed class PityDropEntryData
    {
        public int MonsterIndex;
        public string MonsterName = string.Empty;
        public int Progress;
        public int Threshold;
        public byte KillWeight;
        public byte SelectMode;
        public long LastKillUtc;
        /// <summary>
        /// Starts empty rather than null, so a new entry can take Add calls and writes a count of
        /// 0.
        /// </summary>
        public List<PityDropItemPreview> Items = new List<PityDropItemPreview>();

        public PityDropEntryData()
        {
        }

        /// <summary>
        /// ReadString expects the length-prefixed form that BinaryWriter.Write(string) produces,
        /// which is how Write below stores the name.
        /// </summary>
        public PityDropEntryData(System.IO.BinaryReader reader)
        {
            MonsterIndex = reader.ReadInt32();
            MonsterName = reader.ReadString();
            Progress = reader.ReadInt32();
            Threshold = reader.ReadInt32();
            KillWeight = reader.ReadByte();
            SelectMode = reader.ReadByte();
            LastKillUtc = reader.ReadInt64();

            // The count written by Write decides how many previews follow; 0 gives an empty list,
            // and a negative count makes the List constructor throw ArgumentOutOfRangeException.
            int count = reader.ReadInt32();
            Items = new List<PityDropItemPreview>(count);

            for (int i = 0; i < count; i++)
                Items.Add(new PityDropItemPreview(reader));
        }

        public void Write(System.IO.BinaryWriter writer)
        {
            writer.Write(MonsterIndex);
            // A null name is written as an empty string, so reading it back gives an empty string,
            // never null.
            writer.Write(MonsterName ?? string.Empty);
            writer.Write(Progress);
            writer.Write(Threshold);
            writer.Write(KillWeight);
            writer.Write(SelectMode);
            writer.Write(LastKillUtc);
            // A null Items list writes a count of 0 and no items, which the reader turns into an
            // empty list; the count must equal the number of previews written after it.
            writer.Write(Items?.Count ?? 0);

            if (Items != null)
            {
                foreach (PityDropItemPreview item in Items)
                    item.Write(writer);
            }
        }
    }
}
