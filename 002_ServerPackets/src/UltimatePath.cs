/// <summary>
/// None = 0 is the "no path chosen" value of a new UltimateTalentProgress.
/// </summary>
public enum UltimatePath : byte
{
    None,
    Rampage,
    Protection,
    ComingSoon
}
