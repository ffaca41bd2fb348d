using System.Collections.Generic;
using System.Drawing;
using System.Linq;
using System.Windows.Forms;
using Client.MirControls;
using Client.MirObjects;
using Client.MirScenes.Dialogs;
using Client.MirScenes.Dialogs.MainDialog;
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
        public static uint NPCID, Wood, Minerals, Herbs, Meat;
        public static float NPCRate = 1F;
        public static List<ClientRecipeInfo> RecipeInfoList = new List<ClientRecipeInfo>();
        public static List<string> CraftDisplayCategories = new List<string>();
        public static Dictionary<string, List<CodexInfo>> CodexCategoryInfoList = new Dictionary<string, List<CodexInfo>>();
        public static List<int> WardrobeUnlocks = new List<int>();

        public MapControl MapControl;
        public ChatDialog ChatDialog;
        public MapNameDisplay MapNameDisplay;
        public ChestDialog ChestDialog;
        public TestScroller TestScroller;
        public CharacterDialog CharacterDialog;
        public InventoryDialog InventoryDialog;
        public BeltDialog BeltDialog;
        public NPCDialog NPCDialog;
        public MirImageControl NPCSubGoodsDialog;
        public NPCShopDialog NPCShopDialog;
        public NewCraftDialog NewCraftDialog;
        public CraftProgressDialog CraftProgressDialog;
        public SocketDialog SocketDialog;
        public WardrobeDialog WardrobeDialog;
        public CodexDialog CodexDialog;

        public GameScene()
        {
            Scene = this;
            Size = new Size(Settings.ScreenWidth, Settings.ScreenHeight);

            MapControl = new MapControl { Parent = this, Size = Size, NotControl = true };
            ChatDialog = new ChatDialog { Parent = this };
            MapNameDisplay = new MapNameDisplay { Parent = this, Visible = false };
            ChestDialog = new ChestDialog { Parent = this, Visible = false };
            TestScroller = new TestScroller { Visible = false };
            InventoryDialog = new InventoryDialog { Parent = this, Visible = false };
            BeltDialog = new BeltDialog { Parent = this };
            NPCDialog = new NPCDialog { Parent = this, Visible = false };
            // A second goods list of an NPC; nothing in the client fills it.
            NPCSubGoodsDialog = new MirImageControl { Parent = this, Visible = false };
            NPCShopDialog = new NPCShopDialog { Parent = this, Visible = false };
            NewCraftDialog = new NewCraftDialog { Parent = this, Visible = false };
            CraftProgressDialog = new CraftProgressDialog { Parent = this, Visible = false };
            SocketDialog = new SocketDialog { Parent = this, Visible = false };
            WardrobeDialog = new WardrobeDialog { Parent = this, Visible = false };
            CodexDialog = new CodexDialog { Parent = this, Visible = false };

            KeyDown += GameScene_KeyDown;
        }

        private void GameScene_KeyDown(object sender, KeyEventArgs e)
        {
            switch (e.KeyCode)
            {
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
                    if (TestScroller.Visible) TestScroller.Hide();
                    else TestScroller.Show();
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
                case (short)ServerPacketIds.NewItemInfo:
                    NewItemInfo((S.NewItemInfo)p);
                    break;
                case (short)ServerPacketIds.UserInventory:
                    UserInventory((S.UserInventory)p);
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
                    User.CodexValues[((S.CodexStatus)p).CodexIndex] = ((S.CodexStatus)p).Status;
                    CodexDialog.RefreshCodexList();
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
            foreach (UserItem item in p.CraftBag)
                if (item != null) Bind(item);
            User.Inventory = p.Inventory;
            User.Equipment = p.Equipment;
            User.CraftBag = p.CraftBag;
            User.MaxBagWeight = p.MaxBagWeight;
            User.RefreshStats();
            NPCShopDialog.RefreshInventoryMirror();
        }

        private void UserCurrencies(S.UserCurrencies p)
        {
            Gold = p.Gold;
            if (User != null) User.PearlCount = p.Pearls;
            Wood = p.Wood;
            Minerals = p.Minerals;
            Herbs = p.Herbs;
            Meat = p.Meat;
        }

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
            if (!NPCShopDialog.Visible) NPCShopDialog.Show();
        }

        private void SellItem(S.SellItem p)
        {
            if (p.Success && User != null)
            {
                int slot = System.Array.FindIndex(User.Inventory, x => x?.UniqueID == p.UniqueID);
                if (slot >= 0 && User.Inventory[slot].Count > p.Count) User.Inventory[slot].Count -= p.Count;
                else if (slot >= 0) User.Inventory[slot] = null;
                User.RefreshStats();
            }
            NPCShopDialog.OnSellItemResult(p.UniqueID, p.Success);
        }

        private void CraftGoods(S.CraftGoods p)
        {
            CraftDisplayCategories = p.Categories;
            NewCraftDialog.NewGoods(BindAll(p.List));
            NewCraftDialog.RefreshCategories();
        }

        private void RecipeInfo(S.RecipeInfo p)
        {
            ClientRecipeInfo info = p.Info;
            Bind(info.Item);
            foreach (UserItem item in info.Tools.Concat(info.Ingredients))
                Bind(item);
            RecipeInfoList.RemoveAll(x => x.Item?.ItemIndex == info.Item?.ItemIndex);
            RecipeInfoList.Add(info);
            NewCraftDialog.OnRecipeInfoUpdated(info);
        }

        private void CraftStarted(S.CraftStarted p)
        {
            ClientRecipeInfo info = RecipeInfoList.FirstOrDefault(x => x.Item?.ItemIndex == p.ItemIndex);
            CraftProgressDialog.AddCraft(p.CraftId, p.DurationSeconds, p.ItemIndex, info?.Item, info?.OutputGrade ?? ItemGrade.None);
            NewCraftDialog.OnCraftStarted(p.DurationSeconds, p.RecipeUniqueID, p.CraftId);
        }

        private void WardrobeUnlocksChanged(S.WardrobeUnlocks p)
        {
            WardrobeUnlocks = p.Unlocks;
            for (int i = 0; i < User.WardrobeEquipment.Length && i < p.Equipped.Count; i++)
                User.WardrobeEquipment[i] = GetInfo(p.Equipped[i]);
            WardrobeDialog.RefreshItems();
            WardrobeDialog.UpdateTickIcons();
        }

        private void CodexInfos(S.CodexInfos p)
        {
            foreach (CodexInfo info in p.Infos)
            {
                info.Requirements.ForEach(x => x.Item = GetInfo(x.Item.Index) ?? x.Item);
                info.RewardItems = info.RewardItems.Select(x => GetInfo(x.Index) ?? x).ToList();
            }
            CodexCategoryInfoList[p.Category] = p.Infos;
        }

        public MirItemCell GetInventoryItem(ulong uniqueId)
        {
            return InventoryDialog.GetCell(uniqueId) ?? BeltDialog.GetCell(uniqueId);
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
    }
}
