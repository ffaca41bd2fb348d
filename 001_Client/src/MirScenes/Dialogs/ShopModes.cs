namespace Client.MirScenes.Dialogs
{
    // The NPC shop's tabs and sort choices, in the order of their buttons and drop-down labels.
    public enum ShopBuyCategory
    {
        All,
        Weapons,
        Armour,
        Accessories,
        Misc
    }

    public enum ShopBuySortMode
    {
        ShopFirst,
        UsedFirst,
        ByPrice,
        ByName
    }

    public enum ShopInvSortMode
    {
        Inventory,
        ByPrice,
        ByRarity,
        ByCategory
    }
}
