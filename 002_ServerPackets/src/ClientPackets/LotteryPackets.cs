/*
 * Serializes client requests for the pity drop, lottery, bingo and roulette dialogs: opening them,
 * buying tickets, placing or removing bets, clearing and claiming. Each class derives from Packet
 * and ties Index to a ClientPacketIds value. Each class writes its fields in the same order it
 * reads them. Payload-free classes are identified by their id alone. String fields are written as
 * empty strings when null, because BinaryWriter rejects null.
 */
using System;
using System.Collections.Generic;
using System.IO;

namespace ClientPackets
{
    public sealed class OpenPityDropDialog : Packet
    {
        public override short Index => (short)ClientPacketIds.OpenPityDropDialog;

        protected override void ReadPacket(BinaryReader reader) { }
        protected override void WritePacket(BinaryWriter writer) { }
    }

    public sealed class OpenLottoDialog : Packet
    {
        public override short Index => (short)ClientPacketIds.OpenLottoDialog;

        protected override void ReadPacket(BinaryReader reader) { }
        protected override void WritePacket(BinaryWriter writer) { }
    }

    /// <summary>
    /// Sends NumbersRequired, then a counted list of chosen numbers, then the draw date, draw type
    /// and price. For Numbers {3, 7, 12}, the list part is a 4-byte count of 3 plus three 4-byte
    /// ints, 16 bytes in all.
    /// </summary>
    public sealed class BuyLottoTicket : Packet
    {
        public int NumbersRequired;
        /// <summary>
        /// Starts as an empty list. The wire count prefix always equals the list's length at write
        /// time.
        /// </summary>
        public List<int> Numbers = new List<int>();
        public DateTime DrawDate;
        public string DrawType = "";
        /// <summary>
        /// An unsigned 64-bit amount, so it cannot be negative on the wire.
        /// </summary>
        public ulong CustomPrice;

        public override short Index => (short)ClientPacketIds.BuyLottoTicket;

        /// <summary>
        /// The list is cleared before filling, so reading into a reused instance does not keep old
        /// numbers. NumbersRequired is read but never compared with the list count here.
        /// </summary>
        protected override void ReadPacket(BinaryReader reader)
        {
            NumbersRequired = reader.ReadInt32();
            // A zero or negative count skips the loop and leaves Numbers empty.
            int count = reader.ReadInt32();
            Numbers.Clear();
            for (int i = 0; i < count; i++)
                Numbers.Add(reader.ReadInt32());
            // FromBinary reverses ToBinary. It restores the ticks together with the DateTimeKind.
            DrawDate = DateTime.FromBinary(reader.ReadInt64());
            DrawType = reader.ReadString() ?? "";
            CustomPrice = reader.ReadUInt64();
        }

        protected override void WritePacket(BinaryWriter writer)
        {
            writer.Write(NumbersRequired);
            // A null list is written as count 0 with no entries, which the reader turns back into
            // an empty list.
            writer.Write(Numbers?.Count ?? 0);
            if (Numbers != null)
                foreach (var n in Numbers)
                    writer.Write(n);
            writer.Write(DrawDate.ToBinary());
            writer.Write(DrawType ?? "");
            writer.Write(CustomPrice);
        }
    }

    public sealed class ClaimLottoPrize : Packet
    {
        public override short Index => (short)ClientPacketIds.ClaimLottoPrize;

        protected override void ReadPacket(BinaryReader reader) { }
        protected override void WritePacket(BinaryWriter writer) { }
    }

    /// <summary>
    /// ClearType travels as free text. Neither method checks its value.
    /// </summary>
    public sealed class ClearLottoTickets : Packet
    {
        public string ClearType = "";

        public override short Index => (short)ClientPacketIds.ClearLottoTickets;

        protected override void ReadPacket(BinaryReader reader)
        {
            ClearType = reader.ReadString() ?? "";
        }

        protected override void WritePacket(BinaryWriter writer)
        {
            writer.Write(ClearType ?? "");
        }
    }

    public sealed class OpenBingoDialog : Packet
    {
        public override short Index => (short)ClientPacketIds.OpenBingoDialog;

        protected override void ReadPacket(BinaryReader reader) { }
        protected override void WritePacket(BinaryWriter writer) { }
    }

    /// <summary>
    /// A signed int, so zero or negative counts pass through unchecked.
    /// </summary>
    public sealed class BuyBingoTickets : Packet
    {
        public int TicketCount;

        public override short Index => (short)ClientPacketIds.BuyBingoTickets;

        protected override void ReadPacket(BinaryReader reader)
        {
            TicketCount = reader.ReadInt32();
        }

        protected override void WritePacket(BinaryWriter writer)
        {
            writer.Write(TicketCount);
        }
    }

    public sealed class ClaimBingoPrize : Packet
    {
        public override short Index => (short)ClientPacketIds.ClaimBingoPrize;

        protected override void ReadPacket(BinaryReader reader) { }
        protected override void WritePacket(BinaryWriter writer) { }
    }

    /// <summary>
    /// A one-byte flag: the writer emits 0 or 1, and the reader takes any nonzero byte as true.
    /// </summary>
    public sealed class ToggleBingoAutoMark : Packet
    {
        public bool AutoMark;

        public override short Index => (short)ClientPacketIds.ToggleBingoAutoMark;

        protected override void ReadPacket(BinaryReader reader)
        {
            AutoMark = reader.ReadBoolean();
        }

        protected override void WritePacket(BinaryWriter writer)
        {
            writer.Write(AutoMark);
        }
    }

    public sealed class ClearBingoTickets : Packet
    {
        public string ClearType = "";

        public override short Index => (short)ClientPacketIds.ClearBingoTickets;

        protected override void ReadPacket(BinaryReader reader)
        {
            ClearType = reader.ReadString() ?? "";
        }

        protected override void WritePacket(BinaryWriter writer)
        {
            writer.Write(ClearType ?? "");
        }
    }

    public sealed class OpenRouletteDialog : Packet
    {
        public override short Index => (short)ClientPacketIds.OpenRouletteDialog;

        protected override void ReadPacket(BinaryReader reader) { }
        protected override void WritePacket(BinaryWriter writer) { }
    }

    /// <summary>
    /// Numbers is a single string rather than a list like BuyLottoTicket's, so its inner format is
    /// not examined at this level. Amount is an unsigned 64-bit value.
    /// </summary>
    public sealed class PlaceRouletteBet : Packet
    {
        public string BetType = "";
        public string Numbers = "";
        public ulong Amount;

        public override short Index => (short)ClientPacketIds.PlaceRouletteBet;

        protected override void ReadPacket(BinaryReader reader)
        {
            BetType = reader.ReadString() ?? "";
            Numbers = reader.ReadString() ?? "";
            Amount = reader.ReadUInt64();
        }

        protected override void WritePacket(BinaryWriter writer)
        {
            writer.Write(BetType ?? "");
            writer.Write(Numbers ?? "");
            writer.Write(Amount);
        }
    }

    /// <summary>
    /// Has the same layout as PlaceRouletteBet. Only Index distinguishes a removal from a
    /// placement.
    /// </summary>
    public sealed class RemoveRouletteBet : Packet
    {
        public string BetType = "";
        public string Numbers = "";
        public ulong Amount;

        public override short Index => (short)ClientPacketIds.RemoveRouletteBet;

        protected override void ReadPacket(BinaryReader reader)
        {
            BetType = reader.ReadString() ?? "";
            Numbers = reader.ReadString() ?? "";
            Amount = reader.ReadUInt64();
        }

        protected override void WritePacket(BinaryWriter writer)
        {
            writer.Write(BetType ?? "");
            writer.Write(Numbers ?? "");
            writer.Write(Amount);
        }
    }

    public sealed class ClearRouletteBets : Packet
    {
        public override short Index => (short)ClientPacketIds.ClearRouletteBets;

        protected override void ReadPacket(BinaryReader reader) { }
        protected override void WritePacket(BinaryWriter writer) { }
    }

    public sealed class RepeatRouletteBets : Packet
    {
        public override short Index => (short)ClientPacketIds.RepeatRouletteBets;

        protected override void ReadPacket(BinaryReader reader) { }
        protected override void WritePacket(BinaryWriter writer) { }
    }

    /// <summary>
    /// Sends one 4-byte signed int, with no range check.
    /// </summary>
    public sealed class RouletteSpinComplete : Packet
    {
        public int Number;

        public override short Index => (short)ClientPacketIds.RouletteSpinComplete;

        protected override void ReadPacket(BinaryReader reader)
        {
            Number = reader.ReadInt32();
        }

        protected override void WritePacket(BinaryWriter writer)
        {
            writer.Write(Number);
        }
    }
}
