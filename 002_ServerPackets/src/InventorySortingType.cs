/// <summary>
/// Byte-backed inventory sort orders: Rarity 0, Weight 1, ItemType 2, Value 3.
/// </summary>
public enum InventorySortingType : byte
{
    Rarity,
    Weight,
    ItemType,
    Value
}
