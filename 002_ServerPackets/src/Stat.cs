/// <summary>
/// A character stat; a stat array is indexed by (int)Stat, so the values run from 0 without gaps.
/// </summary>
public enum Stat : byte
{
    MinAC,
    MaxAC,
    MinMAC,
    MaxMAC,
    MinDC,
    MaxDC,
    MinMC,
    MaxMC,
    MinSC,
    MaxSC,
    HP,
    MP,
    Accuracy,
    Agility
}
