namespace Shared;

/// <summary>
/// Holds per-session totals for one skill. The parameterless constructor starts both at zero.
/// </summary>
public class SkillStats
{
    public int UsageCount { get; set; } // Anzahl der Skill-Nutzungen in der Session
    public long TotalDamage { get; set; } // Gesamtschaden durch diesen Skill in der Session

    public SkillStats()
    {
        UsageCount = 0;
        TotalDamage = 0;
    }

    public SkillStats(int usageCount, long totalDamage)
    {
        UsageCount = usageCount;
        TotalDamage = totalDamage;
    }
}
