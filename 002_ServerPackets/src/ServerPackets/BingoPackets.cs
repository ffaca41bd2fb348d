/*
 * Bingo state goes from server to client in two packets: BingoDialogData carries the whole dialog
 * state and BingoDrawLive carries draw progress and winners. Each class writes its fields as
 * fixed-size binary values, length-prefixed strings and count-prefixed lists. Its reader consumes
 * them in exactly the same order, so a field added or moved on one side must be moved on the
 * other. The nested records (tickets, prize settings, history, winners) each have a reader
 * constructor and a Write method, which the packets call in sequence. A null list is sent as count
 * 0 and arrives as an empty list.
 */
using System;
using System.Collections.Generic;
using System.IO;
using MirNetwork;

namespace ServerPackets
{
    /// <summary>
    /// Snapshot of the full bingo dialog. Both methods walk the same sequence: tickets, unclaimed
    /// prizes, game flag, drawn numbers, five settings and counters, the optional start time, prize
    /// settings, then history.
    /// </summary>
    public sealed class BingoDialogData : Packet
    {
        public override short Index => (short)ServerPacketIds.BingoDialogData;
        
        public List<BingoTicketData> Tickets = new();
        public ulong UnclaimedPrizes;
        public bool GameInProgress;
        public List<int> CurrentDrawnNumbers = new();
        public uint TicketPrice;
        public int MaxTicketsPerPlayer;
        public int MinimumPlayers;
        public int StartDelaySeconds;
        public int CurrentPlayerCount;
        public DateTime? GameStartTime;
        public BingoPrizeSettingsData PrizeSettings = new();
        public List<BingoGameHistoryData> GameHistory = new();

        /// <summary>
        /// Each list is cleared before it is filled, so reading into a reused packet replaces its
        /// contents instead of appending. A negative count leaves the list empty because the loop
        /// never runs.
        /// </summary>
        protected override void ReadPacket(BinaryReader reader)
        {
            int ticketCount = reader.ReadInt32();
            Tickets.Clear();
            for (int i = 0; i < ticketCount; i++)
            {
                Tickets.Add(new BingoTicketData(reader));
            }

            UnclaimedPrizes = reader.ReadUInt64();
            GameInProgress = reader.ReadBoolean();
            
            int numberCount = reader.ReadInt32();
            CurrentDrawnNumbers.Clear();
            for (int i = 0; i < numberCount; i++)
            {
                CurrentDrawnNumbers.Add(reader.ReadInt32());
            }
            
            TicketPrice = reader.ReadUInt32();
            MaxTicketsPerPlayer = reader.ReadInt32();
            MinimumPlayers = reader.ReadInt32();
            StartDelaySeconds = reader.ReadInt32();
            CurrentPlayerCount = reader.ReadInt32();
            
            // The start time is optional. A presence byte comes first, and the eight-byte value
            // follows only when that byte is true, matching the HasValue branch in WritePacket.
            // For example, a null time costs 1 byte and a set time costs 9.
            if (reader.ReadBoolean())
            {
                // ToBinary and FromBinary carry the DateTimeKind along with the ticks, and a Local
                // value is converted into the reading machine's local zone.
                GameStartTime = DateTime.FromBinary(reader.ReadInt64());
            }
            else
            {
                GameStartTime = null;
            }
            
            // The settings block has no count or presence flag, so this read depends on
            // BingoPrizeSettingsData consuming exactly the fields its Write produced.
            PrizeSettings = new BingoPrizeSettingsData(reader);
            
            int historyCount = reader.ReadInt32();
            GameHistory.Clear();
            for (int i = 0; i < historyCount; i++)
            {
                GameHistory.Add(new BingoGameHistoryData(reader));
            }
        }

        /// <summary>
        /// The write order must mirror ReadPacket field for field. Each count is written before its
        /// items so the reader knows how many entries to loop over.
        /// </summary>
        protected override void WritePacket(BinaryWriter writer)
        {
            // Tickets
            writer.Write(Tickets?.Count ?? 0);
            if (Tickets != null)
            {
                foreach (var ticket in Tickets)
                {
                    ticket.Write(writer);
                }
            }

            writer.Write(UnclaimedPrizes);
            writer.Write(GameInProgress);
            
            writer.Write(CurrentDrawnNumbers?.Count ?? 0);
            if (CurrentDrawnNumbers != null)
            {
                foreach (var number in CurrentDrawnNumbers)
                {
                    writer.Write(number);
                }
            }
            
            writer.Write(TicketPrice);
            writer.Write(MaxTicketsPerPlayer);
            writer.Write(MinimumPlayers);
            writer.Write(StartDelaySeconds);
            writer.Write(CurrentPlayerCount);
            
            writer.Write(GameStartTime.HasValue);
            if (GameStartTime.HasValue)
            {
                writer.Write(GameStartTime.Value.ToBinary());
            }
            
            // The settings object writes a fixed 76 bytes: 3 ulongs (24), 4 bools (4) and 3
            // decimals (48).
            PrizeSettings.Write(writer);
            
            writer.Write(GameHistory?.Count ?? 0);
            if (GameHistory != null)
            {
                foreach (var history in GameHistory)
                {
                    history.Write(writer);
                }
            }
        }
    }

    /// <summary>
    /// Live draw update. On the wire GameStarted comes first, ahead of the number list, which
    /// differs from the order the fields are declared in; only the read and write order defines the
    /// format.
    /// </summary>
    public sealed class BingoDrawLive : Packet
    {
        public override short Index => (short)ServerPacketIds.BingoDrawLive;
        
        public List<int> DrawnNumbers = new();
        public List<BingoWinnerInfo> Winners = new();
        public bool GameStarted;
        public int CountdownSeconds;
        public bool IsGameEnd;

        protected override void ReadPacket(BinaryReader reader)
        {
            GameStarted = reader.ReadBoolean();
            
            int numberCount = reader.ReadInt32();
            DrawnNumbers.Clear();
            for (int i = 0; i < numberCount; i++)
            {
                DrawnNumbers.Add(reader.ReadInt32());
            }
            
            int winnerCount = reader.ReadInt32();
            Winners.Clear();
            for (int i = 0; i < winnerCount; i++)
            {
                // Winners have no serializer of their own here. Each one is read inline as name,
                // prize and win type, the same byte layout that BingoWinnerInfoData.Write
                // produces.
                Winners.Add(new BingoWinnerInfo
                {
                    CharacterName = reader.ReadString(),
                    PrizeAmount = reader.ReadUInt64(),
                    WinType = reader.ReadString()
                });
            }
            
            CountdownSeconds = reader.ReadInt32();
            IsGameEnd = reader.ReadBoolean();
        }

        protected override void WritePacket(BinaryWriter writer)
        {
            writer.Write(GameStarted);
            
            writer.Write(DrawnNumbers?.Count ?? 0);
            if (DrawnNumbers != null)
            {
                foreach (var number in DrawnNumbers)
                {
                    writer.Write(number);
                }
            }
            
            writer.Write(Winners?.Count ?? 0);
            if (Winners != null)
            {
                foreach (var winner in Winners)
                {
                    // Null names and win types are sent as empty strings, so the reader always
                    // finds a length-prefixed string at these positions.
                    writer.Write(winner.CharacterName ?? "");
                    writer.Write(winner.PrizeAmount);
                    writer.Write(winner.WinType ?? "");
                }
            }
            
            writer.Write(CountdownSeconds);
            writer.Write(IsGameEnd);
        }
    }

    /// <summary>
    /// One bingo ticket as it is serialized inside BingoDialogData: the grid and marked numbers are
    /// count-prefixed int lists, followed by fixed fields. For example, a ticket with 25 grid
    /// numbers, 3 marked numbers and an empty WinType takes 4+4+100+4+12+8+8+1+8+1 = 150 bytes.
    /// </summary>
    public class BingoTicketData
    {
        public int TicketId;
        public List<int> Grid = new();
        public List<int> MarkedNumbers = new();
        public DateTime PurchaseTime;
        public DateTime GameDate;
        public bool Claimed;
        public ulong PrizeAmount;
        public string WinType = "";

        /// <summary>
        /// Parameterless constructor for building a ticket to send; the reader constructor is used
        /// on the receiving side.
        /// </summary>
        public BingoTicketData() { }

        public BingoTicketData(BinaryReader reader)
        {
            TicketId = reader.ReadInt32();
            
            int gridCount = reader.ReadInt32();
            Grid.Clear();
            for (int i = 0; i < gridCount; i++)
            {
                Grid.Add(reader.ReadInt32());
            }
            
            int markedCount = reader.ReadInt32();
            MarkedNumbers.Clear();
            for (int i = 0; i < markedCount; i++)
            {
                MarkedNumbers.Add(reader.ReadInt32());
            }
            
            PurchaseTime = DateTime.FromBinary(reader.ReadInt64());
            GameDate = DateTime.FromBinary(reader.ReadInt64());
            Claimed = reader.ReadBoolean();
            PrizeAmount = reader.ReadUInt64();
            WinType = reader.ReadString() ?? "";
        }

        /// <summary>
        /// Mirrors the reader constructor field for field. The nested record has no length marker,
        /// so an extra or missing write here shifts every field that follows it in the enclosing
        /// packet.
        /// </summary>
        public void Write(BinaryWriter writer)
        {
            writer.Write(TicketId);
            
            writer.Write(Grid?.Count ?? 0);
            if (Grid != null)
            {
                foreach (var number in Grid)
                {
                    writer.Write(number);
                }
            }
            
            writer.Write(MarkedNumbers?.Count ?? 0);
            if (MarkedNumbers != null)
            {
                foreach (var number in MarkedNumbers)
                {
                    writer.Write(number);
                }
            }
            
            writer.Write(PurchaseTime.ToBinary());
            writer.Write(GameDate.ToBinary());
            writer.Write(Claimed);
            writer.Write(PrizeAmount);
            writer.Write(WinType ?? "");
        }
    }

    /// <summary>
    /// A fixed set of fields with no counts or strings. The reader constructor and Write list them
    /// in the same order: amounts, then flags, then decimals.
    /// </summary>
    public class BingoPrizeSettingsData
    {
        public ulong SingleLinePrize;
        public ulong TwoLinesPrize;
        public ulong FullHousePrize;
        public bool EnableSingleLine;
        public bool EnableTwoLines;
        public bool EnableFullHouse;
        public bool UsePercentagePrizes;
        public decimal SingleLinePercentage;
        public decimal TwoLinesPercentage;
        public decimal FullHousePercentage;

        public BingoPrizeSettingsData() { }

        public BingoPrizeSettingsData(BinaryReader reader)
        {
            SingleLinePrize = reader.ReadUInt64();
            TwoLinesPrize = reader.ReadUInt64();
            FullHousePrize = reader.ReadUInt64();
            EnableSingleLine = reader.ReadBoolean();
            EnableTwoLines = reader.ReadBoolean();
            EnableFullHouse = reader.ReadBoolean();
            UsePercentagePrizes = reader.ReadBoolean();
            SingleLinePercentage = reader.ReadDecimal();
            TwoLinesPercentage = reader.ReadDecimal();
            FullHousePercentage = reader.ReadDecimal();
        }

        public void Write(BinaryWriter writer)
        {
            writer.Write(SingleLinePrize);
            writer.Write(TwoLinesPrize);
            writer.Write(FullHousePrize);
            writer.Write(EnableSingleLine);
            writer.Write(EnableTwoLines);
            writer.Write(EnableFullHouse);
            writer.Write(UsePercentagePrizes);
            // Each decimal round-trips exactly, including its scale, so 12.50 arrives as 12.50 and
            // not as 12.5.
            writer.Write(SingleLinePercentage);
            writer.Write(TwoLinesPercentage);
            writer.Write(FullHousePercentage);
        }
    }

    /// <summary>
    /// Summary of one game, nested in BingoDialogData's history list. The drawn numbers and the
    /// winners are each count-prefixed, with the four totals written between them.
    /// </summary>
    public class BingoGameHistoryData
    {
        public DateTime GameTime;
        public List<int> DrawnNumbers = new();
        public int TotalTickets;
        public int TotalPlayers;
        public ulong TotalRevenue;
        public ulong TotalPrizes;
        public List<BingoWinnerInfoData> Winners = new();

        public BingoGameHistoryData() { }

        public BingoGameHistoryData(BinaryReader reader)
        {
            GameTime = DateTime.FromBinary(reader.ReadInt64());
            
            int drawnCount = reader.ReadInt32();
            DrawnNumbers.Clear();
            for (int i = 0; i < drawnCount; i++)
            {
                DrawnNumbers.Add(reader.ReadInt32());
            }
            
            TotalTickets = reader.ReadInt32();
            TotalPlayers = reader.ReadInt32();
            TotalRevenue = reader.ReadUInt64();
            TotalPrizes = reader.ReadUInt64();
            
            int winnerCount = reader.ReadInt32();
            Winners.Clear();
            for (int i = 0; i < winnerCount; i++)
            {
                Winners.Add(new BingoWinnerInfoData(reader));
            }
        }

        public void Write(BinaryWriter writer)
        {
            writer.Write(GameTime.ToBinary());
            
            writer.Write(DrawnNumbers?.Count ?? 0);
            if (DrawnNumbers != null)
            {
                foreach (var number in DrawnNumbers)
                {
                    writer.Write(number);
                }
            }
            
            writer.Write(TotalTickets);
            writer.Write(TotalPlayers);
            writer.Write(TotalRevenue);
            writer.Write(TotalPrizes);
            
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
    /// Winner entry for BingoDrawLive, which reads and writes these three fields itself.
    /// </summary>
    public class BingoWinnerInfo
    {
        public string CharacterName = "";
        public ulong PrizeAmount;
        public string WinType = "";
    }

    /// <summary>
    /// Winner entry inside BingoGameHistoryData. It serializes itself in the same name, prize, win
    /// type order that BingoDrawLive uses inline.
    /// </summary>
    public class BingoWinnerInfoData
    {
        public string CharacterName = "";
        public ulong PrizeAmount;
        public string WinType = "";

        public BingoWinnerInfoData() { }

        public BingoWinnerInfoData(BinaryReader reader)
        {
            CharacterName = reader.ReadString() ?? "";
            PrizeAmount = reader.ReadUInt64();
            WinType = reader.ReadString() ?? "";
        }

        public void Write(BinaryWriter writer)
        {
            writer.Write(CharacterName ?? "");
            writer.Write(PrizeAmount);
            writer.Write(WinType ?? "");
        }
    }
}
