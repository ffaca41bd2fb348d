/// <summary>
/// Byte-backed fishing slots numbered Hook 0 through Reel 4.
/// </summary>
public enum FishingSlot : byte
{
    Hook,
    Float,
    Bait,
    Finder,
    Reel
}
