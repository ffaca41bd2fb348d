/*
 * Lotto state goes from server to client in three packets: LottoDialogData carries the dialog
 * contents, LottoDrawLive carries the numbers of a draw in progress, and LottoDrawResult carries
 * the outcome. Each packet writes count-prefixed lists, length-prefixed strings and fixed-size
 * values, and its reader consumes them in the same order. Nested records (tickets, ticket types
 * with their prize tiers, draw history with winners, draw dates) each pair a reader constructor
 * with a Write method. The packets call these one after another, with no length markers between
 * them. A null list or string on the sending side becomes an empty one on the receiving side.
 */
using System;
using System.Collections.Generic;
using System.IO;
using MirNetwork;

namespace ServerPackets
{
    /// <summary>
    /// Snapshot of the full lotto dialog. The wire order is tickets, unclaimed prizes, jackpot,
    /// next draw time, last winning numbers, the optional last draw time, ticket types, number
    /// range, history, draw dates, then the three custom-price fields.
    /// </summary>
    public sealed class LottoDialogData : Packet
    {
        public override short Index => (short)ServerPacketIds.LottoDialogData;
        
        public List<LottoTicketData> Tickets = new();
        public ulong UnclaimedPrizes;
        public ulong CurrentJackpot;
        public DateTime NextDrawTime;
        public List<int> LastWinningNumbers = new();
        public DateTime? LastDrawTime;
        public List<LottoTicketTypeData> TicketTypes = new();
        public LottoNumberRange NumberRange = new();
        public List<LottoDrawHistoryData> DrawHistory = new();
        public List<LottoDrawDateData> AvailableDrawDates = new();
        public bool AllowCustomPrice;
        public uint MinCustomPrice;
        public uint MaxCustomPrice;

        /// <summary>
        /// Every list is cleared or filled from empty before reading, so a reused packet holds only
        /// the newly read entries. A negative count reads no items.
        /// </summary>
        protected override void ReadPacket(BinaryReader reader)
        {
            int ticketCount = reader.ReadInt32();
            Tickets.Clear();
            for (int i = 0; i < ticketCount; i++)
            {
                Tickets.Add(new LottoTicketData(reader));
            }

            UnclaimedPrizes = reader.ReadUInt64();
            CurrentJackpot = reader.ReadUInt64();
            // NextDrawTime is always sent as eight bytes with no presence flag, unlike
            // LastDrawTime, which can be null.
            NextDrawTime = DateTime.FromBinary(reader.ReadInt64());
            
            int numberCount = reader.ReadInt32();
            LastWinningNumbers.Clear();
            for (int i = 0; i < numberCount; i++)
            {
                LastWinningNumbers.Add(reader.ReadInt32());
            }
            
            // The presence byte decides whether eight more bytes follow. A false byte leaves
            // LastDrawTime null, and the next read starts at the ticket-type count.
            if (reader.ReadBoolean())
            {
                LastDrawTime = DateTime.FromBinary(reader.ReadInt64());
            }
            else
            {
                LastDrawTime = null;
            }
            
            int typeCount = reader.ReadInt32();
            TicketTypes.Clear();
            for (int i = 0; i < typeCount; i++)
            {
                TicketTypes.Add(new LottoTicketTypeData(reader));
            }
            
            // The range is sent as two bare ints, Min then Max, with no flag. The reader writes
            // into the existing NumberRange object instead of creating a new one.
            NumberRange.Min = reader.ReadInt32();
            NumberRange.Max = reader.ReadInt32();
            
            int historyCount = reader.ReadInt32();
            DrawHistory.Clear();
            for (int i = 0; i < historyCount; i++)
            {
                DrawHistory.Add(new LottoDrawHistoryData(reader));
            }
            
            int dateCount = reader.ReadInt32();
            AvailableDrawDates.Clear();
            for (int i = 0; i < dateCount; i++)
            {
                AvailableDrawDates.Add(new LottoDrawDateData(reader));
            }
            
            // The custom-price fields are the last bytes of the packet, so anything appended later
            // must go after MaxCustomPrice on both sides.
            AllowCustomPrice = reader.ReadBoolean();
            MinCustomPrice = reader.ReadUInt32();
            MaxCustomPrice = reader.ReadUInt32();
        }

        /// <summary>
        /// The write order must match ReadPacket exactly. For example, swapping TicketTypes and
        /// NumberRange here would make the reader take the first ticket type's name bytes as the
        /// range.
        /// </summary>
        protected override void WritePacket(BinaryWriter writer)
        {
            writer.Write(Tickets?.Count ?? 0);
            if (Tickets != null)
            {
                foreach (var ticket in Tickets)
                {
                    ticket.Write(writer);
                }
            }

            writer.Write(UnclaimedPrizes);
            writer.Write(CurrentJackpot);
            writer.Write(NextDrawTime.ToBinary());
            
            writer.Write(LastWinningNumbers?.Count ?? 0);
            if (LastWinningNumbers != null)
            {
                foreach (var number in LastWinningNumbers)
                {
                    writer.Write(number);
                }
            }
            
            writer.Write(LastDrawTime.HasValue);
            if (LastDrawTime.HasValue)
            {
                writer.Write(LastDrawTime.Value.ToBinary());
            }
            
            writer.Write(TicketTypes?.Count ?? 0);
            if (TicketTypes != null)
            {
                foreach (var type in TicketTypes)
                {
                    type.Write(writer);
                }
            }
            
            writer.Write(NumberRange.Min);
            writer.Write(NumberRange.Max);
            
            writer.Write(DrawHistory?.Count ?? 0);
            if (DrawHistory != null)
            {
                foreach (var history in DrawHistory)
                {
                    history.Write(writer);
                }
            }
            
            writer.Write(AvailableDrawDates?.Count ?? 0);
            if (AvailableDrawDates != null)
            {
                foreach (var date in AvailableDrawDates)
                {
                    date.Write(writer);
                }
            }
            
            writer.Write(AllowCustomPrice);
            writer.Write(MinCustomPrice);
            writer.Write(MaxCustomPrice);
        }
    }

    /// <summary>
    /// One selectable draw date with its label and the names of the ticket types allowed for it.
    /// For example, a date with an empty label and the types "A" and "BC" takes 8+1+4+2+3 = 18
    /// bytes.
    /// </summary>
    public class LottoDrawDateData
    {
        public DateTime DrawDateTime;
        public string DisplayText = "";
        public List<string> AllowedTicketTypes = new();

        public LottoDrawDateData() { }

        public LottoDrawDateData(BinaryReader reader)
        {
            DrawDateTime = DateTime.FromBinary(reader.ReadInt64());
            DisplayText = reader.ReadString() ?? "";
            int typeCount = reader.ReadInt32();
            // This reader assigns a new list instead of clearing, so the field is non-null after
            // reading even if it was null before.
            AllowedTicketTypes = new List<string>();
            for (int i = 0; i < typeCount; i++)
            {
                AllowedTicketTypes.Add(reader.ReadString() ?? "");
            }
        }

        public void Write(BinaryWriter writer)
        {
            writer.Write(DrawDateTime.ToBinary());
            writer.Write(DisplayText ?? "");
            writer.Write(AllowedTicketTypes?.Count ?? 0);
            if (AllowedTicketTypes != null)
            {
                foreach (var type in AllowedTicketTypes)
                {
                    writer.Write(type ?? "");
                }
            }
        }
    }

    /// <summary>
    /// Live draw update: a count-prefixed list of winning numbers, then the draw type string. A
    /// null list and a null string both go out as empty.
    /// </summary>
    public sealed class LottoDrawLive : Packet
    {
        public override short Index => (short)ServerPacketIds.LottoDrawLive;
        
        public List<int> WinningNumbers = new();
        public string DrawType = "";

        protected override void ReadPacket(BinaryReader reader)
        {
            int numberCount = reader.ReadInt32();
            WinningNumbers.Clear();
            for (int i = 0; i < numberCount; i++)
            {
                WinningNumbers.Add(reader.ReadInt32());
            }
            DrawType = reader.ReadString() ?? "";
        }

        protected override void WritePacket(BinaryWriter writer)
        {
            writer.Write(WinningNumbers?.Count ?? 0);
            if (WinningNumbers != null)
            {
                foreach (var number in WinningNumbers)
                {
                    writer.Write(number);
                }
            }
            writer.Write(DrawType ?? "");
        }
    }

    /// <summary>
    /// Draw outcome: the winning numbers, then the jackpot flag, winner count and jackpot amount,
    /// written as fixed-size values in that order.
    /// </summary>
    public sealed class LottoDrawResult : Packet
    {
        public override short Index => (short)ServerPacketIds.LottoDrawResult;
        
        public List<int> WinningNumbers = new();
        public bool HasJackpotWinner;
        public int WinnerCount;
        public ulong JackpotAmount;

        protected override void ReadPacket(BinaryReader reader)
        {
            int numberCount = reader.ReadInt32();
            WinningNumbers.Clear();
            for (int i = 0; i < numberCount; i++)
            {
                WinningNumbers.Add(reader.ReadInt32());
            }
            
            HasJackpotWinner = reader.ReadBoolean();
            WinnerCount = reader.ReadInt32();
            JackpotAmount = reader.ReadUInt64();
        }

        protected override void WritePacket(BinaryWriter writer)
        {
            writer.Write(WinningNumbers?.Count ?? 0);
            if (WinningNumbers != null)
            {
                foreach (var number in WinningNumbers)
                {
                    writer.Write(number);
                }
            }
            
            writer.Write(HasJackpotWinner);
            writer.Write(WinnerCount);
            writer.Write(JackpotAmount);
        }
    }

    /// <summary>
    /// One lotto ticket as it is serialized inside LottoDialogData. For example, a ticket with 6
    /// numbers and an empty DrawType takes 4+4+24+4+8+8+1+1+8+4 = 66 bytes.
    /// </summary>
    public class LottoTicketData
    {
        public int TicketId;
        public List<int> Numbers = new();
        public int TicketTypeNumbersRequired;
        public DateTime PurchaseTime;
        public DateTime DrawDate;
        public string DrawType = "";
        public bool Claimed;
        public ulong PrizeAmount;
        public int Matches;

        public LottoTicketData() { }

        public LottoTicketData(BinaryReader reader)
        {
            TicketId = reader.ReadInt32();
            
            int numberCount = reader.ReadInt32();
            Numbers.Clear();
            for (int i = 0; i < numberCount; i++)
            {
                Numbers.Add(reader.ReadInt32());
            }
            
            // This int is read right after the number list and before the two dates; moving it
            // changes where every later field is read from.
            TicketTypeNumbersRequired = reader.ReadInt32();
            PurchaseTime = DateTime.FromBinary(reader.ReadInt64());
            DrawDate = DateTime.FromBinary(reader.ReadInt64());
            DrawType = reader.ReadString() ?? "";
            Claimed = reader.ReadBoolean();
            PrizeAmount = reader.ReadUInt64();
            Matches = reader.ReadInt32();
        }

        public void Write(BinaryWriter writer)
        {
            writer.Write(TicketId);
            
            writer.Write(Numbers?.Count ?? 0);
            if (Numbers != null)
            {
                foreach (var number in Numbers)
                {
                    writer.Write(number);
                }
            }
            
            writer.Write(TicketTypeNumbersRequired);
            writer.Write(PurchaseTime.ToBinary());
            writer.Write(DrawDate.ToBinary());
            writer.Write(DrawType ?? "");
            writer.Write(Claimed);
            writer.Write(PrizeAmount);
            writer.Write(Matches);
        }
    }

    /// <summary>
    /// Ticket type definition. Its prize tiers are a count-prefixed list of PrizeTierData records
    /// nested between the description and AllowCustomPrice.
    /// </summary>
    public class LottoTicketTypeData
    {
        public string Name = "";
        public int NumbersRequired;
        public uint Price;
        public double PrizeMultiplier;
        public string Description = "";
        public List<PrizeTierData> PrizeTiers = new();
        public bool AllowCustomPrice;

        public LottoTicketTypeData() { }

        public LottoTicketTypeData(BinaryReader reader)
        {
            Name = reader.ReadString() ?? "";
            NumbersRequired = reader.ReadInt32();
            Price = reader.ReadUInt32();
            // PrizeMultiplier travels as an eight-byte IEEE double and is read back bit for bit.
            PrizeMultiplier = reader.ReadDouble();
            Description = reader.ReadString() ?? "";
            
            int tierCount = reader.ReadInt32();
            PrizeTiers.Clear();
            for (int i = 0; i < tierCount; i++)
            {
                PrizeTiers.Add(new PrizeTierData(reader));
            }
            
            AllowCustomPrice = reader.ReadBoolean();
        }

        public void Write(BinaryWriter writer)
        {
            writer.Write(Name ?? "");
            writer.Write(NumbersRequired);
            writer.Write(Price);
            writer.Write(PrizeMultiplier);
            writer.Write(Description ?? "");
            
            writer.Write(PrizeTiers?.Count ?? 0);
            if (PrizeTiers != null)
            {
                foreach (var tier in PrizeTiers)
                {
                    tier.Write(writer);
                }
            }
            
            writer.Write(AllowCustomPrice);
        }
    }

    /// <summary>
    /// One prize tier: a match count, a gold amount as uint, and a type string, always in that
    /// order.
    /// </summary>
    public class PrizeTierData
    {
        public int Matches;
        public uint PrizeGold;
        public string PrizeType = "";

        public PrizeTierData() { }

        public PrizeTierData(BinaryReader reader)
        {
            Matches = reader.ReadInt32();
            PrizeGold = reader.ReadUInt32();
            PrizeType = reader.ReadString() ?? "";
        }

        public void Write(BinaryWriter writer)
        {
            writer.Write(Matches);
            writer.Write(PrizeGold);
            writer.Write(PrizeType ?? "");
        }
    }

    /// <summary>
    /// Plain holder for the number range. It has no serializer of its own; LottoDialogData writes
    /// and reads Min and Max inline.
    /// </summary>
    public class LottoNumberRange
    {
        public int Min;
        public int Max;
    }

    /// <summary>
    /// Summary of one draw, nested in LottoDialogData's history. The wire order puts DrawType
    /// directly after DrawTime, ahead of the winning numbers, which differs from the order the
    /// fields are declared in.
    /// </summary>
    public class LottoDrawHistoryData
    {
        public DateTime DrawTime;
        public List<int> WinningNumbers = new();
        public int WinnerCount;
        public ulong TotalPrizes;
        public bool HadJackpotWinner;
        public string DrawType = "";
        public List<LottoWinnerInfoData> Winners = new();

        public LottoDrawHistoryData() { }

        public LottoDrawHistoryData(BinaryReader reader)
        {
            DrawTime = DateTime.FromBinary(reader.ReadInt64());
            // Both the reader and Write handle DrawType second; changing its position on only one
            // side would misread every following field.
            DrawType = reader.ReadString() ?? "";
            
            int numberCount = reader.ReadInt32();
            WinningNumbers.Clear();
            for (int i = 0; i < numberCount; i++)
            {
                WinningNumbers.Add(reader.ReadInt32());
            }
            
            WinnerCount = reader.ReadInt32();
            TotalPrizes = reader.ReadUInt64();
            HadJackpotWinner = reader.ReadBoolean();
            
            int winnerCount = reader.ReadInt32();
            Winners.Clear();
            for (int i = 0; i < winnerCount; i++)
            {
                Winners.Add(new LottoWinnerInfoData(reader));
            }
        }

        public void Write(BinaryWriter writer)
        {
            writer.Write(DrawTime.ToBinary());
            writer.Write(DrawType ?? "");
            
            writer.Write(WinningNumbers?.Count ?? 0);
            if (WinningNumbers != null)
            {
                foreach (var number in WinningNumbers)
                {
                    writer.Write(number);
                }
            }
            
            writer.Write(WinnerCount);
            writer.Write(TotalPrizes);
            writer.Write(HadJackpotWinner);
            
            writer.Write(Winners?.Count ?? 0);
            if (Winners != null)
            {
                foreach (var winner in Winners)
                {
                    winner.Write(writer);
                }
            }
        }
    }

    /// <summary>
    /// Winner entry inside LottoDrawHistoryData: name, match count and prize, serialized in the
    /// same order by the reader constructor and Write.
    /// </summary>
    public class LottoWinnerInfoData
    {
        public string CharacterName = "";
        public int Matches;
        public ulong PrizeAmount;

        public LottoWinnerInfoData() { }

        public LottoWinnerInfoData(BinaryReader reader)
        {
            CharacterName = reader.ReadString() ?? "";
            Matches = reader.ReadInt32();
            PrizeAmount = reader.ReadUInt64();
        }

        public void Write(BinaryWriter writer)
        {
            writer.Write(CharacterName ?? "");
            writer.Write(Matches);
            writer.Write(PrizeAmount);
        }
    }
}
