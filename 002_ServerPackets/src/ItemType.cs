/// <summary>
/// Stored as one byte (CacheLoader writes and reads it as a byte). Nothing = 0.
/// </summary>
public enum ItemType : byte
{
    Nothing,
    Weapon,
    Armour,
    Helmet,
    Necklace,
    Bracelet,
    Ring,
    RingL,
    RingR,
    Belt,
    Boots,
    Shoes,
    Shield,
    CraftBooster
}
