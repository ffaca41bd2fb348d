/// <summary>
/// Byte-backed map event kinds numbered Hunt 0 through Race 6.
/// </summary>
public enum MapEventType : byte
{
    Hunt,
    Survive,
    Wave,
    Boss,
    Damage,
    Protection,
    Race
}
