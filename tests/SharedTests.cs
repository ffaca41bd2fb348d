/*
 * Tests for the shared library's packet framing, saved data formats, the encrypted stream wrapper
 * and several game-rule helpers, each checked by writing a value out and reading it back or by
 * probing its limits. Packets go through `GetPacketBytes` and are read back by
 * `Packet.ReceivePacket` with a factory that maps a packet id to a new packet. `MapStats` is read
 * from raw bytes through `Load`, including hand-built and cut-short streams. `DataProcessor` keeps
 * its key in static state, so the first assertion of that test holds only while no key has been
 * set.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Security.Cryptography;
using MirNetwork;
using Shared;
using Shared.Data;
using Xunit;

public class SharedTests
{
    /// <summary>
    /// Serialises the packet, decodes it with the given factory, requires that no bytes are left
    /// over, and returns it typed so callers can check its fields.
    /// </summary>
    private static T RoundTrip<T>(T packet, Func<short, Packet> create) where T : Packet
    {
        byte[] bytes = packet.GetPacketBytes();
        Packet read = Packet.ReceivePacket(bytes, create, out byte[] extra);
        Assert.Empty(extra);
        return Assert.IsType<T>(read);
    }

    [Fact]
    public void ClientPacketRoundTripsThroughFraming()
    {
        var read = RoundTrip(new ClientPackets.SubmitGroupPeerRating { TargetName = "Bob", Honesty = 4, Note = "ok" }, PacketFactory.GetClientPacket);
        Assert.Equal("Bob", read.TargetName);
        Assert.Equal(4, read.Honesty);
        Assert.Equal("ok", read.Note);
    }

    [Fact]
    public void ServerPacketRoundTripsThroughFramingAndSplitFrames()
    {
        var packet = new ServerPackets.LootRollStart { RollId = 7, Item = null, DroppedBy = "Oma", SecondsTotal = 30 };
        byte[] one = packet.GetPacketBytes();
        // Holds one whole frame followed by a second copy missing its last three bytes; for a
        // 20-byte frame this array is 37 bytes, 20 complete and 17 partial.
        byte[] two = new byte[one.Length * 2 - 3];
        Buffer.BlockCopy(one, 0, two, 0, one.Length);
        Buffer.BlockCopy(one, 0, two, one.Length, one.Length - 3);

        // Only the first frame decodes; the partial tail comes back in `extra`.
        var read = Assert.IsType<ServerPackets.LootRollStart>(Packet.ReceivePacket(two, PacketFactory.GetServerPacket, out byte[] extra));
        Assert.Null(read.Item);
        Assert.Equal("Oma", read.DroppedBy);
        Assert.Equal(30, read.SecondsTotal);
        // An incomplete frame gives null and hands every byte back unchanged, so a caller can
        // append more input and try again.
        Assert.Null(Packet.ReceivePacket(extra, PacketFactory.GetServerPacket, out byte[] rest));
        Assert.Equal(extra, rest);

        // Covers the branch where a non-null item is written into the frame.
        var withItem = RoundTrip(new ServerPackets.LootRollStart { RollId = 8, Item = new UserItem { UniqueID = 5, ItemIndex = 12, Count = 2 } }, PacketFactory.GetServerPacket);
        Assert.Equal(12, withItem.Item.ItemIndex);
    }

    [Fact]
    public void UnknownPacketIdIsRefused()
    {
        // `DelistLFM` is a client packet, so the server factory must reject its id with
        // `InvalidDataException` rather than return a packet.
        byte[] bytes = new ClientPackets.DelistLFM().GetPacketBytes();
        Assert.Throws<InvalidDataException>(() => Packet.ReceivePacket(bytes, PacketFactory.GetServerPacket, out _));
    }

    /// <summary>
    /// `MapStats` reads itself from the reader in its constructor.
    /// </summary>
    private static MapStats Load(byte[] data)
    {
        using var reader = new BinaryReader(new MemoryStream(data));
        return new MapStats(reader);
    }

    [Fact]
    public void MapStatsSaveAndLoadIncludingLegacyRecord()
    {
        var stats = new MapStats { MapIndex = 3, MapName = "Cave 2F", StepsTaken = 40, DeathsFromMonsters = 5, DeathsFromPlayers = 2, PlayerKills = 9 };
        var stream = new MemoryStream();
        stats.Save(new BinaryWriter(stream));
        var loaded = Load(stream.ToArray());
        Assert.Equal(3, loaded.MapIndex);
        Assert.Equal("Cave 2F", loaded.MapName);
        Assert.Equal(5, loaded.DeathsFromMonsters);
        Assert.Equal(2, loaded.DeathsFromPlayers);
        Assert.Equal(9, loaded.PlayerKills);

        var legacy = new MemoryStream();
        var w = new BinaryWriter(legacy);
        // Writes a record field by field in an older layout; the test checks only the name, the
        // flag read as `IsFavorite` and the last int read as monster deaths, with player deaths
        // left at 0.
        w.Write(4); w.Write("Old Map"); w.Write(12); w.Write(DateTime.Now.ToBinary());
        w.Write(DateTime.Now.ToBinary()); w.Write(true); w.Write(42);
        var old = Load(legacy.ToArray());
        Assert.Equal("Old Map", old.MapName);
        Assert.True(old.IsFavorite);
        Assert.Equal(42, old.DeathsFromMonsters);
        Assert.Equal(0, old.DeathsFromPlayers);

        // A stream that ends after the time spent keeps the skill use read before it.
        stats.SkillUsageVsMonsters["Fire"] = new SkillStats(2, 90);
        // A distinctive value, so its eight bytes can be found again in the saved output.
        stats.TimeSpentSeconds = 0x1122334455667788;
        stream = new MemoryStream();
        stats.Save(new BinaryWriter(stream));
        byte[] bytes = stream.ToArray(), time = BitConverter.GetBytes(stats.TimeSpentSeconds);
        // Tries every start position of an eight-byte window, takes the first match and cuts the
        // stream just after it.
        int end = Enumerable.Range(0, bytes.Length - 7).First(i => bytes.Skip(i).Take(8).SequenceEqual(time)) + 8;
        Assert.Equal(2, Load(bytes.Take(end).ToArray()).SkillUsageVsMonsters["Fire"].UsageCount);
    }

    [Fact]
    public void MapStatsSerializerKeepsSessionFields()
    {
        var stats = new MapStats { MapIndex = 8, MapName = "Town", SessionCriticalHits = 6, SessionRepairCosts = 70 };
        stats.SessionMonsterKills["Hen"] = 3;
        // Round trip through the serializer, which must carry the session counters and the
        // per-monster session kills as well as the map index.
        var back = MapStatsEntrySerializer.Deserialize(MapStatsEntrySerializer.Serialize(stats));
        Assert.Equal(8, back.MapIndex);
        Assert.Equal(3, back.SessionMonsterKills["Hen"]);
        Assert.Equal(6, back.SessionCriticalHits);
        Assert.Equal(70, back.SessionRepairCosts);
    }

    [Fact]
    public void MonsterCacheSavesAndLoads()
    {
        string path = Path.GetTempFileName();
        // The third item has a null name, which loads back as an empty string.
        CacheLoader.SaveCache(path, new List<MonsterCacheItem> { new MonsterCacheItem { Index = 1, Name = "Hen", Level = 3 }, new MonsterCacheItem { Index = 2, Name = "Deer", ViewRange = 9 }, new MonsterCacheItem { Index = 3, Name = null } });
        var items = CacheLoader.LoadCache<MonsterCacheItem>(path);
        Assert.Equal(3, items.Count);
        Assert.Equal("", items[2].Name);
        Assert.Equal("Hen", items[0].Name);
        Assert.Equal(3, items[0].Level);
        Assert.Equal(9, items[1].ViewRange);

        // A four-byte file is too short to load and must throw `EndOfStreamException` rather than
        // return a partial list.
        File.WriteAllBytes(path, new byte[] { 5, 0, 0, 0 });
        Assert.Throws<EndOfStreamException>(() => CacheLoader.LoadCache<MonsterCacheItem>(path));
    }

    [Fact]
    public void DataProcessorRefusesWithoutKeyAndRoundTripsWithOne()
    {
        // No other test sets the key, so the refusal is seen first.
        Assert.Throws<InvalidOperationException>(() => DataProcessor.CreateWriteStream(new MemoryStream()));

        DataProcessor.SetKey("test key");
        var encrypted = new MemoryStream();
        // Cast so that `FlushFinalBlock` can be called.
        using (var crypto = (CryptoStream)DataProcessor.CreateWriteStream(encrypted))
        {
            crypto.Write(new byte[] { 1, 2, 3, 4, 5 }, 0, 5);
            // Writes the final padded block; without it the ciphertext would be incomplete and
            // decryption would fail.
            crypto.FlushFinalBlock();
        }
        var plain = new MemoryStream();
        DataProcessor.CreateReadStream(new MemoryStream(encrypted.ToArray())).CopyTo(plain);
        Assert.Equal(new byte[] { 1, 2, 3, 4, 5 }, plain.ToArray());
    }

    [Fact]
    public void AbilityPointHelperStopsAtItsLimits()
    {
        // Decrementing at zero fails, index 4 moves the `DC` field, and index 32 is outside the
        // known stats, so increments fail and `GetInvested` reports -1.
        var points = new AbilityPoints();
        Assert.False(AbilityPointHelper.Decrement(points, 4));
        Assert.True(AbilityPointHelper.Increment(points, 4));
        Assert.Equal(1, AbilityPointHelper.GetInvested(points, 4));
        Assert.True(AbilityPointHelper.Decrement(points, 4));
        Assert.Equal(0, points.DC);
        Assert.False(AbilityPointHelper.Increment(points, 32));
        Assert.Equal(-1, AbilityPointHelper.GetInvested(points, 32));
    }

    [Fact]
    public void ParagonTabsAndPoints()
    {
        // Every stat listed under a tab must map back to that same tab.
        for (int tab = 0; tab < ParagonHelper.TabCount; tab++)
            foreach (ParagonStat stat in ParagonHelper.TabStats[tab])
                Assert.Equal((ParagonTab)tab, ParagonHelper.GetTab(stat));

        // With 11 points the four tabs report 3, 3, 2 and 2; with 0 points a tab reports 0.
        Assert.Equal(new[] { 3, 3, 2, 2 }, Enumerable.Range(0, 4).Select(t => ParagonHelper.GetTotalPointsForTab(11, (ParagonTab)t)));
        Assert.Equal(0, ParagonHelper.GetTotalPointsForTab(0, ParagonTab.Discipline));
    }

    [Fact]
    public void UltimateTierUnlocks()
    {
        // Setting a tier on `None` must not throw, and a tier equal to `TiersPerPath` is out of
        // range and reads as locked.
        var progress = new UltimateTalentProgress();
        Assert.False(UltimateTalentHelper.PathHasAnyUnlock(progress, UltimatePath.Rampage));
        UltimateTalentHelper.SetTierUnlocked(progress, UltimatePath.Rampage, 2);
        UltimateTalentHelper.SetTierUnlocked(progress, UltimatePath.None, 0);
        Assert.True(UltimateTalentHelper.IsTierUnlocked(progress, UltimatePath.Rampage, 2));
        Assert.False(UltimateTalentHelper.IsTierUnlocked(progress, UltimatePath.Protection, 2));
        Assert.False(UltimateTalentHelper.IsTierUnlocked(progress, UltimatePath.Rampage, UltimateTalentHelper.TiersPerPath));
        Assert.False(UltimateTalentHelper.IsValidPath(UltimatePath.None));

        // A save in the layout before version 203 reads back with that version.
        progress.CustomPulseColourArgb = 5;
        var stream = new MemoryStream();
        // Saving and loading with version 202 must keep both the unlocked tier and the pulse
        // colour.
        progress.Save(new BinaryWriter(stream), 202);
        stream.Position = 0;
        var back = new UltimateTalentProgress(new BinaryReader(stream), 202);
        Assert.True(UltimateTalentHelper.IsTierUnlocked(back, UltimatePath.Rampage, 2));
        Assert.Equal(5, back.CustomPulseColourArgb);
    }

    [Fact]
    public void ItemSetCompletion()
    {
        // `RedFox` completes at 3 pieces and `EXPAugmentedS` at 1, while `Minotaur` is still
        // incomplete at 4.
        Assert.False(new ItemSets { Set = ItemSet.RedFox, Count = 2 }.SetComplete);
        Assert.True(new ItemSets { Set = ItemSet.RedFox, Count = 3 }.SetComplete);
        Assert.True(new ItemSets { Set = ItemSet.EXPAugmentedS, Count = 1 }.SetComplete);
        Assert.False(new ItemSets { Set = ItemSet.Minotaur, Count = 4 }.SetComplete);
    }
}
