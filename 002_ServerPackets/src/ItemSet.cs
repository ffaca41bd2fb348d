/// <summary>
/// None = 0 is the value of an item that belongs to no set.
/// </summary>
public enum ItemSet : byte
{
    /// <summary>
    /// Values run from 0 in declaration order, so inserting a member shifts the stored byte of
    /// every later set.
    /// </summary>
    None,
    /// <summary>
    /// Each S, M, L triple takes consecutive values: EXPAugmentedS is 1, EXPAugmentedM is 2,
    /// EXPAugmentedL is 3, and DropAugmentedS starts at 4.
    /// </summary>
    EXPAugmentedS, EXPAugmentedM, EXPAugmentedL,
    DropAugmentedS, DropAugmentedM, DropAugmentedL,
    MixedAugmentedS, MixedAugmentedM, MixedAugmentedL,
    Mundane, NokChi, TaoProtect,
    Whisker1, Whisker2, Whisker3, Whisker4, Whisker5,
    WizardApprentice, WizardJourneyman, WarriorApprentice, WarriorJourneyman, TaoistApprentice, TaoistJourneyman,
    RedOrchid, RedFlower, Smash, HwanDevil, Purity, FiveString, DarkGhost, Celestial,
    SpellBlade, Crusader, Beserker, Purifier, Protector, Rampage, Elementalist, SpellSword, Sacred, Divine,
    RedFox, BlueFox, GreenFox, PurpleFox,
    WizardAdept, WarriorAdept, TaoistAdept,
    Recall, Bone, Bug,
    WizardMaster, WarriorMaster, TaoistMaster,
    Spirit, WhiteGold, WhiteGoldH, RedJade, RedJadeH, Nephrite, NephriteH,
    Hyeolryong, Monitor, Oppressive, Paeok, Sulgwan, BlueFrost, BlueFrostH,
    TrueWarrior, TrueWizard, TrueTaoist,
    Stone, Skeletal, Minotaur,
    ExaltedWizard, ExaltedWarrior, ExaltedTaoist
}
