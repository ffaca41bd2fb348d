/// <summary>
/// One codex entry: the items to deposit and the reward for them. A player's progress on it is one
/// status byte: bit i set when requirement i is deposited, the top bit when the reward is claimed.
/// The reader constructor reads exactly what Save writes.
/// </summary>
public class CodexInfo
{
    private const byte ClaimedBit = 0x80;

    public int Index;
    public string Name = string.Empty;
    public List<CodexRequirement> Requirements = new List<CodexRequirement>();
    public List<ItemInfo> RewardItems = new List<ItemInfo>();
    public List<CodexRewardStat> RewardStats = new List<CodexRewardStat>();

    public static bool CodexRewardClaimed(byte status) => (status & ClaimedBit) != 0;
    public static bool HasCodexRequirement(byte status, int requirementIndex) => (status & (1 << requirementIndex)) != 0;

    public CodexInfo() { }

    public CodexInfo(BinaryReader reader)
    {
        Index = reader.ReadInt32();
        Name = reader.ReadString();
        for (int i = reader.ReadInt32(); i > 0; i--)
            Requirements.Add(new CodexRequirement { Item = new ItemInfo(reader), Grade = (ItemGrade)reader.ReadByte() });
        for (int i = reader.ReadInt32(); i > 0; i--)
            RewardItems.Add(new ItemInfo(reader));
        for (int i = reader.ReadInt32(); i > 0; i--)
            RewardStats.Add(new CodexRewardStat { Stat = (Stat)reader.ReadByte(), Amount = reader.ReadInt32() });
    }

    public void Save(BinaryWriter writer)
    {
        writer.Write(Index);
        writer.Write(Name ?? string.Empty);
        writer.Write(Requirements.Count);
        foreach (CodexRequirement requirement in Requirements)
        {
            requirement.Item.Save(writer);
            writer.Write((byte)requirement.Grade);
        }
        writer.Write(RewardItems.Count);
        foreach (ItemInfo item in RewardItems)
            item.Save(writer);
        writer.Write(RewardStats.Count);
        foreach (CodexRewardStat stat in RewardStats)
        {
            writer.Write((byte)stat.Stat);
            writer.Write(stat.Amount);
        }
    }
}

public class CodexRequirement
{
    public ItemInfo Item;
    public ItemGrade Grade;
}

public class CodexRewardStat
{
    public Stat Stat;
    public int Amount;
}
