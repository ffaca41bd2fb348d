/// <summary>
/// A monster's image; stored as a UInt16 (CacheLoader unboxes it as ushort).
/// </summary>
public enum Monster : ushort
{
    None
}
