/*
 * Holds one achievement definition and moves it to and from a binary stream. The reading
 * constructor accepts older layouts by skipping fields that later versions added, while Save
 * always writes the newest layout.
 */
using System.IO;

public class AchievementInfo
{
    public int Index;
    public string Name = string.Empty;
    public string Description = string.Empty;
    public AchievementType Type;
    public string Parameter = string.Empty;
    public int Amount;
    public int Points;
    public int RequireAchievement;
    public bool Hidden;

    public AchievementInfo()
    {
        
    }

    /// <summary>
    /// The version defaults to int.MaxValue, so a caller that passes no version reads every field.
    /// </summary>
    public AchievementInfo(BinaryReader reader, int version = int.MaxValue, int Customversion = int.MaxValue)
    {
        Index = reader.ReadInt32();
        Name = reader.ReadString();
        // Data at version 101 or earlier has no Description, so the field keeps string.Empty.
        // RequireAchievement and Hidden likewise stay at their defaults below their version
        // thresholds.
        if (version > 101) Description = reader.ReadString();
        Type = (AchievementType)reader.ReadByte();
        Parameter = reader.ReadString();
        Amount = reader.ReadInt32();
        Points = reader.ReadInt32();
        if (version > 105) RequireAchievement = reader.ReadInt32();
        if (version > 106) Hidden = reader.ReadBoolean();
    }

    /// <summary>
    /// The write order must match the constructor's read order for a reader at the current version.
    /// </summary>
    public void Save(BinaryWriter writer)
    {
        writer.Write(Index);
        writer.Write(Name);
        writer.Write(Description);
        writer.Write((byte)Type);
        writer.Write(Parameter);
        writer.Write(Amount);
        writer.Write(Points);
        writer.Write(RequireAchievement);
        writer.Write(Hidden);
    }

    public override string ToString()
    {
        return $"{Index}: {Name}";
    }
}
