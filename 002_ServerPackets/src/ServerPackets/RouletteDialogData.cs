/*
 * Serializes the server's roulette state. RouletteDialogData carries the full table view: bets,
 * pot and wheel state, history, limits, tournament status, chip stacks, betting window and group
 * lobby. RouletteSpinResult carries only what a spin reports. Both write scalars directly and each
 * list as an Int32 count followed by its entries, whose small classes pair a reading constructor
 * with a Write method in matching order. An optional winning number travels as a Boolean flag,
 * followed by an Int32 only when the flag is true. Every field is positional, so ReadPacket and
 * WritePacket must stay in lockstep whenever a field is added or moved.
 */
using System;
using System.Collections.Generic;
using System.IO;

namespace ServerPackets
{
    public sealed class RouletteDialogData : Packet
    {
        public override short Index => (short)ServerPacketIds.RouletteDialogData;

        /// <summary>
        /// Every list here starts empty and is cleared at the start of its read, so a reused packet
        /// keeps nothing from a previous read.
        /// </summary>
        public List<RouletteBetData> Bets = new();
        public ulong TotalPot;
        public bool WheelSpinning;
        /// <summary>
        /// Null means no winning number is present. On the wire a null costs one false byte, while
        /// 7 costs a true byte plus four bytes holding 7.
        /// </summary>
        public int? WinningNumber;
        public List<RouletteWinnerData> Winners = new List<RouletteWinnerData>();
        public List<RouletteHistoryData> History = new List<RouletteHistoryData>();
        public ulong MinBet;
        public ulong MaxBet;
        public int CurrentGameType;
        public bool TournamentActive;
        public bool TournamentWaiting;
        public bool PlayerInTournament;
        public ulong PlayerChips;
        public ulong TournamentEntryFee;
        public ulong TournamentStartingChips;
        public int TournamentMinPlayers;
        public int TournamentCurrentPlayers;
        public int TournamentPlayersNeeded;
        public int TournamentStartCountdownSeconds;
        public int TournamentMaxSpins;
        public int TournamentSpinsCompleted;
        public int TournamentSpinsRemaining;
        public List<RouletteLeaderboardData> TournamentLeaderboard = new List<RouletteLeaderboardData>();
        /// <summary>
        /// Maps a number to the chip amounts stacked on it. Each key is sent as an Int32, then an
        /// Int32 chip count, then that many UInt64 amounts.
        /// </summary>
        public Dictionary<int, List<ulong>> StackPiles = new Dictionary<int, List<ulong>>();
        public bool BettingWindowOpen;
        public int BetWaitTimeSeconds;
        /// <summary>
        /// Only the tick count is sent for this time, so the value read back has
        /// DateTimeKind.Unspecified whatever kind was written.
        /// </summary>
        public DateTime BettingWindowStartTime;
        public bool ShowDialog;
        public List<RouletteGroupLobbyMemberData> GroupLobbyMembers = new List<RouletteGroupLobbyMemberData>();
        public bool GroupLobbyRequireReady;
        public int GroupLobbyReadyCount;
        public bool AttentionCue;
        public bool CloseDialog;

        protected override void ReadPacket(BinaryReader reader)
        {
            // Each count is read right before its entries, and a count of zero or below leaves its
            // list empty.
            var betCount = reader.ReadInt32();
            Bets.Clear();
            for (int i = 0; i < betCount; i++)
            {
                Bets.Add(new RouletteBetData(reader));
            }
            TotalPot = reader.ReadUInt64();
            WheelSpinning = reader.ReadBoolean();
            // The flag decides whether an Int32 follows. Reading a value without checking the flag
            // would consume the next field, the winner count.
            bool hasWinningNumber = reader.ReadBoolean();
            if (hasWinningNumber)
                WinningNumber = reader.ReadInt32();
            else
                WinningNumber = null;
            var winnerCount = reader.ReadInt32();
            Winners.Clear();
            for (int i = 0; i < winnerCount; i++)
            {
                Winners.Add(new RouletteWinnerData(reader));
            }
            var historyCount = reader.ReadInt32();
            History.Clear();
            for (int i = 0; i < historyCount; i++)
            {
                History.Add(new RouletteHistoryData(reader));
            }
            MinBet = reader.ReadUInt64();
            MaxBet = reader.ReadUInt64();
            CurrentGameType = reader.ReadInt32();
            TournamentActive = reader.ReadBoolean();
            TournamentWaiting = reader.ReadBoolean();
            PlayerInTournament = reader.ReadBoolean();
            PlayerChips = reader.ReadUInt64();
            TournamentEntryFee = reader.ReadUInt64();
            TournamentStartingChips = reader.ReadUInt64();
            TournamentMinPlayers = reader.ReadInt32();
            TournamentCurrentPlayers = reader.ReadInt32();
            TournamentPlayersNeeded = reader.ReadInt32();
            TournamentStartCountdownSeconds = reader.ReadInt32();
            TournamentMaxSpins = reader.ReadInt32();
            TournamentSpinsCompleted = reader.ReadInt32();
            TournamentSpinsRemaining = reader.ReadInt32();
            var leaderboardCount = reader.ReadInt32();
            TournamentLeaderboard.Clear();
            for (int i = 0; i < leaderboardCount; i++)
            {
                TournamentLeaderboard.Add(new RouletteLeaderboardData(reader));
            }
            // Each pile is rebuilt as a new list. Because it is assigned through the indexer, a
            // repeated key keeps the last pile read.
            var stackCount = reader.ReadInt32();
            StackPiles.Clear();
            for (int i = 0; i < stackCount; i++)
            {
                var number = reader.ReadInt32();
                var chipCount = reader.ReadInt32();
                var chips = new List<ulong>();
                for (int j = 0; j < chipCount; j++)
                {
                    chips.Add(reader.ReadUInt64());
                }
                StackPiles[number] = chips;
            }
            BettingWindowOpen = reader.ReadBoolean();
            BetWaitTimeSeconds = reader.ReadInt32();
            // new DateTime(ticks) throws ArgumentOutOfRangeException if the ticks fall outside
            // DateTime's range.
            BettingWindowStartTime = new DateTime(reader.ReadInt64());
            ShowDialog = reader.ReadBoolean();
            var groupLobbyCount = reader.ReadInt32();
            GroupLobbyMembers.Clear();
            for (int i = 0; i < groupLobbyCount; i++)
            {
                GroupLobbyMembers.Add(new RouletteGroupLobbyMemberData(reader));
            }
            GroupLobbyRequireReady = reader.ReadBoolean();
            GroupLobbyReadyCount = reader.ReadInt32();
            AttentionCue = reader.ReadBoolean();
            CloseDialog = reader.ReadBoolean();
        }

        protected override void WritePacket(BinaryWriter writer)
        {
            // Each null list is written as a count of 0 with no entries, which ReadPacket turns
            // back into an empty list.
            writer.Write(Bets?.Count ?? 0);
            if (Bets != null)
            {
                foreach (var bet in Bets)
                {
                    bet.Write(writer);
                }
            }
            writer.Write(TotalPot);
            writer.Write(WheelSpinning);
            // Mirrors the read side: the flag always goes out, and the Int32 only when there is a
            // value.
            writer.Write(WinningNumber.HasValue);
            if (WinningNumber.HasValue)
                writer.Write(WinningNumber.Value);
            writer.Write(Winners?.Count ?? 0);
            if (Winners != null)
            {
                foreach (var winner in Winners)
                {
                    winner.Write(writer);
                }
            }
            writer.Write(History?.Count ?? 0);
            if (History != null)
            {
                foreach (var entry in History)
                {
                    entry.Write(writer);
                }
            }
            writer.Write(MinBet);
            writer.Write(MaxBet);
            writer.Write(CurrentGameType);
            writer.Write(TournamentActive);
            writer.Write(TournamentWaiting);
            writer.Write(PlayerInTournament);
            writer.Write(PlayerChips);
            writer.Write(TournamentEntryFee);
            writer.Write(TournamentStartingChips);
            writer.Write(TournamentMinPlayers);
            writer.Write(TournamentCurrentPlayers);
            writer.Write(TournamentPlayersNeeded);
            writer.Write(TournamentStartCountdownSeconds);
            writer.Write(TournamentMaxSpins);
            writer.Write(TournamentSpinsCompleted);
            writer.Write(TournamentSpinsRemaining);
            writer.Write(TournamentLeaderboard?.Count ?? 0);
            if (TournamentLeaderboard != null)
            {
                foreach (var entry in TournamentLeaderboard)
                {
                    entry.Write(writer);
                }
            }
            // Piles go out in the dictionary's enumeration order. For example, key 17 holding
            // chips 100 and 500 writes 17, 2, 100, 500.
            writer.Write(StackPiles?.Count ?? 0);
            if (StackPiles != null)
            {
                foreach (var kvp in StackPiles)
                {
                    writer.Write(kvp.Key);
                    // A null pile is written as zero chips and reads back as an empty list under
                    // the same key.
                    writer.Write(kvp.Value?.Count ?? 0);
                    if (kvp.Value != null)
                    {
                        foreach (var chip in kvp.Value)
                        {
                            writer.Write(chip);
                        }
                    }
                }
            }
            writer.Write(BettingWindowOpen);
            writer.Write(BetWaitTimeSeconds);
            // Written as raw ticks to pair with the new DateTime(ticks) call in ReadPacket.
            writer.Write(BettingWindowStartTime.Ticks);
            writer.Write(ShowDialog);
            writer.Write(GroupLobbyMembers?.Count ?? 0);
            if (GroupLobbyMembers != null)
            {
                foreach (var member in GroupLobbyMembers)
                {
                    member.Write(writer);
                }
            }
            writer.Write(GroupLobbyRequireReady);
            writer.Write(GroupLobbyReadyCount);
            writer.Write(AttentionCue);
            writer.Write(CloseDialog);
        }
    }

    /// <summary>
    /// Carries a spin outcome in a shorter layout: the spinning flag, an optional winning number,
    /// counted winners, the pot and a duration, in that order.
    /// </summary>
    public sealed class RouletteSpinResult : Packet
    {
        public override short Index => (short)ServerPacketIds.RouletteSpinResult;

        public bool Spinning;
        public int? WinningNumber;
        public List<RouletteWinnerData> Winners = new List<RouletteWinnerData>();
        public ulong TotalPot;
        public int DurationSeconds;

        protected override void ReadPacket(BinaryReader reader)
        {
            Spinning = reader.ReadBoolean();
            // Uses the same optional layout as RouletteDialogData: one Boolean, then an Int32 only
            // when it is true.
            bool hasWin = reader.ReadBoolean();
            if (hasWin)
                WinningNumber = reader.ReadInt32();
            else
                WinningNumber = null;
            var count = reader.ReadInt32();
            Winners.Clear();
            for (int i = 0; i < count; i++)
            {
                Winners.Add(new RouletteWinnerData(reader));
            }
            TotalPot = reader.ReadUInt64();
            DurationSeconds = reader.ReadInt32();
        }

        protected override void WritePacket(BinaryWriter writer)
        {
            writer.Write(Spinning);
            writer.Write(WinningNumber.HasValue);
            if (WinningNumber.HasValue)
                writer.Write(WinningNumber.Value);
            writer.Write(Winners?.Count ?? 0);
            if (Winners != null)
            {
                foreach (var winner in Winners)
                {
                    winner.Write(writer);
                }
            }
            writer.Write(TotalPot);
            writer.Write(DurationSeconds);
        }
    }

    /// <summary>
    /// Holds one bet as an Int32 id, two strings, a UInt64 amount and the character name. Numbers
    /// travels as a single string and is not parsed here.
    /// </summary>
    public class RouletteBetData
    {
        public int BetId;
        public string BetType = "";
        public string Numbers = "";
        public ulong Amount;
        public string CharacterName = "";

        public RouletteBetData() { }

        public RouletteBetData(BinaryReader reader)
        {
            BetId = reader.ReadInt32();
            BetType = reader.ReadString() ?? "";
            Numbers = reader.ReadString() ?? "";
            Amount = reader.ReadUInt64();
            CharacterName = reader.ReadString() ?? "";
        }

        public void Write(BinaryWriter writer)
        {
            writer.Write(BetId);
            // Null strings are sent as empty because BinaryWriter.Write throws on null.
            writer.Write(BetType ?? "");
            writer.Write(Numbers ?? "");
            writer.Write(Amount);
            writer.Write(CharacterName ?? "");
        }
    }

    public class RouletteWinnerData
    {
        public string CharacterName = "";
        public ulong PrizeAmount;
        public string BetType = "";

        public RouletteWinnerData() { }

        public RouletteWinnerData(BinaryReader reader)
        {
            CharacterName = reader.ReadString() ?? "";
            PrizeAmount = reader.ReadUInt64();
            BetType = reader.ReadString() ?? "";
        }

        public void Write(BinaryWriter writer)
        {
            writer.Write(CharacterName ?? "");
            writer.Write(PrizeAmount);
            writer.Write(BetType ?? "");
        }
    }

    /// <summary>
    /// SpinTime uses ToBinary and FromBinary, which keep the DateTime's kind, unlike
    /// BettingWindowStartTime, which is sent as plain ticks.
    /// </summary>
    public class RouletteHistoryData
    {
        public int Number;
        public DateTime SpinTime;
        public ulong TotalPot;
        public int WinnerCount;

        public RouletteHistoryData() { }

        public RouletteHistoryData(BinaryReader reader)
        {
            Number = reader.ReadInt32();
            SpinTime = DateTime.FromBinary(reader.ReadInt64());
            TotalPot = reader.ReadUInt64();
            WinnerCount = reader.ReadInt32();
        }

        public void Write(BinaryWriter writer)
        {
            writer.Write(Number);
            writer.Write(SpinTime.ToBinary());
            writer.Write(TotalPot);
            writer.Write(WinnerCount);
        }
    }
    /// <summary>
    /// Rank travels as its own Int32, separate from list position, and nothing here orders the list
    /// by it.
    /// </summary>
    public class RouletteLeaderboardData
    {
        public string CharacterName = "";
        public ulong Chips;
        public int Rank;

        public RouletteLeaderboardData() { }

        public RouletteLeaderboardData(BinaryReader reader)
        {
            CharacterName = reader.ReadString() ?? "";
            Chips = reader.ReadUInt64();
            Rank = reader.ReadInt32();
        }

        public void Write(BinaryWriter writer)
        {
            writer.Write(CharacterName ?? "");
            writer.Write(Chips);
            writer.Write(Rank);
        }
    }

    /// <summary>
    /// A lobby member is a length-prefixed name followed by three Boolean bytes in the order
    /// BoughtIn, Ready, IsGroupLeader.
    /// </summary>
    public class RouletteGroupLobbyMemberData
    {
        public string CharacterName = "";
        public bool BoughtIn;
        public bool Ready;
        public bool IsGroupLeader;

        public RouletteGroupLobbyMemberData() { }

        public RouletteGroupLobbyMemberData(BinaryReader reader)
        {
            CharacterName = reader.ReadString() ?? "";
            BoughtIn = reader.ReadBoolean();
            Ready = reader.ReadBoolean();
            IsGroupLeader = reader.ReadBoolean();
        }

        public void Write(BinaryWriter writer)
        {
            writer.Write(CharacterName ?? "");
            writer.Write(BoughtIn);
            writer.Write(Ready);
            writer.Write(IsGroupLeader);
        }
    }
}
