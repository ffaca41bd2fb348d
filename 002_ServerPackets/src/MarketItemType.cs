/// <summary>
/// Byte-backed market listing kinds: Consign 0, Auction 1, GameShop 2.
/// </summary>
public enum MarketItemType : byte
{
    Consign,
    Auction,
    GameShop
}
