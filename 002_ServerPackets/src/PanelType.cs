/// <summary>
/// The NPC panel a purchase is made from.
/// </summary>
public enum PanelType : byte
{
    Buy
}
