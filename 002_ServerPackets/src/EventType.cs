/// <summary>
/// Defines the type of map event that can be triggered
/// </summary>
public enum EventType : sbyte
{
    /// <summary>No active event</summary>
    None = 0,
    
    /// <summary>Progress based on monster kills</summary>
    MonsterSlay = 1,
    
    /// <summary>Survival event</summary>
    Invasion = 2,
    
    /// <summary>Daily repeatable boss slay event</summary>
    DailyBoss = 3,
    
    /// <summary>Weekly repeatable boss slay event</summary>
    WeeklyBoss = 4
}
