/// <summary>
/// Bit flags, Male 1 and Female 2; together they make 3, allowing either.
/// </summary>
[System.Flags]
public enum RequiredGender : byte
{
    Male = 1,
    Female = 2
}
