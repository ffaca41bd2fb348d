/// <summary>
/// Character gender stored as one byte: Male is 0, Female is 1.
/// </summary>
public enum MirGender : byte
{
    Male,
    Female
}
