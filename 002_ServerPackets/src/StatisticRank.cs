/*
 * Defines the player entries shown in ranking lists, one type per kind of ranking. Each type has a
 * reading constructor and a Save method that handle the same fields in the same order. Fields not
 * in that order, such as info, are not stored. Because BinaryWriter rejects a null string, Name
 * has to be set before Save is called.
 */
using System;
using System.IO;

/// <summary>
/// A level-based ranking entry. Experience, info and LastUpdated are kept in memory only and are
/// not serialized.
/// </summary>
public class RankCharacterInfo
{
    public long PlayerId;
    public string Name;
    public MirClass Class;
    public int level;
    public int abilitylevel;
    public long Experience;
    public int ExperiencePercent;
    public bool Online;

    public object info;
    public DateTime LastUpdated;

    public RankCharacterInfo() { }

    public RankCharacterInfo(BinaryReader reader)
    {
        PlayerId = reader.ReadInt64();
        Name = reader.ReadString();
        // The stream order differs from the order the fields are declared in, so reading and Save
        // must change together.
        level = reader.ReadInt32();
        ExperiencePercent = reader.ReadInt32();
        // The class is stored as a single byte, so its value has to fit in a byte.
        Class = (MirClass)reader.ReadByte();
        Online = reader.ReadBoolean();
        abilitylevel = reader.ReadInt32();
    }

    public void Save(BinaryWriter writer)
    {
        writer.Write(PlayerId);
        writer.Write(Name);
        writer.Write(level);
        writer.Write(ExperiencePercent);
        writer.Write((byte)Class);
        writer.Write(Online);
        writer.Write(abilitylevel);
    }
}

/// <summary>
/// TotalPoints is stored on its own and is not computed from NormalPoints and ShinyPoints here.
/// </summary>
public class CardRankCharacterInfo
{
    public long PlayerId;
    public string Name;
    public int NormalPoints;
    public int ShinyPoints;
    public int TotalPoints;

    public object info;

    public CardRankCharacterInfo() { }

    public CardRankCharacterInfo(BinaryReader reader)
    {
        PlayerId = reader.ReadInt64();
        Name = reader.ReadString();
        NormalPoints = reader.ReadInt32();
        ShinyPoints = reader.ReadInt32();
        TotalPoints = reader.ReadInt32();
    }

    public void Save(BinaryWriter writer)
    {
        writer.Write(PlayerId);
        writer.Write(Name);
        writer.Write(NormalPoints);
        writer.Write(ShinyPoints);
        writer.Write(TotalPoints);
    }
}

/// <summary>
/// Uses the same layout as the nobility and statistics entries: id, name, points.
/// </summary>
public class AchievementRankCharacterInfo
{
    public long PlayerId;
    public string Name;
    public int Points;

    public object info;

    public AchievementRankCharacterInfo() { }

    public AchievementRankCharacterInfo(BinaryReader reader)
    {
        PlayerId = reader.ReadInt64();
        Name = reader.ReadString();
        Points = reader.ReadInt32();
    }

    public void Save(BinaryWriter writer)
    {
        writer.Write(PlayerId);
        writer.Write(Name);
        writer.Write(Points);
    }
}

public class NobilityRankCharacterInfo
{
    public long PlayerId;
    public string Name;
    public int Points;

    public object info;

    public NobilityRankCharacterInfo() { }

    public NobilityRankCharacterInfo(BinaryReader reader)
    {
        PlayerId = reader.ReadInt64();
        Name = reader.ReadString();
        Points = reader.ReadInt32();
    }

    public void Save(BinaryWriter writer)
    {
        writer.Write(PlayerId);
        writer.Write(Name);
        writer.Write(Points);
    }
}

public class StatisticsRankCharacterInfo
{
    public long PlayerId;
    public string Name;
    public int Points;

    public object info;

    public StatisticsRankCharacterInfo() { }

    public StatisticsRankCharacterInfo(BinaryReader reader)
    {
        PlayerId = reader.ReadInt64();
        Name = reader.ReadString();
        Points = reader.ReadInt32();
    }

    public void Save(BinaryWriter writer)
    {
        writer.Write(PlayerId);
        writer.Write(Name);
        writer.Write(Points);
    }
}
