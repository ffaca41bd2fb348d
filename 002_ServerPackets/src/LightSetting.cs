/// <summary>
/// Byte-backed light settings: Normal 0, Dawn 1, Day 2, Evening 3, Night 4.
/// </summary>
public enum LightSetting : byte
{
    Normal, Dawn, Day, Evening, Night
}
