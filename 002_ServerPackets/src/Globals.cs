public static class Globals
{
    // The wardrobe's category buttons, in order.
    public static readonly WardrobeCategory[] WardrobeCategories = { WardrobeCategory.Armour, WardrobeCategory.Weapon, WardrobeCategory.Helmet };
}
