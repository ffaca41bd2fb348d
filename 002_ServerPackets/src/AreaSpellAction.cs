/// <summary>
/// Int-backed area spell actions: Damage 0, Heal 1, Buff 2.
/// </summary>
public enum AreaSpellAction
{
    Damage,
    Heal,
    Buff
}
