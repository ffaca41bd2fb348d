/*
 * Server packets for card data, card collections, leaderboards and conquest scores. Each class
 * writes its fields with a BinaryWriter and reads them back in the same order. Every list is an
 * Int32 count followed by its entries, and nested records such as CardInfo or ConquestScorecard
 * load from and save to the same stream themselves. Reads append to the lists made by the field
 * initializers, except in UserCards, whose private helper builds new lists.
 */
using System.Collections.Generic;
using System.IO;

namespace ServerPackets
{
    /// <summary>
    /// Every card, card set and collection of the game.
    /// </summary>
    public sealed class CardData : Packet
    {
        /// <summary>
        /// The id this packet is tagged with, from ServerPacketIds.
        /// </summary>
        public override short Index => (short)ServerPacketIds.CardData;

        public List<CardInfo> Cards = new List<CardInfo>();
        public List<CardSet> Sets = new List<CardSet>();
        public List<CardCollection> Collections = new List<CardCollection>();

        /// <summary>
        /// Three counted lists in a fixed order: cards, then sets, then collections. The count
        /// variable is reused for each, and a count of zero or less reads nothing for that list.
        /// </summary>
        protected override void ReadPacket(BinaryReader reader)
        {
            int count = reader.ReadInt32();
            for (int i = 0; i < count; i++)
                Cards.Add(new CardInfo(reader));
            count = reader.ReadInt32();
            for (int i = 0; i < count; i++)
                Sets.Add(new CardSet(reader));
            count = reader.ReadInt32();
            for (int i = 0; i < count; i++)
                Collections.Add(new CardCollection(reader));
        }

        protected override void WritePacket(BinaryWriter writer)
        {
            writer.Write(Cards.Count);
            foreach (CardInfo card in Cards)
                card.Save(writer);
            writer.Write(Sets.Count);
            foreach (CardSet set in Sets)
                set.Save(writer);
            writer.Write(Collections.Count);
            foreach (CardCollection collection in Collections)
                collection.Save(writer);
        }
    }

    /// <summary>
    /// The player's cards and the set rewards ready to collect; shiny ones are index + 10000.
    /// </summary>
    public sealed class UserCards : Packet
    {
        public override short Index => (short)ServerPacketIds.UserCards;

        public List<int> Cards = new List<int>();
        public List<int> CardRewards = new List<int>();
        public int CardPoints;

        protected override void ReadPacket(BinaryReader reader)
        {
            // Cards is read before CardRewards, matching WritePacket. Both lists share one layout,
            // so swapping the order would silently put each list into the other's field.
            Cards = ReadList(reader);
            CardRewards = ReadList(reader);
            CardPoints = reader.ReadInt32();
        }

        protected override void WritePacket(BinaryWriter writer)
        {
            WriteList(writer, Cards);
            WriteList(writer, CardRewards);
            writer.Write(CardPoints);
        }

        /// <summary>
        /// Builds a new list from an Int32 count and that many Int32 values. Example: the stream
        /// values 2, 5, 10042 give [5, 10042].
        /// </summary>
        private static List<int> ReadList(BinaryReader reader)
        {
            List<int> list = new List<int>();
            int count = reader.ReadInt32();
            for (int i = 0; i < count; i++)
                list.Add(reader.ReadInt32());
            return list;
        }

        /// <summary>
        /// Writes the count, then each value as a four-byte Int32; a list of three values takes 16
        /// bytes.
        /// </summary>
        private static void WriteList(BinaryWriter writer, List<int> list)
        {
            writer.Write(list.Count);
            foreach (int value in list)
                writer.Write(value);
        }
    }

    /// <summary>
    /// The reply to CollectCardReward, with the same Set value.
    /// </summary>
    public sealed class CardRewardCollected : Packet
    {
        public override short Index => (short)ServerPacketIds.CardRewardCollected;

        public int Set;

        protected override void ReadPacket(BinaryReader reader)
        {
            Set = reader.ReadInt32();
        }

        protected override void WritePacket(BinaryWriter writer)
        {
            writer.Write(Set);
        }
    }

    /// <summary>
    /// Count is the size of the whole ranking, which may be more than the ranks sent.
    /// </summary>
    public sealed class CardRanking : Packet
    {
        public override short Index => (short)ServerPacketIds.CardRanking;

        public List<CardRankCharacterInfo> Ranks = new List<CardRankCharacterInfo>();
        public byte RankType;
        /// <summary>
        /// Sent separately from Ranks.Count: Ranks might hold 10 entries while Count is 250.
        /// </summary>
        public int Count;

        protected override void ReadPacket(BinaryReader reader)
        {
            int count = reader.ReadInt32();
            for (int i = 0; i < count; i++)
                Ranks.Add(new CardRankCharacterInfo(reader));
            RankType = reader.ReadByte();
            Count = reader.ReadInt32();
        }

        protected override void WritePacket(BinaryWriter writer)
        {
            writer.Write(Ranks.Count);
            foreach (CardRankCharacterInfo rank in Ranks)
                rank.Save(writer);
            writer.Write(RankType);
            // Count follows RankType, so the reader takes the byte before the Int32.
            writer.Write(Count);
        }
    }

    public sealed class StatisticRanking : Packet
    {
        public override short Index => (short)ServerPacketIds.StatisticRanking;

        public List<StatisticsRankCharacterInfo> Ranks = new List<StatisticsRankCharacterInfo>();
        public StatisticsType Type;
        public int Count;

        protected override void ReadPacket(BinaryReader reader)
        {
            int count = reader.ReadInt32();
            for (int i = 0; i < count; i++)
                Ranks.Add(new StatisticsRankCharacterInfo(reader));
            // StatisticsType travels as one byte and is cast back unchecked, so only values 0–255
            // survive the round trip.
            Type = (StatisticsType)reader.ReadByte();
            Count = reader.ReadInt32();
        }

        protected override void WritePacket(BinaryWriter writer)
        {
            writer.Write(Ranks.Count);
            foreach (StatisticsRankCharacterInfo rank in Ranks)
                rank.Save(writer);
            writer.Write((byte)Type);
            writer.Write(Count);
        }
    }

    /// <summary>
    /// The level ranking.
    /// </summary>
    public sealed class Ranking : Packet
    {
        public override short Index => (short)ServerPacketIds.Ranking;

        public List<RankCharacterInfo> Ranks = new List<RankCharacterInfo>();

        protected override void ReadPacket(BinaryReader reader)
        {
            // Zero or a negative count reads no ranks.
            int count = reader.ReadInt32();
            for (int i = 0; i < count; i++)
                Ranks.Add(new RankCharacterInfo(reader));
        }

        protected override void WritePacket(BinaryWriter writer)
        {
            writer.Write(Ranks.Count);
            foreach (RankCharacterInfo rank in Ranks)
                rank.Save(writer);
        }
    }

    /// <summary>
    /// The scorecards of a conquest, for the two guilds in it.
    /// </summary>
    public sealed class ConquestScores : Packet
    {
        public override short Index => (short)ServerPacketIds.ConquestScores;

        public List<ConquestScorecard> Scores = new List<ConquestScorecard>();

        protected override void ReadPacket(BinaryReader reader)
        {
            // The count is whatever the writer sent; nothing here limits it to two scorecards.
            int count = reader.ReadInt32();
            for (int i = 0; i < count; i++)
                Scores.Add(new ConquestScorecard(reader));
        }

        protected override void WritePacket(BinaryWriter writer)
        {
            writer.Write(Scores.Count);
            foreach (ConquestScorecard score in Scores)
                score.Save(writer);
        }
    }

    public sealed class ConquestPoints : Packet
    {
        public override short Index => (short)ServerPacketIds.ConquestPoints;

        public string Name1 = string.Empty, Name2 = string.Empty;
        public int Points1, Points2;

        protected override void ReadPacket(BinaryReader reader)
        {
            // Name and points alternate per side (Name1, Points1, Name2, Points2), and WritePacket
            // keeps that interleaving.
            Name1 = reader.ReadString();
            Points1 = reader.ReadInt32();
            Name2 = reader.ReadString();
            Points2 = reader.ReadInt32();
        }

        protected override void WritePacket(BinaryWriter writer)
        {
            // Null names go out as empty strings, so a read never yields null.
            writer.Write(Name1 ?? string.Empty);
            writer.Write(Points1);
            writer.Write(Name2 ?? string.Empty);
            writer.Write(Points2);
        }
    }
}
