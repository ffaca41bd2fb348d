/// <summary>
/// Byte-backed damage kinds, Hit 0 through Dodge 10, in declaration order.
/// </summary>
public enum DamageType : byte
{
    Hit,
    Miss,
    Critical,
    MagicalHit,
    Hp,
    Mp,
    GreenPoison,
    Bleeding,
    Absorb,
    Burning,
    Dodge
}
