/// <summary>
/// Wing and armour glow effects (WingEffectLibrary numbers) drawn with their own frame rule; 0 is no effect.
/// </summary>
public enum WingEffectRender : byte
{
    Wings_Hellbringer = 1,
    SmallWings_Hellbringer = 2
}
