/*
 * Carries the pity-drop dialog: the current map index and title, then two count-prefixed lists of
 * PityDropEntryData, AllEntries first and CurrentMapEntries second. Each entry reads and writes
 * itself, so the lists must be read in the same order they were written.
 */
using System;
using System.Collections.Generic;
using System.IO;
using MirNetwork;
using Shared.Data;

namespace ServerPackets
{
    public sealed class PityDropDialogData : Packet
    {
        public override short Index => (short)ServerPacketIds.PityDropDialogData;

        public int CurrentMapIndex;
        public string CurrentMapTitle = string.Empty;
        public List<PityDropEntryData> AllEntries = new();
        public List<PityDropEntryData> CurrentMapEntries = new();

        protected override void ReadPacket(BinaryReader reader)
        {
            CurrentMapIndex = reader.ReadInt32();
            CurrentMapTitle = reader.ReadString()!;

            int allCount = reader.ReadInt32();
            AllEntries.Clear();
            for (int i = 0; i < allCount; i++)
                AllEntries.Add(new PityDropEntryData(reader));

            int mapCount = reader.ReadInt32();
            CurrentMapEntries.Clear();
            for (int i = 0; i < mapCount; i++)
                CurrentMapEntries.Add(new PityDropEntryData(reader));
        }

        protected override void WritePacket(BinaryWriter writer)
        {
            writer.Write(CurrentMapIndex);
            // A null title is sent as an empty string, and ReadPacket reads it back as empty.
            writer.Write(CurrentMapTitle ?? string.Empty);

            writer.Write(AllEntries?.Count ?? 0);
            if (AllEntries != null)
                foreach (var e in AllEntries) e.Write(writer);

            writer.Write(CurrentMapEntries?.Count ?? 0);
            if (CurrentMapEntries != null)
                foreach (var e in CurrentMapEntries) e.Write(writer);
        }
    }
}
