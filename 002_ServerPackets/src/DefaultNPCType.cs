/// <summary>
/// Byte-backed default NPC kinds, Login 0 through MagicLevelUp 22, numbered by position; adding a
/// member anywhere but the end shifts every later value.
/// </summary>
public enum DefaultNPCType : byte
{
    Login,
    LevelUp,
    UseItem,
    UseWood,
    UseMineral,
    UseHerb,
    UseMeat,
    MapCoord,
    MapEnter,
    Die,
    Trigger,
    CustomCommand,
    OnAcceptQuest,
    OnFinishQuest,
    Daily,
    Client,
    OnCollectionComplete,
    OnShinyCollectionComplete,
    OnAchievementComplete,
    OnCardGained,
    EventReward,
    Weekly,
    MagicLevelUp
}
