/// <summary>
/// Byte-backed item grade; None is 0 and the only named value.
/// </summary>
public enum ItemGrade : byte
{
    None
}
