/// <summary>
/// Byte-backed requirement kind whose only member, Level, is 0.
/// </summary>
public enum RequiredType : byte
{
    Level
}
