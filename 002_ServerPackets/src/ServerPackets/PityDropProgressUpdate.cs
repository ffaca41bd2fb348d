/*
 * Sends one updated PityDropEntryData followed by the BarJustFilled flag. The entry serializes
 * itself first, so the flag is the last byte of the body.
 */
using System;
using System.IO;
using MirNetwork;
using Shared.Data;

namespace ServerPackets
{
    public sealed class PityDropProgressUpdate : Packet
    {
        public override short Index => (short)ServerPacketIds.PityDropProgressUpdate;

        public PityDropEntryData Entry = new();
        public bool BarJustFilled;

        protected override void ReadPacket(BinaryReader reader)
        {
            Entry = new PityDropEntryData(reader);
            BarJustFilled = reader.ReadBoolean();
        }

        protected override void WritePacket(BinaryWriter writer)
        {
            Entry.Write(writer);
            writer.Write(BarJustFilled);
        }
    }
}
