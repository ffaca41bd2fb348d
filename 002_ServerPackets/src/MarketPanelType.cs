/// <summary>
/// Byte-backed market panels; unlike MarketItemType, Consign here is 1, not 0.
/// </summary>
public enum MarketPanelType : byte
{
    Market,
    Consign,
    Auction,
    GameShop
}
