/// <summary>
/// Byte-backed buff identifiers grouped in regions. Some members set explicit values, and each
/// other member takes the previous member's value in source order plus one. So numeric order
/// differs from listing order, and every value must stay within 0 to 255.
/// </summary>
public enum BuffType : byte
{
    None,

    #region SkillBuffs
    TemporalFlux,
    Hiding,
    Haste,
    SwiftFeet,
    Fury,
    HolyShield,
    BlessedArmour,
    LightBody,
    UltimateEnhancer,
    ProtectionField,
    Rage,
    Curse,
    MoonLight,
    DarkBody,
    Concentration,
    VampireShot,
    PoisonShot,
    CounterAttack,
    MentalState,
    EnergyShield,
    MagicBooster,
    PetEnhancer,
    ImmortalSkin,
    ACMagicShield,
    AMCMagicShield,
    EnhanceEXP,
    MonsterMACBuff,
    IceBlock,
    UndyingCry,
    InstantRun,
    #endregion

    #region InjuryStatus
    /// <summary>
    /// InjuryMinor is 150, so InjuryBruise is 153 and the next region continues from Vengeance 154
    /// to UltimatePulse 158.
    /// </summary>
    InjuryMinor = 150,
    InjuryDeep,
    InjuryCrushing,
    InjuryBruise,
    #endregion

    #region SkillNotifications
    Vengeance,
    WoundedPet,
    NewcomerResolve,
    FieldMedic,
    UltimatePulse,
    #endregion

    #region PlayerModifierBuffs
    /// <summary>
    /// Restarts at 100: General is 101 up to QuestGold 115, then Global 116 and MapBuff 117, which
    /// HuntPoint 118 follows without a gap.
    /// </summary>
    GameMaster = 100,
    General,
    Exp,
    Drop,
    Gold,
    BagWeight,
    Transform,
    RelationshipEXP,
    Mentee,
    Mentor,
    Guild,
    Prison,
    Rested,
    QuestExp,
    QuestDrop,
    QuestGold,
    #endregion

    #region MapBuffs
    Global,
    MapBuff,
    #endregion

    #region Others
    HuntPoint = 118,
    RankingBuff = 119,
    CollectorBuff = 120,
    ConquestFlag = 121,
    GlobalFishing = 122,
    GlobalMining = 123,
    WishingWellEXP = 124,
    WishingWellDrop = 125,
    Codex = 126,
    QuestBuff = 127,
    #endregion

    #region IntelligentCreaturePassiveBuffs
    AquaLordBuff = 128,
    FunkyCatBuff = 129,
    LoveBirdBuff = 130,
    FlyingBunnyBuff = 131,
    AngelGirlBuff = 132,
    BashingCreatureBuff = 133,
    SuperMouseBuff = 134,
    PurpleFoxyBuff = 135,
    SmokingPandaBuff = 136,
    ShinyBubasaurBuff = 137,
    #endregion

    /// <summary>
    /// Impact 200 runs to Guardian 216; the blank lines do not break the count.
    /// </summary>
    Impact = 200,
    Magic,
    Taoist,
    Storm,
    HealthAid,
    ManaAid,
    Defence,
    MagicDefence,
    WonderDrug,
    Knapsack,
    CharacterBoost,
    Blinded,
    Confusion,
    CatchupExperience,

    Bulwark,
    Aegis,
    Guardian,

    /// <summary>
    /// CombinedTaoBuff 240 runs through Observe 250.
    /// </summary>
    CombinedTaoBuff = 240,
    Lucky,
    SummerFun,
    BeachReady,
    CocktailMix,
    Joyful,
    Sunny,
    UltimateSummer,
    Nobility,
    SabukBuff,
    Observe,
    /// <summary>
    /// Listed late but valued 138 and 139, between ShinyBubasaurBuff 137 and InjuryMinor 150.
    /// </summary>
    Slow = 138,
    Poison,
    Safezone = 251,
    LeaveSafezone,
    /// <summary>
    /// Stun is 140 and Freeze 141; Hunter 253 follows LeaveSafezone 252.
    /// </summary>
    Stun = 140,
    Freeze,
    Hunter = 253
}
