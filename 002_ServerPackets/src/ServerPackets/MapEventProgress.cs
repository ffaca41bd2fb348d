/*
 * Sends the current map event state to the client. The first byte says whether an event is active.
 * When it is false nothing else follows. When it is true, the name, type, progress counters,
 * modifiers, time-limit flag and monster names follow in a fixed order that ReadPacket and
 * WritePacket share.
 */
using System;
using System.Collections.Generic;
using System.IO;
using MirNetwork;

namespace ServerPackets
{
    public sealed class MapEventProgress : Packet
    {
        public override short Index => (short)ServerPacketIds.MapEventProgress;

        public bool Active;
        public string EventName = string.Empty;
        public MapEventType EventType;
        public List<MapEventModifier> ActiveModifiers = new();

        // For schedule-specific events
        public int MonstersRemaining;
        public int CurrentWave;
        public int TotalWaves;
        public ulong DamageDealt;
        public ulong RequiredDamage;
        public long TimeRemaining;
        public bool PreparationPhase;
        public long PreparationTimeRemaining; // Countdown for preparation phase
        public bool ProtectionAllyAlive;
        public bool HasTimeLimit; // Whether this event has a time limit
        
        // List of monster names for this wave
        public List<string> MonsterNames = new List<string>();

        protected override void ReadPacket(BinaryReader reader)
        {
            // When Active is false the reader stops after this byte, so every scalar field keeps
            // whatever value the object already held; only the two lists are made non-null.
            Active = reader.ReadBoolean();

            if (Active)
            {
                EventName = reader.ReadString() ?? string.Empty;
                // Enum values travel as one byte each, here and for the modifiers, so a value must
                // fit in 0–255 to round-trip.
                EventType = (MapEventType)reader.ReadByte();
                
                // Schedule-specific data
                MonstersRemaining = reader.ReadInt32();
                CurrentWave = reader.ReadInt32();
                TotalWaves = reader.ReadInt32();
                DamageDealt = reader.ReadUInt64();
                RequiredDamage = reader.ReadUInt64();
                TimeRemaining = reader.ReadInt64();
                PreparationPhase = reader.ReadBoolean();
                PreparationTimeRemaining = reader.ReadInt64();
                ProtectionAllyAlive = reader.ReadBoolean();
                
                // Modifiers
                int modifierCount = reader.ReadInt32();
                // ??= covers a list that was set to null before reading, and Clear then drops
                // entries left over from earlier reads.
                ActiveModifiers ??= new List<MapEventModifier>();
                ActiveModifiers.Clear();
                for (int i = 0; i < modifierCount; i++)
                {
                    ActiveModifiers.Add((MapEventModifier)reader.ReadByte());
                }
                
                // HasTimeLimit sits after the modifier list rather than with the other progress
                // fields, so it must keep this position on both sides.
                HasTimeLimit = reader.ReadBoolean();
                
                // Read monster names
                int monsterNameCount = reader.ReadInt32();
                MonsterNames ??= new List<string>();
                MonsterNames.Clear();
                for (int i = 0; i < monsterNameCount; i++)
                {
                    string name = reader.ReadString() ?? string.Empty;
                    MonsterNames.Add(name);
                }
            }
            else
            {
                // Initialize empty collections for inactive events
                ActiveModifiers ??= new List<MapEventModifier>();
                MonsterNames ??= new List<string>();
            }
        }

        protected override void WritePacket(BinaryWriter writer)
        {
            writer.Write(Active);
            
            // An inactive event writes only the false flag, a one-byte body, which matches the
            // early stop in ReadPacket.
            if (Active)
            {
                writer.Write(EventName ?? string.Empty);
                writer.Write((byte)EventType);
                
                // Schedule-specific data
                writer.Write(MonstersRemaining);
                writer.Write(CurrentWave);
                writer.Write(TotalWaves);
                writer.Write(DamageDealt);
                writer.Write(RequiredDamage);
                writer.Write(TimeRemaining);
                writer.Write(PreparationPhase);
                writer.Write(PreparationTimeRemaining);
                writer.Write(ProtectionAllyAlive);
                
                // Modifiers
                ActiveModifiers ??= new List<MapEventModifier>();
                // A null list is replaced with an empty one on the object being sent, so
                // WritePacket can change the instance it serializes.
                writer.Write(ActiveModifiers.Count);
                foreach (var modifier in ActiveModifiers)
                {
                    writer.Write((byte)modifier);
                }
                
                writer.Write(HasTimeLimit);
                
                // Write monster names
                MonsterNames ??= new List<string>();
                writer.Write(MonsterNames.Count);
                foreach (var name in MonsterNames)
                {
                    writer.Write(name ?? string.Empty);
                }
            }
        }
    }
}
