/// <summary>
/// Byte-backed map event modifiers with explicit values, None 0 through Weakened 4.
/// </summary>
public enum MapEventModifier : byte
{
    None        = 0,
    Empowered   = 1,
    Hardened    = 2,
    Plagued     = 3,
    Weakened    = 4,
}
