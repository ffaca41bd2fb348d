/// <summary>
/// Byte-backed creature pickup modes and creature types; None is 99.
/// </summary>
public enum IntelligentCreaturePickupMode : byte
{
    Automatic,
    SemiAutomatic
}

public enum IntelligentCreatureType : byte
{
    None = 99,
    /// <summary>
    /// Counting restarts here, so FunkyCat is 1 and MedicalRat 15.
    /// </summary>
    AquaLord = 0,
    FunkyCat,
    LoveBird,
    FlyingBunny,
    AngelGirl,
    BashingCreature,
    SuperMouse,
    PurpleFoxy,
    SmokingPanda,
    ShinyBubasaur,
    BabySnowMan,
    Frog,
    BabyMonkey,
    AngryBird,
    Foxey,
    MedicalRat
}
