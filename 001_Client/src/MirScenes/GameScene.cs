using System;
using System.Drawing;
using System.Windows.Forms;
using Client.MirControls;
using Client.MirObjects;
using Client.MirScenes.Dialogs;
using Client.MirSounds;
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

        public GameScene()
        {
            Scene = this;
            Size = new Size(Settings.ScreenWidth, Settings.ScreenHeight);

            MapControl = new MapControl { Parent = this, Size = Size, NotControl = true };
            ChatDialog = new ChatDialog { Parent = this };
            MapNameDisplay = new MapNameDisplay { Parent = this, Visible = false };
            ChestDialog = new ChestDialog { Parent = this, Visible = false };
            TestScroller = new TestScroller { Visible = false };
            FriendDialog = new FriendDialog { Parent = this, Visible = false };
            GroupSummaryDialog = new GroupSummaryDialog { Parent = this };
            SocialDialog = new SocialDialog { Parent = this, Visible = false };
            LfmApplicantDialog = new LfmApplicantDialog { Parent = this, Visible = false };
            LottoDialog = new LottoDialog { Parent = this };
            LottoDrawLiveDialog = new LottoDrawLiveDialog { Parent = this };
            BingoDialog = new BingoDialog { Parent = this };
            BingoDrawLiveDialog = new BingoDrawLiveDialog { Parent = this };
            ChatOptionDialog = new ChatOptionDialog { Parent = this, Visible = false };
            ChatAvatarPickerDialog = new ChatAvatarPickerDialog { Parent = this };

            KeyDown += GameScene_KeyDown;
        }

        private void GameScene_KeyDown(object sender, KeyEventArgs e)
        {
            // Keys typed into a text box (the chat line, a search box) are not shortcuts.
            if (Program.Form?.ActiveControl is TextBox box && box.Focused) return;

            switch (e.KeyCode)
            {
                case Keys.Enter:
                    ChatDialog.ChatTextBox.SetFocus();
                    break;
                case Keys.F12:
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
                    ChatOptionDialog.Toggle();
                    break;
                case Keys.Q:
                    QuestSpeechHelper.Repeat();
                    break;
                default:
                    return;
            }
            e.Handled = true;
        }

        public override void Process()
        {
            ChestDialog.Process();
            LottoDrawLiveDialog.Process();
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
                case (short)ServerPacketIds.GroupMemberList:
                    GroupMemberList((S.GroupMemberList)p);
                    break;
                case (short)ServerPacketIds.GroupAllowed:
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
                case (short)ServerPacketIds.LFMApplicant:
                    LfmApplicantDialog.Push((S.LFMApplicant)p);
                    break;
                case (short)ServerPacketIds.LFMApplicantWithdrawn:
                    LfmApplicantDialog.Remove(((S.LFMApplicantWithdrawn)p).Name);
                    break;
                case (short)ServerPacketIds.LFMApplicationResult:
                    ChatDialog.ReceiveChat(((S.LFMApplicationResult)p).Message, ChatType.Hint);
                    break;
                case (short)ServerPacketIds.GroupMeetingPoint:
                    GroupMeetingPoint((S.GroupMeetingPoint)p);
                    break;
                case (short)ServerPacketIds.MapMeetingPoints:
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

        private void GroupMemberList(S.GroupMemberList p)
        {
            GroupDialog.GroupList = p.Members;
            GroupDialog.GroupMembersMap.Clear();
            for (int i = 0; i < p.Members.Count && i < p.Maps.Count; i++)
                GroupDialog.GroupMembersMap[p.Members[i].PlayerName] = p.Maps[i];
            SocialDialog.SyncGroupSummaryHideSession();
            GroupSummaryDialog.Update();
        }

        private void GroupMeetingPoint(S.GroupMeetingPoint p)
        {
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
            string jackpot = p.HasJackpotWinner ? $", jackpot {p.JackpotAmount:N0} gold won" : string.Empty;
            ChatDialog.ReceiveChat($"Lotto draw: {string.Join(", ", p.WinningNumbers)} - {p.WinnerCount} winner(s){jackpot}.", ChatType.System);
        }

        private void BingoDrawLive(S.BingoDrawLive p)
        {
            BingoDrawLiveDialog.UpdateDraw(p);
            BingoDialog.UpdateDrawnNumbers(p.DrawnNumbers);
        }

        private void ChangeQuest(S.ChangeQuest p)
        {
            QuestSpeechHelper.TrySpeak(p.Quest, p.NPCIndex, true);
        }
    }
}
