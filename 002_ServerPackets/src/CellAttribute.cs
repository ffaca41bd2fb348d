/// <summary>
/// Byte-backed map cell kinds: Walk 0, HighWall 1, LowWall 2.
/// </summary>
public enum CellAttribute : byte
{
    Walk,
    HighWall,
    LowWall
}
