/// <summary>
/// Byte-backed requirement class whose only member, None, is 0.
/// </summary>
public enum RequiredClass : byte
{
    None
}
