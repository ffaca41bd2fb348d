/// <summary>
/// A spell, by number; the server names the spells a character knows (ClientMagic.Name).
/// </summary>
public enum Spell : byte
{
    None
}
