/*
 * Decides whether a player has equipped enough pieces of an item set to complete it. Count is set
 * from outside, and Amount gives the piece count that each set requires. SetComplete compares the
 * two, so callers only set Set and Count and then read SetComplete. Type holds item types but is
 * not used by the completion check.
 */
using C = ClientPackets;
using S = ServerPackets;
using System.Collections.Generic;

public class ItemSets
{
    public ItemSet Set;
    public List<ItemType> Type;
    /// <summary>
    /// Number of pieces currently counted toward the set, compared against Amount.
    /// </summary>
    public byte Count;

    /// <summary>
    /// Pieces required for the set. Sets are grouped by requirement: 1 for the augmented sets, 2,
    /// 3, 4 or 5 for the others.
    /// </summary>
    private byte Amount
    {
        get
        {
            switch (Set)
            {
                case ItemSet.EXPAugmentedS:
                case ItemSet.EXPAugmentedM:
                case ItemSet.EXPAugmentedL:
                case ItemSet.DropAugmentedS:
                case ItemSet.DropAugmentedM:
                case ItemSet.DropAugmentedL:
                case ItemSet.MixedAugmentedS:
                case ItemSet.MixedAugmentedM:
                case ItemSet.MixedAugmentedL:
                    return 1;

                case ItemSet.Mundane:
                case ItemSet.NokChi:
                case ItemSet.TaoProtect:
                case ItemSet.Whisker1:
                case ItemSet.Whisker2:
                case ItemSet.Whisker3:
                case ItemSet.Whisker4:
                case ItemSet.Whisker5:
                case ItemSet.WizardApprentice:
                case ItemSet.WizardJourneyman:
                case ItemSet.WarriorApprentice:
                case ItemSet.WarriorJourneyman:
                case ItemSet.TaoistApprentice:
                case ItemSet.TaoistJourneyman:
                    return 2;

                case ItemSet.RedOrchid:
                case ItemSet.RedFlower:
                case ItemSet.Smash:
                case ItemSet.HwanDevil:
                case ItemSet.Purity:
                case ItemSet.FiveString:
                case ItemSet.DarkGhost:
                case ItemSet.Celestial:
                case ItemSet.SpellBlade:
                case ItemSet.Crusader:
                case ItemSet.Beserker:
                case ItemSet.Purifier:
                case ItemSet.Protector:
                case ItemSet.Rampage:
                case ItemSet.Elementalist:
                case ItemSet.SpellSword:
                case ItemSet.Sacred:
                case ItemSet.Divine:
                case ItemSet.RedFox:
                case ItemSet.BlueFox:
                case ItemSet.GreenFox:
                case ItemSet.PurpleFox:
                case ItemSet.WizardAdept:
                case ItemSet.WarriorAdept:
                case ItemSet.TaoistAdept:
                    return 3;

                case ItemSet.Recall:
                case ItemSet.Bone:
                case ItemSet.Bug:
                case ItemSet.WizardMaster:
                case ItemSet.WarriorMaster:
                case ItemSet.TaoistMaster:
                    return 4;

                case ItemSet.Spirit:
                case ItemSet.WhiteGold:
                case ItemSet.WhiteGoldH:
                case ItemSet.RedJade:
                case ItemSet.RedJadeH:
                case ItemSet.Nephrite:
                case ItemSet.NephriteH:
                case ItemSet.Hyeolryong:
                case ItemSet.Monitor:
                case ItemSet.Oppressive:
                case ItemSet.Paeok:
                case ItemSet.Sulgwan:
                case ItemSet.BlueFrost:
                case ItemSet.BlueFrostH:
                case ItemSet.TrueWarrior:
                case ItemSet.TrueWizard:
                case ItemSet.TrueTaoist:
                case ItemSet.Stone:
                case ItemSet.Skeletal:
                case ItemSet.Minotaur:
                case ItemSet.ExaltedWizard:
                case ItemSet.ExaltedWarrior:
                case ItemSet.ExaltedTaoist:
                    return 5;

                // Any set not listed needs 0 pieces, so SetComplete is true for it whatever Count
                // is, because a byte is never below 0.
                default:
                    return 0;
            }
        }
    }
    /// <summary>
    /// Compares the counted pieces to the requirement. For example, RedOrchid needs 3, so Count 2
    /// gives false and Count 3 gives true.
    /// </summary>
    public bool SetComplete { get { return Count >= Amount; } }




}
