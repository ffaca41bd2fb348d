/// <summary>
/// The grid an item cell shows: it says where the cell finds its item.
/// </summary>
public enum MirGridType : byte
{
    None,
    Inventory,
    Equipment,
    Bag,
    Inspect,
    Season,
    SeasonPremium,
    SocketItem,
    CodexRequirements,
    CodexReward,
    CraftingGrid
}
