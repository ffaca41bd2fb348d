/*
 * Builds the movable panel that shows another player's equipment, stats, mastery bonuses and play
 * statistics, with buttons to whisper, invite, befriend, mail or observe that player. The
 * constructor lays out the equipment cells on CharacterPage, whose AfterDraw paints a paper-doll
 * figure from the armour, weapon, helmet or hair, and shield cells, and then calls
 * InitializeInspectTabs to build the three stat pages and the tab buttons. Callers fill the public
 * identity fields and the static Items and WardrobeItems arrays, then call RefreshInferface;
 * ApplyViewData separately supplies the numbers for the stat pages. SetActiveInspectTab is the
 * single place that decides which page, labels and tab images are visible, and it falls back to
 * the Kit page whenever StatsAvailable is false.
 */
using System;
using System.Drawing;
using System.Windows.Forms;
using Client.MirGraphics;
using Client.MirControls;
using Client.MirNetwork;
using Client.MirScenes.Dialogs;
using Client.MirSounds;
using Client.MirObjects;
using Client.MirUtils;
using Shared;
using C = ClientPackets;

namespace Client.MirScenes.Dialogs.MainDialog
{
    /// <summary>
    /// A single dialog object per use; every page, button and label is a child control created once
    /// in the constructor and then only re-texted or shown and hidden.
    /// </summary>
    public sealed class InspectDialog : MirImageControl
    {
        /// <summary>
        /// Static, so it is shared by every InspectDialog instance rather than held per dialog.
        /// </summary>
        public static uint InspectID;

        /// <summary>
        /// Static array of 19 slots shared by all instances; RefreshInferface binds each non-null
        /// entry through GameScene.Bind.
        /// </summary>
        public static UserItem[] Items = new UserItem[19];
        /// <summary>
        /// Wardrobe looks that replace the drawn image when Settings.ShowWardrobe is on; the
        /// paper-doll code reads index 0 for the weapon, 1 for the armour and 2 for the helmet.
        /// </summary>
        public static ItemInfo[] WardrobeItems = new ItemInfo[19];
        /// <summary>
        /// Starts as an empty object, so the stat refresh methods never see null before
        /// ApplyViewData runs; ApplyViewData also replaces a null argument with a new empty object.
        /// </summary>
        public InspectViewData ViewData = new InspectViewData();

        /// <summary>
        /// Identity fields filled by the caller; RefreshInferface copies them into the labels, and
        /// the button handlers read Name at click time, so changing Name later changes the target
        /// of those buttons.
        /// </summary>
        public string Name, GuildName, GuildRank, LoverName;
        public MirClass Class;
        public MirGender Gender;
        public byte Hair;
        public ushort Level;
        /// <summary>
        /// StatsAvailable gates the three stat tabs; it is set only from ApplyViewData and checked
        /// by every show and refresh method below.
        /// </summary>
        public bool AllowObserve, StatsAvailable;

        public MirButton CloseButton, GroupButton, FriendButton, MailButton, TradeButton, LoverButton, WhisperButton, ObserveButton;
        public MirButton KitButton, StatsButton, MasteryButton, StatisticsTabButton;
        public MirImageControl CharacterPage, StatsPage, MasteryPage, StatisticsPage;
        public MirImageControl ClassImage;
        public MirLabel NameLabel, GuildLabel, LoverLabel, HealthLabel, ManaLabel, ACLabel, MACLabel, DCLabel, MCLabel, SCLabel,
                         AccLabel, AgilLabel, CritRLabel, CritDLabel, AttkSpdLabel, LuckLabel, HolyTLabel, FreezeLabel,
                         PoisonAtkLabel, IceLabel, FireLabel, ForceLabel, ResilienceLabel, HpDrainLabel, ReflectLabel,
                         LevelLabel, ExpPLabel, BagWLabel, WearWLabel, HandWLabel, MagicRLabel, PoisonResLabel,
                         HealthRLabel, ManaRLabel, PoisonRecLabel, ExpBonusLabel, DropBonusLabel, GoldBonusLabel,
                         AbilityPointsLabel, AbilityLevelLabel, AbilityExpPLabel;
        /// <summary>
        /// MasteryLabels1 holds the first ten mastery stats and MasteryLabels2 the rest, and
        /// StatisticsLabels holds one label per StatisticsType name.
        /// </summary>
        public MirLabel[] MasteryLabels1, MasteryLabels2, StatisticsLabels;
        /// <summary>
        /// Tab identifiers passed to SetActiveInspectTab; each value maps to exactly one page
        /// control.
        /// </summary>
        private enum InspectDialogTab
        {
            Kit = 0,
            Stats = 1,
            Mastery = 2,
            Statistics = 3
        }
        /// <summary>
        /// The mastery stats listed on the Mastery page, in display order; the length of this array
        /// sets how many mastery rows and labels are built.
        /// </summary>
        private static readonly ParagonStat[] InspectMasteryStats = ParagonHelper.Stats;
        /// <summary>
        /// Image indices in Libraries.Title for the tab buttons; SetActiveInspectTab swaps between
        /// the normal and active index to mark the selected tab.
        /// </summary>
        private const int TabEquipNormal = 884;
        private const int TabEquipActive = 885;
        private const int TabScrollNormal = 892;
        private const int TabScrollActive = 894;
        /// <summary>
        /// Row pitch in pixels; PlaceInspectRow adds it to the running y after each row that has a
        /// value label.
        /// </summary>
        private const int StatRowHeight = 18;
        /// <summary>
        /// The stat pages sit at this offset inside the dialog, and the column X values below are
        /// relative to the page.
        /// </summary>
        private const int StatPageX = 72;
        private const int StatPageY = 42;
        private const int StatPageWidth = 400;
        private const int StatContentTop = 30;
        private const int StatCol1HeaderX = 24;
        private const int StatCol1ValueX = 122;
        private const int StatCol1ValueWidth = 76;
        private const int StatCol2HeaderX = 228;
        private const int StatCol2ValueX = 318;
        private const int StatCol2ValueWidth = 76;
        private const int StatisticHeaderX = 40;
        private const int StatisticValueX = 210;
        private const int StatisticValueWidth = 150;
        /// <summary>
        /// Shared colours and fonts created once for the type and reused by every header and value
        /// label.
        /// </summary>
        private static readonly Color StatHeaderColour = Color.FromArgb(255, 195, 165, 110);
        private static readonly Color StatValueColour = Color.FromArgb(255, 235, 225, 200);
        private static readonly Font StatHeaderFont = new Font(Settings.FontName, 8F, FontStyle.Bold);
        private static readonly Font StatValueFont = new Font(Settings.FontName, 8F);
        private static readonly Font StatTitleFont = new Font(Settings.FontName, 9F, FontStyle.Bold);
        /// <summary>
        /// Animation state for the weapon glow, kept in fields so the frame survives between draws;
        /// glowCooldown is the CMain.Time at which the next frame may be shown and weaponGlow is
        /// the current frame.
        /// </summary>
        public long glowCooldown;
        public int weaponGlow;

        /// <summary>
        /// Equipment cells placed on CharacterPage; each takes its slot from EquipmentSlot and uses
        /// the Inspect grid type, and the paper-doll drawing reads the Item of the weapon, armour,
        /// helmet and shield cells.
        /// </summary>
        public MirItemCell WeaponCell,
            ArmorCell,
            HelmetCell,
            TorchCell,
            NecklaceCell,
            BraceletLCell,
            BraceletRCell,
            RingLCell,
            RingRCell,
            AmuletCell,
            BeltCell,
            BootsCell,
            StoneCell,
            MountCell,
            ShieldCell,
            MedalCell,
            ShoulderPadsCell,
            PoisonCell;

        /// <summary>
        /// Builds the whole control tree in order: the character page and its draw hook, the action
        /// buttons, the labels, the equipment cells, and last the tabs, which need all of the
        /// earlier controls to exist.
        /// </summary>
        public InspectDialog()
        {
            Index = 895;
            Library = Libraries.Title;
            Location = new Point(536, 0);
            Movable = true;
            Sort = true;

            // The equipment page background; RefreshInferface later switches its Index to 340 or
            // 341 by gender.
            CharacterPage = new MirImageControl()
            {
                Index = 340,
                Parent = this,
                Library = Libraries.Prguse,
                Location = new Point(62, 40),
            };
            // Paints the figure after the page background, so the layering is armour glow, armour,
            // weapon, weapon glow, then helmet or hair, then shield, each drawn at the page's
            // DisplayLocation.
            CharacterPage.AfterDraw += (o, e) =>
            {
                // With no StateItems library loaded there is nothing to draw the figure from, so
                // the whole figure is skipped.
                if (Libraries.StateItems == null) return;

                ItemInfo RealItem;
                //Draw Armour
                if (ArmorCell.Item != null)
                {
                    // The armour image starts from the item itself and its effect from the
                    // resolved RealItem; the level-system switch and the wardrobe check below may
                    // replace both.
                    RealItem = Functions.GetRealItem(ArmorCell.Item.Info, Level, Class, GameScene.ItemInfoList);
                    int image = ArmorCell.Item.Image;
                    int effect = RealItem.Effect;
                    // For level-system items, LvlSystem 1 to 10 selects LevelItemLooks and
                    // LevelItemGlow index LvlSystem minus 1; a look of 0 keeps the current image
                    // and a glow of 0 falls back to the base Effect. For example, LvlSystem 3 with
                    // LevelItemLooks[2] = 0 and LevelItemGlow[2] = 7 keeps the item's own image
                    // and draws effect 7.
                    if (RealItem.AllowLvlSys)
                    {
                        switch (ArmorCell.Item.LvlSystem)
                        {
                            case 1:
                                if (RealItem.LevelItemLooks[0] > 0) image = (short)RealItem.LevelItemLooks[0];
                                effect = RealItem.LevelItemGlow[0] == 0 ? RealItem.Effect : RealItem.LevelItemGlow[0];
                                break;
                            case 2:
                                if (RealItem.LevelItemLooks[1] > 0) image = (short)RealItem.LevelItemLooks[1];
                                effect = RealItem.LevelItemGlow[1] == 0 ? RealItem.Effect : RealItem.LevelItemGlow[1];
                                break;
                            case 3:
                                if (RealItem.LevelItemLooks[2] > 0) image = (short)RealItem.LevelItemLooks[2];
                                effect = RealItem.LevelItemGlow[2] == 0 ? RealItem.Effect : RealItem.LevelItemGlow[2];
                                break;
                            case 4:
                                if (RealItem.LevelItemLooks[3] > 0) image = (short)RealItem.LevelItemLooks[3];
                                effect = RealItem.LevelItemGlow[3] == 0 ? RealItem.Effect : RealItem.LevelItemGlow[3];
                                break;
                            case 5:
                                if (RealItem.LevelItemLooks[4] > 0) image = (short)RealItem.LevelItemLooks[4];
                                effect = RealItem.LevelItemGlow[4] == 0 ? RealItem.Effect : RealItem.LevelItemGlow[4];
                                break;
                            case 6:
                                if (RealItem.LevelItemLooks[5] > 0) image = (short)RealItem.LevelItemLooks[5];
                                effect = RealItem.LevelItemGlow[5] == 0 ? RealItem.Effect : RealItem.LevelItemGlow[5];
                                break;
                            case 7:
                                if (RealItem.LevelItemLooks[6] > 0) image = (short)RealItem.LevelItemLooks[6];
                                effect = RealItem.LevelItemGlow[6] == 0 ? RealItem.Effect : RealItem.LevelItemGlow[6];
                                break;
                            case 8:
                                if (RealItem.LevelItemLooks[7] > 0) image = (short)RealItem.LevelItemLooks[7];
                                effect = RealItem.LevelItemGlow[7] == 0 ? RealItem.Effect : RealItem.LevelItemGlow[7];
                                break;
                            case 9:
                                if (RealItem.LevelItemLooks[8] > 0) image = (short)RealItem.LevelItemLooks[8];
                                effect = RealItem.LevelItemGlow[8] == 0 ? RealItem.Effect : RealItem.LevelItemGlow[8];
                                break;
                            case 10:
                                if (RealItem.LevelItemLooks[9] > 0) image = (short)RealItem.LevelItemLooks[9];
                                effect = RealItem.LevelItemGlow[9] == 0 ? RealItem.Effect : RealItem.LevelItemGlow[9];
                                break;
                            // Any LvlSystem outside 1 to 10 resets both the image and the effect
                            // to the RealItem base values.
                            default:
                                image = RealItem.Image;
                                effect = RealItem.Effect;
                                break;
                        }
                    }
                    // A wardrobe armour replaces both the image and the effect, but only while the
                    // ShowWardrobe setting is on.
                    if (WardrobeItems[1] != null && Settings.ShowWardrobe)
                    {
                        image = WardrobeItems[1].Image;
                        effect = WardrobeItems[1].Effect;
                    }
                    //Armour Effect
                    if (effect > 0)
                    {
                        // Picks the frame of the wing effect: frame 0 only for effects 1 or 2 on a
                        // male character, and frame 1 in every other case.
                        int i;
                        if (effect >= 1 && effect <= 2 && Gender == MirGender.Male)
                            i = 0;
                        else
                            i = 1;

                        // The effect is blended before the armour is drawn, so the armour covers
                        // it wherever the two overlap.
                        Libraries.WingEffectLibrary[effect].DrawBlend(i, new Point(DisplayLocation.X, DisplayLocation.Y), Color.White, true);
                    }

                    // The final armour image index, after the level-system and wardrobe overrides,
                    // is drawn from StateItems.
                    Libraries.StateItems.Draw(image, new Point(DisplayLocation.X, DisplayLocation.Y), Color.White, true);
                }
                //Draw Weapon
                if (WeaponCell.Item != null)
                {
                    // Unlike the armour, the weapon's level-system lookups below read the equipped
                    // item's own Info rather than RealItem.
                    RealItem = Functions.GetRealItem(WeaponCell.Item.Info, Level, Class, GameScene.ItemInfoList);
                    int image = WeaponCell.Item.Image;
                    //Weapon Effect
                    int weaponeffect = WeaponCell.Item.Info.Effect;
                    // Same mapping as the armour: LvlSystem n uses index n minus 1, a zero look
                    // keeps the image, a zero glow falls back to Info.Effect, and other values
                    // reset to the Info base.
                    if (WeaponCell.Item.Info.AllowLvlSys)
                    {
                        switch (WeaponCell.Item.LvlSystem)
                        {
                            case 1:
                                if (WeaponCell.Item.Info.LevelItemLooks[0] > 0) image = (short)WeaponCell.Item.Info.LevelItemLooks[0];
                                weaponeffect = WeaponCell.Item.Info.LevelItemGlow[0] == 0 ? WeaponCell.Item.Info.Effect : WeaponCell.Item.Info.LevelItemGlow[0];
                                break;
                            case 2:
                                if (WeaponCell.Item.Info.LevelItemLooks[1] > 0) image = (short)WeaponCell.Item.Info.LevelItemLooks[1];
                                weaponeffect = WeaponCell.Item.Info.LevelItemGlow[1] == 0 ? WeaponCell.Item.Info.Effect : WeaponCell.Item.Info.LevelItemGlow[1];
                                break;
                            case 3:
                                if (WeaponCell.Item.Info.LevelItemLooks[2] > 0) image = (short)WeaponCell.Item.Info.LevelItemLooks[2];
                                weaponeffect = WeaponCell.Item.Info.LevelItemGlow[2] == 0 ? WeaponCell.Item.Info.Effect : WeaponCell.Item.Info.LevelItemGlow[2];
                                break;
                            case 4:
                                if (WeaponCell.Item.Info.LevelItemLooks[3] > 0) image = (short)WeaponCell.Item.Info.LevelItemLooks[3];
                                weaponeffect = WeaponCell.Item.Info.LevelItemGlow[3] == 0 ? WeaponCell.Item.Info.Effect : WeaponCell.Item.Info.LevelItemGlow[3];
                                break;
                            case 5:
                                if (WeaponCell.Item.Info.LevelItemLooks[4] > 0) image = (short)WeaponCell.Item.Info.LevelItemLooks[4];
                                weaponeffect = WeaponCell.Item.Info.LevelItemGlow[4] == 0 ? WeaponCell.Item.Info.Effect : WeaponCell.Item.Info.LevelItemGlow[4];
                                break;
                            case 6:
                                if (WeaponCell.Item.Info.LevelItemLooks[5] > 0) image = (short)WeaponCell.Item.Info.LevelItemLooks[5];
                                weaponeffect = WeaponCell.Item.Info.LevelItemGlow[5] == 0 ? WeaponCell.Item.Info.Effect : WeaponCell.Item.Info.LevelItemGlow[5];
                                break;
                            case 7:
                                if (WeaponCell.Item.Info.LevelItemLooks[6] > 0) image = (short)WeaponCell.Item.Info.LevelItemLooks[6];
                                weaponeffect = WeaponCell.Item.Info.LevelItemGlow[6] == 0 ? WeaponCell.Item.Info.Effect : WeaponCell.Item.Info.LevelItemGlow[6];
                                break;
                            case 8:
                                if (WeaponCell.Item.Info.LevelItemLooks[7] > 0) image = (short)WeaponCell.Item.Info.LevelItemLooks[7];
                                weaponeffect = WeaponCell.Item.Info.LevelItemGlow[7] == 0 ? WeaponCell.Item.Info.Effect : WeaponCell.Item.Info.LevelItemGlow[7];
                                break;
                            case 9:
                                if (WeaponCell.Item.Info.LevelItemLooks[8] > 0) image = (short)WeaponCell.Item.Info.LevelItemLooks[8];
                                weaponeffect = WeaponCell.Item.Info.LevelItemGlow[8] == 0 ? WeaponCell.Item.Info.Effect : WeaponCell.Item.Info.LevelItemGlow[8];
                                break;
                            case 10:
                                if (WeaponCell.Item.Info.LevelItemLooks[9] > 0) image = (short)WeaponCell.Item.Info.LevelItemLooks[9];
                                weaponeffect = WeaponCell.Item.Info.LevelItemGlow[9] == 0 ? WeaponCell.Item.Info.Effect : WeaponCell.Item.Info.LevelItemGlow[9];
                                break;
                            default:
                                image = WeaponCell.Item.Info.Image;
                                weaponeffect = WeaponCell.Item.Info.Effect;
                                break;
                        }
                    }

                    // A wardrobe weapon overrides both the weapon image and its glow effect when
                    // ShowWardrobe is on.
                    if (WardrobeItems[0] != null && Settings.ShowWardrobe)
                    {
                        image = WardrobeItems[0].Image;
                        weaponeffect = WardrobeItems[0].Effect;
                    }

                    // The weapon is drawn before its glow, so the blended glow sits on top of the
                    // weapon sprite.
                    Libraries.StateItems.Draw(image, new Point(DisplayLocation.X, DisplayLocation.Y), Color.White, true);
                    //Weapon effect
                    if (weaponeffect > 0)
                    {
                        // Advances one glow frame at most every 300 units of CMain.Time; between
                        // steps the same frame is redrawn on each paint.
                        if (CMain.Time > glowCooldown)
                        {
                            glowCooldown = CMain.Time + 300;
                            weaponGlow++;
                            // Wraps back to frame 0 after the last frame; for example, a 6-frame
                            // effect cycles 0 to 5 and then 0 again.
                            if (weaponGlow >= Libraries.WeaponEffectLibrary[weaponeffect].GetCount())
                                weaponGlow = 0;
                        }
                        // Each draw also uses weaponGlow as the frame, so a stale index left over
                        // from a longer effect is clamped only when the next step runs.
                        Libraries.WeaponEffectLibrary[weaponeffect].DrawBlend(weaponGlow, new Point(DisplayLocation.X, DisplayLocation.Y), Color.White, true);
                    }
                }
                //Draw hair/helmet
                if (HelmetCell.Item != null)
                {
                    // Helmets change only the image; there is no effect lookup for this slot.
                    RealItem = Functions.GetRealItem(HelmetCell.Item.Info, Level, Class, GameScene.ItemInfoList);
                    int image = HelmetCell.Item.Image;
                    // LvlSystem 1 to 10 picks LevelItemLooks[n minus 1] when it is above zero; any
                    // other value resets to Info.Image.
                    if (HelmetCell.Item.Info.AllowLvlSys)
                    {
                        switch (HelmetCell.Item.LvlSystem)
                        {
                            case 1:
                                if (RealItem.LevelItemLooks[0] > 0) image = (short)RealItem.LevelItemLooks[0];
                                break;
                            case 2:
                                if (RealItem.LevelItemLooks[1] > 0) image = (short)RealItem.LevelItemLooks[1];
                                break;
                            case 3:
                                if (RealItem.LevelItemLooks[2] > 0) image = (short)RealItem.LevelItemLooks[2];
                                break;
                            case 4:
                                if (RealItem.LevelItemLooks[3] > 0) image = (short)RealItem.LevelItemLooks[3];
                                break;
                            case 5:
                                if (RealItem.LevelItemLooks[4] > 0) image = (short)RealItem.LevelItemLooks[4];
                                break;
                            case 6:
                                if (RealItem.LevelItemLooks[5] > 0) image = (short)RealItem.LevelItemLooks[5];
                                break;
                            case 7:
                                if (RealItem.LevelItemLooks[6] > 0) image = (short)RealItem.LevelItemLooks[6];
                                break;
                            case 8:
                                if (RealItem.LevelItemLooks[7] > 0) image = (short)RealItem.LevelItemLooks[7];
                                break;
                            case 9:
                                if (RealItem.LevelItemLooks[8] > 0) image = (short)RealItem.LevelItemLooks[8];
                                break;
                            case 10:
                                if (RealItem.LevelItemLooks[9] > 0) image = (short)RealItem.LevelItemLooks[9];
                                break;
                            default:
                                image = HelmetCell.Item.Info.Image;
                                break;
                        }
                    }
                    // The wardrobe helmet image wins over the level-system look whenever
                    // ShowWardrobe is on.
                    if (WardrobeItems[2] != null && Settings.ShowWardrobe) image = WardrobeItems[2].Image;
                    Libraries.StateItems.Draw(image, new Point(DisplayLocation.X, DisplayLocation.Y), Color.White, true);
                }
                else
                {
                    // With no helmet the hair sprite is drawn from Prguse: 441 plus Hair, plus 20
                    // for Assassins, plus 40 for non-male characters. For example, Hair 2 on a
                    // female Taoist gives 441 + 2 + 0 + 40 = 483.
                    int hairimage = 441 + Hair + (Class == MirClass.Assassin ? 20 : 0) + (Gender == MirGender.Male ? 0 : 40); // if male? then jump pass the female space
                    // Offsets for the hair sprite: Assassins use (0, 0) when male and (18, 25)
                    // otherwise, and every other class uses (9, 17).
                    int hairpadding = Class == MirClass.Assassin ? (Gender == MirGender.Male ? 0 : 18) : 9; // male or female padding
                    int hairpaddingY = Class == MirClass.Assassin ? (Gender == MirGender.Male ? 0 : 25) : 17; // male or female padding
                    // Hair comes from Prguse rather than StateItems, and it is drawn only on the
                    // branch with no helmet, so a helmet fully replaces it.
                    Libraries.Prguse.Draw(hairimage, new Point(DisplayLocation.X + hairpadding, DisplayLocation.Y + hairpaddingY), Color.White, true);
                }
                //Shield
                if (ShieldCell.Item != null)
                {
                    // Shields have no wardrobe override here; only the level-system look can
                    // change the image.
                    RealItem = Functions.GetRealItem(ShieldCell.Item.Info, Level, Class, GameScene.ItemInfoList);
                    int image = ShieldCell.Item.Image;
                    // Same look mapping as the other slots, read from the item's Info; LvlSystem
                    // outside 1 to 10 resets to Info.Image.
                    if (ShieldCell.Item.Info.AllowLvlSys)
                    {
                        switch (ShieldCell.Item.LvlSystem)
                        {
                            case 1:
                                if (ShieldCell.Item.Info.LevelItemLooks[0] > 0) image = (short)ShieldCell.Item.Info.LevelItemLooks[0];
                                break;
                            case 2:
                                if (ShieldCell.Item.Info.LevelItemLooks[1] > 0) image = (short)ShieldCell.Item.Info.LevelItemLooks[1];
                                break;
                            case 3:
                                if (ShieldCell.Item.Info.LevelItemLooks[2] > 0) image = (short)ShieldCell.Item.Info.LevelItemLooks[2];
                                break;
                            case 4:
                                if (ShieldCell.Item.Info.LevelItemLooks[3] > 0) image = (short)ShieldCell.Item.Info.LevelItemLooks[3];
                                break;
                            case 5:
                                if (ShieldCell.Item.Info.LevelItemLooks[4] > 0) image = (short)ShieldCell.Item.Info.LevelItemLooks[4];
                                break;
                            case 6:
                                if (ShieldCell.Item.Info.LevelItemLooks[5] > 0) image = (short)ShieldCell.Item.Info.LevelItemLooks[5];
                                break;
                            case 7:
                                if (ShieldCell.Item.Info.LevelItemLooks[6] > 0) image = (short)ShieldCell.Item.Info.LevelItemLooks[6];
                                break;
                            case 8:
                                if (ShieldCell.Item.Info.LevelItemLooks[7] > 0) image = (short)ShieldCell.Item.Info.LevelItemLooks[7];
                                break;
                            case 9:
                                if (ShieldCell.Item.Info.LevelItemLooks[8] > 0) image = (short)ShieldCell.Item.Info.LevelItemLooks[8];
                                break;
                            case 10:
                                if (ShieldCell.Item.Info.LevelItemLooks[9] > 0) image = (short)ShieldCell.Item.Info.LevelItemLooks[9];
                                break;
                            default:
                                image = ShieldCell.Item.Info.Image;
                                break;
                        }
                    }

                    // Drawn last, so the shield sits above the armour, weapon and head.
                    Libraries.StateItems.Draw(image, new Point(DisplayLocation.X, DisplayLocation.Y), Color.White, true);
                }
            };

            // Close only hides the dialog; the controls and their data stay in place for the next
            // Show.
            CloseButton = new MirButton
            {
                HoverIndex = 361,
                Index = 360,
                Location = new Point(466, 8),
                Library = Libraries.Prguse2,
                Parent = this,
                PressedIndex = 362,
                Sound = SoundList.ButtonA,
            };
            // Hide is overridden below to do nothing when the dialog is already hidden.
            CloseButton.Click += (o, e) => Hide();

            WhisperButton = new MirButton
            {
                Index = 566,
                HoverIndex = 567,
                PressedIndex = 568,
                Library = Libraries.Prguse,
                Location = new Point(200, 454),
                Parent = this,
                Sound = SoundList.ButtonA,
                Hint = "Whisper"
            };
            // Pre-fills the chat box with "/Name " and puts the caret at the end so the user can
            // type the whisper at once.
            WhisperButton.Click += (o, e) =>
            {
                GameScene.Scene.ChatDialog.ChatTextBox.SetFocus();
                GameScene.Scene.ChatDialog.ChatTextBox.Text = "/" + Name + " ";
                GameScene.Scene.ChatDialog.ChatTextBox.Visible = true;
                GameScene.Scene.ChatDialog.ChatTextBox.TextBox.SelectionLength = 0;
                // The caret is placed after Text is assigned, so it uses the new length, which
                // includes the slash and the trailing space.
                GameScene.Scene.ChatDialog.ChatTextBox.TextBox.SelectionStart = GameScene.Scene.ChatDialog.ChatTextBox.Text.Length;
            };

            GroupButton = new MirButton
            {
                HoverIndex = 432,
                Index = 431,
                Location = new Point(231, 454),
                Library = Libraries.Prguse,
                Parent = this,
                PressedIndex = 433,
                Sound = SoundList.ButtonA,
                Hint = "Invite to Group"
            };
            // Local checks run before any packet is sent: a full group or a non-leader gets a
            // system chat message instead of a request.
            GroupButton.Click += (o, e) =>
            {
                // The group size limit is 15, checked against the client's own GroupList.
                if (GroupDialog.GroupList.Count >= 15)
                {
                    GameScene.Scene.ChatDialog.ReceiveChat("Your group already has the maximum number of members.", ChatType.System);
                    return;
                }

                // The leader is taken to be the first GroupList entry; with an empty list the user
                // counts as free to invite and starts a group.
                if (GroupDialog.GroupList.Count > 0 && GroupDialog.GroupList[0].PlayerName != MapObject.User.Name)
                {
                    GameScene.Scene.ChatDialog.ReceiveChat("You are not the leader of your group.", ChatType.System);
                    return;
                }

                // Sends the invite by the name shown in the dialog; the rest of the invite is
                // handled on the other side of the network.
                Network.Enqueue(new C.AddMember { Name = Name });
            };

            FriendButton = new MirButton
            {
                HoverIndex = 435,
                Index = 434,
                Location = new Point(262, 454),
                Library = Libraries.Prguse,
                Parent = this,
                PressedIndex = 436,
                Sound = SoundList.ButtonA,
                Hint = "Add to Friends List"
            };
            // Always sends Blocked = false, so this button only ever adds the player as a friend
            // and never blocks them.
            FriendButton.Click += (o, e) => Network.Enqueue(new C.AddFriend { Name = Name, Blocked = false });

            MailButton = new MirButton
            {
                HoverIndex = 438,
                Index = 437,
                Location = new Point(293, 454),
                Library = Libraries.Prguse,
                Parent = this,
                PressedIndex = 439,
                Sound = SoundList.ButtonA,
                Hint = "Send Mail"
            };
            // Opens the compose dialog addressed to the inspected player with an empty second
            // argument.
            MailButton.Click += (o, e) => GameScene.Scene.MailComposeLetterDialog.ComposeMail(Name, "");

            // Starts hidden; RefreshInferface shows it only when AllowObserve is true.
            ObserveButton = new MirButton
            {
                Index = 1340,
                HoverIndex = 1341,
                PressedIndex = 1342,
                Location = new Point(324, 454),
                Library = Libraries.Prguse2,
                Parent = this,
                Sound = SoundList.ButtonA,
                Visible = false,
                Hint = "Observe",
            };
            // AllowObserve is checked again at click time, so a stale button state still results
            // in the local refusal message rather than a request.
            ObserveButton.Click += (o, e) =>
            {
                if (AllowObserve)
                    Network.Enqueue(new C.Observe { Name = Name });
                else
                    GameScene.Scene.ChatDialog.ReceiveChat("That player has disabled observation.", ChatType.System);
            };

            // NotControl is set, yet a Click handler is attached below; the handler only does
            // something if the label actually receives clicks.
            NameLabel = new MirLabel
            {
                DrawFormat = TextFormatFlags.HorizontalCenter | TextFormatFlags.VerticalCenter,
                Parent = this,
                Location = new Point(142, 426),
                Size = new Size(264, 20),
                NotControl = true
            };
            // Same whisper setup as WhisperButton, built with string.Format.
            NameLabel.Click += (o, e) =>
            {
                GameScene.Scene.ChatDialog.ChatTextBox.SetFocus();
                GameScene.Scene.ChatDialog.ChatTextBox.Text = string.Format("/{0} ", Name);
                GameScene.Scene.ChatDialog.ChatTextBox.Visible = true;
                GameScene.Scene.ChatDialog.ChatTextBox.TextBox.SelectionLength = 0;
                // Name.Length + 2 equals the length of "/" + Name + " ", which puts the caret just
                // past the trailing space.
                GameScene.Scene.ChatDialog.ChatTextBox.TextBox.SelectionStart = Name.Length + 2;
            };

            // Shown only for a player with a lover; its Hint carries the lover's name, set in
            // RefreshInferface.
            LoverButton = new MirButton
            {
                Index = 604,
                Location = new Point(182, 101),
                Library = Libraries.Prguse,
                Parent = this,
                Sound = SoundList.None,
            };

            // Filled with GuildName and GuildRank joined by a space, so two empty values still
            // give a single-space text.
            GuildLabel = new MirLabel
            {
                DrawFormat = TextFormatFlags.HorizontalCenter | TextFormatFlags.VerticalCenter,
                Parent = this,
                Location = new Point(142, 2),
                Size = new Size(264, 30),
                NotControl = true
            };

            // Class icon; RefreshInferface sets Index 100 to 104 according to the class.
            ClassImage = new MirImageControl
            {
                Index = 100,
                Library = Libraries.Prguse,
                Location = new Point(180, 424),
                Parent = this,
                NotControl = true
            };


            // Cell locations are relative to CharacterPage, so these cells are hidden whenever
            // another tab hides the page.
            WeaponCell = new MirItemCell
            {
                ItemSlot = (int)EquipmentSlot.Weapon,
                GridType = MirGridType.Inspect,
                Parent = CharacterPage,
                Location = new Point(28, 40)
            };

            ArmorCell = new MirItemCell
            {
                ItemSlot = (int)EquipmentSlot.Armour,
                GridType = MirGridType.Inspect,
                Parent = CharacterPage,
                Location = new Point(28, 86)
            };

            HelmetCell = new MirItemCell
            {
                ItemSlot = (int)EquipmentSlot.Helmet,
                GridType = MirGridType.Inspect,
                Parent = CharacterPage,
                Location = new Point(363, 40)
            };

            TorchCell = new MirItemCell
            {
                ItemSlot = (int)EquipmentSlot.Torch,
                GridType = MirGridType.Inspect,
                Parent = CharacterPage,
                Location = new Point(316, 311)
            };

            NecklaceCell = new MirItemCell
            {
                ItemSlot = (int)EquipmentSlot.Necklace,
                GridType = MirGridType.Inspect,
                Parent = CharacterPage,
                Location = new Point(363, 86)
            };

            BraceletLCell = new MirItemCell
            {
                ItemSlot = (int)EquipmentSlot.BraceletL,
                GridType = MirGridType.Inspect,
                Parent = CharacterPage,
                Location = new Point(28, 132)
            };
            BraceletRCell = new MirItemCell
            {
                ItemSlot = (int)EquipmentSlot.BraceletR,
                GridType = MirGridType.Inspect,
                Parent = CharacterPage,
                Location = new Point(363, 132)
            };

            RingLCell = new MirItemCell
            {
                ItemSlot = (int)EquipmentSlot.RingL,
                GridType = MirGridType.Inspect,
                Parent = CharacterPage,
                Location = new Point(28, 176)
            };

            RingRCell = new MirItemCell
            {
                ItemSlot = (int)EquipmentSlot.RingR,
                GridType = MirGridType.Inspect,
                Parent = CharacterPage,
                Location = new Point(363, 176)
            };

            AmuletCell = new MirItemCell
            {
                ItemSlot = (int)EquipmentSlot.Amulet,
                GridType = MirGridType.Inspect,
                Parent = CharacterPage,
                Location = new Point(72, 311)
            };
            PoisonCell = new MirItemCell
            {
                ItemSlot = (int)EquipmentSlot.Poison,
                GridType = MirGridType.Inspect,
                Parent = CharacterPage,
                Location = new Point(72, 266)
            };

            BootsCell = new MirItemCell
            {
                ItemSlot = (int)EquipmentSlot.Boots,
                GridType = MirGridType.Inspect,
                Parent = CharacterPage,
                Location = new Point(363, 220)
            };

            BeltCell = new MirItemCell
            {
                ItemSlot = (int)EquipmentSlot.Belt,
                GridType = MirGridType.Inspect,
                Parent = CharacterPage,
                Location = new Point(28, 220)
            };

            StoneCell = new MirItemCell
            {
                ItemSlot = (int)EquipmentSlot.Stone,
                GridType = MirGridType.Inspect,
                Parent = CharacterPage,
                Location = new Point(28, 311)
            };

            MountCell = new MirItemCell
            {
                ItemSlot = (int)EquipmentSlot.Mount,
                GridType = MirGridType.Inspect,
                Parent = CharacterPage,
                Location = new Point(363, 311)
            };

            MedalCell = new MirItemCell
            {
                ItemSlot = (int)EquipmentSlot.Medal,
                GridType = MirGridType.Inspect,
                Parent = CharacterPage,
                Location = new Point(28, 266)
            };
            ShoulderPadsCell = new MirItemCell
            {
                ItemSlot = (int)EquipmentSlot.ShoulderPads,
                GridType = MirGridType.Inspect,
                Parent = CharacterPage,
                Location = new Point(316, 266)
            }; 

            ShieldCell = new MirItemCell
            {
                ItemSlot = (int)EquipmentSlot.Shield,
                GridType = MirGridType.Inspect,
                Parent = CharacterPage,
                Location = new Point(363, 266)
            };

            // Must run last, because SetActiveInspectTab inside it touches CharacterPage,
            // NameLabel, ClassImage, GuildLabel and LoverButton, all created above.
            InitializeInspectTabs();
        }

        /// <summary>
        /// Pushes the identity fields into the visible controls and binds the equipment; call it
        /// after setting Name, Class, Gender, Items and the rest. It always ends on the Kit tab.
        /// </summary>
        public void RefreshInferface()
        {
            // Male characters use background 340 and every other gender uses 341.
            int offset = (Gender == MirGender.Male) ? 0 : 1;

            CharacterPage.Index = 340 + offset;

            // A class not listed here leaves ClassImage.Index unchanged from its previous value.
            switch (Class)
            {
                case MirClass.Warrior:
                    ClassImage.Index = 100;
                    break;
                case MirClass.Wizard:
                    ClassImage.Index = 101;
                    break;
                case MirClass.Taoist:
                    ClassImage.Index = 102;
                    break;
                case MirClass.Assassin:
                    ClassImage.Index = 103;
                    break;
                case MirClass.Archer:
                    ClassImage.Index = 104;
                    break;
            }

            NameLabel.Text = Name;
            // The guild line is built even when the player has no guild, so it may read as blank
            // or a lone space.
            GuildLabel.Text = GuildName + " " + GuildRank;

            // This visibility is recomputed by SetActiveInspectTab at the end of the method, which
            // also requires the Kit tab to be active.
            if (!string.IsNullOrEmpty(LoverName))
            {
                LoverButton.Visible = true;
                LoverButton.Hint = LoverName;
            }
            else
                LoverButton.Visible = false;

            // Only non-null slots are bound; empty slots are skipped.
            for (int i = 0; i < Items.Length; i++)
                if (Items[i] != null) GameScene.Bind(Items[i]);

            // The observe button follows the permission flag at refresh time; the click handler
            // checks the flag again.
            ObserveButton.Visible = AllowObserve;

            // Every refresh returns to the Kit tab, whatever tab was open before.
            SetActiveInspectTab(InspectDialogTab.Kit);
        }

        /// <summary>
        /// Returns early when already hidden, so repeated Hide calls do not set Visible again.
        /// </summary>
        public override void Hide()
        {
            if (!Visible) return;

            Visible = false;
        }

        /// <summary>
        /// Mirrors Hide: returns early when already visible.
        /// </summary>
        public override void Show()
        {
            if (Visible) return;

            Visible = true;
        }

        /// <summary>
        /// Creates an imageless page (Index -1) of 400 by 420 at the stat page offset; it starts
        /// hidden and exists only to parent labels.
        /// </summary>
        private MirImageControl CreateInspectStatsPage()
        {
            return new MirImageControl
            {
                Index = -1,
                Parent = this,
                Library = Libraries.Title,
                Location = new Point(StatPageX, StatPageY),
                Size = new Size(StatPageWidth, 420),
                Visible = false,
            };
        }

        /// <summary>
        /// Builds a side tab whose hover image equals its normal image and whose pressed image is
        /// the active one; SetActiveInspectTab later rewrites Index to show the selected state.
        /// </summary>
        private MirButton CreateInspectTabButton(Point location, string hint, System.Action onClick)
        {
            MirButton button = new MirButton
            {
                Library = Libraries.Title,
                Location = location,
                Parent = this,
                Index = TabScrollNormal,
                HoverIndex = TabScrollNormal,
                PressedIndex = TabScrollActive,
                Size = new Size(59, 40),
                Sound = SoundList.ButtonA,
                Hint = TranslationManager.TranslateIfEnabled(hint, Settings.TranslateOtherDialogs),
            };
            // The handler is wrapped in a closure so each tab calls its own Show method.
            button.Click += (o, e) => onClick();
            return button;
        }

        /// <summary>
        /// Builds the three stat pages, the four tab buttons and all stat labels, then opens the
        /// Kit tab; it runs once, at the end of the constructor.
        /// </summary>
        private void InitializeInspectTabs()
        {
            StatsPage = CreateInspectStatsPage();
            MasteryPage = CreateInspectStatsPage();
            StatisticsPage = CreateInspectStatsPage();

            // Both the Stats and the Mastery page refresh through the same method, which rewrites
            // the labels of both pages on every draw of either page.
            StatsPage.BeforeDraw += (o, e) => { RefreshInspectStatsPages(); };
            MasteryPage.BeforeDraw += (o, e) => { RefreshInspectStatsPages(); };

            // The Kit tab uses the equipment images, while the other three use the scroll images
            // through CreateInspectTabButton.
            KitButton = new MirButton
            {
                Index = TabEquipNormal,
                HoverIndex = TabEquipNormal,
                PressedIndex = TabEquipActive,
                Library = Libraries.Title,
                Location = new Point(0, 80),
                Parent = this,
                Size = new Size(59, 40),
                Sound = SoundList.ButtonA,
                Hint = TranslationManager.TranslateIfEnabled("Equipment", Settings.TranslateOtherDialogs)
            };
            KitButton.Click += (o, e) => ShowKitPage();

            // Tabs stack down the left edge 39 pixels apart, starting at y 80 for the Kit tab.
            StatsButton = CreateInspectTabButton(new Point(0, 119), "Character Stats", ShowStatsPage);
            MasteryButton = CreateInspectTabButton(new Point(0, 158), "Mastery Bonuses", ShowMasteryPage);
            StatisticsTabButton = CreateInspectTabButton(new Point(0, 197), "Statistics", ShowStatisticsPage);

            // Sort is enabled on each tab button.
            KitButton.Sort = true;
            StatsButton.Sort = true;
            MasteryButton.Sort = true;
            StatisticsTabButton.Sort = true;

            // The labels must exist before any refresh runs; the BeforeDraw hooks above fire only
            // when a page is drawn, which comes later.
            InitializeInspectStatLabels();
            // Opens on the Kit tab; the stat tabs stay reachable only once ApplyViewData sets
            // StatsAvailable.
            SetActiveInspectTab(InspectDialogTab.Kit);
        }

        /// <summary>
        /// The title label is not stored anywhere; it lives on as a child of the page and is never
        /// updated.
        /// </summary>
        private static void AddInspectPageTitle(MirControl page, string title)
        {
            new MirLabel
            {
                Parent = page,
                Location = new Point(0, 10),
                Size = new Size(StatPageWidth, StatRowHeight),
                NotControl = true,
                DrawFormat = TextFormatFlags.HorizontalCenter | TextFormatFlags.VerticalCenter,
                ForeColour = StatHeaderColour,
                Font = StatTitleFont,
                Text = title,
            };
        }

        /// <summary>
        /// Creates a right-aligned value label with placeholder text "0" at the origin;
        /// PlaceInspectRow later moves and resizes it into its row.
        /// </summary>
        private static MirLabel CreateInspectValueLabel(MirControl parent)
        {
            return new MirLabel
            {
                Parent = parent,
                Location = Point.Empty,
                Size = new Size(StatCol1ValueWidth, 16),
                AutoSize = false,
                NotControl = true,
                ForeColour = StatValueColour,
                Font = StatValueFont,
                DrawFormat = TextFormatFlags.Right | TextFormatFlags.VerticalCenter,
                Text = "0"
            };
        }

        /// <summary>
        /// Header labels size themselves to their text and are created fresh per row, so each call
        /// adds a new child to the page.
        /// </summary>
        private static MirLabel CreateInspectHeaderLabel(MirControl parent, Point location, string text)
        {
            return new MirLabel
            {
                AutoSize = true,
                Parent = parent,
                Location = location,
                NotControl = true,
                ForeColour = StatHeaderColour,
                Font = StatHeaderFont,
                Text = text
            };
        }

        /// <summary>
        /// Adds a header at (headerX, y) and moves the value label to (valueX, y), then advances y
        /// by one row. For example, starting at y 30 the row sits at 30 and y becomes 48.
        /// </summary>
        private static void PlaceInspectRow(MirControl page, int headerX, int valueX, int valueWidth, ref int y, string header, MirLabel valueLabel)
        {
            CreateInspectHeaderLabel(page, new Point(headerX, y), header);

            // With a null value label only the header is added and y is not advanced, so the next
            // row lands on the same line.
            if (valueLabel == null)
                return;

            valueLabel.Parent = page;
            valueLabel.Location = new Point(valueX, y);
            valueLabel.Size = new Size(valueWidth, 16);
            valueLabel.AutoSize = false;
            valueLabel.ForeColour = StatValueColour;
            valueLabel.Font = StatValueFont;
            valueLabel.DrawFormat = TextFormatFlags.Right | TextFormatFlags.VerticalCenter;

            // y is passed by ref, so each call moves the caller's running position for that
            // column.
            y += StatRowHeight;
        }

        /// <summary>
        /// Creates and places every label on the three stat pages; each page has two independent
        /// column cursors that start at StatContentTop.
        /// </summary>
        private void InitializeInspectStatLabels()
        {
            AddInspectPageTitle(StatsPage, "CHARACTER STATS");
            AddInspectPageTitle(MasteryPage, "MASTERY");
            AddInspectPageTitle(StatisticsPage, "PLAYER STATISTICS");

            // All of these labels are created on StatsPage first and then positioned by the
            // PlaceInspectRow calls below.
            HealthLabel = CreateInspectValueLabel(StatsPage);
            ManaLabel = CreateInspectValueLabel(StatsPage);
            ACLabel = CreateInspectValueLabel(StatsPage);
            MACLabel = CreateInspectValueLabel(StatsPage);
            DCLabel = CreateInspectValueLabel(StatsPage);
            MCLabel = CreateInspectValueLabel(StatsPage);
            SCLabel = CreateInspectValueLabel(StatsPage);
            AccLabel = CreateInspectValueLabel(StatsPage);
            AgilLabel = CreateInspectValueLabel(StatsPage);
            CritRLabel = CreateInspectValueLabel(StatsPage);
            CritDLabel = CreateInspectValueLabel(StatsPage);
            AttkSpdLabel = CreateInspectValueLabel(StatsPage);
            LuckLabel = CreateInspectValueLabel(StatsPage);
            HolyTLabel = CreateInspectValueLabel(StatsPage);
            FreezeLabel = CreateInspectValueLabel(StatsPage);
            PoisonAtkLabel = CreateInspectValueLabel(StatsPage);
            IceLabel = CreateInspectValueLabel(StatsPage);
            FireLabel = CreateInspectValueLabel(StatsPage);
            ForceLabel = CreateInspectValueLabel(StatsPage);
            ResilienceLabel = CreateInspectValueLabel(StatsPage);
            HpDrainLabel = CreateInspectValueLabel(StatsPage);
            ReflectLabel = CreateInspectValueLabel(StatsPage);
            LevelLabel = CreateInspectValueLabel(StatsPage);
            ExpPLabel = CreateInspectValueLabel(StatsPage);
            BagWLabel = CreateInspectValueLabel(StatsPage);
            WearWLabel = CreateInspectValueLabel(StatsPage);
            HandWLabel = CreateInspectValueLabel(StatsPage);
            MagicRLabel = CreateInspectValueLabel(StatsPage);
            PoisonResLabel = CreateInspectValueLabel(StatsPage);
            HealthRLabel = CreateInspectValueLabel(StatsPage);
            ManaRLabel = CreateInspectValueLabel(StatsPage);
            PoisonRecLabel = CreateInspectValueLabel(StatsPage);
            ExpBonusLabel = CreateInspectValueLabel(StatsPage);
            DropBonusLabel = CreateInspectValueLabel(StatsPage);
            GoldBonusLabel = CreateInspectValueLabel(StatsPage);

            AbilityPointsLabel = CreateInspectValueLabel(MasteryPage);
            AbilityLevelLabel = CreateInspectValueLabel(MasteryPage);
            AbilityExpPLabel = CreateInspectValueLabel(MasteryPage);

            // The first ten mastery labels go into MasteryLabels1; the refresh code uses this
            // length as the offset into InspectMasteryStats for MasteryLabels2.
            MasteryLabels1 = new MirLabel[10];
            for (int i = 0; i < MasteryLabels1.Length; i++)
                MasteryLabels1[i] = CreateInspectValueLabel(MasteryPage);

            // MasteryLabels2 takes the remaining stats, so ParagonHelper.Stats must hold at least
            // ten entries, otherwise this array length is negative.
            MasteryLabels2 = new MirLabel[InspectMasteryStats.Length - MasteryLabels1.Length];
            for (int i = 0; i < MasteryLabels2.Length; i++)
                MasteryLabels2[i] = CreateInspectValueLabel(MasteryPage);

            // One label per StatisticsType name; the loops below treat the enum values as running
            // from 0 to the name count minus one.
            StatisticsLabels = new MirLabel[System.Enum.GetNames(typeof(StatisticsType)).Length];
            for (int i = 0; i < StatisticsLabels.Length; i++)
                StatisticsLabels[i] = CreateInspectValueLabel(StatisticsPage);

            // Separate cursors for the left and right columns of the Stats page, both starting at
            // 30.
            int statsY = StatContentTop;
            int statsCol2Y = StatContentTop;

            // The left column gets 18 rows, so with a start of 30 and a pitch of 18 its last row
            // sits at 30 + 17 × 18 = 336.
            PlaceInspectRow(StatsPage, StatCol1HeaderX, StatCol1ValueX, StatCol1ValueWidth, ref statsY, "HEALTH", HealthLabel);
            PlaceInspectRow(StatsPage, StatCol1HeaderX, StatCol1ValueX, StatCol1ValueWidth, ref statsY, "MANA", ManaLabel);
            PlaceInspectRow(StatsPage, StatCol1HeaderX, StatCol1ValueX, StatCol1ValueWidth, ref statsY, "AC", ACLabel);
            PlaceInspectRow(StatsPage, StatCol1HeaderX, StatCol1ValueX, StatCol1ValueWidth, ref statsY, "MAC", MACLabel);
            PlaceInspectRow(StatsPage, StatCol1HeaderX, StatCol1ValueX, StatCol1ValueWidth, ref statsY, "DC", DCLabel);
            PlaceInspectRow(StatsPage, StatCol1HeaderX, StatCol1ValueX, StatCol1ValueWidth, ref statsY, "MC", MCLabel);
            PlaceInspectRow(StatsPage, StatCol1HeaderX, StatCol1ValueX, StatCol1ValueWidth, ref statsY, "SC", SCLabel);
            PlaceInspectRow(StatsPage, StatCol1HeaderX, StatCol1ValueX, StatCol1ValueWidth, ref statsY, "ACCURACY", AccLabel);
            PlaceInspectRow(StatsPage, StatCol1HeaderX, StatCol1ValueX, StatCol1ValueWidth, ref statsY, "AGILITY", AgilLabel);
            PlaceInspectRow(StatsPage, StatCol1HeaderX, StatCol1ValueX, StatCol1ValueWidth, ref statsY, "CRIT RATE", CritRLabel);
            PlaceInspectRow(StatsPage, StatCol1HeaderX, StatCol1ValueX, StatCol1ValueWidth, ref statsY, "CRIT DMG", CritDLabel);
            PlaceInspectRow(StatsPage, StatCol1HeaderX, StatCol1ValueX, StatCol1ValueWidth, ref statsY, "ATK SPEED", AttkSpdLabel);
            PlaceInspectRow(StatsPage, StatCol1HeaderX, StatCol1ValueX, StatCol1ValueWidth, ref statsY, "LUCK", LuckLabel);
            PlaceInspectRow(StatsPage, StatCol1HeaderX, StatCol1ValueX, StatCol1ValueWidth, ref statsY, "HOLY", HolyTLabel);
            PlaceInspectRow(StatsPage, StatCol1HeaderX, StatCol1ValueX, StatCol1ValueWidth, ref statsY, "FREEZING", FreezeLabel);
            PlaceInspectRow(StatsPage, StatCol1HeaderX, StatCol1ValueX, StatCol1ValueWidth, ref statsY, "POISON ATK", PoisonAtkLabel);
            PlaceInspectRow(StatsPage, StatCol1HeaderX, StatCol1ValueX, StatCol1ValueWidth, ref statsY, "ICE", IceLabel);
            PlaceInspectRow(StatsPage, StatCol1HeaderX, StatCol1ValueX, StatCol1ValueWidth, ref statsY, "FIRE", FireLabel);

            // The right column has 17 rows and its own cursor, so the two columns are independent
            // in height.
            PlaceInspectRow(StatsPage, StatCol2HeaderX, StatCol2ValueX, StatCol2ValueWidth, ref statsCol2Y, "FORCE", ForceLabel);
            PlaceInspectRow(StatsPage, StatCol2HeaderX, StatCol2ValueX, StatCol2ValueWidth, ref statsCol2Y, "RESILIENCE", ResilienceLabel);
            PlaceInspectRow(StatsPage, StatCol2HeaderX, StatCol2ValueX, StatCol2ValueWidth, ref statsCol2Y, "HP DRAIN", HpDrainLabel);
            PlaceInspectRow(StatsPage, StatCol2HeaderX, StatCol2ValueX, StatCol2ValueWidth, ref statsCol2Y, "REFLECT", ReflectLabel);
            PlaceInspectRow(StatsPage, StatCol2HeaderX, StatCol2ValueX, StatCol2ValueWidth, ref statsCol2Y, "LEVEL", LevelLabel);
            PlaceInspectRow(StatsPage, StatCol2HeaderX, StatCol2ValueX, StatCol2ValueWidth, ref statsCol2Y, "EXP", ExpPLabel);
            PlaceInspectRow(StatsPage, StatCol2HeaderX, StatCol2ValueX, StatCol2ValueWidth, ref statsCol2Y, "BAG WEIGHT", BagWLabel);
            PlaceInspectRow(StatsPage, StatCol2HeaderX, StatCol2ValueX, StatCol2ValueWidth, ref statsCol2Y, "ARMOUR WT", WearWLabel);
            PlaceInspectRow(StatsPage, StatCol2HeaderX, StatCol2ValueX, StatCol2ValueWidth, ref statsCol2Y, "HAND WT", HandWLabel);
            PlaceInspectRow(StatsPage, StatCol2HeaderX, StatCol2ValueX, StatCol2ValueWidth, ref statsCol2Y, "MAGIC RES", MagicRLabel);
            PlaceInspectRow(StatsPage, StatCol2HeaderX, StatCol2ValueX, StatCol2ValueWidth, ref statsCol2Y, "POISON RES", PoisonResLabel);
            PlaceInspectRow(StatsPage, StatCol2HeaderX, StatCol2ValueX, StatCol2ValueWidth, ref statsCol2Y, "HP RECOVERY", HealthRLabel);
            PlaceInspectRow(StatsPage, StatCol2HeaderX, StatCol2ValueX, StatCol2ValueWidth, ref statsCol2Y, "MP RECOVERY", ManaRLabel);
            PlaceInspectRow(StatsPage, StatCol2HeaderX, StatCol2ValueX, StatCol2ValueWidth, ref statsCol2Y, "POISON REC", PoisonRecLabel);
            PlaceInspectRow(StatsPage, StatCol2HeaderX, StatCol2ValueX, StatCol2ValueWidth, ref statsCol2Y, "EXP BONUS", ExpBonusLabel);
            PlaceInspectRow(StatsPage, StatCol2HeaderX, StatCol2ValueX, StatCol2ValueWidth, ref statsCol2Y, "DROP BONUS", DropBonusLabel);
            PlaceInspectRow(StatsPage, StatCol2HeaderX, StatCol2ValueX, StatCol2ValueWidth, ref statsCol2Y, "GOLD BONUS", GoldBonusLabel);

            // The Mastery page reuses the same two-column layout with fresh cursors.
            int masteryY = StatContentTop;
            int masteryCol2Y = StatContentTop;

            // The left column holds one row and the right column two, so afterwards masteryY is 48
            // and masteryCol2Y is 66.
            PlaceInspectRow(MasteryPage, StatCol1HeaderX, StatCol1ValueX, StatCol1ValueWidth, ref masteryY, "ABILITY PTS", AbilityPointsLabel);
            PlaceInspectRow(MasteryPage, StatCol2HeaderX, StatCol2ValueX, StatCol2ValueWidth, ref masteryCol2Y, "ABILITY LVL", AbilityLevelLabel);
            PlaceInspectRow(MasteryPage, StatCol2HeaderX, StatCol2ValueX, StatCol2ValueWidth, ref masteryCol2Y, "ABILITY EXP", AbilityExpPLabel);

            // Adds a 10-pixel gap; the bonus header then goes at masteryY (58), below the shorter
            // left column.
            masteryY += 10;
            masteryCol2Y += 10;
            CreateInspectHeaderLabel(MasteryPage, new Point(StatCol1HeaderX, masteryY), "MASTERY BONUSES");
            masteryY += StatRowHeight;
            // Both columns restart from the same y (76) so the bonus rows line up side by side,
            // whatever the columns held before.
            masteryCol2Y = masteryY;

            // The first half, rounded up, goes in the left column. For example, 15 stats put 8 on
            // the left and 7 on the right.
            int halfMasteryStats = (InspectMasteryStats.Length + 1) / 2;
            for (int i = 0; i < InspectMasteryStats.Length; i++)
            {
                // Stat index i maps to MasteryLabels1[i] below 10 and to MasteryLabels2[i minus
                // 10] after that, the same split RefreshInspectStatsPages uses when it fills in
                // values.
                MirLabel valueLabel = i < MasteryLabels1.Length ? MasteryLabels1[i] : MasteryLabels2[i - MasteryLabels1.Length];
                string statName = ParagonHelper.GetStatName(InspectMasteryStats[i]).ToUpperInvariant();

                if (i < halfMasteryStats)
                    PlaceInspectRow(MasteryPage, StatCol1HeaderX, StatCol1ValueX, StatCol1ValueWidth, ref masteryY, statName, valueLabel);
                else
                    PlaceInspectRow(MasteryPage, StatCol2HeaderX, StatCol2ValueX, StatCol2ValueWidth, ref masteryCol2Y, statName, valueLabel);
            }

            // The Statistics page is one column that starts at y 34 with its own X positions and a
            // wider value label.
            int statisticsY = 34;
            for (int i = 0; i < StatisticsLabels.Length; i++)
            {
                // Each header comes from the enum name for value i, with spaces added by
                // AddSpacesToSentence and then upper-cased.
                string statisticName = Functions.AddSpacesToSentence(System.Enum.GetName(typeof(StatisticsType), i), false);
                PlaceInspectRow(StatisticsPage, StatisticHeaderX, StatisticValueX, StatisticValueWidth, ref statisticsY, statisticName.ToUpperInvariant(), StatisticsLabels[i]);
                // Adds 4 pixels on top of the row pitch, so statistics rows are 22 pixels apart.
                statisticsY += 4;
            }

            // Hooked here rather than in InitializeInspectTabs, so the Statistics page refreshes
            // from ViewData on each draw.
            StatisticsPage.BeforeDraw += (o, e) => RefreshInspectStatisticsPage();
        }

        /// <summary>
        /// Shows or hides the three stat tabs together from StatsAvailable and forces the Kit tab
        /// when they are hidden, so a hidden tab can never stay open.
        /// </summary>
        private void UpdateStatTabsAvailability()
        {
            bool showStats = StatsAvailable;

            if (StatsButton != null)
                StatsButton.Visible = showStats;

            if (MasteryButton != null)
                MasteryButton.Visible = showStats;

            if (StatisticsTabButton != null)
                StatisticsTabButton.Visible = showStats;

            // Without this call a stat page opened before the data changed would stay visible
            // while its tab button is hidden.
            if (!showStats)
                SetActiveInspectTab(InspectDialogTab.Kit);
        }

        /// <summary>
        /// The single place that sets page, label and tab visibility; all of the Show methods and
        /// refresh paths go through it.
        /// </summary>
        private void SetActiveInspectTab(InspectDialogTab tab)
        {
            // A request for a stat tab without stat data is silently turned into Kit.
            if (tab != InspectDialogTab.Kit && !StatsAvailable)
                tab = InspectDialogTab.Kit;

            CharacterPage.Visible = tab == InspectDialogTab.Kit;
            StatsPage.Visible = tab == InspectDialogTab.Stats;
            MasteryPage.Visible = tab == InspectDialogTab.Mastery;
            StatisticsPage.Visible = tab == InspectDialogTab.Statistics;

            // The name, class icon, guild line and lover button belong to the equipment view and
            // are hidden on every stat page.
            bool showCharacterChrome = tab == InspectDialogTab.Kit;
            NameLabel.Visible = showCharacterChrome;
            ClassImage.Visible = showCharacterChrome;
            GuildLabel.Visible = showCharacterChrome;
            LoverButton.Visible = showCharacterChrome && !string.IsNullOrEmpty(LoverName);

            // The selected tab shows its active image and the others show their normal image;
            // hover never changes the image because HoverIndex equals the normal index.
            KitButton.Index = tab == InspectDialogTab.Kit ? TabEquipActive : TabEquipNormal;
            StatsButton.Index = tab == InspectDialogTab.Stats ? TabScrollActive : TabScrollNormal;
            MasteryButton.Index = tab == InspectDialogTab.Mastery ? TabScrollActive : TabScrollNormal;
            StatisticsTabButton.Index = tab == InspectDialogTab.Statistics ? TabScrollActive : TabScrollNormal;
        }

        private void ShowKitPage()
        {
            SetActiveInspectTab(InspectDialogTab.Kit);
        }

        /// <summary>
        /// These guards duplicate the check in SetActiveInspectTab, so a click on a hidden or stale
        /// stat tab does nothing at all.
        /// </summary>
        private void ShowStatsPage()
        {
            if (!StatsAvailable) return;
            SetActiveInspectTab(InspectDialogTab.Stats);
        }

        private void ShowMasteryPage()
        {
            if (!StatsAvailable) return;
            SetActiveInspectTab(InspectDialogTab.Mastery);
        }

        private void ShowStatisticsPage()
        {
            if (!StatsAvailable) return;
            SetActiveInspectTab(InspectDialogTab.Statistics);
        }

        /// <summary>
        /// Entry point for stat data: stores it, updates the tab availability, and fills the labels
        /// right away so the pages are correct before their next draw.
        /// </summary>
        public void ApplyViewData(InspectViewData data)
        {
            // A null argument becomes an empty InspectViewData, so ViewData is never null after
            // this line.
            ViewData = data ?? new InspectViewData();
            StatsAvailable = ViewData.StatsIncluded;
            UpdateStatTabsAvailability();

            // Without stat data the labels keep whatever text they last held; they are unreachable
            // anyway because the tabs are hidden.
            if (!StatsAvailable)
                return;

            // Both refreshes run now and run again on each draw through the BeforeDraw hooks.
            RefreshInspectStatsPages();
            RefreshInspectStatisticsPage();
        }

        /// <summary>
        /// Converts points spent in a stat into a bonus: points times Settings.ParagonValue[stat],
        /// rounded down. For example, 3 points at 1.5 gives 4.5, shown as 4.
        /// </summary>
        private static int GetParagonBonus(InspectViewData data, ParagonStat stat)
        {
            // The stat is cast to byte to index Settings.ParagonValue.
            int stat_id = (byte)stat;
            if (Settings.ParagonValue == null || stat_id < 0 || stat_id >= Settings.ParagonValue.Length)
                return 0;

            // A missing ParagonValue table or an index beyond its end yields 0 instead of
            // throwing.
            return (int)Math.Floor(data.ParagonStats.Get(stat) * Settings.ParagonValue[stat_id]);
        }

        /// <summary>
        /// Formats the mastery bonus with a plus sign and a percent suffix for percentage stats;
        /// zero or a negative bonus shows as "+0". For example, 4 becomes "+4" or "+4%".
        /// </summary>
        private static string FormatInspectMasteryBonus(InspectViewData data, ParagonStat stat)
        {
            float value = GetParagonBonus(data, stat);
            if (value <= 0)
                return "+0";

            // Whole values print with no decimals; other values print with up to two decimals.
            string formatted = value % 1 == 0 ? value.ToString("0") : value.ToString("0.##");
            return ParagonHelper.IsPercent(stat) ? "+" + formatted + "%" : "+" + formatted;
        }

        /// <summary>
        /// Formats a rate offset as a signed percentage with up to two decimals. For example, 12.5
        /// gives "+12.5%" and 3.456 gives "+3.46%", while zero or negative values give "+0%".
        /// </summary>
        private static string FormatBonusPercent(float value)
        {
            if (value <= 0)
                return "+0%";

            // The "0.##" format drops trailing zeros, so 10.0 shows as "+10%".
            return $"+{value:0.##}%";
        }

        /// <summary>
        /// Writes every Stats-page label and both mastery label arrays from ViewData; it runs from
        /// ApplyViewData and from the BeforeDraw of the Stats and Mastery pages.
        /// </summary>
        private void RefreshInspectStatsPages()
        {
            // A no-op without stat data, which keeps the labels untouched while the stat tabs are
            // unavailable.
            if (!StatsAvailable) return;

            InspectViewData data = ViewData;
            if (data == null) return;

            HealthLabel.Text = $"{data.HP}/{data.MaxHP}";
            ManaLabel.Text = $"{data.MP}/{data.MaxMP}";
            ACLabel.Text = $"{data.MinAC}-{data.MaxAC}";
            MACLabel.Text = $"{data.MinMAC}-{data.MaxMAC}";
            DCLabel.Text = $"{data.MinDC}-{data.MaxDC}";
            MCLabel.Text = $"{data.MinMC}-{data.MaxMC}";
            SCLabel.Text = $"{data.MinSC}-{data.MaxSC}";
            AccLabel.Text = $"+{data.Accuracy}";
            AgilLabel.Text = $"+{data.Agility}";
            LevelLabel.Text = $"Lvl {data.Level}";
            // The "%" format multiplies by 100. For example, Experience 250 of 1000 gives 0.25,
            // shown as "25%"; a zero maximum shows "0%" instead of dividing by zero.
            ExpPLabel.Text = data.MaxExperience > 0 ? $"{(double)data.Experience / data.MaxExperience:0.##%}" : "0%";

            AbilityLevelLabel.Text = $"Lvl {data.AbilityLevel}";
            AbilityExpPLabel.Text = data.MaxAbilityExperience > 0 ? $"{(double)data.AbilityExperience / data.MaxAbilityExperience:0.##%}" : "0%";
            // Shows the points as a fraction of AbilityLevel minus 1, floored at 0. For example,
            // level 5 with 2 points shows "2/4", and level 0 or 1 shows "x/0".
            AbilityPointsLabel.Text = $"{data.AbilityPoints}/{Math.Max(0, data.AbilityLevel - 1)}";

            BagWLabel.Text = $"{data.CurrentBagWeight}/{data.MaxBagWeight}";
            WearWLabel.Text = $"{data.CurrentWearWeight}/{data.MaxWearWeight}";
            HandWLabel.Text = $"{data.CurrentHandWeight}/{data.MaxHandWeight}";
            IceLabel.Text = $"+{data.Ice}";
            FireLabel.Text = $"+{data.Fire}";
            ForceLabel.Text = $"+{data.Force}";
            CritRLabel.Text = $"{data.CriticalRate}%";
            CritDLabel.Text = $"{data.CriticalDamage}";
            AttkSpdLabel.Text = $"{data.ASpeed}";
            LuckLabel.Text = $"{data.Luck}";
            MagicRLabel.Text = $"+{data.MagicResist}";
            PoisonResLabel.Text = $"+{data.PoisonResist}";
            HealthRLabel.Text = $"+{data.HealthRecovery}";
            ManaRLabel.Text = $"+{data.SpellRecovery}";
            PoisonRecLabel.Text = $"+{data.PoisonRecovery}";

            HolyTLabel.Text = $"+{data.Holy}";
            FreezeLabel.Text = $"+{data.Freezing}";
            PoisonAtkLabel.Text = $"+{data.PoisonAttack}";
            ResilienceLabel.Text = $"+{data.Resilience}";
            HpDrainLabel.Text = $"+{data.HpDrainRate}";
            ReflectLabel.Text = $"+{data.Reflect}";

            // The three rate offsets share one formatter, so negative offsets display as "+0%" as
            // well.
            ExpBonusLabel.Text = FormatBonusPercent(data.ExpRateOffset);
            DropBonusLabel.Text = FormatBonusPercent(data.DropRateOffset);
            GoldBonusLabel.Text = FormatBonusPercent(data.GoldRateOffset);

            // Fills the second array starting at stat index 10, the same split used when the
            // labels were placed.
            RefreshInspectMasteryLabels(MasteryLabels1, 0);
            RefreshInspectMasteryLabels(MasteryLabels2, MasteryLabels1.Length);
        }

        /// <summary>
        /// Sets each label to the formatted bonus for stat index offset + i, stopping at the end of
        /// InspectMasteryStats; a null array is skipped.
        /// </summary>
        private void RefreshInspectMasteryLabels(MirLabel[] labels, int offset)
        {
            if (labels == null)
                return;

            for (int i = 0; i < labels.Length; i++)
            {
                int statIndex = offset + i;
                // Stops early if there are fewer stats than labels, which leaves the extra labels
                // unchanged.
                if (statIndex >= InspectMasteryStats.Length)
                    break;

                labels[i].Text = FormatInspectMasteryBonus(ViewData, InspectMasteryStats[statIndex]);
            }
        }

        /// <summary>
        /// Writes one label per statistic, in enum order; it runs from ApplyViewData and on each
        /// draw of the Statistics page.
        /// </summary>
        private void RefreshInspectStatisticsPage()
        {
            if (!StatsAvailable) return;
            if (ViewData?.Statistics == null) return;

            // Bounded by both arrays, so a shorter Statistics array from the data leaves the
            // remaining labels with their old text, and a longer one is cut off.
            for (int i = 0; i < StatisticsLabels.Length && i < ViewData.Statistics.Length; i++)
            {
                StatisticsType statistic = (StatisticsType)i;
                string val = $"{ViewData.Statistics[i]}";

                // TimePlayed is stored in milliseconds and printed as a time span; every other
                // statistic prints as its raw number.
                if (statistic == StatisticsType.TimePlayed)
                    val = Functions.PrintTimeSpanFromMilliSeconds(ViewData.Statistics[i]);

                StatisticsLabels[i].Text = val;
            }
        }
    }
}
