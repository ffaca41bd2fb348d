/// <summary>
/// Four byte-backed paragon tabs, numbered from Discipline 0 to Technique 3.
/// </summary>
public enum ParagonTab : byte
{
    Discipline,
    Elements,
    Endurance,
    Technique
}
