/// <summary>
/// Byte-backed awake types; None is 0, then DC 1 through HPMP 6.
/// </summary>
public enum AwakeType : byte
{
    None, DC, MC, SC, AC, MAC, HPMP
}
