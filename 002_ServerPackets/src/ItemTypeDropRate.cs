/// <summary>
/// Byte-backed item categories whose values come only from declaration order, Weapon 0 up to Shield
/// 21; inserting or reordering a member shifts every later value and leaves the trailing number
/// comments stale.
/// </summary>
public enum ItemTypeDropRate : byte
{
    Weapon,             // 0
    Armour,             // 1
    Helmet,             // 2
    Necklace,           // 3
    Bracelet,           // 4
    Ring,               // 5
    Belt,               // 6
    Boots,              // 7
    Stone,              // 8
    Potion,             // 9
    CraftingMaterial,   // 10
    Gem,                // 11
    Book,               // 12
    Emblem,             // 13
    Card,               // 14
    Medal,              // 15
    Ore,                // 16
    Meat,               // 17
    Herb,               // 18
    Wood,               // 19
    Mineral,            // 20
    Shield              // 21
}
