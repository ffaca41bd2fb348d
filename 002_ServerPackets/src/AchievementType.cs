/// <summary>
/// Byte-backed achievement categories numbered 0 to 4 in declaration order.
/// </summary>
public enum AchievementType : byte
{
    Flag,
    Kill,
    Item,
    Flag2,
    Collector
}
