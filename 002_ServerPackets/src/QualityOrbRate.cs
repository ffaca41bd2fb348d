/// <summary>
/// Holds byte chances for upgrading from each quality tier, and for downgrading.
/// </summary>
public class QualityOrbRate
{
    public byte NoneUpgradeChance, CommonUpgradeChance;
    public byte RareUpgradeChance;
    public byte LegendaryUpgradeChance;
    public byte MythicalUpgradeChance;

    public byte DowngradeChance;
}
