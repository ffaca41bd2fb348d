/// <summary>
/// A wardrobe slot; (int) of it indexes the user's WardrobeEquipment.
/// </summary>
public enum WardrobeCategory : byte
{
    Armour,
    Weapon,
    Helmet
}
