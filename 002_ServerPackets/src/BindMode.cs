/// <summary>
/// Flag bits stored in a short, combined by bitwise OR.
/// </summary>
[System.Flags]
public enum BindMode : short
{
    None = 0,
    DontSell = 1
}
