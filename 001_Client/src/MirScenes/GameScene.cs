using System.Drawing;
using System.Windows.Forms;
using Client.MirControls;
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

        public MapControl MapControl;
        public ChatDialog ChatDialog;
        public MapNameDisplay MapNameDisplay;
        public ChestDialog ChestDialog;
        public TestScroller TestScroller;
        public RouletteDialog RouletteDialog;

        public GameScene()
        {
            Scene = this;
            Size = new Size(Settings.ScreenWidth, Settings.ScreenHeight);

            MapControl = new MapControl { Parent = this, Size = Size, NotControl = true };
            ChatDialog = new ChatDialog { Parent = this };
            MapNameDisplay = new MapNameDisplay { Parent = this, Visible = false };
            ChestDialog = new ChestDialog { Parent = this, Visible = false };
            TestScroller = new TestScroller { Visible = false };
            RouletteDialog = new RouletteDialog { Parent = this };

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
                case Keys.R:
                    if (RouletteDialog.Visible) RouletteDialog.Hide();
                    else RouletteDialog.Show();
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
                case (short)ServerPacketIds.RouletteDialogData:
                    RouletteDialogData((S.RouletteDialogData)p);
                    break;
                case (short)ServerPacketIds.RouletteSpinResult:
                    RouletteDialog.UpdateSpinResult((S.RouletteSpinResult)p);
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

        private void RouletteDialogData(S.RouletteDialogData p)
        {
            if (p.ShowDialog && !RouletteDialog.Visible) RouletteDialog.Show();
            RouletteDialog.UpdateData(p);
            if (p.CloseDialog) RouletteDialog.Hide();
        }
    }
}
