using System.Collections.Generic;
using System.Drawing;
using System.Windows.Forms;
using Client.MirControls;
using Client.MirNetwork;
using Client.MirObjects;
using Client.MirScenes.Dialogs;
using S = ServerPackets;

namespace Client.MirScenes
{
    /// <summary>
    /// The scene of the running game: it holds the dialogs, feeds them the server's packets and opens
    /// the dialogs that no packet opens from the keyboard.
    /// </summary>
    public sealed class GameScene : MirScene
    {
        public static GameScene Scene;
        public static UserObject User
        {
            get { return MapObject.User; }
            set { MapObject.User = value; }
        }
        public static uint Gold;

        public static List<AchievementInfo> Achievements = new List<AchievementInfo>();
        public static bool InSafeZone;
        public static byte ExperienceSwitch;
        public static ParagonRanks ParagonStats = new ParagonRanks();
        public static List<CardInfo> CardInfoList = new List<CardInfo>();
        public static List<CardSet> CardSets = new List<CardSet>();
        public static List<CardCollection> CardCollections = new List<CardCollection>();
        public static long InspectTime { get; set; }

        public MapControl MapControl;
        public ChatDialog ChatDialog;
        public MapNameDisplay MapNameDisplay;
        public ChestDialog ChestDialog;
        public TestScroller TestScroller;
        public AchievementDialog AchievementDialog;
        public AchievementRankingDialog AchievementRankingDialog;
        public AbilityPointDialog AbilityPointDialog;
        public UltimateTalentDialog UltimateTalentDialog;
        public CardDialog CardDialog;
        public CardRankingDialog CardRankingDialog;
        public StatisticsRankingDialog StatisticsRankingDialog;
        public RankingDialog RankingDialog;
        public ConquestRankingDialog ConquestRankingDialog;
        public ConquestPointsDialog ConquestPointsDialog;
        public MapEventProgressDialog MapEventProgressDialog;

        public GameScene()
        {
            Scene = this;
            Size = new Size(Settings.ScreenWidth, Settings.ScreenHeight);

            MapControl = new MapControl { Parent = this, Size = Size, NotControl = true };
            ChatDialog = new ChatDialog { Parent = this };
            MapNameDisplay = new MapNameDisplay { Parent = this, Visible = false };
            ChestDialog = new ChestDialog { Parent = this, Visible = false };
            TestScroller = new TestScroller { Visible = false };
            AchievementDialog = new AchievementDialog { Parent = this, Visible = false };
            AchievementRankingDialog = new AchievementRankingDialog { Parent = this, Visible = false };
            AbilityPointDialog = new AbilityPointDialog { Parent = this, Visible = false };
            UltimateTalentDialog = new UltimateTalentDialog { Parent = this, Visible = false };
            CardDialog = new CardDialog { Parent = this, Visible = false };
            CardRankingDialog = new CardRankingDialog { Parent = this, Visible = false };
            StatisticsRankingDialog = new StatisticsRankingDialog { Parent = this, Visible = false };
            RankingDialog = new RankingDialog { Parent = this, Visible = false };
            ConquestRankingDialog = new ConquestRankingDialog { Parent = this, Visible = false };
            ConquestPointsDialog = new ConquestPointsDialog { Parent = this, Visible = false };
            MapEventProgressDialog = new MapEventProgressDialog { Parent = this, Visible = false };

            KeyDown += GameScene_KeyDown;
        }

        private void GameScene_KeyDown(object sender, KeyEventArgs e)
        {
            switch (e.KeyCode)
            {
                case Keys.Enter:
                    ChatDialog.ChatTextBox.SetFocus();
                    break;
                case Keys.F12:
                    if (TestScroller.Visible) TestScroller.Hide();
                    else TestScroller.Show();
                    break;
                case Keys.H:
                    if (AchievementDialog.Visible) AchievementDialog.Hide();
                    else AchievementDialog.Show();
                    break;
                case Keys.M:
                    if (AbilityPointDialog.Visible) AbilityPointDialog.CloseWithPrompt();
                    else AbilityPointDialog.Show();
                    break;
                case Keys.T:
                    if (UltimateTalentDialog.Visible)
                    {
                        UltimateTalentDialog.Hide();
                        break;
                    }
                    Network.Enqueue(new ClientPackets.OpenUltimateTalentDialog());
                    UltimateTalentDialog.Show();
                    break;
                case Keys.N:
                    if (CardDialog.Visible) CardDialog.Hide();
                    else if (CardCollections.Count > 0) CardDialog.Show();
                    break;
                case Keys.Y:
                    if (RankingDialog.Visible) RankingDialog.Hide();
                    else RankingDialog.Show();
                    break;
                default:
                    return;
            }
            e.Handled = true;
        }

        public override void Process()
        {
            ChestDialog.Process();
        }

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
                    ConquestRankingDialog.Show(((S.ConquestScores)p).Scores);
                    break;
                case (short)ServerPacketIds.ConquestPoints:
                    ConquestPoints((S.ConquestPoints)p);
                    break;
                case (short)ServerPacketIds.MapEventProgress:
                    MapEventProgressDialog.UpdateProgress((S.MapEventProgress)p);
                    break;
            }
        }

        private void UserInformation(S.UserInformation p)
        {
            User = new UserObject(p);
            Gold = p.Gold;
        }

        private void MapInformation(S.MapInformation p)
        {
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

        private void AchievementInfos(S.AchievementInfos p)
        {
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
            User.AchievementValues[p.AchievementIndex - 1] = -1;
            User.AchievementPoints = p.Points;
            if (AchievementDialog.CurrentType >= 0) AchievementDialog.SelectType(AchievementDialog.CurrentType);
            else AchievementDialog.RefreshRightList();
        }

        private void CardData(S.CardData p)
        {
            bool first = CardCollections.Count == 0;
            CardInfoList = p.Cards;
            CardSets = p.Sets;
            CardCollections = p.Collections;
            if (first) CardDialog.BuildLabels();
        }

        private void UserCards(S.UserCards p)
        {
            User.Cards = p.Cards;
            User.CardRewards = p.CardRewards;
            User.CardPoints = p.CardPoints;
            CardDialog.RefreshCards();
        }

        private void ConquestPoints(S.ConquestPoints p)
        {
            ConquestPointsDialog.Name1 = p.Name1;
            ConquestPointsDialog.Points1 = p.Points1;
            ConquestPointsDialog.Name2 = p.Name2;
            ConquestPointsDialog.Points2 = p.Points2;
            ConquestPointsDialog.Show();
        }
    }
}
