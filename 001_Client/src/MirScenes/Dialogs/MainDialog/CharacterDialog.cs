/*
 * Builds and runs the character window: a movable dialog whose left-hand tab buttons switch
 * between an equipment page with a drawn paper-doll, a character stats page, a mastery page, a
 * player statistics page and a spell book, plus a button that opens the wardrobe window. The
 * constructor creates every control once and wires its handlers, then ends with
 * InitializeStatLabels and SetActiveTab, which both rely on all labels, pages and buttons already
 * existing. Page contents are pulled rather than pushed: BeforeDraw handlers read MapObject.User
 * and GameScene each time the dialog or a page is about to draw, and rewrite the labels and spell
 * slots. Spending an ability point and rebinding a spell key change local state or check it, then
 * send a packet with Network.Enqueue. The Grid of equipment cells is shared with the paper-doll
 * drawing, which reads slots 0, 1, 2 and 18.
 */
using System;
using System.Drawing;
using System.Linq;
using System.Windows.Forms;
using Client.MirControls;
using Client.MirGraphics;
using Client.MirNetwork;
using Client.MirObjects;
using Client.MirSounds;
using Client.MirUtils;
using ClientPackets;
using SlimDX.Direct3D9;
using Font = System.Drawing.Font;

namespace Client.MirScenes.Dialogs.MainDialog
{
    /// <summary>
    /// A window control whose background is image 504 of the Title library. It owns every page and
    /// control below as children, and keeps its saved position in Settings.CharDialogLocation.
    /// </summary>
    public sealed class CharacterDialog : MirImageControl
    {
        #region UI Controls

        /// <summary>
        /// Tab and action buttons. As their click handlers show, StatisticsButton opens the
        /// wardrobe window, PlayerStatisticsButton opens the statistics page, and
        /// ResetAbilityButton opens the ability point dialog.
        /// </summary>
        public MirButton CloseButton, CharacterButton, StatusButton, StatusButton2, PlayerStatisticsButton, StatisticsButton, SkillButton, StatisticsRankingButton, ResetAbilityButton;
        /// <summary>
        /// The five pages. SetActiveTab makes exactly one of them visible. StatusPage holds the
        /// character stats and StatusPage2 the mastery view.
        /// </summary>
        public MirImageControl CharacterPage, StatusPage, StatusPage2, SkillPage, StatisticsPage;
        public MirImageControl ClassImage;
        public MirLabel NameLabel, GuildLabel, LoverLabel;
        /// <summary>
        /// Value labels for the stats page; AbilityPointsLabel sits on the mastery page instead.
        /// Each label starts with placeholder text, is moved and restyled by PlaceStatRow, and is
        /// rewritten by RefreshStatsPages before every draw of either stats page.
        /// </summary>
        public MirLabel ACLabel, MACLabel, DCLabel, MCLabel, SCLabel, HealthLabel, ManaLabel, AbilityPointsLabel;
        public MirLabel CritRLabel, CritDLabel,LuckLabel, AttkSpdLabel, AccLabel, AgilLabel, ExpPLabel, BagWLabel, WearWLabel, HandWLabel;
        public MirLabel MagicRLabel, PoisonRecLabel, HealthRLabel, ManaRLabel, PoisonResLabel, HolyTLabel, FreezeLabel,PoisonAtkLabel, IceLabel, FireLabel, ForceLabel, AbilityExpPLabel, LevelLabel, AbilityLevelLabel;
        public MirLabel ResilienceLabel, HpDrainLabel, ReflectLabel, ExpBonusLabel, DropBonusLabel, GoldBonusLabel;
        public MirLabel MasteryHeaderLabel1, MasteryHeaderLabel2;
        /// <summary>
        /// MasteryLabels1 shows the first ten entries of MasteryStats and MasteryLabels2 shows the
        /// rest. Together they give one label per mastery stat, in MasteryStats order.
        /// </summary>
        public MirLabel[] MasteryLabels1, MasteryLabels2;
        public MirLabel HeadingLabel,StatLabel;
        /// <summary>
        /// One value label per StatisticsType name. Entry i shows MapObject.User.Statistics[i] and
        /// is titled with the name of (StatisticsType)i.
        /// </summary>
        public MirLabel[] StatisticsLabels;
        /// <summary>
        /// Shared, ordered list of mastery stats, read once from ParagonHelper.Stats. Its order
        /// decides both label creation and row placement. It must hold at least ten entries, or the
        /// constructor's first mastery loop indexes past its end.
        /// </summary>
        private static readonly ParagonStat[] MasteryStats = ParagonHelper.Stats;
        /// <summary>
        /// Colours and fonts shared by every instance. Headers use the warmer colour and a bold
        /// font, values use the lighter colour, and page titles use a slightly larger bold font.
        /// </summary>
        private static readonly Color StatHeaderColour = Color.FromArgb(255, 195, 165, 110);
        private static readonly Color StatValueColour = Color.FromArgb(255, 235, 225, 200);
        private static readonly Font StatHeaderFont = new Font(Settings.FontName, 8F, FontStyle.Bold);
        private static readonly Font StatValueFont = new Font(Settings.FontName, 8F);
        private static readonly Font StatTitleFont = new Font(Settings.FontName, 9F, FontStyle.Bold);
        /// <summary>
        /// Layout of the stats and mastery pages, in pixels relative to the page. Rows are 18 apart
        /// and start at y 30. Left column: headers at x 24, right-aligned values in a 76-wide box
        /// at x 122, ending at x 198. Right column: headers at x 228, values at x 318, ending at x
        /// 394, inside the 400-wide page.
        /// </summary>
        private const int StatRowHeight = 18;
        private const int StatPageX = 65;
        private const int StatPageY = 42;
        private const int StatPageWidth = 400;
        private const int StatContentTop = 30;
        private const int StatCol1HeaderX = 24;
        private const int StatCol1ValueX = StatCol1HeaderX + 98;
        private const int StatCol1ValueWidth = 76;
        private const int StatCol2HeaderX = 228;
        private const int StatCol2ValueX = StatCol2HeaderX + 90;
        private const int StatCol2ValueWidth = 76;
        /// <summary>
        /// Statistics page layout: headers at x 40, and right-aligned values in a 150-wide box from
        /// x 210, so every value ends at x 360.
        /// </summary>
        private const int StatisticHeaderX = 40;
        private const int StatisticValueX = 210;
        private const int StatisticValueWidth = 150;
        /// <summary>
        /// Title library image indices giving each tab button a normal and an active look. The
        /// constructor uses the active one as PressedIndex, and SetActiveTab swaps Index between
        /// the pair. The stats, mastery and statistics tabs all share the scroll pair.
        /// </summary>
        private const int TabEquipNormal = 884;
        private const int TabEquipActive = 885;
        private const int TabScrollNormal = 892;
        private const int TabScrollActive = 894;
        private const int TabSkillNormal = 889;
        private const int TabSkillActive = 891;
        private const int TabWardrobeNormal = 910;
        private const int TabWardrobeActive = 912;

        /// <summary>
        /// One value per page. SetActiveTab compares against it to choose the visible page, the
        /// highlighted tab, and whether the name, guild and class header shows.
        /// </summary>
        private enum CharacterDialogTab
        {
            Equipment,
            Stats,
            Mastery,
            Statistics,
            Skills
        }

        /// <summary>
        /// The 32 stat increase buttons on the stats page. Each click passes a fixed stat code to
        /// SpendAbilityPoint: codes 0 to 26 follow the order of that method's switch, and the five
        /// minimum-stat buttons use 27 to 31. HideAbilityPointButtons hides all of them each time a
        /// stats page refreshes.
        /// </summary>
        public MirButton AddHealthButton, AddManaButton, AddACButton, AddMACButton, AddDCButton, AddMCButton, AddSCButton,AddMinACButton, AddMinMACButton, AddMinDCButton, AddMinMCButton, AddMinSCButton,AddCritRateButton, AddCritDamageButton, AddASpeedButton, AddAccuracyButton, AddAgilityButton, AddLuckButton;
        public MirButton AddBagWeightButton, AddArmourWeightButton, AddHandWeightButton, AddMRButton, AddPRButton, AddHealthRecoveryButton, AddManaRecoveryButton, AddPoisonRecoveryButton, AddHolyButton, AddFrostButton, AddPoisonButton, AddIceButton, AddFireButton, AddForceButton;

        /// <summary>
        /// Page turn buttons of the spell book. Each click moves StartIndex by one page of spells.
        /// </summary>
        public MirButton NextButton, BackButton;

        #endregion

        /// <summary>
        /// CMain.Time of the last weapon glow frame change. The paper-doll moves weaponGlow on only
        /// when more than 300 ticks have passed since this value.
        /// </summary>
        public long glowCooldown;
        /// <summary>
        /// Equipment cells, indexed by equipment slot number. Each cell's ItemSlot equals its
        /// index.
        /// </summary>
        public MirItemCell[] Grid;
        /// <summary>
        /// The eight spell slots of the spell book. RefreshInterface fills them from
        /// MapObject.User.Magics, starting at StartIndex.
        /// </summary>
        public MagicButton[] Magics;
        /// <summary>
        /// Frame index into the current weapon effect library. It wraps back to 0 when it reaches
        /// that library's frame count.
        /// </summary>
        public int weaponGlow;
        /// <summary>
        /// Index into MapObject.User.Magics of the first spell on the shown page. The page buttons
        /// move it by 7 or 8, and ShowSkillPage resets it to 0.
        /// </summary>
        public int StartIndex;
        /// <summary>
        /// Set to true only while OnKeyUp calls RefreshInterface after a rebinding, and cleared
        /// straight after.
        /// </summary>
        private bool _toggled;

        /// <summary>
        /// Builds every control in a fixed order: pages, tab buttons, header labels, equipment
        /// cells, stats labels and buttons, and spell slots, then the layout pass and the first
        /// tab. InitializeStatLabels and SetActiveTab touch labels, pages and buttons created above
        /// them, so those two calls must stay at the end.
        /// </summary>
        public CharacterDialog()
        {
            // Background image: index 504 of the Title library. RefreshInterface sets the same
            // index again before each draw.
            Index = 504;
            Library = Libraries.Title;
            // A saved position is used only if it is not the -1 marker and part of the dialog
            // would still be on screen. On a 1024-wide screen a saved X of 1030 is past the right
            // edge. With a 500-wide dialog a saved X of -600 gives -600 + 500 = -100, past the
            // left edge. Both cases fall back to centring.
            if (Settings.CharDialogLocation.X == -1 || 
                Settings.CharDialogLocation.Y == -1 ||
                Settings.CharDialogLocation.X >= Settings.ScreenWidth ||
                Settings.CharDialogLocation.Y >= Settings.ScreenHeight ||
                Settings.CharDialogLocation.X + Size.Width <= 0 ||
                Settings.CharDialogLocation.Y + Size.Height <= 0)
            {
                // Centres the dialog using integer division. A 1024 by 768 screen and a 500 by 400
                // dialog give (262, 184).
                Location = new Point((Settings.ScreenWidth - Size.Width) / 2, (Settings.ScreenHeight - Size.Height) / 2);
            }
            else
            {
                Location = Settings.CharDialogLocation;
            }

            Movable = true;
            Sort = true;

            // Before every draw of the dialog, rewrites the name, guild, class image, page
            // background and spell slots from MapObject.User, so they follow the user's current
            // data while the window is shown.
            BeforeDraw += (o, e) =>
            {
                RefreshInterface();
            };

            // Every move stores the new location in Settings. The position check above reads it
            // when the dialog is next built.
            OnMoving += CharacterPanel_OnMoving;

            //Character Info
            CharacterPage = new MirImageControl
            {
                Index = 340,
                Parent = this,
                Library = Libraries.Prguse,
                Location = new Point(62, 40)
            };
            // Draws the paper-doll over the equipment page in this order: armour, weapon, helmet
            // or hair, then slot 18. Each later layer covers the earlier ones. DisplayLocation
            // here is the dialog's own, because the lambda runs in the dialog's scope. So every
            // sprite is placed relative to the dialog's corner, not CharacterPage's.
            CharacterPage.AfterDraw += (o, e) =>
            {
                // Without the StateItems library, no part of the paper-doll is drawn, not even the
                // hair.
                if (Libraries.StateItems == null) return;

                ItemInfo realItem;

                // Slot 1 is drawn first, as the body layer. Its image may come from the item's
                // level looks or the wardrobe, and it also chooses the wing effect drawn on top of
                // it.
                if (Grid[1].Item != null)
                {
                    // Starts from the user's own wing effect. The level switch below may replace
                    // it.
                    int wingEffect = GameScene.User.WingEffect;
                    // GetRealItem resolves the item's info for the user's level and class from
                    // GameScene.ItemInfoList. The level looks and glow arrays are read from that
                    // result, not from the item's own Info.
                    realItem = Functions.GetRealItem(Grid[1].Item.Info, MapObject.User.Level, MapObject.User.Class, GameScene.ItemInfoList);
                    ushort armour = Grid[1].Item.Image;

                    // LvlSystem 1 to 10 picks entry LvlSystem - 1 of LevelItemLooks and
                    // LevelItemGlow. A look of 0 keeps the current image, and a glow of 0 keeps
                    // the user's wing effect. For example, LvlSystem 3 with looks[2] = 0 and
                    // glow[2] = 7 keeps the image and uses wing effect 7. Any other LvlSystem
                    // value, including 0, resets the image to realItem.Image.
                    if (realItem.AllowLvlSys)
                    {
                        switch (Grid[1].Item.LvlSystem)
                        {
                            case 1:
                                if (realItem.LevelItemLooks[0] > 0)
                                {
                                    armour = realItem.LevelItemLooks[0];
                                }
                                wingEffect = realItem.LevelItemGlow[0] == 0 ? GameScene.User.WingEffect : realItem.LevelItemGlow[0];
                                break;
                            case 2:
                                if (realItem.LevelItemLooks[1] > 0)
                                {
                                    armour = realItem.LevelItemLooks[1];
                                }
                                wingEffect = realItem.LevelItemGlow[1] == 0 ? GameScene.User.WingEffect : realItem.LevelItemGlow[1];
                                break;
                            case 3:
                                if (realItem.LevelItemLooks[2] > 0)
                                {
                                    armour = realItem.LevelItemLooks[2];
                                }
                                wingEffect = realItem.LevelItemGlow[2] == 0 ? GameScene.User.WingEffect : realItem.LevelItemGlow[2];
                                break;
                            case 4:
                                if (realItem.LevelItemLooks[3] > 0)
                                {
                                    armour = realItem.LevelItemLooks[3];
                                }
                                wingEffect = realItem.LevelItemGlow[3] == 0 ? GameScene.User.WingEffect : realItem.LevelItemGlow[3];
                                break;
                            case 5:
                                if (realItem.LevelItemLooks[4] > 0)
                                {
                                    armour = realItem.LevelItemLooks[4];
                                }
                                wingEffect = realItem.LevelItemGlow[4] == 0 ? GameScene.User.WingEffect : realItem.LevelItemGlow[4];
                                break;
                            case 6:
                                if (realItem.LevelItemLooks[5] > 0)
                                {
                                    armour = realItem.LevelItemLooks[5];
                                }
                                wingEffect = realItem.LevelItemGlow[5] == 0 ? GameScene.User.WingEffect : realItem.LevelItemGlow[5];
                                break;
                            case 7:
                                if (realItem.LevelItemLooks[6] > 0)
                                {
                                    armour = realItem.LevelItemLooks[6];
                                }
                                wingEffect = realItem.LevelItemGlow[6] == 0 ? GameScene.User.WingEffect : realItem.LevelItemGlow[6];
                                break;
                            case 8:
                                if (realItem.LevelItemLooks[7] > 0)
                                {
                                    armour = realItem.LevelItemLooks[7];
                                }
                                wingEffect = realItem.LevelItemGlow[7] == 0 ? GameScene.User.WingEffect : realItem.LevelItemGlow[7];
                                break;
                            case 9:
                                if (realItem.LevelItemLooks[8] > 0)
                                {
                                    armour = realItem.LevelItemLooks[8];
                                }
                                wingEffect = realItem.LevelItemGlow[8] == 0 ? GameScene.User.WingEffect : realItem.LevelItemGlow[8];
                                break;
                            case 10:
                                if (realItem.LevelItemLooks[9] > 0)
                                {
                                    armour = realItem.LevelItemLooks[9];
                                }
                                wingEffect = realItem.LevelItemGlow[9] == 0 ? GameScene.User.WingEffect : realItem.LevelItemGlow[9];
                                break;
                            default:
                                armour = realItem.Image;
                                wingEffect = GameScene.User.WingEffect;
                                break;
                        }
                    }

                    // A wardrobe item in slot 1 replaces whatever image was chosen above, but
                    // leaves the wing effect alone.
                    if (MapObject.User.WardrobeEquipment[1] != null)
                        armour = MapObject.User.WardrobeEquipment[1].Image;

                    Libraries.StateItems.Draw(armour, DisplayLocation, Color.White, true);

                    // Picks frame 0 or 1 of the wing effect library. Frame 0 is used only for a
                    // male user whose own WingEffect lies in the Hellbringer range of
                    // WingEffectRender; everyone else gets 1. The range test reads
                    // GameScene.User.WingEffect, while the library drawn below is indexed by the
                    // possibly level-adjusted wingEffect.
                    int wingEffectOffSet = GameScene.User.WingEffect >= (byte)WingEffectRender.Wings_Hellbringer && GameScene.User.WingEffect <= (byte)WingEffectRender.SmallWings_Hellbringer && GameScene.User.Gender == MirGender.Male ? 0 : 1;
                    if (wingEffectOffSet == -1 && GameScene.User.WingEffect > (byte)WingEffectRender.Wings_Hellbringer)
                    {
                        wingEffectOffSet = GameScene.User.Gender == MirGender.Male ? 0 : 10;
                    }
                    // A wing effect of 0 draws nothing. Otherwise the chosen frame is blended over
                    // the armour at the same location.
                    if (wingEffect > 0) Libraries.WingEffectLibrary[wingEffect].DrawBlend(wingEffectOffSet, DisplayLocation);
                }

                // Slot 0 is drawn over the armour, followed by its animated glow.
                if (Grid[0].Item != null)
                {
                    realItem = Functions.GetRealItem(Grid[0].Item.Info, MapObject.User.Level, MapObject.User.Class, GameScene.ItemInfoList);
                    // Starts from the equipped item's own image. The level switch may replace it
                    // with a level look, or with realItem.Image when the level is outside 1 to 10.
                    int weapon = Grid[0].Item.Image;
                    int weaponEffect = realItem.Effect;
                    // Same 1 to 10 mapping as the armour, except that a glow of 0 falls back to
                    // the weapon's own Effect rather than the wing effect. weaponEffect here holds
                    // the effect of the item in slot 0.
                    if (realItem.AllowLvlSys)
                    {
                        switch (Grid[0].Item.LvlSystem)
                        {
                            case 1:
                                if (realItem.LevelItemLooks[0] > 0)
                                {
                                    weapon = (short)realItem.LevelItemLooks[0];
                                }
                                weaponEffect = realItem.LevelItemGlow[0] == 0 ? realItem.Effect : realItem.LevelItemGlow[0];
                                break;
                            case 2:
                                if (realItem.LevelItemLooks[1] > 0)
                                {
                                    weapon = (short)realItem.LevelItemLooks[1];
                                }
                                weaponEffect = realItem.LevelItemGlow[1] == 0 ? realItem.Effect : realItem.LevelItemGlow[1];
                                break;
                            case 3:
                                if (realItem.LevelItemLooks[2] > 0)
                                {
                                    weapon = (short)realItem.LevelItemLooks[2];
                                }
                                weaponEffect = realItem.LevelItemGlow[2] == 0 ? realItem.Effect : realItem.LevelItemGlow[2];
                                break;
                            case 4:
                                if (realItem.LevelItemLooks[3] > 0)
                                {
                                    weapon = (short)realItem.LevelItemLooks[3];
                                }
                                weaponEffect = realItem.LevelItemGlow[3] == 0 ? realItem.Effect : realItem.LevelItemGlow[3];
                                break;
                            case 5:
                                if (realItem.LevelItemLooks[4] > 0)
                                {
                                    weapon = (short)realItem.LevelItemLooks[4];
                                }
                                weaponEffect = realItem.LevelItemGlow[4] == 0 ? realItem.Effect : realItem.LevelItemGlow[4];
                                break;
                            case 6:
                                if (realItem.LevelItemLooks[5] > 0)
                                {
                                    weapon = (short)realItem.LevelItemLooks[5];
                                }
                                weaponEffect = realItem.LevelItemGlow[5] == 0 ? realItem.Effect : realItem.LevelItemGlow[5];
                                break;
                            case 7:
                                if (realItem.LevelItemLooks[6] > 0)
                                {
                                    weapon = (short)realItem.LevelItemLooks[6];
                                }
                                weaponEffect = realItem.LevelItemGlow[6] == 0 ? realItem.Effect : realItem.LevelItemGlow[6];
                                break;
                            case 8:
                                if (realItem.LevelItemLooks[7] > 0)
                                {
                                    weapon = (short)realItem.LevelItemLooks[7];
                                }
                                weaponEffect = realItem.LevelItemGlow[7] == 0 ? realItem.Effect : realItem.LevelItemGlow[7];
                                break;
                            case 9:
                                if (realItem.LevelItemLooks[8] > 0)
                                {
                                    weapon = (short)realItem.LevelItemLooks[8];
                                }
                                weaponEffect = realItem.LevelItemGlow[8] == 0 ? realItem.Effect : realItem.LevelItemGlow[8];
                                break;
                            case 10:
                                if (realItem.LevelItemLooks[9] > 0)
                                {
                                    weapon = (short)realItem.LevelItemLooks[9];
                                }
                                weaponEffect = realItem.LevelItemGlow[9] == 0 ? realItem.Effect : realItem.LevelItemGlow[9];
                                break;
                            default:
                                weapon = realItem.Image;
                                weaponEffect = realItem.Effect;
                                break;
                        }
                    }

                    // The wardrobe replaces only the weapon image; weaponEffect stays as chosen
                    // above.
                    if (MapObject.User.WardrobeEquipment[0] != null)
                        weapon = MapObject.User.WardrobeEquipment[0].Image;
                    
                    // Drawn after the wardrobe check, so a wardrobe weapon image still carries the
                    // glow chosen from the real item.
                    Libraries.StateItems.Draw(weapon, DisplayLocation, Color.White, true);

                    // A glow of 0 draws none. Otherwise the frame advances at most once per draw,
                    // and only when more than 300 ticks of CMain.Time have passed since the last
                    // change. It then wraps: with a 6-frame library, frame 5 becomes 6 and is
                    // reset to 0.
                    if (weaponEffect > 0)
                    {
                        if (glowCooldown < CMain.Time - 300)
                        {
                            glowCooldown = CMain.Time;
                            weaponGlow ++;
                            if (weaponGlow >= Libraries.WeaponEffectLibrary[weaponEffect].GetCount()) weaponGlow = 0;
                        }

                        // The current frame is drawn on every paint, whether or not it just
                        // advanced, so the glow holds still between steps.
                        Libraries.WeaponEffectLibrary[weaponEffect].DrawBlend(weaponGlow, DisplayLocation);
                    }
                }

                // An occupied slot 2 is drawn over the weapon; an empty one shows the hair sprite
                // instead. Unlike the other slots, the level test here reads the equipped item's
                // Info.AllowLvlSys rather than realItem, and no glow is drawn.
                if (Grid[2].Item != null)
                {
                    realItem = Functions.GetRealItem(Grid[2].Item.Info, MapObject.User.Level, MapObject.User.Class, GameScene.ItemInfoList);
                    ushort helm = Grid[2].Item.Image;

                    if (Grid[2].Item.Info.AllowLvlSys)
                    {
                        switch (Grid[2].Item.LvlSystem)
                        {
                            case 1:
                                if (realItem.LevelItemLooks[0] > 0)
                                {
                                    helm = realItem.LevelItemLooks[0];
                                }
                                break;
                            case 2:
                                if (realItem.LevelItemLooks[1] > 0)
                                {
                                    helm = realItem.LevelItemLooks[1];
                                }
                                break;
                            case 3:
                                if (realItem.LevelItemLooks[2] > 0)
                                {
                                    helm = realItem.LevelItemLooks[2];
                                }
                                break;
                            case 4:
                                if (realItem.LevelItemLooks[3] > 0)
                                {
                                    helm = realItem.LevelItemLooks[3];
                                }
                                break;
                            case 5:
                                if (realItem.LevelItemLooks[4] > 0)
                                {
                                    helm = realItem.LevelItemLooks[4];
                                }
                                break;
                            case 6:
                                if (realItem.LevelItemLooks[5] > 0)
                                {
                                    helm = realItem.LevelItemLooks[5];
                                }
                                break;
                            case 7:
                                if (realItem.LevelItemLooks[6] > 0)
                                {
                                    helm = realItem.LevelItemLooks[6];
                                }
                                break;
                            case 8:
                                if (realItem.LevelItemLooks[7] > 0)
                                {
                                    helm = realItem.LevelItemLooks[7];
                                }
                                break;
                            case 9:
                                if (realItem.LevelItemLooks[8] > 0)
                                {
                                    helm = realItem.LevelItemLooks[8];
                                }
                                break;
                            case 10:
                                if (realItem.LevelItemLooks[9] > 0)
                                {
                                    helm = realItem.LevelItemLooks[9];
                                }
                                break;
                            default:
                                helm = realItem.Image;
                                break;
                        }
                    }

                    // The wardrobe image for slot 2 takes priority over any level look.
                    if (MapObject.User.WardrobeEquipment[2] != null)
                        helm = MapObject.User.WardrobeEquipment[2].Image;

                    Libraries.StateItems.Draw(helm, DisplayLocation, Color.White, true);
                }
                else
                {
                    // Hair sprite index in Prguse: 441 plus the user's Hair value, plus 20 for an
                    // Assassin, plus 40 for a female user. A female Assassin with Hair 2 gives 441
                    // + 2 + 20 + 40 = 503.
                    int hair = 441 + MapObject.User.Hair + (MapObject.User.Class == MirClass.Assassin ? 20 : 0) + (MapObject.User.Gender == MirGender.Male ? 0 : 40);
                    // Pixel offset of the hair from the dialog's corner. A male Assassin gets (0,
                    // 0), a female Assassin (18, 25), and every other class of either gender (9,
                    // 17).
                    int x = MapObject.User.Class == MirClass.Assassin ? MapObject.User.Gender == MirGender.Male ? 0 : 18 : 9;
                    int y = MapObject.User.Class == MirClass.Assassin ? MapObject.User.Gender == MirGender.Male ? 0 : 25 : 17;
                    Libraries.Prguse.Draw(hair, new Point(DisplayLocation.X + x, DisplayLocation.Y + y), Color.White, true);
                }

                // Slot 18 is drawn last, over the weapon and head layers. It takes level looks
                // like the other slots, but gets no wardrobe image, and no glow is drawn for it.
                if (Grid[18].Item != null)
                {
                    realItem = Functions.GetRealItem(Grid[18].Item.Info, MapObject.User.Level, MapObject.User.Class, GameScene.ItemInfoList);
                    int effect = realItem.Effect;
                    ushort shield = Grid[18].Item.Image;

                    if (realItem.AllowLvlSys)
                    {
                        switch (Grid[18].Item.LvlSystem)
                        {
                            case 1:
                                if (realItem.LevelItemLooks[0] > 0)
                                {
                                    shield = realItem.LevelItemLooks[0];
                                }
                                break;
                            case 2:
                                if (realItem.LevelItemLooks[1] > 0)
                                {
                                    shield = realItem.LevelItemLooks[1];
                                }
                                break;
                            case 3:
                                if (realItem.LevelItemLooks[2] > 0)
                                {
                                    shield = realItem.LevelItemLooks[2];
                                }
                                break;
                            case 4:
                                if (realItem.LevelItemLooks[3] > 0)
                                {
                                    shield = realItem.LevelItemLooks[3];
                                }
                                break;
                            case 5:
                                if (realItem.LevelItemLooks[4] > 0)
                                {
                                    shield = realItem.LevelItemLooks[4];
                                }
                                break;
                            case 6:
                                if (realItem.LevelItemLooks[5] > 0)
                                {
                                    shield = realItem.LevelItemLooks[5];
                                }
                                break;
                            case 7:
                                if (realItem.LevelItemLooks[6] > 0)
                                {
                                    shield = realItem.LevelItemLooks[6];
                                }
                                break;
                            case 8:
                                if (realItem.LevelItemLooks[7] > 0)
                                {
                                    shield = realItem.LevelItemLooks[7];
                                }
                                break;
                            case 9:
                                if (realItem.LevelItemLooks[8] > 0)
                                {
                                    shield = realItem.LevelItemLooks[8];
                                }
                                break;
                            case 10:
                                if (realItem.LevelItemLooks[9] > 0)
                                {
                                    shield = realItem.LevelItemLooks[9];
                                }
                                break;
                            default:
                                shield = realItem.Image;
                                break;
                        }
                    }
                    
                    Libraries.StateItems.Draw(shield, DisplayLocation, Color.White, true);
                }
            };

            //Status Page
            StatusPage = CreateStatsBackgroundPage();
            // Both stats pages come from the same factory and share one refresh. RefreshStatsPages
            // rewrites the labels on both pages, and whichever page is visible triggers it before
            // drawing.
            StatusPage2 = CreateStatsBackgroundPage();
            StatusPage.BeforeDraw += (o, e) =>
            {
                RefreshStatsPages();
            };
            StatusPage2.BeforeDraw += (o, e) =>
            {
                RefreshStatsPages();
            };

            // Built directly rather than through CreateStatsBackgroundPage. It uses image 506 and
            // sits at x 63, two pixels left of the stats pages.
            StatisticsPage = new MirImageControl
            {
                Index = 506,
                Parent = this,
                Library = Libraries.Title,
                Location = new Point(63, StatPageY),
                Visible = false
            };
            // Statistic values are read from the user before every draw of this page.
            StatisticsPage.BeforeDraw += (o, e) =>
            {
                RefreshStatisticsPage();
            };

            //Magic Page
            SkillPage = new MirImageControl
            {
                Index = 508,
                Parent = this,
                Library = Libraries.Title,
                Location = new Point(83, 50),
                Visible = false
            };

            // The tab buttons form a column at x 0, each 59 by 40 and 39 pixels apart: equipment
            // at y 80, stats at 119, mastery at 158, statistics at 197, spell book at 236 and
            // wardrobe at 275. Index and PressedIndex start as a normal and active pair.
            // SetActiveTab then switches Index to mark the selected tab.
            CharacterButton = new MirButton
            {
                Index = TabEquipNormal,
                Library = Libraries.Title,
                Location = new Point(0, 80),
                Parent = this,
                HoverIndex = TabEquipNormal,
                PressedIndex = TabEquipActive,
                Size = new Size(59, 40),
                Sound = SoundList.ButtonA,
                Hint = TranslationManager.TranslateIfEnabled("Equipment", Settings.TranslateOtherDialogs)
            };
            CharacterButton.Click += (o, e) => ShowCharacterPage();

            // The three scroll-styled tabs share one factory. Each passes the method that shows
            // its page as a callback.
            StatusButton = CreateStatsTabButton(new Point(0, 119), "Character Stats", () => ShowStatusPage());
            StatusButton2 = CreateStatsTabButton(new Point(0, 158), "Mastery Bonuses", () => ShowMasteryPage());
            PlayerStatisticsButton = CreateStatsTabButton(new Point(0, 197), "Statistics", () => ShowStatisticsPage());

            // Its click handler opens the wardrobe window. SetActiveTab always leaves it with the
            // normal image, because no page belongs to it.
            StatisticsButton = new MirButton
            {
                Library = Libraries.Title,
                Location = new Point(0, 275),
                Parent = this,
                Index = TabWardrobeNormal,
                HoverIndex = TabWardrobeNormal,
                PressedIndex = TabWardrobeActive,
                Size = new Size(59, 40),
                Sound = SoundList.ButtonA,
                Hint = TranslationManager.TranslateIfEnabled("Opens the Wardrobe Window", Settings.TranslateOtherDialogs)
            };
            // Switches this dialog to the equipment tab first, so the paper-doll is on show. It
            // then opens and refreshes the wardrobe window and moves the scene's CharacterDialog
            // to the top edge, 10 pixels past the wardrobe's width. A 300-wide wardrobe puts it at
            // (310, 0).
            StatisticsButton.Click += (o, e) =>
            {
                ShowCharacterPage();
                GameScene.Scene.WardrobeDialog.Show();
                GameScene.Scene.WardrobeDialog.RefreshItems();
                GameScene.Scene.WardrobeDialog.UpdateTickIcons();
                GameScene.Scene.CharacterDialog.Location = new Point(GameScene.Scene.WardrobeDialog.Size.Width + 10, 0);
            };

            // Lives on the mastery page, so it shows only with that tab. InitializeStatLabels sets
            // the same location again after the layout pass.
            ResetAbilityButton = new MirButton
            {
                Location = new Point(140, 393),
                Parent = StatusPage2,
                Size = new Size(120, 24),
                Sound = SoundList.ButtonA,
                Text = "Open Mastery",
                DrawImage = false,
                DrawControlTexture = true,
                Border = true,
                BorderColour = Color.FromArgb(255, 160, 120, 75),
                BackColour = Color.FromArgb(255, 48, 38, 24),
                CenterText = true,
                FontColour = StatHeaderColour,
                Hint = "Open Ability Mastery"
            };
            ResetAbilityButton.Click += (o, e) =>
            {
                GameScene.Scene.AbilityPointDialog.Show();
            };

            SkillButton = new MirButton
            {
                Library = Libraries.Title,
                Location = new Point(0, 236),
                Parent = this,
                Index = TabSkillNormal,
                HoverIndex = TabSkillNormal,
                PressedIndex = TabSkillActive,
                Size = new Size(59, 40),
                Sound = SoundList.ButtonA,
                Hint = TranslationManager.TranslateIfEnabled("Spell Book", Settings.TranslateOtherDialogs)
            };
            SkillButton.Click += (o, e) =>
            {
                ShowSkillPage();
            };

            CharacterButton.Sort = StatusButton.Sort = StatusButton2.Sort = PlayerStatisticsButton.Sort = SkillButton.Sort = StatisticsButton.Sort = true;

            #region Bag Button and all labels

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
            // Closing hides only this dialog through its own Hide, which keeps the current tab and
            // spell page.
            CloseButton.Click += (o, e) => Hide();

            //TopLabels
            NameLabel = new MirLabel
            {
                DrawFormat = TextFormatFlags.HorizontalCenter | TextFormatFlags.VerticalCenter,
                Parent = this,
                Location = new Point(142, 426),
                Size = new Size(264, 20),
                NotControl = true,                
            };
            GuildLabel = new MirLabel
            {
                DrawFormat = TextFormatFlags.HorizontalCenter | TextFormatFlags.VerticalCenter,
                Parent = this,
                Location = new Point(142, 450),
                Size = new Size(264, 30),
                NotControl = true              
            };
            // The name, guild and class image form a header that SetActiveTab shows only on the
            // equipment tab. RefreshInterface picks the class image before each draw.
            ClassImage = new MirImageControl
            {
                Index = 100,
                Library = Libraries.Prguse,
                Location = new Point(180, 424),
                Parent = this,
                NotControl = true
            };

            #endregion

            //Character Tab
            #region CharacterInfo
            Grid = new MirItemCell[Enum.GetNames(typeof (EquipmentSlot)).Length];

            // Grid has one entry per EquipmentSlot name, so that enum needs at least 19 names for
            // index 18 to exist. This block fills indexes 0 to 13 and 15 to 18, and each cell's
            // ItemSlot matches its index. Index 14 gets no cell here; GetCell allows for that by
            // reading cell?.Item. Left-column cells sit at x 28, right-column ones at x 363, and a
            // bottom row at y 266 and 311.
            Grid[ 0] = new MirItemCell
            {
                ItemSlot = 0,
                GridType = MirGridType.Equipment,
                Parent = CharacterPage,
                Location = new Point(28, 40),
                Visible = true,
            };

            Grid[ 1] = new MirItemCell
            {
                ItemSlot = 1,
                GridType = MirGridType.Equipment,
                Parent = CharacterPage,
                Location = new Point(28, 86)
            };

            Grid[ 2] = new MirItemCell
            {
                ItemSlot = 2,
                GridType = MirGridType.Equipment,
                Parent = CharacterPage,
                Location = new Point(363, 40)
            };

            Grid[ 3] = new MirItemCell
            {
                ItemSlot = 3,
                GridType = MirGridType.Equipment,
                Parent = CharacterPage,
                Location = new Point(316, 311)
            };

            Grid[ 4] = new MirItemCell
            {
                ItemSlot = 4,
                GridType = MirGridType.Equipment,
                Parent = CharacterPage,
                Location = new Point(363, 86)
            };

            Grid[ 5] = new MirItemCell
            {
                ItemSlot = 5,
                GridType = MirGridType.Equipment,
                Parent = CharacterPage,
                Location = new Point(28, 132)
            };

            Grid[ 6] = new MirItemCell
            {
                ItemSlot = 6,
                GridType = MirGridType.Equipment,
                Parent = CharacterPage,
                Location = new Point(363, 132)
            };

            Grid[ 7] = new MirItemCell
            {
                ItemSlot = 7,
                GridType = MirGridType.Equipment,
                Parent = CharacterPage,
                Location = new Point(28, 176)
            };

            Grid[ 8] = new MirItemCell
            {
                ItemSlot = 8,
                GridType = MirGridType.Equipment,
                Parent = CharacterPage,
                Location = new Point(363, 176)
            };

            Grid[ 9] = new MirItemCell
            {
                ItemSlot = 9,
                GridType = MirGridType.Equipment,
                Parent = CharacterPage,
                Location = new Point(72, 311)
            };
            Grid[15] = new MirItemCell
            {
                ItemSlot = 15,
                GridType = MirGridType.Equipment,
                Parent = CharacterPage,
                Location = new Point(72, 266)
            };

            Grid[11] = new MirItemCell
            {
                ItemSlot = 11,
                GridType = MirGridType.Equipment,
                Parent = CharacterPage,
                Location = new Point(363, 220)
            };

            Grid[10] = new MirItemCell
            {
                ItemSlot = 10,
                GridType = MirGridType.Equipment,
                Parent = CharacterPage,
                Location = new Point(28, 220)
            };

            Grid[12] = new MirItemCell
            {
                ItemSlot = 12,
                GridType = MirGridType.Equipment,
                Parent = CharacterPage,
                Location = new Point(28, 311)
            };

            Grid[13] = new MirItemCell
            {
                ItemSlot = 13,
                GridType = MirGridType.Equipment,
                Parent = CharacterPage,
                Location = new Point(363, 311)
            };

            Grid[17] = new MirItemCell
            {
                ItemSlot = 17,
                GridType = MirGridType.Equipment,
                Parent = CharacterPage,
                Location = new Point(28, 266)
            };
            Grid[16] = new MirItemCell
            {
                ItemSlot = 16,
                GridType = MirGridType.Equipment,
                Parent = CharacterPage,
                Location = new Point(316, 266)
            };
            Grid[18] = new MirItemCell
            {
                ItemSlot = 18,
                GridType = MirGridType.Equipment,
                Parent = CharacterPage,
                Location = new Point(363, 266)
            };

            #endregion

            //Stats Tab
            #region Stats

            HealthLabel = new MirLabel
            {
                AutoSize = true,
                Parent = StatusPage,
                Location = new Point(113, 6),
                NotControl = true,
                Text = "0-0"
            };

            // These labels start with AutoSize and rough positions. PlaceStatRow in
            // InitializeStatLabels later moves each one to its row, fixes its height at 16 and
            // right-aligns it, so these coordinates are only starting values.
            ManaLabel = new MirLabel
            {
                AutoSize = true,
                Parent = StatusPage,
                Location = new Point(113, 27),
                NotControl = true,
                Text = "0-0"
            };


            ACLabel = new MirLabel
            {
                AutoSize = true,
                Parent = StatusPage,
                Location = new Point(120, 48),
                NotControl = true,
                Text = "0-0"
            };

            MACLabel = new MirLabel
            {
                AutoSize = true,
                Parent = StatusPage,
                Location = new Point(120, 69),
                NotControl = true,
                Text = "0-0"
            };

            DCLabel = new MirLabel
            {
                AutoSize = true,
                Parent = StatusPage,
                Location = new Point(120, 90),
                NotControl = true,
                Text = "0-0"
            };

            MCLabel = new MirLabel
            {
                AutoSize = true,
                Parent = StatusPage,
                Location = new Point(120, 111),
                NotControl = true,
                Text = "0-0"
            };

            SCLabel = new MirLabel
            {
                AutoSize = true,
                Parent = StatusPage,
                Location = new Point(120, 132),
                NotControl = true,
                Text = "0-0"
            };

            CritRLabel = new MirLabel
            {
                AutoSize = true,
                Parent = StatusPage,
                Location = new Point(120, 153),
                NotControl = true,
                Text = "0"                
            };

            CritDLabel = new MirLabel
            {
                AutoSize = true,
                Parent = StatusPage,
                Location = new Point(120, 174),
                NotControl = true,
                Text = "0"
                
            };

            AttkSpdLabel = new MirLabel
            {
                AutoSize = true,
                Parent = StatusPage,
                Location = new Point(120, 195),
                NotControl = true,
                Text = "0"
                
            };

            AccLabel = new MirLabel
            {
                AutoSize = true,
                Parent = StatusPage,
                Location = new Point(120, 216),
                NotControl = true,
                Text = "0"                
            };

            AgilLabel = new MirLabel
            {
                AutoSize = true,
                Parent = StatusPage,
                Location = new Point(120, 237),
                NotControl = true,
                Text = "0"                
            };

            LuckLabel = new MirLabel
            {
                AutoSize = true,
                Parent = StatusPage,
                Location = new Point(120, 258),
                NotControl = true,
                Text = "0"                
            };

            // Created at the page origin and positioned later by InitializeMasteryPageLabels.
            AbilityPointsLabel = CreateStatValueLabel(StatusPage2, Point.Empty);

            // Every increase button uses image 22 for both states and sits on the stats page.
            // Those at x 193 follow the left column; those at x 85 are the minimum versions of AC,
            // MAC, DC, MC and SC.
            AddHealthButton = new MirButton
            {
                Index = 22,
                Location = new Point(193, 10),
                Library = Libraries.Prguse,
                Parent = StatusPage,
                PressedIndex = 22,
                Sound = SoundList.ButtonA,
            };
            // Stat code 0. SpendAbilityPoint maps each code to its own cost formula, so every
            // button's code must match a case in that switch.
            AddHealthButton.Click += (o, e) => SpendAbilityPoint(0);

            AddManaButton = new MirButton
            {
                Index = 22,
                Location = new Point(193, 31),
                Library = Libraries.Prguse,
                Parent = StatusPage,
                PressedIndex = 22,
                Sound = SoundList.ButtonA,
            };
            AddManaButton.Click += (o, e) => SpendAbilityPoint(1);

            AddACButton = new MirButton
            {
                Index = 22,
                Location = new Point(193, 52),
                Library = Libraries.Prguse,
                Parent = StatusPage,
                PressedIndex = 22,
                Sound = SoundList.ButtonA,
            };
            AddACButton.Click += (o, e) => SpendAbilityPoint(2);

            AddMACButton = new MirButton
            {
                Index = 22,
                Location = new Point(193, 73),
                Library = Libraries.Prguse,
                Parent = StatusPage,
                PressedIndex = 22,
                Sound = SoundList.ButtonA,
            };
            AddMACButton.Click += (o, e) => SpendAbilityPoint(3);

            AddDCButton = new MirButton
            {
                Index = 22,
                Location = new Point(193, 94),
                Library = Libraries.Prguse,
                Parent = StatusPage,
                PressedIndex = 22,
                Sound = SoundList.ButtonA,
            };
            AddDCButton.Click += (o, e) => SpendAbilityPoint(4);

            AddMCButton = new MirButton
            {
                Index = 22,
                Location = new Point(193, 115),
                Library = Libraries.Prguse,
                Parent = StatusPage,
                PressedIndex = 22,
                Sound = SoundList.ButtonA,
            };
            AddMCButton.Click += (o, e) => SpendAbilityPoint(5);

            AddSCButton = new MirButton
            {
                Index = 22,
                Location = new Point(193, 136),
                Library = Libraries.Prguse,
                Parent = StatusPage,
                PressedIndex = 22,
                Sound = SoundList.ButtonA,
            };
            AddSCButton.Click += (o, e) => SpendAbilityPoint(6);

            // Codes 27 to 31 are the minimum-stat cases at the end of SpendAbilityPoint's switch.
            AddMinACButton = new MirButton
            {
                Index = 22,
                Location = new Point(85, 52),
                Library = Libraries.Prguse,
                Parent = StatusPage,
                PressedIndex = 22,
                Sound = SoundList.ButtonA,
            };
            AddMinACButton.Click += (o, e) => SpendAbilityPoint(27);

            AddMinMACButton = new MirButton
            {
                Index = 22,
                Location = new Point(85, 73),
                Library = Libraries.Prguse,
                Parent = StatusPage,
                PressedIndex = 22,
                Sound = SoundList.ButtonA,
            };
            AddMinMACButton.Click += (o, e) => SpendAbilityPoint(28);

            AddMinDCButton = new MirButton
            {
                Index = 22,
                Location = new Point(85, 94),
                Library = Libraries.Prguse,
                Parent = StatusPage,
                PressedIndex = 22,
                Sound = SoundList.ButtonA,
            };
            AddMinDCButton.Click += (o, e) => SpendAbilityPoint(29);

            AddMinMCButton = new MirButton
            {
                Index = 22,
                Location = new Point(85, 115),
                Library = Libraries.Prguse,
                Parent = StatusPage,
                PressedIndex = 22,
                Sound = SoundList.ButtonA,
            };
            AddMinMCButton.Click += (o, e) => SpendAbilityPoint(30);

            AddMinSCButton = new MirButton
            {
                Index = 22,
                Location = new Point(85, 136),
                Library = Libraries.Prguse,
                Parent = StatusPage,
                PressedIndex = 22,
                Sound = SoundList.ButtonA,
            };
            AddMinSCButton.Click += (o, e) => SpendAbilityPoint(31);

            AddCritRateButton = new MirButton
            {
                Index = 22,
                Location = new Point(193, 157),
                Library = Libraries.Prguse,
                Parent = StatusPage,
                PressedIndex = 22,
                Sound = SoundList.ButtonA,
            };
            AddCritRateButton.Click += (o, e) => SpendAbilityPoint(7);

            AddCritDamageButton = new MirButton
            {
                Index = 22,
                Location = new Point(193, 178),
                Library = Libraries.Prguse,
                Parent = StatusPage,
                PressedIndex = 22,
                Sound = SoundList.ButtonA,
            };
            AddCritDamageButton.Click += (o, e) => SpendAbilityPoint(8);

            AddASpeedButton = new MirButton
            {
                Index = 22,
                Location = new Point(193, 199),
                Library = Libraries.Prguse,
                Parent = StatusPage,
                PressedIndex = 22,
                Sound = SoundList.ButtonA,
            };
            AddASpeedButton.Click += (o, e) => SpendAbilityPoint(9);

            AddAccuracyButton = new MirButton
            {
                Index = 22,
                Location = new Point(193, 220),
                Library = Libraries.Prguse,
                Parent = StatusPage,
                PressedIndex = 22,
                Sound = SoundList.ButtonA,
            };
            AddAccuracyButton.Click += (o, e) => SpendAbilityPoint(10);

            AddAgilityButton = new MirButton
            {
                Index = 22,
                Location = new Point(193, 241),
                Library = Libraries.Prguse,
                Parent = StatusPage,
                PressedIndex = 22,
                Sound = SoundList.ButtonA,
            };
            AddAgilityButton.Click += (o, e) => SpendAbilityPoint(11);

            AddLuckButton = new MirButton
            {
                Index = 22,
                Location = new Point(193, 262),
                Library = Libraries.Prguse,
                Parent = StatusPage,
                PressedIndex = 22,
                Sound = SoundList.ButtonA,
            };
            AddLuckButton.Click += (o, e) => SpendAbilityPoint(12);
            

            // Like the other stats labels, the level and experience labels get their final
            // positions in the right-hand column during InitializeStatLabels.
            ExpPLabel = new MirLabel
            {
                AutoSize = true,
                Parent = StatusPage,
                Location = new Point(350, 6),
                NotControl = true,
                Text = "0-0"
            };

            LevelLabel = new MirLabel
            {
                AutoSize = true,
                Parent = StatusPage,
                Location = new Point(310, 6),
                NotControl = true,
                Text = "0-0"
            };

            // Ability level and ability experience belong to the mastery page and are positioned
            // by InitializeMasteryPageLabels.
            AbilityExpPLabel = CreateStatValueLabel(StatusPage2, Point.Empty);
            AbilityLevelLabel = CreateStatValueLabel(StatusPage2, Point.Empty);
            

            BagWLabel = new MirLabel
            {
                AutoSize = true,
                Parent = StatusPage,
                Location = new Point(350, 48),
                NotControl = true,
                Text = "0-0"
            };

            WearWLabel = new MirLabel
            {
                AutoSize = true,
                Parent = StatusPage,
                Location = new Point(350, 69),
                NotControl = true,
                Text = "0-0"
            };

            HandWLabel = new MirLabel
            {
                AutoSize = true,
                Parent = StatusPage,
                Location = new Point(350, 90),
                NotControl = true,
                Text = "0-0"
            };


            MagicRLabel = new MirLabel
            {
                AutoSize = true,
                Parent = StatusPage,
                Location = new Point(350, 111),
                NotControl = true,
                Text = "0-0"
            };

            PoisonResLabel = new MirLabel
            {
                AutoSize = true,
                Parent = StatusPage,
                Location = new Point(350, 132),
                NotControl = true,
                Text = "0/0"               
            };

            HealthRLabel = new MirLabel
            {
                AutoSize = true,
                Parent = StatusPage,
                Location = new Point(350, 153),
                NotControl = true,
                Text = "0/0"                
            };

            ManaRLabel = new MirLabel
            {
                AutoSize = true,
                Parent = StatusPage,
                Location = new Point(350, 174),
                NotControl = true,
                Text = "0/0"                
            };

            PoisonRecLabel = new MirLabel
            {
                AutoSize = true,
                Parent = StatusPage,
                Location = new Point(350, 195),
                NotControl = true,
                Text = "0"                
            };

            HolyTLabel = new MirLabel
            {
                AutoSize = true,
                Parent = StatusPage,
                Location = new Point(120, 279),
                NotControl = true,
                Text = "0"                
            };

            FreezeLabel = new MirLabel
            {
                AutoSize = true,
                Parent = StatusPage,
                Location = new Point(120, 300),
                NotControl = true,
                Text = "0"                
            };

            PoisonAtkLabel = new MirLabel
            {
                AutoSize = true,
                Parent = StatusPage,
                Location = new Point(120, 321),
                NotControl = true,
                Text = "0"                
            };

            IceLabel = new MirLabel
            {
                AutoSize = true,
                Parent = StatusPage,
                Location = new Point(120, 342),
                NotControl = true,
                Text = "0"                
            };

            FireLabel = new MirLabel
            {
                AutoSize = true,
                Parent = StatusPage,
                Location = new Point(120, 363),
                NotControl = true,
                Text = "0"                

            };

            ForceLabel = new MirLabel
            {
                AutoSize = true,
                Parent = StatusPage,
                Location = new Point(120, 384),
                NotControl = true,
                Text = "0"                               
            };

            // Labels made with CreateStatValueLabel already carry the value style. PlaceStatRow
            // positions them later.
            ResilienceLabel = CreateStatValueLabel(StatusPage, Point.Empty);
            HpDrainLabel = CreateStatValueLabel(StatusPage, Point.Empty);
            ReflectLabel = CreateStatValueLabel(StatusPage, Point.Empty);
            ExpBonusLabel = CreateStatValueLabel(StatusPage, Point.Empty);
            DropBonusLabel = CreateStatValueLabel(StatusPage, Point.Empty);
            GoldBonusLabel = CreateStatValueLabel(StatusPage, Point.Empty);

            // Both header fields end up pointing to one label, created at the page origin.
            // InitializeMasteryPageLabels hides it and creates its own header in its place.
            MasteryHeaderLabel1 = CreateStatHeaderLabel(StatusPage2, Point.Empty, "MASTERY BONUSES");
            MasteryHeaderLabel2 = MasteryHeaderLabel1;

            // Splits MasteryStats into a first block of ten labels and a second block for the
            // rest. With 16 stats the second array has 16 - 10 = 6 labels, for stats 10 to 15.
            MasteryLabels1 = new MirLabel[10];
            for (int i = 0; i < MasteryLabels1.Length; i++)
            {
                MasteryLabels1[i] = CreateMasteryLabel(StatusPage2, MasteryStats[i], Point.Empty);
            }

            MasteryLabels2 = new MirLabel[MasteryStats.Length - MasteryLabels1.Length];
            for (int i = 0; i < MasteryLabels2.Length; i++)
            {
                MasteryLabels2[i] = CreateMasteryLabel(StatusPage2, MasteryStats[MasteryLabels1.Length + i], Point.Empty);
            }

            // Increase buttons for the right column, at x 412, with stat codes 13 to 20.
            AddBagWeightButton = new MirButton
            {
                Index = 22,
                Location = new Point(412, 52),
                Library = Libraries.Prguse,
                Parent = StatusPage,
                PressedIndex = 22,
                Sound = SoundList.ButtonA,
            };
            AddBagWeightButton.Click += (o, e) => SpendAbilityPoint(13);

            AddArmourWeightButton = new MirButton
            {
                Index = 22,
                Location = new Point(412, 73),
                Library = Libraries.Prguse,
                Parent = StatusPage,
                PressedIndex = 22,
                Sound = SoundList.ButtonA,
            };
            AddArmourWeightButton.Click += (o, e) => SpendAbilityPoint(14);

            AddHandWeightButton = new MirButton
            {
                Index = 22,
                Location = new Point(412, 94),
                Library = Libraries.Prguse,
                Parent = StatusPage,
                PressedIndex = 22,
                Sound = SoundList.ButtonA,
            };
            AddHandWeightButton.Click += (o, e) => SpendAbilityPoint(15);

            AddMRButton = new MirButton
            {
                Index = 22,
                Location = new Point(412, 115),
                Library = Libraries.Prguse,
                Parent = StatusPage,
                PressedIndex = 22,
                Sound = SoundList.ButtonA,
            };
            AddMRButton.Click += (o, e) => SpendAbilityPoint(16);

            AddPRButton = new MirButton
            {
                Index = 22,
                Location = new Point(412, 136),
                Library = Libraries.Prguse,
                Parent = StatusPage,
                PressedIndex = 22,
                Sound = SoundList.ButtonA,
            };
            AddPRButton.Click += (o, e) => SpendAbilityPoint(17);

            AddHealthRecoveryButton = new MirButton
            {
                Index = 22,
                Location = new Point(412, 157),
                Library = Libraries.Prguse,
                Parent = StatusPage,
                PressedIndex = 22,
                Sound = SoundList.ButtonA,
            };
            AddHealthRecoveryButton.Click += (o, e) => SpendAbilityPoint(18);

            AddManaRecoveryButton = new MirButton
            {
                Index = 22,
                Location = new Point(412, 178),
                Library = Libraries.Prguse,
                Parent = StatusPage,
                PressedIndex = 22,
                Sound = SoundList.ButtonA,
            };
            AddManaRecoveryButton.Click += (o, e) => SpendAbilityPoint(19);

            AddPoisonRecoveryButton = new MirButton
            {
                Index = 22,
                Location = new Point(412, 199),
                Library = Libraries.Prguse,
                Parent = StatusPage,
                PressedIndex = 22,
                Sound = SoundList.ButtonA,
            };
            AddPoisonRecoveryButton.Click += (o, e) => SpendAbilityPoint(20);

            // Back on the left column for the elemental stats, with codes 21 to 26.
            AddHolyButton = new MirButton
            {
                Index = 22,
                Location = new Point(193, 283),
                Library = Libraries.Prguse,
                Parent = StatusPage,
                PressedIndex = 22,
                Sound = SoundList.ButtonA,
            };
            AddHolyButton.Click += (o, e) => SpendAbilityPoint(21);

            AddFrostButton = new MirButton
            {
                Index = 22,
                Location = new Point(193, 304),
                Library = Libraries.Prguse,
                Parent = StatusPage,
                PressedIndex = 22,
                Sound = SoundList.ButtonA,
            };
            AddFrostButton.Click += (o, e) => SpendAbilityPoint(22);

            AddPoisonButton = new MirButton
            {
                Index = 22,
                Location = new Point(193, 325),
                Library = Libraries.Prguse,
                Parent = StatusPage,
                PressedIndex = 22,
                Sound = SoundList.ButtonA,
            };
            AddPoisonButton.Click += (o, e) => SpendAbilityPoint(23);

            AddIceButton = new MirButton
            {
                Index = 22,
                Location = new Point(193, 346),
                Library = Libraries.Prguse,
                Parent = StatusPage,
                PressedIndex = 22,
                Sound = SoundList.ButtonA,
            };
            AddIceButton.Click += (o, e) => SpendAbilityPoint(24);

            AddFireButton = new MirButton
            {
                Index = 22,
                Location = new Point(193, 367),
                Library = Libraries.Prguse,
                Parent = StatusPage,
                PressedIndex = 22,
                Sound = SoundList.ButtonA,
            };
            AddFireButton.Click += (o, e) => SpendAbilityPoint(25);

            AddForceButton = new MirButton
            {
                Index = 22,
                Location = new Point(193, 388),
                Library = Libraries.Prguse,
                Parent = StatusPage,
                PressedIndex = 22,
                Sound = SoundList.ButtonA,
            };
            AddForceButton.Click += (o, e) => SpendAbilityPoint(26);

            // The label count comes from the StatisticsType names. RefreshStatisticsPage fills
            // only as many labels as MapObject.User.Statistics has entries.
            StatisticsLabels = new MirLabel[Enum.GetNames(typeof (StatisticsType)).Length];

            for (int i = 0; i < StatisticsLabels.Length; i++)
            {
                // Each label gets its own font here. StyleStatValueLabels replaces it with the
                // shared StatValueFont after layout.
                StatisticsLabels[i] = new MirLabel
                {
                    AutoSize = true,
                    Parent = StatisticsPage,
                    Location = Point.Empty,
                    NotControl = true,
                    ForeColour = StatValueColour,
                    Font = new Font(Settings.FontName, 8F)
                };

            }

            // The layout pass runs only after every label above exists, because it moves, resizes
            // and restyles them and adds the header labels beside them.
            InitializeStatLabels();

            #endregion

            //Magic Tab
            #region Skills

            Magics = new MagicButton[8];

            // Eight spell slots stacked 38 pixels apart from y 59, so the last is at 59 + 7 * 38 =
            // 325. All start hidden until RefreshInterface decides which to show.
            for (int i = 0; i < Magics.Length; i++)
            {
                Magics[i] = new MagicButton
                {
                    Parent = SkillPage,
                    Visible = false,
                    Location = new Point(73, 59 + i * 38)
                };
            }

            NextButton = new MirButton
            {
                Index = 396,
                Location = new Point(372, 390),
                Library = Libraries.Prguse,
                Parent = SkillPage,
                PressedIndex = 397,
                Sound = SoundList.ButtonA,
            };
            NextButton.Click += (o, e) =>
            {
                // Seven spells fit on a page while the ultimate slot is locked, because slot 0
                // then shows the locked entry; otherwise eight fit.
                int magPerPage = MapObject.User?.UltimateSlotUnlocked == false ? 7 : 8;

                // Stops when the next page would start at or past the end of the list. With 7 per
                // page and 10 spells, StartIndex moves from 0 to 7; from 7 the check 14 >= 10
                // stops it.
                if (StartIndex + magPerPage >= MapObject.User.Magics.Count) return;

                StartIndex += magPerPage;
                // Refreshes the slots at once for the new page, then resets the slots' cooldowns.
                RefreshInterface();
                ClearCoolDowns();
            };

            BackButton = new MirButton
            {
                Index = 398,
                Location = new Point(42, 390),
                Library = Libraries.Prguse,
                Parent = SkillPage,
                PressedIndex = 399,
                Sound = SoundList.ButtonA,
            };
            BackButton.Click += (o, e) =>
            {
                int magPerPage = MapObject.User?.UltimateSlotUnlocked == false ? 7 : 8;

                // Refuses to go below the first page. From StartIndex 7 with 7 per page it moves
                // to 0; from 0 it stays put.
                if (StartIndex - magPerPage < 0) return;

                StartIndex -= magPerPage;
                RefreshInterface();
                ClearCoolDowns();
            };

            #endregion

            // Starts on the equipment tab. This call also sets every page's visibility and every
            // tab image for the first time.
            SetActiveTab(CharacterDialogTab.Equipment);
        }

        #region Buttons

        /// <summary>
        /// Works out the price of one more point in the given stat, and sends a request only if the
        /// client's own point total covers it. The price is the stat's base Cost plus Increase for
        /// each Increment already bought, as read from GameScene.AbilityStats; when the Increment
        /// setting is 0 or less, it is just the base Cost. For example, Cost 10, Increment 5,
        /// Increase 2 and 10 bought give 10 + (10 / 5) * 2 = 14.
        /// </summary>
        private void SpendAbilityPoint(int stat)
        {
            long cost;

            // Each case pairs the Settings values with the AbilityStats field for one stat code.
            // The codes must stay in step with the button handlers in the constructor.
            switch (stat)
            {
                case 0: //Health
                    cost = Settings.HealthIncrement > 0 ? Settings.HealthCost + ((GameScene.AbilityStats.Health / Settings.HealthIncrement) * Settings.HealthIncrease) : Settings.HealthCost;
                    break;
                case 1: //Mana
                    cost = Settings.ManaIncrement > 0 ? Settings.ManaCost + ((GameScene.AbilityStats.Mana / Settings.ManaIncrement) * Settings.ManaIncrease) : Settings.ManaCost;
                    break;
                case 2: //AC
                    cost = Settings.ACIncrement > 0 ? Settings.ACCost + ((GameScene.AbilityStats.AC / Settings.ACIncrement) * Settings.ACIncrease) : Settings.ACCost;
                    break;
                case 3: //MAC
                    cost = Settings.MACIncrement > 0 ? Settings.MACCost + ((GameScene.AbilityStats.MAC / Settings.MACIncrement) * Settings.MACIncrease) : Settings.MACCost;
                    break;
                case 4: //DC
                    cost = Settings.DCIncrement > 0 ? Settings.DCCost + ((GameScene.AbilityStats.DC / Settings.DCIncrement) * Settings.DCIncrease) : Settings.DCCost;
                    break;
                case 5: //MC
                    cost = Settings.MCIncrement > 0 ? Settings.MCCost + ((GameScene.AbilityStats.MC / Settings.MCIncrement) * Settings.MCIncrease) : Settings.MCCost;
                    break;
                case 6: //SC
                    cost = Settings.SCIncrement > 0 ? Settings.SCCost + ((GameScene.AbilityStats.SC / Settings.SCIncrement) * Settings.SCIncrease) : Settings.SCCost;
                    break;
                case 7: //Crit Rate
                    cost = Settings.CritRateIncrement > 0 ? Settings.CritRateCost + ((GameScene.AbilityStats.CritRate / Settings.CritRateIncrement) * Settings.CritRateIncrease) : Settings.CritRateCost;
                    break;
                case 8: //Crit Damage
                    cost = Settings.CritDamageIncrement > 0 ? Settings.CritDamageCost + ((GameScene.AbilityStats.CritDamage / Settings.CritDamageIncrement) * Settings.CritDamageIncrease) : Settings.CritDamageCost;
                    break;
                case 9: //Attack Speed
                    cost = Settings.ASpeedIncrement > 0 ? Settings.ASpeedCost + ((GameScene.AbilityStats.AttackSpeed / Settings.ASpeedIncrement) * Settings.ASpeedIncrease) : Settings.ASpeedCost;
                    break;
                case 10: //Accuracy
                    cost = Settings.AccuracyIncrement > 0 ? Settings.AccuracyCost + ((GameScene.AbilityStats.Accuracy / Settings.AccuracyIncrement) * Settings.AccuracyIncrease) : Settings.AccuracyCost;
                    break;
                case 11: //Agility
                    cost = Settings.AgilityIncrement > 0 ? Settings.AgilityCost + ((GameScene.AbilityStats.Agility / Settings.AgilityIncrement) * Settings.AgilityIncrease) : Settings.AgilityCost;
                    break;
                case 12: //Luck
                    cost = Settings.LuckIncrement > 0 ? Settings.LuckCost + ((GameScene.AbilityStats.Luck / Settings.LuckIncrement) * Settings.LuckIncrease) : Settings.LuckCost;
                    break;
                case 13: //Bag Weight
                    cost = Settings.BagWeightIncrement > 0 ? Settings.BagWeightCost + ((GameScene.AbilityStats.BagWeight / Settings.BagWeightIncrement) * Settings.BagWeightIncrease) : Settings.BagWeightCost;
                    break;
                case 14: //Armour Weight
                    cost = Settings.ArmourWeightIncrement > 0 ? Settings.ArmourWeightCost + ((GameScene.AbilityStats.ArmourWeight / Settings.ArmourWeightIncrement) * Settings.ArmourWeightIncrease) : Settings.ArmourWeightCost;
                    break;
                case 15: //Hand Weight
                    cost = Settings.HandWeightIncrement > 0 ? Settings.HandWeightCost + ((GameScene.AbilityStats.HandWeight / Settings.HandWeightIncrement) * Settings.HandWeightIncrease) : Settings.HandWeightCost;
                    break;
                case 16: //Mr
                    cost = Settings.MRIncrement > 0 ? Settings.MRCost + ((GameScene.AbilityStats.MagicResistance / Settings.MRIncrement) * Settings.MRIncrease) : Settings.MRCost;
                    break;
                case 17: //Pr
                    cost = Settings.PRIncrement > 0 ? Settings.PRCost + ((GameScene.AbilityStats.PoisonResistance / Settings.PRIncrement) * Settings.PRIncrease) : Settings.PRCost;
                    break;
                case 18: //Health Recovery
                    cost = Settings.HealthRecoveryIncrement > 0 ? Settings.HealthRecoveryCost + ((GameScene.AbilityStats.HealthRecovery / Settings.HealthRecoveryIncrement) * Settings.HealthRecoveryIncrease) : Settings.HealthRecoveryCost;
                    break;
                case 19: //Mana Recovery
                    cost = Settings.ManaRecoveryIncrement > 0 ? Settings.ManaRecoveryCost + ((GameScene.AbilityStats.ManaRecovery / Settings.ManaRecoveryIncrement) * Settings.ManaRecoveryIncrease) : Settings.ManaRecoveryCost;
                    break;
                case 20: //Poison Recovery
                    cost = Settings.PoisonRecoveryIncrement > 0 ? Settings.PoisonRecoveryCost + ((GameScene.AbilityStats.PoisonRecovery / Settings.PoisonRecoveryIncrement) * Settings.PoisonRecoveryIncrease) : Settings.PoisonRecoveryCost;
                    break;
                case 21: //Holy
                    cost = Settings.HolyIncrement > 0 ? Settings.HolyCost + ((GameScene.AbilityStats.Holy / Settings.HolyIncrement) * Settings.HolyIncrease) : Settings.HolyCost;
                    break;
                case 22: //Frost
                    cost = Settings.FrostIncrement > 0 ? Settings.FrostCost + ((GameScene.AbilityStats.Frost / Settings.FrostIncrement) * Settings.FrostIncrease) : Settings.FrostCost;
                    break;
                case 23: //Poison
                    cost = Settings.PoisonIncrement > 0 ? Settings.PoisonCost + ((GameScene.AbilityStats.Poison / Settings.PoisonIncrement) * Settings.PoisonIncrease) : Settings.PoisonCost;
                    break;
                case 24: //Ice
                    cost = Settings.IceIncrement > 0 ? Settings.IceCost + ((GameScene.AbilityStats.Ice / Settings.IceIncrement) * Settings.IceIncrease) : Settings.IceCost;
                    break;
                case 25: //Fire
                    cost = Settings.FireIncrement > 0 ? Settings.FireCost + ((GameScene.AbilityStats.Fire / Settings.FireIncrement) * Settings.FireIncrease) : Settings.FireCost;
                    break;
                case 26: //Force
                    cost = Settings.ForceIncrement > 0 ? Settings.ForceCost + ((GameScene.AbilityStats.Force / Settings.ForceIncrement) * Settings.ForceIncrease) : Settings.ForceCost;
                    break;
                case 27: //Min AC
                    cost = Settings.MinACIncrement > 0 ? Settings.MinACCost + ((GameScene.AbilityStats.MinAC / Settings.MinACIncrement) * Settings.MinACIncrease) : Settings.MinACCost;
                    break;
                case 28: //Min MAC
                    cost = Settings.MinMACIncrement > 0 ? Settings.MinMACCost + ((GameScene.AbilityStats.MinMAC / Settings.MinMACIncrement) * Settings.MinMACIncrease) : Settings.MinMACCost;
                    break;
                case 29: //Min DC
                    cost = Settings.MinDCIncrement > 0 ? Settings.MinDCCost + ((GameScene.AbilityStats.MinDC / Settings.MinDCIncrement) * Settings.MinDCIncrease) : Settings.MinDCCost;
                    break;
                case 30: //Min MC
                    cost = Settings.MinMCIncrement > 0 ? Settings.MinMCCost + ((GameScene.AbilityStats.MinMC / Settings.MinMCIncrement) * Settings.MinMCIncrease) : Settings.MinMCCost;
                    break;
                case 31: //Min SC
                    cost = Settings.MinSCIncrement > 0 ? Settings.MinSCCost + ((GameScene.AbilityStats.MinSC / Settings.MinSCIncrement) * Settings.MinSCIncrease) : Settings.MinSCCost;
                    break;
                // An unknown stat code sends nothing.
                default:
                    return;
            }

            // A negative price sends nothing.
            if (cost < 0) return;

            // The price is cast to unsigned and compared with the client's points. The packet
            // carries only the stat code, not the price.
            if (GameScene.AbilityPoints < (ulong) cost) return;

            Network.Enqueue(new SpendAbilityPoint { Stat = stat });
        }

        #endregion

        /// <summary>
        /// Called with a spell slot as sender when a function key is released; rebinds that spell.
        /// The plain key gives codes 1 to 12, and Ctrl with the key gives 13 to 24, so Ctrl+F3 is
        /// 15. Pressing the spell's current binding again clears it to 0, and any other spell that
        /// held the new code loses it. The change is sent to the server, every skill bar is
        /// updated, and the spell slots are refreshed.
        /// </summary>
        public void OnKeyUp(object sender, KeyEventArgs e)
        {
            // Ignored unless both the dialog and its spell page are visible.
            if (!Visible || !SkillPage.Visible) return;

            MagicButton button = sender as MagicButton;

            // Only a spell slot as sender carries a spell to bind.
            if (button == null) return;

            // Any key other than F1 to F12 leaves all bindings unchanged.
            if (e.KeyCode != Keys.F1 && e.KeyCode != Keys.F2 && e.KeyCode != Keys.F3 && e.KeyCode != Keys.F4 && e.KeyCode != Keys.F5 && e.KeyCode != Keys.F6 && e.KeyCode != Keys.F7 && e.KeyCode != Keys.F8 && e.KeyCode != Keys.F9 && e.KeyCode != Keys.F10 && e.KeyCode != Keys.F11 && e.KeyCode != Keys.F12) return;


            int key = 0;

            // CMain.Ctrl selects the second bank of codes, 12 above the plain ones.
            if (CMain.Ctrl)
            {
                switch (e.KeyCode)
                {
                    case Keys.F1:
                        key = 13;
                        break;
                    case Keys.F2:
                        key = 14;
                        break;
                    case Keys.F3:
                        key = 15;
                        break;
                    case Keys.F4:
                        key = 16;
                        break;
                    case Keys.F5:
                        key = 17;
                        break;
                    case Keys.F6:
                        key = 18;
                        break;
                    case Keys.F7:
                        key = 19;
                        break;
                    case Keys.F8:
                        key = 20;
                        break;
                    case Keys.F9:
                        key = 21;
                        break;
                    case Keys.F10:
                        key = 22;
                        break;
                    case Keys.F11:
                        key = 23;
                        break;
                    case Keys.F12:
                        key = 24;
                        break;
                }
            }
            else
            {
                switch (e.KeyCode)
                {         
                    case Keys.F1:
                        key = 1;
                        break;
                    case Keys.F2:
                        key = 2;
                        break;
                    case Keys.F3:
                        key = 3;
                        break;
                    case Keys.F4:
                        key = 4;
                        break;
                    case Keys.F5:
                        key = 5;
                        break;
                    case Keys.F6:
                        key = 6;
                        break;
                    case Keys.F7:
                        key = 7;
                        break;
                    case Keys.F8:
                        key = 8;
                        break;
                    case Keys.F9:
                        key = 9;
                        break;
                    case Keys.F10:
                        key = 10;
                        break;
                    case Keys.F11:
                        key = 11;
                        break;
                    case Keys.F12:
                        key = 12;
                        break;
                }
            }

            // The same code again toggles the binding off: a spell bound to 5 that receives F5
            // again ends with key 0.
            if (button.Magic.Key == key)
            {
                button.Magic.Key = 0;
            }
            else
            {
                button.Magic.Key = (byte) key;
            }

            // Fetches the user's own entry for the same spell so it can take the same key below.
            ClientMagic magic = MapObject.User.GetMagic(button.Magic.Spell);

            // Removes the pressed key from every other spell, so one key belongs to at most one
            // spell, and gives the spell's own entry the binding chosen above.
            for (int i = 0; i < MapObject.User.Magics.Count; i++)
            {
                if (MapObject.User.Magics[i].Spell != button.Magic.Spell && MapObject.User.Magics[i].Key == key)
                {
                    MapObject.User.Magics[i].Key = 0;
                }
            }

            if (magic != null) magic.Key = button.Magic.Key;

            // The server is sent the spell and its new key code (0 when the press cleared it).
            Network.Enqueue(new MagicKey { Spell = button.Magic.Spell, Key = button.Magic.Key });

            // Every skill bar is updated so it reflects the new binding.
            foreach (SkillBarDialog bar in GameScene.Scene.SkillBarDialogs)
            {
                bar.Update();
            }

            // Refreshes the spell slots immediately with the changed binding, instead of waiting
            // for the next draw.
            _toggled = true;
            RefreshInterface();
            _toggled = false;
        }

        /// <summary>
        /// Keeps Settings.CharDialogLocation current while the dialog moves. The constructor reads
        /// it to restore the position.
        /// </summary>
        private void CharacterPanel_OnMoving(object sender, EventArgs e)
        {
            Settings.CharDialogLocation = Location;
        }

        /// <summary>
        /// Acts only when the dialog is visible. The current tab and StartIndex are kept for the
        /// next Show.
        /// </summary>
        public override void Hide()
        {
            if (!Visible) return;

            Visible = false;
        }

        /// <summary>
        /// Acts only when the dialog is hidden, and resets the spell slot cooldowns on every show.
        /// </summary>
        public override void Show()
        {
            if (Visible) return;

            Visible = true;
            ClearCoolDowns();
        }

        /// <summary>
        /// Public entry to the equipment tab. The wardrobe button also uses it.
        /// </summary>
        public void ShowCharacterPage()
        {
            SetActiveTab(CharacterDialogTab.Equipment);
        }

        private void ShowStatusPage()
        {
            SetActiveTab(CharacterDialogTab.Stats);
        }

        private void ShowMasteryPage()
        {
            SetActiveTab(CharacterDialogTab.Mastery);
        }

        /// <summary>
        /// Opening the spell book always starts at the first page of spells and resets the slot
        /// cooldowns.
        /// </summary>
        public void ShowSkillPage()
        {
            SetActiveTab(CharacterDialogTab.Skills);
            StartIndex = 0;
            ClearCoolDowns();
        }

        private void ShowStatisticsPage()
        {
            SetActiveTab(CharacterDialogTab.Statistics);
        }

        /// <summary>
        /// Calls Dispose on the CoolDown of all eight spell slots, hidden ones included, so every
        /// slot must have a CoolDown object. Runs on Show, when the spell book opens, and after
        /// every page turn.
        /// </summary>
        private void ClearCoolDowns()
        {
            for (int i = 0; i < Magics.Length; i++)
            {
                Magics[i].CoolDown.Dispose();
            }
        }

        /// <summary>
        /// Refreshes what changes between draws: the background, the equipment page image for the
        /// user's gender, the class image, name and guild, and the eight spell slots. Slot i shows
        /// spell StartIndex + i. While the ultimate slot is locked, slot 0 shows the locked state
        /// and slot i shows spell StartIndex + i - 1; with StartIndex 7, slot 3 then shows spell 9.
        /// Slots past the end of the list are hidden.
        /// </summary>
        private void RefreshInterface()
        {
            // Female users get the equipment page image right after the male one: 340 for male,
            // 341 for female.
            int g = MapObject.User.Gender == MirGender.Male ? 0 : 1;
            Index = 504;
            CharacterPage.Index = 340 + g;

            // Class images 100 to 104 cover the five classes. Any other class leaves the image
            // that was last set.
            switch (MapObject.User.Class)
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

            NameLabel.Text = MapObject.User.Name;
            // Guild name and rank are joined with a space, so a user with neither shows a single
            // space.
            GuildLabel.Text = MapObject.User.GuildName + " " + MapObject.User.GuildRankName;

            for (int i = 0; i < Magics.Length; i++)
            {
                if (MapObject.User.UltimateSlotUnlocked == false && i == 0)
                {
                    Magics[i].Visible = true;
                    Magics[i].UpdateLocked();
                    continue;
                }

                int magicIndex = StartIndex + i;

                if (MapObject.User.UltimateSlotUnlocked == false) magicIndex -= 1;

                // Slots with no spell to show are hidden, not cleared.
                if (magicIndex < 0 || magicIndex >= MapObject.User.Magics.Count)
                {
                    Magics[i].Visible = false;
                }
                else
                {
                    Magics[i].Visible = true;
                    Magics[i].Update(MapObject.User.Magics[magicIndex]);
                }
            }
        }

        /// <summary>
        /// Passes the auto-cast state to the first spell slot whose Magic is the given spell. If no
        /// slot holds it, nothing happens.
        /// </summary>
        public void ToggleAutoCast(Spell spell, bool toggle)
        {
            MagicButton button = Magics.FirstOrDefault(x => x.Magic != null && x.Magic.Spell == spell);

            if (button == null) return;

            button.ToggleAutoCast(toggle);
        }

        /// <summary>
        /// Returns the equipment cell whose item has the given UniqueID, or null. An id of 0 never
        /// matches, empty cells are skipped, and the first match wins.
        /// </summary>
        public MirItemCell GetCell(ulong id)
        {
            if (Grid == null || id == 0)
                return null;

            for (int i = 0; i < Grid.Length; i++)
            {
                MirItemCell cell = Grid[i];
                UserItem item = cell?.Item;
                if (item != null && item.UniqueID == id)
                    return cell;
            }
            return null;
        }

        /// <summary>
        /// The base control gets the key first. If it leaves the key unhandled, Escape hides a
        /// visible dialog and marks the key handled; all other keys pass through.
        /// </summary>
        public override void OnKeyDown(KeyEventArgs e)
        {
            base.OnKeyDown(e);

            if (e.Handled) return;

            switch (e.KeyCode)
            {
                case Keys.Escape:
                    if (Visible)
                    {
                        e.Handled = true;
                        Hide();
                    }
                    break;
            }
        }

        /// <summary>
        /// Creates a hidden 400 by 420 page at (65, 42) with Index -1. Both the stats page and the
        /// mastery page come from here.
        /// </summary>
        private MirImageControl CreateStatsBackgroundPage()
        {
            return new MirImageControl
            {
                Index = -1,
                Parent = this,
                Library = Libraries.Title,
                Location = new Point(StatPageX, StatPageY),
                Size = new Size(StatPageWidth, 420),
                Visible = false
            };
        }

        /// <summary>
        /// Creates a scroll-styled tab button with a translated hint at the given location, and
        /// wires its click to the given action.
        /// </summary>
        private MirButton CreateStatsTabButton(Point location, string hint, Action onClick)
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
                Hint = TranslationManager.TranslateIfEnabled(hint, Settings.TranslateOtherDialogs)
            };
            button.Click += (o, e) => onClick();
            return button;
        }

        /// <summary>
        /// Adds a title centred across the whole page width at y 10, in the title font and header
        /// colour. The label is not kept in any field.
        /// </summary>
        private static void AddStatPageTitle(MirControl page, string title)
        {
            MirLabel titleLabel = new MirLabel();
            titleLabel.Parent = page;
            titleLabel.Location = new Point(0, 10);
            titleLabel.Size = new Size(StatPageWidth, StatRowHeight);
            titleLabel.NotControl = true;
            titleLabel.DrawFormat = TextFormatFlags.HorizontalCenter | TextFormatFlags.VerticalCenter;
            titleLabel.ForeColour = StatHeaderColour;
            titleLabel.Font = StatTitleFont;
            titleLabel.Text = title;
        }

        /// <summary>
        /// Uses the left column's value width, 76.
        /// </summary>
        private static MirLabel CreateStatValueLabel(MirControl parent, Point location)
        {
            return CreateStatValueLabel(parent, location, StatCol1ValueWidth);
        }

        /// <summary>
        /// Builds a fixed-size, right-aligned value label 16 pixels high that shows 0 until the
        /// first refresh.
        /// </summary>
        private static MirLabel CreateStatValueLabel(MirControl parent, Point location, int width)
        {
            MirLabel label = new MirLabel();
            label.Parent = parent;
            label.Location = location;
            label.Size = new Size(width, 16);
            label.AutoSize = false;
            label.NotControl = true;
            label.ForeColour = StatValueColour;
            label.Font = StatValueFont;
            label.DrawFormat = TextFormatFlags.Right | TextFormatFlags.VerticalCenter;
            label.Text = "0";
            return label;
        }

        /// <summary>
        /// Builds an auto-sized header label in the bold header font and header colour.
        /// </summary>
        private static MirLabel CreateStatHeaderLabel(MirControl parent, Point location, string text)
        {
            MirLabel header = new MirLabel();
            header.AutoSize = true;
            header.Parent = parent;
            header.Location = location;
            header.NotControl = true;
            header.ForeColour = StatHeaderColour;
            header.Font = StatHeaderFont;
            header.Text = text;
            return header;
        }

        /// <summary>
        /// Lays out one row. It always adds a new header at (headerX, y); if a value label is
        /// given, it moves that label onto the same page at (valueX, y) with the value style; then
        /// it moves y down one row. Because a header is created on every call, running the layout
        /// twice would stack duplicate headers. With y at 30, the row lands at 30 and y leaves as
        /// 48.
        /// </summary>
        private static void PlaceStatRow(MirControl page, int headerX, int valueX, int valueWidth, ref int y, string header, MirLabel valueLabel)
        {
            CreateStatHeaderLabel(page, new Point(headerX, y), header);
            if (valueLabel != null)
            {
                valueLabel.Parent = page;
                valueLabel.Location = new Point(valueX, y);
                valueLabel.Size = new Size(valueWidth, 16);
                valueLabel.AutoSize = false;
                valueLabel.ForeColour = StatValueColour;
                valueLabel.Font = StatValueFont;
                valueLabel.DrawFormat = TextFormatFlags.Right | TextFormatFlags.VerticalCenter;
            }
            y += StatRowHeight;
        }

        /// <summary>
        /// Runs once, from the constructor. It adds the three page titles, lays out the stats page
        /// in two columns, then the mastery and statistics pages, and finally restyles every value
        /// label.
        /// </summary>
        private void InitializeStatLabels()
        {
            AddStatPageTitle(StatusPage, "CHARACTER STATS");
            AddStatPageTitle(StatusPage2, "MASTERY");
            AddStatPageTitle(StatisticsPage, "PLAYER STATISTICS");

            // Each column tracks its own row. The left gets 18 rows, the last at 30 + 17 * 18 =
            // 336; the right gets 17, the last at 318.
            int leftY = StatContentTop;
            int rightY = StatContentTop;

            // The order of these calls is the on-screen order, whatever order the labels were
            // created in.
            PlaceStatRow(StatusPage, StatCol1HeaderX, StatCol1ValueX, StatCol1ValueWidth, ref leftY, "HEALTH", HealthLabel);
            PlaceStatRow(StatusPage, StatCol1HeaderX, StatCol1ValueX, StatCol1ValueWidth, ref leftY, "MANA", ManaLabel);
            PlaceStatRow(StatusPage, StatCol1HeaderX, StatCol1ValueX, StatCol1ValueWidth, ref leftY, "AC", ACLabel);
            PlaceStatRow(StatusPage, StatCol1HeaderX, StatCol1ValueX, StatCol1ValueWidth, ref leftY, "MAC", MACLabel);
            PlaceStatRow(StatusPage, StatCol1HeaderX, StatCol1ValueX, StatCol1ValueWidth, ref leftY, "DC", DCLabel);
            PlaceStatRow(StatusPage, StatCol1HeaderX, StatCol1ValueX, StatCol1ValueWidth, ref leftY, "MC", MCLabel);
            PlaceStatRow(StatusPage, StatCol1HeaderX, StatCol1ValueX, StatCol1ValueWidth, ref leftY, "SC", SCLabel);
            PlaceStatRow(StatusPage, StatCol1HeaderX, StatCol1ValueX, StatCol1ValueWidth, ref leftY, "ACCURACY", AccLabel);
            PlaceStatRow(StatusPage, StatCol1HeaderX, StatCol1ValueX, StatCol1ValueWidth, ref leftY, "AGILITY", AgilLabel);
            PlaceStatRow(StatusPage, StatCol1HeaderX, StatCol1ValueX, StatCol1ValueWidth, ref leftY, "CRIT RATE", CritRLabel);
            PlaceStatRow(StatusPage, StatCol1HeaderX, StatCol1ValueX, StatCol1ValueWidth, ref leftY, "CRIT DMG", CritDLabel);
            PlaceStatRow(StatusPage, StatCol1HeaderX, StatCol1ValueX, StatCol1ValueWidth, ref leftY, "ATK SPEED", AttkSpdLabel);
            PlaceStatRow(StatusPage, StatCol1HeaderX, StatCol1ValueX, StatCol1ValueWidth, ref leftY, "LUCK", LuckLabel);
            PlaceStatRow(StatusPage, StatCol1HeaderX, StatCol1ValueX, StatCol1ValueWidth, ref leftY, "HOLY", HolyTLabel);
            PlaceStatRow(StatusPage, StatCol1HeaderX, StatCol1ValueX, StatCol1ValueWidth, ref leftY, "FREEZING", FreezeLabel);
            PlaceStatRow(StatusPage, StatCol1HeaderX, StatCol1ValueX, StatCol1ValueWidth, ref leftY, "POISON ATK", PoisonAtkLabel);
            PlaceStatRow(StatusPage, StatCol1HeaderX, StatCol1ValueX, StatCol1ValueWidth, ref leftY, "ICE", IceLabel);
            PlaceStatRow(StatusPage, StatCol1HeaderX, StatCol1ValueX, StatCol1ValueWidth, ref leftY, "FIRE", FireLabel);

            PlaceStatRow(StatusPage, StatCol2HeaderX, StatCol2ValueX, StatCol2ValueWidth, ref rightY, "FORCE", ForceLabel);
            PlaceStatRow(StatusPage, StatCol2HeaderX, StatCol2ValueX, StatCol2ValueWidth, ref rightY, "RESILIENCE", ResilienceLabel);
            PlaceStatRow(StatusPage, StatCol2HeaderX, StatCol2ValueX, StatCol2ValueWidth, ref rightY, "HP DRAIN", HpDrainLabel);
            PlaceStatRow(StatusPage, StatCol2HeaderX, StatCol2ValueX, StatCol2ValueWidth, ref rightY, "REFLECT", ReflectLabel);
            PlaceStatRow(StatusPage, StatCol2HeaderX, StatCol2ValueX, StatCol2ValueWidth, ref rightY, "LEVEL", LevelLabel);
            PlaceStatRow(StatusPage, StatCol2HeaderX, StatCol2ValueX, StatCol2ValueWidth, ref rightY, "EXP", ExpPLabel);
            PlaceStatRow(StatusPage, StatCol2HeaderX, StatCol2ValueX, StatCol2ValueWidth, ref rightY, "BAG WEIGHT", BagWLabel);
            PlaceStatRow(StatusPage, StatCol2HeaderX, StatCol2ValueX, StatCol2ValueWidth, ref rightY, "ARMOUR WT", WearWLabel);
            PlaceStatRow(StatusPage, StatCol2HeaderX, StatCol2ValueX, StatCol2ValueWidth, ref rightY, "HAND WT", HandWLabel);
            PlaceStatRow(StatusPage, StatCol2HeaderX, StatCol2ValueX, StatCol2ValueWidth, ref rightY, "MAGIC RES", MagicRLabel);
            PlaceStatRow(StatusPage, StatCol2HeaderX, StatCol2ValueX, StatCol2ValueWidth, ref rightY, "POISON RES", PoisonResLabel);
            PlaceStatRow(StatusPage, StatCol2HeaderX, StatCol2ValueX, StatCol2ValueWidth, ref rightY, "HP RECOVERY", HealthRLabel);
            PlaceStatRow(StatusPage, StatCol2HeaderX, StatCol2ValueX, StatCol2ValueWidth, ref rightY, "MP RECOVERY", ManaRLabel);
            PlaceStatRow(StatusPage, StatCol2HeaderX, StatCol2ValueX, StatCol2ValueWidth, ref rightY, "POISON REC", PoisonRecLabel);
            PlaceStatRow(StatusPage, StatCol2HeaderX, StatCol2ValueX, StatCol2ValueWidth, ref rightY, "EXP BONUS", ExpBonusLabel);
            PlaceStatRow(StatusPage, StatCol2HeaderX, StatCol2ValueX, StatCol2ValueWidth, ref rightY, "DROP BONUS", DropBonusLabel);
            PlaceStatRow(StatusPage, StatCol2HeaderX, StatCol2ValueX, StatCol2ValueWidth, ref rightY, "GOLD BONUS", GoldBonusLabel);

            InitializeMasteryPageLabels();
            InitializeStatisticsPageLabels();
            StyleStatValueLabels();

            if (ResetAbilityButton != null)
            {
                ResetAbilityButton.Location = new Point(140, 393);
            }
        }

        /// <summary>
        /// Lays out the mastery page. Ability points take the first left row, at y 30; ability
        /// level and experience take the first two right rows, at 30 and 48. After a 10-pixel gap
        /// the left column is at 58, where a new MASTERY BONUSES header goes, and both columns then
        /// restart at 76. The first half of MasteryStats, rounded up, fills the left column and the
        /// rest fills the right: 16 stats split 8 and 8, 15 split 8 and 7.
        /// </summary>
        private void InitializeMasteryPageLabels()
        {
            // The header made in the constructor is hidden; the one created below replaces it.
            if (MasteryHeaderLabel1 != null)
            {
                MasteryHeaderLabel1.Visible = false;
            }

            int leftY = StatContentTop;
            int rightY = StatContentTop;

            PlaceStatRow(StatusPage2, StatCol1HeaderX, StatCol1ValueX, StatCol1ValueWidth, ref leftY, "ABILITY PTS", AbilityPointsLabel);
            PlaceStatRow(StatusPage2, StatCol2HeaderX, StatCol2ValueX, StatCol2ValueWidth, ref rightY, "ABILITY LVL", AbilityLevelLabel);
            PlaceStatRow(StatusPage2, StatCol2HeaderX, StatCol2ValueX, StatCol2ValueWidth, ref rightY, "ABILITY EXP", AbilityExpPLabel);

            leftY += 10;
            rightY += 10;

            CreateStatHeaderLabel(StatusPage2, new Point(StatCol1HeaderX, leftY), "MASTERY BONUSES");
            leftY += StatRowHeight;
            // The right column's own offset is dropped here, so both mastery columns start on the
            // same row.
            rightY = leftY;
            // Adding 1 before halving rounds up, so an odd count puts the extra stat in the left
            // column.
            int masteryPerColumn = (MasteryStats.Length + 1) / 2;

            for (int i = 0; i < MasteryStats.Length; i++)
            {
                MirLabel label = null;
                // Stat i takes its label from MasteryLabels1 when i is below ten, and otherwise
                // from MasteryLabels2 at i - 10. This split has nothing to do with the column
                // split.
                if (i < MasteryLabels1.Length)
                {
                    label = MasteryLabels1[i];
                }
                else if (i - MasteryLabels1.Length < MasteryLabels2.Length)
                {
                    label = MasteryLabels2[i - MasteryLabels1.Length];
                }

                if (label == null) continue;

                // Row titles are ParagonHelper's stat names, upper-cased.
                string header = ParagonHelper.GetStatName(MasteryStats[i]).ToUpperInvariant();
                if (i < masteryPerColumn)
                {
                    PlaceStatRow(StatusPage2, StatCol1HeaderX, StatCol1ValueX, StatCol1ValueWidth, ref leftY, header, label);
                }
                else
                {
                    PlaceStatRow(StatusPage2, StatCol2HeaderX, StatCol2ValueX, StatCol2ValueWidth, ref rightY, header, label);
                }
            }
        }

        /// <summary>
        /// Lays out one row per StatisticsType from y 34, each 18 plus 4 pixels apart, so rows fall
        /// at 34, 56, 78 and so on. Each title is the enum name passed through
        /// Functions.AddSpacesToSentence and upper-cased.
        /// </summary>
        private void InitializeStatisticsPageLabels()
        {
            int y = 34;

            for (int i = 0; i < StatisticsLabels.Length; i++)
            {
                string header = Functions.AddSpacesToSentence(((StatisticsType)i).ToString(), false);
                PlaceStatRow(StatisticsPage, StatisticHeaderX, StatisticValueX, StatisticValueWidth, ref y, header.ToUpperInvariant(), StatisticsLabels[i]);
                y += 4;
            }
        }

        /// <summary>
        /// Sets the value colour and font on every value label again, skipping null entries. This
        /// also replaces the per-label fonts the statistics labels got at creation.
        /// </summary>
        private void StyleStatValueLabels()
        {
            MirLabel[] statsLabels =
            {
                HealthLabel, ManaLabel, ACLabel, MACLabel, DCLabel, MCLabel, SCLabel,
                CritRLabel, CritDLabel, AttkSpdLabel, AccLabel, AgilLabel, LuckLabel, ExpPLabel,
                BagWLabel, WearWLabel, HandWLabel, MagicRLabel, PoisonResLabel, HealthRLabel,
                ManaRLabel, PoisonRecLabel, HolyTLabel, FreezeLabel, PoisonAtkLabel, IceLabel,
                FireLabel, ForceLabel
            };

            foreach (MirLabel label in statsLabels)
            {
                if (label == null) continue;
                label.ForeColour = StatValueColour;
                label.Font = StatValueFont;
            }

            MirLabel[] abilityLabels =
            {
                AbilityPointsLabel, ResilienceLabel, HpDrainLabel, ReflectLabel, ExpBonusLabel,
                DropBonusLabel, GoldBonusLabel, LevelLabel, AbilityLevelLabel, AbilityExpPLabel
            };

            foreach (MirLabel label in abilityLabels)
            {
                if (label == null) continue;
                label.ForeColour = StatValueColour;
                label.Font = StatValueFont;
            }

            if (StatisticsLabels == null) return;

            foreach (MirLabel label in StatisticsLabels)
            {
                if (label == null) continue;
                label.ForeColour = StatValueColour;
                label.Font = StatValueFont;
            }
        }

        /// <summary>
        /// Builds a plain value label. Its text is written later by RefreshMasteryLabels, using the
        /// stat at the same position in MasteryStats.
        /// </summary>
        private MirLabel CreateMasteryLabel(MirControl parent, ParagonStat stat, Point location)
        {
            return CreateStatValueLabel(parent, location);
        }

        /// <summary>
        /// Makes exactly one page visible and shows the name, guild and class header only on the
        /// equipment tab. Each tab button gets its active image if its tab is chosen and its normal
        /// image otherwise. The wardrobe button is always set to normal, because no page belongs to
        /// it.
        /// </summary>
        private void SetActiveTab(CharacterDialogTab tab)
        {
            CharacterPage.Visible = tab == CharacterDialogTab.Equipment;
            StatusPage.Visible = tab == CharacterDialogTab.Stats;
            StatusPage2.Visible = tab == CharacterDialogTab.Mastery;
            StatisticsPage.Visible = tab == CharacterDialogTab.Statistics;
            SkillPage.Visible = tab == CharacterDialogTab.Skills;

            bool showEquipmentHeader = tab == CharacterDialogTab.Equipment;
            NameLabel.Visible = showEquipmentHeader;
            ClassImage.Visible = showEquipmentHeader;
            GuildLabel.Visible = showEquipmentHeader;
            CharacterButton.Index = tab == CharacterDialogTab.Equipment ? TabEquipActive : TabEquipNormal;
            StatusButton.Index = tab == CharacterDialogTab.Stats ? TabScrollActive : TabScrollNormal;
            StatusButton2.Index = tab == CharacterDialogTab.Mastery ? TabScrollActive : TabScrollNormal;
            PlayerStatisticsButton.Index = tab == CharacterDialogTab.Statistics ? TabScrollActive : TabScrollNormal;
            SkillButton.Index = tab == CharacterDialogTab.Skills ? TabSkillActive : TabSkillNormal;
            StatisticsButton.Index = TabWardrobeNormal;
        }

        /// <summary>
        /// Rewrites every stats and mastery label from MapObject.User and GameScene. It runs before
        /// either stats page draws, so whichever page is open shows current values. It also hides
        /// all the increase buttons each time.
        /// </summary>
        private void RefreshStatsPages()
        {
            if (MapObject.User == null) return;

            UserObject user = MapObject.User;
            if (user == null) return;

            HideAbilityPointButtons();
            // Shows unspent points over the ability level minus one, never below 0. Ability level
            // 5 with 2 unspent points reads 2/4, and level 0 or 1 reads x/0.
            AbilityPointsLabel.Text = string.Format("{0}/{1}", GameScene.AbilityPoints, Math.Max(0, user.AbilityLevel - 1));
            // Health and mana read current/maximum. The attack and defence stats below read
            // min-max.
            HealthLabel.Text = string.Format("{0}/{1}", user.HP, user.MaxHP);
            ManaLabel.Text = string.Format("{0}/{1}", user.MP, user.MaxMP);
            ACLabel.Text = string.Format("{0}-{1}", user.MinAC, user.MaxAC);
            MACLabel.Text = string.Format("{0}-{1}", user.MinMAC, user.MaxMAC);
            DCLabel.Text = string.Format("{0}-{1}", user.MinDC, user.MaxDC);
            MCLabel.Text = string.Format("{0}-{1}", user.MinMC, user.MaxMC);
            SCLabel.Text = string.Format("{0}-{1}", user.MinSC, user.MaxSC);
            AccLabel.Text = string.Format("+{0}", user.Accuracy);
            AgilLabel.Text = string.Format("+{0}", user.Agility);
            LevelLabel.Text = string.Format("Lvl {0}", user.Level);
            // The percent format multiplies by 100 and keeps up to two decimals, so 1234 out of
            // 5000 shows "24.68%". The double cast avoids integer division, and a zero maximum
            // shows "0%".
            ExpPLabel.Text = user.MaxExperience > 0 ? string.Format("{0:0.##%}", (double)user.Experience / user.MaxExperience) : "0%";
            AbilityLevelLabel.Text = string.Format("Lvl {0}", user.AbilityLevel);
            // Ability experience uses the same percent format and zero guard as the main
            // experience above.
            AbilityExpPLabel.Text = user.MaxAbilityExperience > 0 ? string.Format("{0:0.##%}", (double)user.AbilityExperience / user.MaxAbilityExperience) : "0%";
            BagWLabel.Text = string.Format("{0}/{1}", user.CurrentBagWeight, user.MaxBagWeight);
            WearWLabel.Text = string.Format("{0}/{1}", user.CurrentWearWeight, user.MaxWearWeight);
            HandWLabel.Text = string.Format("{0}/{1}", user.CurrentHandWeight, user.MaxHandWeight);

            IceLabel.Text = string.Format("+{0}", user.Ice);
            FireLabel.Text = string.Format("+{0}", user.Fire);
            ForceLabel.Text = string.Format("+{0}", user.Force);
            // Critical rate carries a percent sign. Critical damage, attack speed and luck are
            // printed bare, and most other stats get a leading plus sign.
            CritRLabel.Text = string.Format("{0}%", user.CriticalRate);
            CritDLabel.Text = string.Format("{0}", user.CriticalDamage);
            AttkSpdLabel.Text = string.Format("{0}", user.ASpeed);
            LuckLabel.Text = string.Format("{0}", user.Luck);
            MagicRLabel.Text = string.Format("+{0}", user.MagicResist);
            PoisonResLabel.Text = string.Format("+{0}", user.PoisonResist);
            HealthRLabel.Text = string.Format("+{0}", user.HealthRecovery);
            ManaRLabel.Text = string.Format("+{0}", user.SpellRecovery);
            PoisonRecLabel.Text = string.Format("+{0}", user.PoisonRecovery);
            HolyTLabel.Text = string.Format("+{0}", user.Holy);
            FreezeLabel.Text = string.Format("+{0}", user.Freezing);
            PoisonAtkLabel.Text = string.Format("+{0}", user.PoisonAttack);
            ResilienceLabel.Text = string.Format("+{0}", user.Resilience);
            HpDrainLabel.Text = string.Format("+{0}", user.HpDrainRate);
            ReflectLabel.Text = string.Format("+{0}", user.Reflect);
            // Rate offsets go through FormatBonusPercent, so zero and negative values both read
            // +0%.
            ExpBonusLabel.Text = FormatBonusPercent(user.ExpRateOffset);
            DropBonusLabel.Text = FormatBonusPercent(user.DropRateOffset);
            GoldBonusLabel.Text = FormatBonusPercent(user.GoldRateOffset);

            // The second call starts at an offset of ten, so MasteryLabels2[0] shows
            // MasteryStats[10].
            RefreshMasteryLabels(user, MasteryLabels1, MasteryStats);
            RefreshMasteryLabels(user, MasteryLabels2, MasteryStats, MasteryLabels1.Length);
        }

        /// <summary>
        /// Copies each statistic from MapObject.User.Statistics into the label at the same index.
        /// It stops at the shorter of the two arrays, so any extra labels keep their earlier text.
        /// TimePlayed is formatted by Functions.PrintTimeSpanFromMilliSeconds instead of being
        /// printed as a plain number.
        /// </summary>
        private void RefreshStatisticsPage()
        {
            if (MapObject.User == null) return;

            for (int i = 0; i < StatisticsLabels.Length && i < MapObject.User.Statistics.Length; i++)
            {
                StatisticsType statistic = (StatisticsType)i;
                string value = string.Format("{0}", MapObject.User.Statistics[i]);

                if (statistic == StatisticsType.TimePlayed)
                {
                    value = Functions.PrintTimeSpanFromMilliSeconds(MapObject.User.Statistics[i]);
                }

                StatisticsLabels[i].Text = value;
            }
        }

        /// <summary>
        /// Fills labels[i] with the user's formatted bonus for stats[statOffset + i]; with offset
        /// 10, labels[3] shows stats[13]. It stops once the stat index passes the end of stats and
        /// skips null labels. A null array does nothing.
        /// </summary>
        private static void RefreshMasteryLabels(UserObject user, MirLabel[] labels, ParagonStat[] stats, int statOffset = 0)
        {
            if (labels == null || stats == null) return;

            for (int i = 0; i < labels.Length; i++)
            {
                int statIndex = statOffset + i;
                if (statIndex >= stats.Length) break;
                if (labels[i] == null) continue;

                labels[i].Text = user.FormatMasteryBonus(stats[statIndex]);
            }
        }

        /// <summary>
        /// Formats a rate offset as a plus-signed percentage with up to two decimals, in the
        /// current culture. 3 gives +3%, 12.5 gives +12.5%, and 0.456 rounds to +0.46%. Zero and
        /// negative values both give +0%.
        /// </summary>
        private static string FormatBonusPercent(float value)
        {
            if (value <= 0) return "+0%";
            return string.Format("+{0}%", value.ToString("0.##"));
        }

        /// <summary>
        /// Hides all 32 stat increase buttons. Called at the start of every RefreshStatsPages.
        /// </summary>
        private void HideAbilityPointButtons()
        {
            AddHealthButton.Visible = false;
            AddManaButton.Visible = false;
            AddACButton.Visible = false;
            AddMACButton.Visible = false;
            AddDCButton.Visible = false;
            AddMCButton.Visible = false;
            AddSCButton.Visible = false;
            AddMinACButton.Visible = false;
            AddMinMACButton.Visible = false;
            AddMinDCButton.Visible = false;
            AddMinMCButton.Visible = false;
            AddMinSCButton.Visible = false;
            AddCritRateButton.Visible = false;
            AddCritDamageButton.Visible = false;
            AddASpeedButton.Visible = false;
            AddAccuracyButton.Visible = false;
            AddAgilityButton.Visible = false;
            AddLuckButton.Visible = false;
            AddBagWeightButton.Visible = false;
            AddArmourWeightButton.Visible = false;
            AddHandWeightButton.Visible = false;
            AddMRButton.Visible = false;
            AddPRButton.Visible = false;
            AddHealthRecoveryButton.Visible = false;
            AddManaRecoveryButton.Visible = false;
            AddPoisonRecoveryButton.Visible = false;
            AddHolyButton.Visible = false;
            AddFrostButton.Visible = false;
            AddPoisonButton.Visible = false;
            AddIceButton.Visible = false;
            AddFireButton.Visible = false;
            AddForceButton.Visible = false;
        }
    }
}
