using System.Collections.Generic;
using System.Drawing;
using System.Linq;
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
        public static List<ItemInfo> ItemInfoList = new List<ItemInfo>();
        public static MirItemCell SelectedCell;
        public static UserItem SelectedItem;
        public MirLabel ItemLabel;
        public static SeasonPassInfo SeasonPass;
        public static HashSet<int> SeasonPassClaims = new HashSet<int>();
        public static bool SeasonPassPremium;

        public MapControl MapControl;
        public ChatDialog ChatDialog;
        public MapNameDisplay MapNameDisplay;
        public ChestDialog ChestDialog;
        public TestScroller TestScroller;
        public PityDropDialog PityDropDialog;
        public SeasonPassDialog SeasonPassDialog;
        public LootRollDialog LootRollDialog;

        public GameScene()
        {
            Scene = this;
            Size = new Size(Settings.ScreenWidth, Settings.ScreenHeight);

            MapControl = new MapControl { Parent = this, Size = Size, NotControl = true };
            ChatDialog = new ChatDialog { Parent = this };
            MapNameDisplay = new MapNameDisplay { Parent = this, Visible = false };
            ChestDialog = new ChestDialog { Parent = this, Visible = false };
            TestScroller = new TestScroller { Visible = false };
            PityDropDialog = new PityDropDialog { Parent = this };
            SeasonPassDialog = new SeasonPassDialog { Parent = this, Visible = false };
            LootRollDialog = new LootRollDialog { Parent = this };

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
                case Keys.P:
                    if (SeasonPassDialog.Visible) SeasonPassDialog.Hide();
                    else SeasonPassDialog.Show();
                    break;
                default:
                    return;
            }
            e.Handled = true;
        }

        public override void Process()
        {
            ChestDialog.Process();
            for (int i = 0; i < PityMonsterPortrait.Animations.Count; i++)
                PityMonsterPortrait.Animations[i].ProcessAnimation();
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

        private void NewItemInfo(S.NewItemInfo p)
        {
            ItemInfoList.RemoveAll(x => x.Index == p.Info.Index);
            ItemInfoList.Add(p.Info);
        }

        private void UserInventory(S.UserInventory p)
        {
            if (User == null) return;
            foreach (UserItem item in p.Inventory.Concat(p.Equipment))
                if (item != null) Bind(item);
            User.Inventory = p.Inventory;
            User.Equipment = p.Equipment;
        }

        public static ItemInfo GetInfo(int index)
        {
            return ItemInfoList.FirstOrDefault(x => x.Index == index);
        }

        // Attaches the item's info (and its sockets' infos) from the item list.
        public static void Bind(UserItem item)
        {
            if (item == null) return;
            item.Info = GetInfo(item.ItemIndex);
            foreach (UserItem slot in item.Slots)
                Bind(slot);
        }

        // The item tooltip, shown beside the mouse until DisposeItemLabel.
        public void CreateItemLabel(UserItem item)
        {
            DisposeItemLabel();
            if (item?.Info == null) return;

            string text = item.FriendlyName;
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
            ItemLabel.Location = new Point(
                System.Math.Max(0, System.Math.Min(CMain.MPoint.X + 15, Size.Width - ItemLabel.Size.Width)),
                System.Math.Max(0, System.Math.Min(CMain.MPoint.Y + 15, Size.Height - ItemLabel.Size.Height)));
        }

        public void DisposeItemLabel()
        {
            ItemLabel?.Dispose();
            ItemLabel = null;
        }

        private void SeasonPassData(S.SeasonPassData p)
        {
            // The packet carries only the reward item indexes; the items come from ItemInfoList.
            SeasonPass = p.Info;
            if (SeasonPass != null)
                foreach (SeasonPassItemInfo item in SeasonPass.Items)
                {
                    item.Item = GetInfo(item.ItemIndex);
                    item.PremiumItem = GetInfo(item.PremiumItemIndex);
                }

            SeasonPassClaims = new HashSet<int>(p.Claims);
            SeasonPassPremium = p.Premium;
            if (User != null)
            {
                User.SeasonLevel = p.Level;
                User.SeasonExperience = p.Experience;
            }

            SeasonPassDialog.SetData(SeasonPass);
            if (User != null) SeasonPassDialog.LevelChanged();
        }
    }
}
