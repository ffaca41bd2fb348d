/// <summary>
/// Byte-backed attack modes numbered 0 to 5, Peace first, All last.
/// </summary>
public enum AttackMode : byte
{
    Peace,
    Group,
    Guild,
    EnemyGuild,
    RedBrown,
    All
}
