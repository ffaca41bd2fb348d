/// <summary>
/// Byte-backed defence kinds; ACAgility is 0 and None is last, at 6.
/// </summary>
public enum DefenceType : byte
{
    ACAgility,
    AC,
    MACAgility,
    MAC,
    Agility,
    Repulsion,
    None
}
