/// <summary>
/// The equipment slots, in the order of the equipment arrays (UserObject.Equipment, InspectDialog.Items).
/// </summary>
public enum EquipmentSlot : byte
{
    Weapon,
    Armour,
    Helmet,
    Torch,
    Necklace,
    BraceletL,
    BraceletR,
    RingL,
    RingR,
    Amulet,
    Belt,
    Boots,
    Stone,
    Mount,
    // No cell shows this slot in the character or inspect window.
    Reserved,
    Poison,
    ShoulderPads,
    Medal,
    Shield
}
