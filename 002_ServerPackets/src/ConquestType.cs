/// <summary>
/// Byte-backed conquest types 0 to 2, and currency types 0 to 6.
/// </summary>
public enum ConquestType : byte
{
    Request,
    Auto,
    Forced
}

public enum CurrencyType : byte
{
    Gold,
    Credit = 1,
    Wood,
    Minerals,
     Herbs,
    Meat,
    ReferralToken,
}
