/// <summary>
/// Contiguous from 0 in this order: the int value indexes ParagonRanks.Ranks and the settings arrays,
/// and ParagonHelper.GetTab splits the tabs by value.
/// </summary>
public enum ParagonStat : byte
{
    AttackSpeed,
    CriticalChance,
    CriticalDamage,
    Luck,
    PveDamagePercent,
    PvpDamagePercent,
    Holy,
    Ice,
    Fire,
    Force,
    HealthPercent,
    PhysicalDefensePercent,
    MagicalDefensePercent,
    HealthRecovery,
    Freezing,
    Poisoning,
    MagicResistance,
    PoisonResistance,
    ReflectChance
}
