/// <summary>
/// Byte-backed character classes, numbered 0 for Warrior through 4 for Archer.
/// </summary>
public enum MirClass : byte
{
    Warrior,
    Wizard,
    Taoist,
    Assassin,
    Archer
}
