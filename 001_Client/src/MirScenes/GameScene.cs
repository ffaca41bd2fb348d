/*
 * Runs the in-game screen. The constructor builds every dialog once and parents it to the scene,
 * and KeyDown maps single keys to toggling dialogs. Process ticks the timed parts each frame, and
 * ProcessPacket dispatches each server packet by id to a handler that writes game state and
 * refreshes the dialogs showing it. Much of that state is static and shared with dialogs, such as
 * Gold, ItemInfoList, GroupDialog's lists and AutoCastSpells. Binding items needs the matching
 * NewItemInfo packets to have arrived, and many handlers read User, which UserInformation creates.
 */
using System;
using System.Collections.Generic;
using System.Drawing;
using System.Linq;
using System.Windows.Forms;
using Client.MirControls;
using Client.MirNetwork;
using Client.MirObjects;
using Client.MirScenes.Dialogs;
using Client.MirSounds;
using Client.MirScenes.Dialogs.MainDialog;
using Client.MirScenes.Dialogs.MainDialog.GameSettings;
using C = ClientPackets;
using S = ServerPackets;

namespace Client.MirScenes
{
    /// <summary>
    /// The scene of the running game: it holds the dialogs, feeds them the server's packets and opens
    /// the dialogs that no packet opens from the keyboard.
    /// </summary>
    public sealed class GameScene : MirScene
    {
        /// <summary>
        /// The live scene, set first in the constructor so dialogs can reach each other through
        /// GameScene.Scene.
        /// </summary>
        public static GameScene Scene;
        /// <summary>
        /// Passes straight through to MapObject.User, so both names always refer to the same
        /// object.
        /// </summary>
        public static UserObject User
        {
            get { return MapObject.User; }
            set { MapObject.User = value; }
        }
        public static uint Gold;
        public static uint AbilityPoints;
        public static AbilityPoints AbilityStats = new AbilityPoints();
        public static ParagonRanks ParagonStats = new ParagonRanks();
        public static long InspectTime;
        /// <summary>
        /// Spells the server has switched to autocast, keyed by spell. MagicButton reads it
        /// whenever it shows a spell.
        /// </summary>
        public static HashSet<Spell> AutoCastSpells = new HashSet<Spell>();
        /// <summary>
        /// Item definitions keyed by Index. NewItemInfo replaces any entry with the same Index, and
        /// GetInfo and Bind look items up here.
        /// </summary>
        public static List<ItemInfo> ItemInfoList = new List<ItemInfo>();
        public static MirItemCell SelectedCell;
        public static UserItem SelectedItem;
        /// <summary>
        /// The current item tooltip, or null; it is created and removed only through
        /// CreateItemLabel and DisposeItemLabel.
        /// </summary>
        public MirLabel ItemLabel;
        public static SeasonPassInfo SeasonPass;
        /// <summary>
        /// Season pass levels already claimed, rebuilt as a new set from each SeasonPassData
        /// packet.
        /// </summary>
        public static HashSet<int> SeasonPassClaims = new HashSet<int>();
        public static bool SeasonPassPremium;

        public static List<AchievementInfo> Achievements = new List<AchievementInfo>();
        public static bool InSafeZone;
        public static byte ExperienceSwitch;
        /// <summary>
        /// The card tables are replaced whole by CardData. While CardCollections is empty, the N
        /// key does not open the card window.
        /// </summary>
        public static List<CardInfo> CardInfoList = new List<CardInfo>();
        public static List<CardSet> CardSets = new List<CardSet>();
        public static List<CardCollection> CardCollections = new List<CardCollection>();
        /// <summary>
        /// NPCID is the object id from the last NPC page. The other four are resource counts set by
        /// UserCurrencies.
        /// </summary>
        public static uint NPCID, Wood, Minerals, Herbs, Meat;
        /// <summary>
        /// Rate from the last NPCGoods packet; it stays 1 until a shop sends one.
        /// </summary>
        public static float NPCRate = 1F;
        /// <summary>
        /// Recipes keyed by their output item, filled by RecipeInfo and looked up by CraftStarted.
        /// </summary>
        public static List<ClientRecipeInfo> RecipeInfoList = new List<ClientRecipeInfo>();
        public static List<string> CraftDisplayCategories = new List<string>();
        /// <summary>
        /// Codex entries per category name; each CodexInfos packet replaces one category's list
        /// whole.
        /// </summary>
        public static Dictionary<string, List<CodexInfo>> CodexCategoryInfoList = new Dictionary<string, List<CodexInfo>>();
        public static List<int> WardrobeUnlocks = new List<int>();

        public MapControl MapControl;
        public ChatDialog ChatDialog;
        public MapNameDisplay MapNameDisplay;
        public ChestDialog ChestDialog;
        public TestScroller TestScroller;
        public FriendDialog FriendDialog;
        public GroupSummaryDialog GroupSummaryDialog;
        public SocialDialog SocialDialog;
        public LfmApplicantDialog LfmApplicantDialog;

        public static event Action MeetingPointMapsReloadRequested;
        public LottoDialog LottoDialog;
        public LottoDrawLiveDialog LottoDrawLiveDialog;
        public BingoDialog BingoDialog;
        public BingoDrawLiveDialog BingoDrawLiveDialog;
        public ChatOptionDialog ChatOptionDialog;
        public ChatAvatarPickerDialog ChatAvatarPickerDialog;
        public CharacterDialog CharacterDialog;
        public InspectDialog InspectDialog;
        public AutoDialog AutoDialog;
        public MiniMapDialog MiniMapDialog;
        public MailComposeLetterDialog MailComposeLetterDialog;
        /// <summary>
        /// Two bars, indexes 0 and 1, added in the constructor; UserInformation refreshes both.
        /// </summary>
        public List<SkillBarDialog> SkillBarDialogs = new List<SkillBarDialog>();
        /// <summary>
        /// One cooldown overlay per cast spell. Process ticks them and drops those that are
        /// disposed.
        /// </summary>
        public List<MirMagicCoolDown> MagicCoolDowns = new List<MirMagicCoolDown>();
        public AbilityPointDialog AbilityPointDialog;
        public WardrobeDialog WardrobeDialog;
        public PityDropDialog PityDropDialog;
        public SeasonPassDialog SeasonPassDialog;
        public LootRollDialog LootRollDialog;
        public AchievementDialog AchievementDialog;
        public AchievementRankingDialog AchievementRankingDialog;
        public UltimateTalentDialog UltimateTalentDialog;
        public CardDialog CardDialog;
        public CardRankingDialog CardRankingDialog;
        public StatisticsRankingDialog StatisticsRankingDialog;
        public RankingDialog RankingDialog;
        public ConquestRankingDialog ConquestRankingDialog;
        public ConquestPointsDialog ConquestPointsDialog;
        public MapEventProgressDialog MapEventProgressDialog;
        public InventoryDialog InventoryDialog;
        public BeltDialog BeltDialog;
        public NPCDialog NPCDialog;
        public MirImageControl NPCSubGoodsDialog;
        public NPCShopDialog NPCShopDialog;
        public NewCraftDialog NewCraftDialog;
        public CraftProgressDialog CraftProgressDialog;
        public SocketDialog SocketDialog;
        public CodexDialog CodexDialog;
        public RouletteDialog RouletteDialog;

        public GameScene()
        {
            // Set before any dialog is built, because dialog constructors such as BeltDialog's
            // read GameScene.Scene.
            Scene = this;
            Size = new Size(Settings.ScreenWidth, Settings.ScreenHeight);

            // The map control takes the full scene size.
            MapControl = new MapControl { Parent = this, Size = Size, NotControl = true };
            ChatDialog = new ChatDialog { Parent = this };
            MapNameDisplay = new MapNameDisplay { Parent = this, Visible = false };
            ChestDialog = new ChestDialog { Parent = this, Visible = false };
            TestScroller = new TestScroller { Visible = false };
            FriendDialog = new FriendDialog { Parent = this, Visible = false };
            // Left without a Visible flag: the overlay starts hidden in its own constructor until
            // Update sees a member.
            GroupSummaryDialog = new GroupSummaryDialog { Parent = this };
            SocialDialog = new SocialDialog { Parent = this, Visible = false };
            LfmApplicantDialog = new LfmApplicantDialog { Parent = this, Visible = false };
            LottoDialog = new LottoDialog { Parent = this };
            LottoDrawLiveDialog = new LottoDrawLiveDialog { Parent = this };
            BingoDialog = new BingoDialog { Parent = this };
            BingoDrawLiveDialog = new BingoDrawLiveDialog { Parent = this };
            ChatOptionDialog = new ChatOptionDialog { Parent = this, Visible = false };
            ChatAvatarPickerDialog = new ChatAvatarPickerDialog { Parent = this };
            MiniMapDialog = new MiniMapDialog { Parent = this };
            // Bar 0 (F1-F12) sits 40 pixels above the bottom, and bar 1 (Ctrl+F1-F12) sits 38
            // pixels higher.
            SkillBarDialogs.Add(new SkillBarDialog(0) { Parent = this });
            SkillBarDialogs.Add(new SkillBarDialog(1) { Parent = this });
            CharacterDialog = new CharacterDialog { Parent = this, Visible = false };
            InspectDialog = new InspectDialog { Parent = this, Visible = false };
            AutoDialog = new AutoDialog { Parent = this, Visible = false };
            MailComposeLetterDialog = new MailComposeLetterDialog { Parent = this, Visible = false };
            AbilityPointDialog = new AbilityPointDialog { Parent = this, Visible = false };
            WardrobeDialog = new WardrobeDialog { Parent = this, Visible = false };
            PityDropDialog = new PityDropDialog { Parent = this };
            SeasonPassDialog = new SeasonPassDialog { Parent = this, Visible = false };
            LootRollDialog = new LootRollDialog { Parent = this };
            AchievementDialog = new AchievementDialog { Parent = this, Visible = false };
            AchievementRankingDialog = new AchievementRankingDialog { Parent = this, Visible = false };
            UltimateTalentDialog = new UltimateTalentDialog { Parent = this, Visible = false };
            CardDialog = new CardDialog { Parent = this, Visible = false };
            CardRankingDialog = new CardRankingDialog { Parent = this, Visible = false };
            StatisticsRankingDialog = new StatisticsRankingDialog { Parent = this, Visible = false };
            RankingDialog = new RankingDialog { Parent = this, Visible = false };
            ConquestRankingDialog = new ConquestRankingDialog { Parent = this, Visible = false };
            ConquestPointsDialog = new ConquestPointsDialog { Parent = this, Visible = false };
            MapEventProgressDialog = new MapEventProgressDialog { Parent = this, Visible = false };
            InventoryDialog = new InventoryDialog { Parent = this, Visible = false };
            // Must come after ChatDialog, because the belt's constructor places it from the chat
            // box's Y position.
            BeltDialog = new BeltDialog { Parent = this };
            NPCDialog = new NPCDialog { Parent = this, Visible = false };
            // A second goods list of an NPC; nothing in the client fills it.
            NPCSubGoodsDialog = new MirImageControl { Parent = this, Visible = false };
            NPCShopDialog = new NPCShopDialog { Parent = this, Visible = false };
            NewCraftDialog = new NewCraftDialog { Parent = this, Visible = false };
            CraftProgressDialog = new CraftProgressDialog { Parent = this, Visible = false };
            SocketDialog = new SocketDialog { Parent = this, Visible = false };
            CodexDialog = new CodexDialog { Parent = this, Visible = false };
            RouletteDialog = new RouletteDialog { Parent = this };

            // Single-key shortcuts are handled at scene level in GameScene_KeyDown.
            KeyDown += GameScene_KeyDown;
        }

        /// <summary>
        /// Each listed key toggles a dialog or performs one action, and then the event is marked
        /// handled at the end. Keys that return early, including unlisted ones, leave e.Handled
        /// untouched.
        /// </summary>
        private void GameScene_KeyDown(object sender, KeyEventArgs e)
        {
            // Keys typed into a text box (the chat line, a search box) are not shortcuts.
            if (Program.Form?.ActiveControl is TextBox box && box.Focused) return;

            switch (e.KeyCode)
            {
                // Enter focuses the chat line, after which the text-box check above stops keys
                // from acting as shortcuts.
                case Keys.Enter:
                    ChatDialog.ChatTextBox.SetFocus();
                    break;
                case Keys.V:
                    if (InventoryDialog.Visible) InventoryDialog.Hide();
                    else InventoryDialog.Show();
                    break;
                case Keys.K:
                    if (NewCraftDialog.Visible) NewCraftDialog.Hide();
                    else NewCraftDialog.Show();
                    break;
                case Keys.X:
                    if (CodexDialog.Visible) CodexDialog.Hide();
                    else CodexDialog.Show();
                    break;
                case Keys.F12:
                    // Over a spell of the spell book, F12 binds the spell (MagicButton's key-up).
                    if (MouseControl is MagicButton) return;
                    if (TestScroller.Visible) TestScroller.Hide();
                    else TestScroller.Show();
                    break;
                case Keys.G:
                    if (SocialDialog.Visible) SocialDialog.Hide();
                    else SocialDialog.Show();
                    break;
                case Keys.L:
                    if (LottoDialog.Visible) LottoDialog.Hide();
                    else LottoDialog.Show();
                    break;
                case Keys.B:
                    if (BingoDialog.Visible) BingoDialog.Hide();
                    else BingoDialog.Show();
                    break;
                case Keys.O:
                    // The option dialog toggles itself, unlike the others, which are shown or
                    // hidden here.
                    ChatOptionDialog.Toggle();
                    break;
                case Keys.Q:
                    QuestSpeechHelper.Repeat();
                    break;
                case Keys.C:
                    if (CharacterDialog.Visible) CharacterDialog.Hide();
                    else CharacterDialog.Show();
                    break;
                case Keys.A:
                    if (AutoDialog.Visible) AutoDialog.Hide();
                    else AutoDialog.Show();
                    break;
                case Keys.I:
                    // Throttled like ranking-row inspects. With no user, or within 500 time units
                    // of the last request, the press is dropped and left unhandled.
                    if (User == null || CMain.Time <= InspectTime) return;
                    // The last player picked for inspection (a ranking row), else the player himself.
                    InspectTime = CMain.Time + 500;
                    Network.Enqueue(new C.Inspect { ObjectID = InspectDialog.InspectID != 0 ? InspectDialog.InspectID : User.ObjectID });
                    break;
                case Keys.P:
                    if (SeasonPassDialog.Visible) SeasonPassDialog.Hide();
                    else SeasonPassDialog.Show();
                    break;
                case Keys.H:
                    if (AchievementDialog.Visible) AchievementDialog.Hide();
                    else AchievementDialog.Show();
                    break;
                case Keys.M:
                    // Opening uses Show, but closing goes through the dialog's own CloseWithPrompt
                    // rather than Hide.
                    if (AbilityPointDialog.Visible) AbilityPointDialog.CloseWithPrompt();
                    else AbilityPointDialog.Show();
                    break;
                case Keys.T:
                    // Opening first asks the server for talent data and then shows the window;
                    // closing sends nothing.
                    if (UltimateTalentDialog.Visible)
                    {
                        UltimateTalentDialog.Hide();
                        break;
                    }
                    Network.Enqueue(new ClientPackets.OpenUltimateTalentDialog());
                    UltimateTalentDialog.Show();
                    break;
                case Keys.N:
                    // The card window opens only after CardData has delivered collections. Before
                    // that, N does nothing but is still marked handled.
                    if (CardDialog.Visible) CardDialog.Hide();
                    else if (CardCollections.Count > 0) CardDialog.Show();
                    break;
                case Keys.Y:
                    // RankingDialog.Show sends GetRanking each time the window goes from hidden to
                    // shown.
                    if (RankingDialog.Visible) RankingDialog.Hide();
                    else RankingDialog.Show();
                    break;
                case Keys.R:
                    if (RouletteDialog.Visible) RouletteDialog.Hide();
                    else RouletteDialog.Show();
                    break;
                default:
                    return;
            }
            e.Handled = true;
        }

        /// <summary>
        /// Per-frame tick for dialogs and animations that advance on their own.
        /// </summary>
        public override void Process()
        {
            ChestDialog.Process();
            LottoDrawLiveDialog.Process();
            // Iterates over a copy so the list can change while cooldowns are processed. Disposed
            // ones are removed only after the loop.
            foreach (MirMagicCoolDown coolDown in MagicCoolDowns.ToArray())
                coolDown.Process();
            MagicCoolDowns.RemoveAll(x => x.IsDisposed);
            // Count is read on every pass, so animations added during processing also run this
            // frame.
            for (int i = 0; i < PityMonsterPortrait.Animations.Count; i++)
                PityMonsterPortrait.Animations[i].ProcessAnimation();
        }

        /// <summary>
        /// Dispatches on the packet id and casts the packet to the type that id names. Ids with no
        /// case are ignored.
        /// </summary>
        public void ProcessPacket(Packet p)
        {
            switch (p.Index)
            {
                case (short)ServerPacketIds.UserInformation:
                    UserInformation((S.UserInformation)p);
                    break;
                case (short)ServerPacketIds.MapInformation:
                    MapInformation((S.MapInformation)p);
                    break;
                case (short)ServerPacketIds.Chat:
                    ReceiveChat((S.Chat)p);
                    break;
                case (short)ServerPacketIds.ChestOpening:
                    ChestOpening((S.ChestOpening)p);
                    break;
                case (short)ServerPacketIds.GroupMemberList:
                    GroupMemberList((S.GroupMemberList)p);
                    break;
                case (short)ServerPacketIds.GroupAllowed:
                    // Only the invite flag changes; the roster is left as it is.
                    GroupDialog.AllowGroup = ((S.GroupAllowed)p).AllowGroup;
                    break;
                case (short)ServerPacketIds.LFMListings:
                    SocialDialog.ReceiveLFMListings(((S.LFMListings)p).Listings);
                    break;
                case (short)ServerPacketIds.LFMMapList:
                    SocialDialog.ReceiveLFMMapList(((S.LFMMapList)p).Maps);
                    break;
                case (short)ServerPacketIds.NearbyPlayerList:
                    SocialDialog.ReceiveNearbyPlayers(((S.NearbyPlayerList)p).Players);
                    break;
                case (short)ServerPacketIds.GroupRunHistory:
                    SocialDialog.ReceiveGroupRunHistory((S.GroupRunHistory)p);
                    break;
                case (short)ServerPacketIds.LiveGroupRollRankings:
                    SocialDialog.ReceiveLiveGroupRollRankings((S.LiveGroupRollRankings)p);
                    break;
                case (short)ServerPacketIds.MyGroupPeerRatings:
                    SocialDialog.ReceiveMyGroupPeerRatings((S.MyGroupPeerRatings)p);
                    break;
                case (short)ServerPacketIds.FriendList:
                    // The friend list is replaced whole before the dialog is asked to update.
                    FriendDialog.Friends = ((S.FriendList)p).Friends;
                    FriendDialog.Update(true);
                    break;
                case (short)ServerPacketIds.LFMApplicant:
                    LfmApplicantDialog.Push((S.LFMApplicant)p);
                    break;
                case (short)ServerPacketIds.LFMApplicantWithdrawn:
                    LfmApplicantDialog.Remove(((S.LFMApplicantWithdrawn)p).Name);
                    break;
                case (short)ServerPacketIds.LFMApplicationResult:
                    // An application result is only reported as a hint line in chat.
                    ChatDialog.ReceiveChat(((S.LFMApplicationResult)p).Message, ChatType.Hint);
                    break;
                case (short)ServerPacketIds.GroupMeetingPoint:
                    GroupMeetingPoint((S.GroupMeetingPoint)p);
                    break;
                case (short)ServerPacketIds.MapMeetingPoints:
                    // The map index and its points are stored together, so cached points stay tied
                    // to the map they came with.
                    SocialDialog.MapMeetingPointsMapIndex = ((S.MapMeetingPoints)p).MapIndex;
                    SocialDialog.MapMeetingPointsCache = ((S.MapMeetingPoints)p).Points;
                    break;
                case (short)ServerPacketIds.LottoDialogData:
                    LottoDialog.UpdateData((S.LottoDialogData)p);
                    break;
                case (short)ServerPacketIds.LottoDrawLive:
                    LottoDrawLive((S.LottoDrawLive)p);
                    break;
                case (short)ServerPacketIds.LottoDrawResult:
                    LottoDrawResult((S.LottoDrawResult)p);
                    break;
                case (short)ServerPacketIds.BingoDialogData:
                    BingoDialog.UpdateData((S.BingoDialogData)p);
                    break;
                case (short)ServerPacketIds.BingoDrawLive:
                    BingoDrawLive((S.BingoDrawLive)p);
                    break;
                case (short)ServerPacketIds.ChangeQuest:
                    ChangeQuest((S.ChangeQuest)p);
                    break;
                case (short)ServerPacketIds.PlayerInspect:
                    PlayerInspect((S.PlayerInspect)p);
                    break;
                case (short)ServerPacketIds.SpellToggle:
                    S.SpellToggle spellToggle = (S.SpellToggle)p;
                    // Kept per spell, so a button that gets the spell later shows the mark.
                    if (spellToggle.CanUse) AutoCastSpells.Add(spellToggle.Spell);
                    else AutoCastSpells.Remove(spellToggle.Spell);
                    CharacterDialog.ToggleAutoCast(spellToggle.Spell, spellToggle.CanUse);
                    break;
                case (short)ServerPacketIds.MagicCast:
                    MagicCast((S.MagicCast)p);
                    break;
                case (short)ServerPacketIds.NewItemInfo:
                    NewItemInfo((S.NewItemInfo)p);
                    break;
                case (short)ServerPacketIds.UserInventory:
                    UserInventory((S.UserInventory)p);
                    break;
                case (short)ServerPacketIds.PityDropDialogData:
                    PityDropDialog.UpdateData((S.PityDropDialogData)p);
                    break;
                case (short)ServerPacketIds.PityDropProgressUpdate:
                    PityDropDialog.UpdateProgress((S.PityDropProgressUpdate)p);
                    break;
                case (short)ServerPacketIds.SeasonPassData:
                    SeasonPassData((S.SeasonPassData)p);
                    break;
                case (short)ServerPacketIds.LootRollStart:
                    LootRollDialog.OnRollStart((S.LootRollStart)p);
                    break;
                case (short)ServerPacketIds.LootRollUpdate:
                    LootRollDialog.OnRollUpdate((S.LootRollUpdate)p);
                    break;
                case (short)ServerPacketIds.LootRollResult:
                    LootRollDialog.OnRollResult((S.LootRollResult)p);
                    // The result goes both to the roll window and, as a system line, to chat.
                    ChatDialog.ReceiveChat(((S.LootRollResult)p).Message, ChatType.System);
                    break;
                case (short)ServerPacketIds.AchievementInfos:
                    AchievementInfos((S.AchievementInfos)p);
                    break;
                case (short)ServerPacketIds.AchievementClaimed:
                    AchievementClaimed((S.AchievementClaimed)p);
                    break;
                case (short)ServerPacketIds.AchievementRanking:
                    AchievementRankingDialog.ReceiveRanks(((S.AchievementRanking)p).Ranks);
                    break;
                case (short)ServerPacketIds.ParagonStats:
                    ParagonStats = ((S.ParagonStats)p).Ranks;
                    // Also sets the user's ability level, so this packet needs User to exist.
                    User.AbilityLevel = ((S.ParagonStats)p).AbilityLevel;
                    break;
                case (short)ServerPacketIds.ExperienceSwitch:
                    ExperienceSwitch = ((S.ExperienceSwitch)p).Switch;
                    break;
                case (short)ServerPacketIds.SafeZone:
                    InSafeZone = ((S.SafeZone)p).InSafeZone;
                    break;
                case (short)ServerPacketIds.UltimateTalentUpdate:
                    UltimateTalentDialog.UpdateData((S.UltimateTalentUpdate)p);
                    break;
                case (short)ServerPacketIds.CardData:
                    CardData((S.CardData)p);
                    break;
                case (short)ServerPacketIds.UserCards:
                    UserCards((S.UserCards)p);
                    break;
                case (short)ServerPacketIds.CardRewardCollected:
                    CardDialog.RewardCollected(((S.CardRewardCollected)p).Set);
                    break;
                case (short)ServerPacketIds.CardRanking:
                    S.CardRanking cardRanking = (S.CardRanking)p;
                    CardRankingDialog.RecieveRanks(cardRanking.Ranks, cardRanking.RankType, cardRanking.Count);
                    break;
                case (short)ServerPacketIds.StatisticRanking:
                    S.StatisticRanking statisticRanking = (S.StatisticRanking)p;
                    StatisticsRankingDialog.RecieveRanks(statisticRanking.Ranks, statisticRanking.Type, statisticRanking.Count);
                    break;
                case (short)ServerPacketIds.Ranking:
                    RankingDialog.ReceiveRanks(((S.Ranking)p).Ranks);
                    break;
                case (short)ServerPacketIds.ConquestScores:
                    // Conquest scores open the ranking window directly, passing the scores as the
                    // argument.
                    ConquestRankingDialog.Show(((S.ConquestScores)p).Scores);
                    break;
                case (short)ServerPacketIds.ConquestPoints:
                    ConquestPoints((S.ConquestPoints)p);
                    break;
                case (short)ServerPacketIds.MapEventProgress:
                    MapEventProgressDialog.UpdateProgress((S.MapEventProgress)p);
                    break;
                case (short)ServerPacketIds.UserCurrencies:
                    UserCurrencies((S.UserCurrencies)p);
                    break;
                case (short)ServerPacketIds.NPCResponse:
                    NPCResponse((S.NPCResponse)p);
                    break;
                case (short)ServerPacketIds.NPCGoods:
                    NPCGoods((S.NPCGoods)p);
                    break;
                case (short)ServerPacketIds.NPCUsedGoods:
                    // Used goods are bound to their item infos before the shop sees them, as
                    // regular goods are in NPCGoods.
                    NPCShopDialog.AppendUsedGoods(BindAll(((S.NPCUsedGoods)p).List));
                    break;
                case (short)ServerPacketIds.NPCSell:
                    NPCShopDialog.OnSellOpened(((S.NPCSell)p).IsSellAll, ((S.NPCSell)p).AcceptedTypes);
                    break;
                case (short)ServerPacketIds.SellItem:
                    SellItem((S.SellItem)p);
                    break;
                case (short)ServerPacketIds.CraftGoods:
                    CraftGoods((S.CraftGoods)p);
                    break;
                case (short)ServerPacketIds.RecipeInfo:
                    RecipeInfo((S.RecipeInfo)p);
                    break;
                case (short)ServerPacketIds.CraftStarted:
                    CraftStarted((S.CraftStarted)p);
                    break;
                case (short)ServerPacketIds.CraftComplete:
                    // Success and failure both close the progress entry for the craft id; only the
                    // NewCraftDialog call differs.
                    CraftProgressDialog.CompleteCraft(((S.CraftComplete)p).CraftId);
                    NewCraftDialog.OnCraftComplete(((S.CraftComplete)p).ItemIndex);
                    break;
                case (short)ServerPacketIds.CraftFailed:
                    CraftProgressDialog.CompleteCraft(((S.CraftFailed)p).CraftId);
                    NewCraftDialog.OnCraftFailed(((S.CraftFailed)p).ItemIndex);
                    break;
                case (short)ServerPacketIds.WardrobeUnlocks:
                    WardrobeUnlocksChanged((S.WardrobeUnlocks)p);
                    break;
                case (short)ServerPacketIds.CodexCategories:
                    CodexDialog.UpdateCategories(((S.CodexCategories)p).Categories);
                    break;
                case (short)ServerPacketIds.CodexInfos:
                    CodexInfos((S.CodexInfos)p);
                    break;
                case (short)ServerPacketIds.CodexStatus:
                    // CodexIndex indexes the user's CodexValues directly, so it must fall within
                    // that array. The codex list redraws after each single status change.
                    User.CodexValues[((S.CodexStatus)p).CodexIndex] = ((S.CodexStatus)p).Status;
                    CodexDialog.RefreshCodexList();
                    break;
                case (short)ServerPacketIds.RouletteDialogData:
                    RouletteDialogData((S.RouletteDialogData)p);
                    break;
                case (short)ServerPacketIds.RouletteSpinResult:
                    RouletteDialog.UpdateSpinResult((S.RouletteSpinResult)p);
                    break;
            }
        }

        /// <summary>
        /// Replaces the user object with one built from the packet, then copies gold and the
        /// ability and paragon stats into the statics.
        /// </summary>
        private void UserInformation(S.UserInformation p)
        {
            User = new UserObject(p);
            Gold = p.Gold;
            AbilityPoints = p.Stats.AbilityPoints;
            ParagonStats = p.Stats.ParagonStats;
            AutoDialog.SetValues(p);
            // The bars refresh after User is set, because SkillBarDialog.Update looks each key up
            // in MapObject.User's magics.
            foreach (SkillBarDialog bar in SkillBarDialogs)
                bar.Update();
        }

        private void MapInformation(S.MapInformation p)
        {
            // A map change empties the object list and re-adds only the user, or nothing if no
            // user exists yet.
            MapControl.MapIndex = p.MapIndex;
            MapControl.Title = p.Title;
            MapControl.Objects.Clear();
            if (User != null) MapControl.Objects.Add(User);
            MapNameDisplay.ShowMapName(p.Title);
        }

        private void ReceiveChat(S.Chat p)
        {
            ChatDialog.ReceiveChat(p.Message, p.Type);
        }

        private void ChestOpening(S.ChestOpening p)
        {
            ChestDialog.Show(p.Time, p.ChestID);
        }

        private void GroupMemberList(S.GroupMemberList p)
        {
            // GroupList becomes the packet's own list object, and the map dictionary is cleared
            // before it is rebuilt.
            GroupDialog.GroupList = p.Members;
            GroupDialog.GroupMembersMap.Clear();
            // Maps pair with members by position, and the loop stops at the shorter list. With 3
            // members and 2 maps, the third member gets no entry and so shows no location.
            for (int i = 0; i < p.Members.Count && i < p.Maps.Count; i++)
                GroupDialog.GroupMembersMap[p.Members[i].PlayerName] = p.Maps[i];
            // The social window is synced with the new roster before the overlay rebuilds its
            // text.
            SocialDialog.SyncGroupSummaryHideSession();
            GroupSummaryDialog.Update();
        }

        private void GroupMeetingPoint(S.GroupMeetingPoint p)
        {
            // The meeting point is only stored in SocialDialog's fields; nothing is redrawn here.
            SocialDialog.MeetingPointMapIndex = p.MapIndex;
            SocialDialog.MeetingPointX = p.X;
            SocialDialog.MeetingPointY = p.Y;
        }

        private void LottoDrawLive(S.LottoDrawLive p)
        {
            LottoDrawLiveDialog.StartDraw(p.WinningNumbers, p.DrawType);
        }

        private void LottoDrawResult(S.LottoDrawResult p)
        {
            // N0 groups thousands by the current culture; under an English culture, a jackpot of
            // 1500000 reads ", jackpot 1,500,000 gold won".
            string jackpot = p.HasJackpotWinner ? $", jackpot {p.JackpotAmount:N0} gold won" : string.Empty;
            // For example, numbers 3, 7 and 12 with 2 winners and no jackpot give "Lotto draw: 3,
            // 7, 12 - 2 winner(s).".
            ChatDialog.ReceiveChat($"Lotto draw: {string.Join(", ", p.WinningNumbers)} - {p.WinnerCount} winner(s){jackpot}.", ChatType.System);
        }

        private void BingoDrawLive(S.BingoDrawLive p)
        {
            // Both the live draw window and the bingo card get the drawn numbers.
            BingoDrawLiveDialog.UpdateDraw(p);
            BingoDialog.UpdateDrawnNumbers(p.DrawnNumbers);
        }

        private void ChangeQuest(S.ChangeQuest p)
        {
            QuestSpeechHelper.TrySpeak(p.Quest, p.NPCIndex, true);
        }

        private void PlayerInspect(S.PlayerInspect p)
        {
            InspectDialog.InspectID = p.ObjectID;
            InspectDialog.Name = p.Name;
            InspectDialog.GuildName = p.GuildName;
            InspectDialog.GuildRank = p.GuildRank;
            InspectDialog.LoverName = p.LoverName;
            InspectDialog.Class = p.Class;
            InspectDialog.Gender = p.Gender;
            InspectDialog.Hair = p.Hair;
            InspectDialog.Level = p.Level;
            InspectDialog.AllowObserve = p.AllowObserve;
            // Slots past the packet's equipment are set to null, so no item from an earlier
            // inspect lingers. Extra equipment beyond the dialog's slots is ignored.
            for (int i = 0; i < InspectDialog.Items.Length; i++)
                InspectDialog.Items[i] = i < p.Equipment.Length ? p.Equipment[i] : null;
            for (int i = 0; i < InspectDialog.WardrobeItems.Length; i++)
                InspectDialog.WardrobeItems[i] = i < p.WardrobeItems.Length ? GetInfo(p.WardrobeItems[i]) : null;

            // The interface refreshes from the fields set above, before the view data is applied
            // and the window is shown.
            InspectDialog.RefreshInferface();
            InspectDialog.ApplyViewData(p.ViewData);
            InspectDialog.Show();
        }

        private void MagicCast(S.MagicCast p)
        {
            // With no user, or for a spell the user does not have, no cooldown is added.
            ClientMagic magic = User?.GetMagic(p.Spell);
            // Each cast adds a new overlay parented to the scene, which Process then ticks until
            // it is disposed.
            if (magic != null) MagicCoolDowns.Add(new MirMagicCoolDown(magic) { Parent = this });
        }

        private void NewItemInfo(S.NewItemInfo p)
        {
            // Replace-or-add: earlier infos with the same Index are removed first, so a repeated
            // packet does not add a second copy.
            ItemInfoList.RemoveAll(x => x.Index == p.Info.Index);
            ItemInfoList.Add(p.Info);
        }

        private void UserInventory(S.UserInventory p)
        {
            // The whole packet is dropped while no user exists.
            if (User == null) return;
            // Infos are attached before the arrays are stored on the user; empty (null) slots are
            // skipped.
            foreach (UserItem item in p.Inventory.Concat(p.Equipment))
                if (item != null) Bind(item);
            foreach (UserItem item in p.CraftBag)
                if (item != null) Bind(item);
            User.Inventory = p.Inventory;
            User.Equipment = p.Equipment;
            User.CraftBag = p.CraftBag;
            User.MaxBagWeight = p.MaxBagWeight;
            // Stats are recomputed only after all four fields are set, and then the shop's copy of
            // the inventory is refreshed.
            User.RefreshStats();
            NPCShopDialog.RefreshInventoryMirror();
        }

        private void UserCurrencies(S.UserCurrencies p)
        {
            Gold = p.Gold;
            // Pearls are kept on the user, so they are not stored while User is null; the other
            // currencies are static.
            if (User != null) User.PearlCount = p.Pearls;
            Wood = p.Wood;
            Minerals = p.Minerals;
            Herbs = p.Herbs;
            Meat = p.Meat;
        }

        /// <summary>
        /// Binds each item in place and returns the same list, so a packet's list can be wrapped
        /// inline.
        /// </summary>
        private static List<UserItem> BindAll(List<UserItem> items)
        {
            foreach (UserItem item in items)
                Bind(item);
            return items;
        }

        // A new NPC page closes the shop, unless the shop itself asked for the page.
        private void NPCResponse(S.NPCResponse p)
        {
            NPCID = p.ObjectID;
            if (!NPCShopDialog.ConsumeSuppressNpcResponseHide()) NPCShopDialog.Hide();
            NPCDialog.NewText(p.Name, p.Page);
        }

        private void NPCGoods(S.NPCGoods p)
        {
            NPCRate = p.Rate;
            NPCShopDialog.UsePearls = p.UsePearls;
            NPCShopDialog.NewGoods(BindAll(p.List), p.ShowAllInstances, p.ShopItemCount);
            // Show runs only when the shop is hidden, so new goods for an already open shop just
            // refresh it.
            if (!NPCShopDialog.Visible) NPCShopDialog.Show();
        }

        private void SellItem(S.SellItem p)
        {
            if (p.Success && User != null)
            {
                // Finds the sold stack by unique id. A partial sale lowers the count, so 3 sold
                // from 10 leaves 7. Selling 10 of 10 fails the greater-than test and empties the
                // slot.
                int slot = System.Array.FindIndex(User.Inventory, x => x?.UniqueID == p.UniqueID);
                if (slot >= 0 && User.Inventory[slot].Count > p.Count) User.Inventory[slot].Count -= p.Count;
                else if (slot >= 0) User.Inventory[slot] = null;
                User.RefreshStats();
            }
            // The shop is told the outcome even on failure or when no user exists.
            NPCShopDialog.OnSellItemResult(p.UniqueID, p.Success);
        }

        private void CraftGoods(S.CraftGoods p)
        {
            CraftDisplayCategories = p.Categories;
            NewCraftDialog.NewGoods(BindAll(p.List));
            // Categories are stored before RefreshCategories, which reads them.
            NewCraftDialog.RefreshCategories();
        }

        private void RecipeInfo(S.RecipeInfo p)
        {
            ClientRecipeInfo info = p.Info;
            // The output item, tools and ingredients are all bound before the recipe is stored.
            Bind(info.Item);
            foreach (UserItem item in info.Tools.Concat(info.Ingredients))
                Bind(item);
            // Replaces any recipe with the same output ItemIndex, so a repeated packet does not
            // add a second recipe for that output.
            RecipeInfoList.RemoveAll(x => x.Item?.ItemIndex == info.Item?.ItemIndex);
            RecipeInfoList.Add(info);
            NewCraftDialog.OnRecipeInfoUpdated(info);
        }

        private void CraftStarted(S.CraftStarted p)
        {
            // The recipe may be unknown here; the progress entry then gets no item and grade None.
            ClientRecipeInfo info = RecipeInfoList.FirstOrDefault(x => x.Item?.ItemIndex == p.ItemIndex);
            CraftProgressDialog.AddCraft(p.CraftId, p.DurationSeconds, p.ItemIndex, info?.Item, info?.OutputGrade ?? ItemGrade.None);
            NewCraftDialog.OnCraftStarted(p.DurationSeconds, p.RecipeUniqueID, p.CraftId);
        }

        private void WardrobeUnlocksChanged(S.WardrobeUnlocks p)
        {
            WardrobeUnlocks = p.Unlocks;
            // The loop stops at the shorter of the user's array and the packet's list; slots
            // beyond that keep their current value.
            for (int i = 0; i < User.WardrobeEquipment.Length && i < p.Equipped.Count; i++)
                User.WardrobeEquipment[i] = GetInfo(p.Equipped[i]);
            WardrobeDialog.RefreshItems();
            WardrobeDialog.UpdateTickIcons();
        }

        private void CodexInfos(S.CodexInfos p)
        {
            foreach (CodexInfo info in p.Infos)
            {
                // Requirement and reward items are swapped for the client's own info of the same
                // Index when one exists; otherwise the packet's copy is kept.
                info.Requirements.ForEach(x => x.Item = GetInfo(x.Item.Index) ?? x.Item);
                info.RewardItems = info.RewardItems.Select(x => GetInfo(x.Index) ?? x).ToList();
            }
            // The category's list is replaced whole.
            CodexCategoryInfoList[p.Category] = p.Infos;
        }

        public MirItemCell GetInventoryItem(ulong uniqueId)
        {
            // Bag cells are searched before belt cells; the result is null if neither holds the
            // item.
            return InventoryDialog.GetCell(uniqueId) ?? BeltDialog.GetCell(uniqueId);
        }

        public static ItemInfo GetInfo(int index)
        {
            // Linear search over ItemInfoList; an index that no NewItemInfo has delivered gives
            // null.
            return ItemInfoList.FirstOrDefault(x => x.Index == index);
        }

        // Attaches the item's info (and its sockets' infos) from the item list.
        public static void Bind(UserItem item)
        {
            // Null items return at once, which also covers empty socket entries. Info becomes null
            // when ItemIndex is not in ItemInfoList, and each socketed item is bound recursively
            // the same way.
            if (item == null) return;
            item.Info = GetInfo(item.ItemIndex);
            foreach (UserItem slot in item.Slots)
                Bind(slot);
        }

        // The item tooltip, shown beside the mouse until DisposeItemLabel.
        public void CreateItemLabel(UserItem item)
        {
            // Any earlier tooltip is disposed first so only one exists. An item without Info
            // leaves no tooltip at all.
            DisposeItemLabel();
            if (item?.Info == null) return;

            string text = item.FriendlyName;
            // Count appears only for stackable items and durability only where the item has some.
            // For example, 5 items of a 20-stack give "Count 5/20".
            if (item.Info.StackSize > 1) text += $"\nCount {item.Count}/{item.Info.StackSize}";
            if (item.Info.Durability > 0) text += $"\nDurability {item.CurrentDura}/{item.Info.Durability}";
            text += $"\nWeight {item.Info.Weight}";

            ItemLabel = new MirLabel
            {
                AutoSize = true,
                BackColour = Color.FromArgb(220, 16, 16, 16),
                Border = true,
                BorderColour = Color.Gray,
                NotControl = true,
                Parent = this,
                Text = text,
            };
            // Placed 15 pixels right of and below the mouse, and clamped to stay on the scene.
            // With the mouse at x 790, an 800-wide scene and a 120-wide label, x becomes min(805,
            // 680) = 680. The label's size is read after its text has been set.
            ItemLabel.Location = new Point(
                System.Math.Max(0, System.Math.Min(CMain.MPoint.X + 15, Size.Width - ItemLabel.Size.Width)),
                System.Math.Max(0, System.Math.Min(CMain.MPoint.Y + 15, Size.Height - ItemLabel.Size.Height)));
        }

        public void DisposeItemLabel()
        {
            // Works when no tooltip exists; nulling the field keeps a later call from disposing
            // the same label twice.
            ItemLabel?.Dispose();
            ItemLabel = null;
        }

        private void SeasonPassData(S.SeasonPassData p)
        {
            // The packet carries only the reward item indexes; the items come from ItemInfoList.
            SeasonPass = p.Info;
            // Reward infos are resolved only when the packet carries a season pass; unknown
            // indexes give null items.
            if (SeasonPass != null)
                foreach (SeasonPassItemInfo item in SeasonPass.Items)
                {
                    item.Item = GetInfo(item.ItemIndex);
                    item.PremiumItem = GetInfo(item.PremiumItemIndex);
                }

            // Claims are copied into a new set on each packet.
            SeasonPassClaims = new HashSet<int>(p.Claims);
            SeasonPassPremium = p.Premium;
            if (User != null)
            {
                User.SeasonLevel = p.Level;
                User.SeasonExperience = p.Experience;
            }

            // SetData runs even with no user, but LevelChanged runs only once the user holds the
            // level set above.
            SeasonPassDialog.SetData(SeasonPass);
            if (User != null) SeasonPassDialog.LevelChanged();
        }

        private void AchievementInfos(S.AchievementInfos p)
        {
            // Replaces the achievement list and the user's values and points, then marks infos as
            // received. It then re-selects the current type, or refreshes the right list when no
            // type is chosen (CurrentType below 0).
            Achievements = p.Achievements;
            User.AchievementValues = p.Values;
            User.AchievementPoints = p.Points;
            AchievementDialog.InfosReceieved = true;
            AchievementDialog.UpdateInterface();
            if (AchievementDialog.CurrentType >= 0) AchievementDialog.SelectType(AchievementDialog.CurrentType);
            else AchievementDialog.RefreshRightList();
        }

        private void AchievementClaimed(S.AchievementClaimed p)
        {
            // AchievementIndex counts from 1 against the values array, so index 1 writes element
            // 0.
            User.AchievementValues[p.AchievementIndex - 1] = -1;
            User.AchievementPoints = p.Points;
            if (AchievementDialog.CurrentType >= 0) AchievementDialog.SelectType(AchievementDialog.CurrentType);
            else AchievementDialog.RefreshRightList();
        }

        private void CardData(S.CardData p)
        {
            // Read before the lists are replaced, so the labels are built only on the first
            // CardData received while no collections are held.
            bool first = CardCollections.Count == 0;
            CardInfoList = p.Cards;
            CardSets = p.Sets;
            CardCollections = p.Collections;
            if (first) CardDialog.BuildLabels();
        }

        private void UserCards(S.UserCards p)
        {
            // The user's cards, rewards and points are all set before the card window refreshes.
            User.Cards = p.Cards;
            User.CardRewards = p.CardRewards;
            User.CardPoints = p.CardPoints;
            CardDialog.RefreshCards();
        }

        private void ConquestPoints(S.ConquestPoints p)
        {
            // Both sides' names and points are set before the window is shown.
            ConquestPointsDialog.Name1 = p.Name1;
            ConquestPointsDialog.Points1 = p.Points1;
            ConquestPointsDialog.Name2 = p.Name2;
            ConquestPointsDialog.Points2 = p.Points2;
            ConquestPointsDialog.Show();
        }

        private void RouletteDialogData(S.RouletteDialogData p)
        {
            // Shows first if asked, fills the data, and hides last. A packet with both flags
            // therefore updates the data and leaves the window closed.
            if (p.ShowDialog && !RouletteDialog.Visible) RouletteDialog.Show();
            RouletteDialog.UpdateData(p);
            if (p.CloseDialog) RouletteDialog.Hide();
        }
    }
}
