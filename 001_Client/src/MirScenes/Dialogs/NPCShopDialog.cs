/*
 * Runs the NPC shop window. It has a buy view and a sell view, and both share one inventory mirror
 * grid on the right. NewGoods and AppendUsedGoods fill the goods lists, which are split into shop
 * templates and used-stock rows, then filtered by category, sorted and paged into 13 buy rows.
 * Selecting a row either asks to buy at once or first opens an inline quantity box. In the sell
 * view, items are staged into the static SellSlots grid while their real inventory or belt cells
 * stay locked. ConfirmSellAll sends one sell packet per staged item, OnSellItemResult unstages
 * each success, and Hide clears staging, selection and both mode flags.
 */
using System;
using System.Collections.Generic;
using System.Drawing;
using System.Linq;
using System.Windows.Forms;
using Client.MirControls;
using Client.MirGraphics;
using Client.MirNetwork;
using Client.MirObjects;
using Client.MirSounds;
using ClientPackets;

namespace Client.MirScenes.Dialogs
{
    /// <summary>
    /// The dialog's own image is the background skin. Index switches between the buy and sell
    /// skins, and Size is read again from the image after each switch.
    /// </summary>
    public sealed class NPCShopDialog : MirImageControl
    {
        /// <summary>
        /// Read-only view of the current view. Only SetSellMode writes the backing field.
        /// </summary>
        public bool SellMode => _sellMode;

        // Buy mode background
        private const int BuySkinIndex = 924;
        // Sell mode background
        private const int SellSkinIndex = 925;

        // Arrow and buyback button indices
        private const int ArrowLeftNormal  = 926;
        private const int ArrowLeftHover   = 927;
        private const int ArrowLeftPressed = 928;
        private const int ArrowRightNormal  = 929;
        private const int ArrowRightHover   = 930;
        private const int ArrowRightPressed = 931;
        private const int BuyBackNormal  = 932;
        private const int BuyBackHover   = 933;
        private const int BuyBackPressed = 934;

        // Mode tab button indices
        private const int SellTabSelected   = 945;
        private const int SellTabUnselected = 946;
        private const int BuyTabSelected    = 947;
        private const int BuyTabUnselected  = 948;
        private const int SellItemsNormal   = 949;
        private const int SellItemsHover    = 950;
        private const int SellItemsPressed  = 951;

        /// <summary>
        /// The sell grid is 6 by 6, so SellGridSize equals columns times rows (36) and the
        /// slot-to-position maths in BuildLayout covers every slot exactly once.
        /// </summary>
        public const int SellGridColumns = 6;
        public const int SellGridRows = 6;
        public const int SellGridSize = 36;
        /// <summary>
        /// One mirror page holds 6 by 10 = 60 cells. GetInvMaxPage and RefreshInventoryMirror both
        /// page in steps of this size.
        /// </summary>
        public const int InvGridColumns = 6;
        public const int InvGridRows = 10;
        public const int InvGridSize = 60;
        /// <summary>
        /// The positions below are Locations of child controls inside this dialog.
        /// </summary>
        private const int CloseX = 828;
        private const int CloseY = 19;
        private const int BuyTabX = 307;
        private const int BuyTabY = 14;
        private const int SellTabX = 450;
        private const int SellTabY = 14;
        private const int BuyCategoryTabY = 108;
        private const int BuySortLabelX = 24;
        private const int BuySortLabelY = 140;
        private const int BuySortDropDownX = 62;
        private const int BuySortDropDownY = 138;
        private const int BuyListX = 24;
        private const int BuyListY = 168;
        /// <summary>
        /// Thirteen rows per buy page. Every buy page and row calculation divides or takes the
        /// remainder by this value.
        /// </summary>
        private const int BuyListVisibleRows = 13;
        private const int BuyQtyColX = 197;
        private const int BuyQtyColW = 45;
        private const int BuyQtyColH = 27;
        private const int BuyPriceColX = 247;
        private const int BuyPageLabelW = 60;
        private const int BuyPageLabelY = 556;
        private const int BuyPrevX = 124;
        private const int BuyPrevY = 557;
        private const int BuyNextX = 217;
        private const int BuyNextY = 557;
        private const int BuyBackX = 156;
        private const int BuyBackY = 586;
        private const int SellGridOriginX = 27;
        private const int SellGridOriginY = 139;
        private const int SellCellW = 46;
        private const int SellCellH = 45;
        private const int SellColStep = 51;
        private const int SellRowStep = 51;
        private const int SellItemsX = 114;
        private const int SellItemsY = 592;
        private const int SellCountX = 282;
        private const int SellCountY = 485;
        private const int SellTotalX = 270;
        private const int SellTotalY = 510;
        private const int SellTaxX = 270;
        private const int SellTaxY = 537;
        private const int SellReceiveX = 270;
        private const int SellReceiveY = 564;
        private const int SellPageLabelW = 50;
        private const int SellPageLabelY = 450;
        private const int SellPrevX = 121;
        private const int SellPrevY = 448;
        private const int SellNextX = 210;
        private const int SellNextY = 448;
        private const int GoldX = 431;
        private const int GoldY = 600;
        private const int InvGridOriginX = 535;
        private const int InvGridOriginY = 109;
        private const int InvCellW = 46;
        private const int InvCellH = 45;
        private const int InvColStep = 51;
        private const int InvRowStep = 51;
        private const int InvSortLabelX = 651;
        private const int InvSortLabelY = 38;
        private const int InvSortDropDownX = 693;
        private const int InvSortDropDownY = 36;
        private const int InvPageLabelW = 50;
        private const int InvPageLabelY = 618;
        private const int InvPrevX = 633;
        private const int InvPrevY = 619;
        private const int InvNextX = 722;
        private const int InvNextY = 619;
        /// <summary>
        /// Rows are placed 30 pixels apart while each cell is 27 high, so a 3-pixel gap separates
        /// them.
        /// </summary>
        private const int BuyRowHeight = 30;
        private const int BuyRowWidth = 306;

        /// <summary>
        /// Both tables are looked up by position, and position i is used for the category whose
        /// numeric value is i, through the casts in BuildLayout and UpdateModePanels.
        /// </summary>
        private static readonly int[] BuyCategorySelectedIndex = { 935, 937, 939, 941, 943 };
        private static readonly int[] BuyCategoryUnselectedIndex = { 936, 938, 940, 942, 944 };

        /// <summary>
        /// Static, so every dialog instance and the static IsShopSellCell check share this one
        /// array. Each sell cell is bound to one entry through its ItemSlot.
        /// </summary>
        public static UserItem[] SellSlots = new UserItem[SellGridSize];
        /// <summary>
        /// The highlighted buy row. It is compared by reference in UpdateBuyList and
        /// SyncBuyQuantityInputToSelection, so it must be one of the objects in the current lists.
        /// </summary>
        public UserItem SelectedItem;
        /// <summary>
        /// When true, affordability checks use the player's pearl count instead of gold, and buy
        /// rows are told to show pearls.
        /// </summary>
        public bool UsePearls;
        /// <summary>
        /// Chooses the divisor in UpdateSellSummary: 4 when set, 2 otherwise.
        /// </summary>
        public bool IsSellAll;
        public bool HasSellMode;
        public bool HasBuyMode;
        /// <summary>
        /// True while buy-back rows are loaded. A click on the Buy tab in that state reloads the
        /// normal catalogue instead of only switching view.
        /// </summary>
        public bool ShowingBuyBack;
        /// <summary>
        /// One-shot flag, set just before this dialog sends its own CallNPC request and read
        /// through ConsumeSuppressNpcResponseHide.
        /// </summary>
        private bool _suppressNextNpcResponseHide;
        /// <summary>
        /// When true, GetFilteredBuyGoods lists every entry of Goods instead of the deduplicated
        /// DisplayGoods.
        /// </summary>
        private bool _showAllGoodsInstances;
        public int BuyPageIndex;
        private ShopBuyCategory _buyCategory;
        private ShopBuySortMode _buySortMode;
        public int InvPageIndex;
        private ShopInvSortMode _invSortMode;
        private bool _sellMode;

        private static readonly string[] InvSortLabels =
        {
            "Inventory", "Price", "Rarity", "Category"
        };

        private static readonly string[] BuySortLabels =
        {
            "Shop first", "Used first", "Price", "Name"
        };

        private static readonly string[] BuyCategoryNames =
        {
            "ALL", "WEAPONS", "ARMOUR", "ACCESSORIES", "MISC"
        };

        private static readonly int[] BuyCategoryTabX = { 21, 85, 153, 219, 288 };

        private static readonly int[] BuyCategoryTabW = { 62, 66, 64, 67, 60 };
        /// <summary>
        /// _buyQuantityRow is -1 whenever the inline quantity box is hidden. _buyQuantityMax is the
        /// upper bound the box clamps to.
        /// </summary>
        private MirTextBox _buyQuantityInput;
        private int _buyQuantityRow = -1;
        private uint _buyQuantityMax;

        public MirButton CloseButton;
        public MirButton BuyTabButton;
        public MirButton SellTabButton;
        public MirButton BuyBackButton;
        public MirButton SellItemsButton;
        public MirButton BuyPrevButton;
        public MirButton BuyNextButton;
        public MirButton InvPrevButton;
        public MirButton InvNextButton;
        public MirButton SellPrevButton;
        public MirButton SellNextButton;
        public MirGoodsCell[] BuyCells;
        public MirItemCell[] InvMirrorCells;
        public MirItemCell[] SellCells;
        public MirLabel NpcNameLabel;
        public MirLabel GoldLabel;
        public MirLabel InvPageLabel;
        public MirLabel BuyPageLabel;
        public MirLabel SellPageLabel;
        public MirLabel InvSortLabel;
        public MirLabel BuySortLabel;
        public MirLabel SellItemCountLabel;
        public MirLabel SellTotalLabel;
        public MirLabel SellTaxLabel;
        public MirLabel SellReceiveLabel;
        public MirDropDownBox InvSortDropDown;
        public MirDropDownBox BuySortDropDown;
        public MirControl NpcPortraitHost;
        public MirButton[] BuyCategoryButtons = new MirButton[5];

        /// <summary>
        /// Centres a page label between its arrows. With the buy arrows at 124 and 217 and a
        /// 60-wide label, x = 124 + (93 - 60) / 2 = 140.
        /// </summary>
        private static Point CenteredPageLabel(int prevX, int nextX, int labelWidth, int y)
        {
            return new Point(prevX + (nextX - prevX - labelWidth) / 2, y);
        }

        /// <summary>All stock lines from the last NPCGoods (may include per used-item stock).</summary>
        public List<UserItem> Goods = new List<UserItem>();

        /// <summary>Shop templates + player-stock rows (player-stock last).</summary>
        public List<UserItem> DisplayGoods = new List<UserItem>();

        /// <summary>
        /// Maps each filled sell cell to the inventory or belt cell its item came from, so that
        /// cell can be unlocked when the slot is cleared.
        /// </summary>
        private readonly Dictionary<MirItemCell, MirItemCell> _sellSourceLocks = new Dictionary<MirItemCell, MirItemCell>();
        /// <summary>
        /// Inventory slot numbers in the order the mirror grid shows them, after filtering and
        /// sorting.
        /// </summary>
        private readonly List<int> _invMirrorSlotOrder = new List<int>();
        /// <summary>
        /// UniqueIDs of used-stock rows. IsUsedStockRow treats any item listed here as used, even
        /// if its IsShopItem flag is set.
        /// </summary>
        private readonly HashSet<ulong> _usedStockIds = new HashSet<ulong>();
        /// <summary>
        /// Item types the NPC buys. An empty list means there is no type restriction.
        /// </summary>
        private readonly List<ItemType> _sellAcceptedTypes = new List<ItemType>();

        /// <summary>
        /// Centres the window on the screen for an 800 by 500 footprint, then takes the real size
        /// from the skin image. BuildLayout runs last because every child needs this dialog as its
        /// parent.
        /// </summary>
        public NPCShopDialog()
        {
            Index = BuySkinIndex;
            Library = Libraries.Title;
            Movable = true;
            Sort = true;
            Location = new Point((Settings.ScreenWidth - 800) / 2, (Settings.ScreenHeight - 500) / 2);
            Size = Library.GetTrueSize(Index);
            // Runs before every draw, which keeps the gold and sell totals current without
            // explicit refresh calls.
            BeforeDraw += NPCShopDialog_BeforeDraw;

            BuildLayout();
        }

        /// <summary>
        /// Creates every child control once. After that, visibility is driven by UpdateModePanels,
        /// UpdateBuyList and RefreshInventoryMirror rather than by creating or removing controls.
        /// </summary>
        private void BuildLayout()
        {
            CloseButton = new MirButton
            {
                HoverIndex = 358,
                Index = 357,
                Library = Libraries.Prguse2,
                Parent = this,
                Location = new Point(CloseX, CloseY),
                PressedIndex = 359,
                Sound = SoundList.ButtonA,
            };
            CloseButton.Click += (o, e) => Hide();

            // Mode tabs
            BuyTabButton = new MirButton
            {
                Index = BuyTabSelected,
                Library = Libraries.Title,
                Parent = this,
                Location = new Point(BuyTabX, BuyTabY),
                Sound = SoundList.ButtonA,
                Hint = "Buy",
            };
            // In the buy view with buy-back rows loaded, SetSellMode(false) would keep those rows,
            // so the full catalogue is requested instead.
            BuyTabButton.Click += (o, e) =>
            {
                if (ShowingBuyBack && !_sellMode)
                {
                    RequestFullShopGoods();
                    return;
                }
                SetSellMode(false);
            };

            SellTabButton = new MirButton
            {
                Index = SellTabUnselected,
                Library = Libraries.Title,
                Parent = this,
                Location = new Point(SellTabX, SellTabY),
                Sound = SoundList.ButtonA,
                Hint = "Sell",
            };
            SellTabButton.Click += (o, e) => SetSellMode(true);

            // Buy goods list (13 rows)
            BuyCells = new MirGoodsCell[BuyListVisibleRows];
            for (int i = 0; i < BuyCells.Length; i++)
            {
                // Copies the loop index so that each row's click handler keeps its own row number
                // instead of the final loop value.
                int row = i;
                BuyCells[i] = new MirGoodsCell
                {
                    Parent = this,
                    Location = new Point(BuyListX, BuyListY + i * BuyRowHeight),
                    Size = new Size(BuyRowWidth, 27),
                    Sound = SoundList.ButtonC,
                };
                // Row layout: a 36-pixel icon, the name from x 38, then quantity and price
                // columns. Their dialog positions are turned into cell positions by subtracting
                // BuyListX.
                BuyCells[i].ShopRowLayout = true;
                BuyCells[i].ShopIconWidth = 36;
                BuyCells[i].CompactPrice = true;
                BuyCells[i].NameLabel.AutoSize = false;
                BuyCells[i].NameLabel.Size = new Size(128, 27);
                BuyCells[i].NameLabel.ForeColour = Color.White;
                BuyCells[i].NameLabel.Location = new Point(38, 5);
                BuyCells[i].CountLabel.AutoSize = false;
                BuyCells[i].CountLabel.Size = new Size(BuyQtyColW, BuyCells[i].Size.Height);
                BuyCells[i].CountLabel.DrawFormat = TextFormatFlags.VerticalCenter | TextFormatFlags.HorizontalCenter;
                // This puts the count column at 173 inside the cell, the same spot where
                // _buyQuantityInput sits in dialog coordinates at BuyQtyColX, so the box covers
                // the label exactly.
                BuyCells[i].CountLabel.Location = new Point(BuyQtyColX - BuyListX, 0);
                BuyCells[i].CountLabel.ForeColour = Color.White;
                BuyCells[i].PriceLabel.AutoSize = false;
                BuyCells[i].PriceLabel.Size = new Size(83, BuyCells[i].Size.Height);
                BuyCells[i].PriceLabel.DrawFormat = TextFormatFlags.VerticalCenter | TextFormatFlags.HorizontalCenter;
                BuyCells[i].PriceLabel.ForeColour = Color.Gold;
                BuyCells[i].PriceLabel.Location = new Point(BuyPriceColX - BuyListX, 0);
                // A single click selects the row and may start a purchase. A double click confirms
                // the current selection with the quantity in the box.
                BuyCells[i].Click += (o, e) => SelectBuyItem(row, BuyCells[row].Item);
                BuyCells[i].DoubleClick += (o, e) => TryConfirmSelectedPurchase();
                BuyCells[i].MouseWheel += BuyList_MouseWheel;
            }

            // One shared quantity box that ShowBuyQuantityInput moves over the count column of the
            // selected row. Six characters keep any number typed well inside the uint range that
            // ReadBuyQuantity parses.
            _buyQuantityInput = new MirTextBox
            {
                Parent = this,
                Location = new Point(BuyQtyColX, BuyListY),
                Size = new Size(BuyQtyColW, BuyQtyColH),
                Border = true,
                BorderColour = Color.Lime,
                ForeColour = Color.White,
                Visible = false,
                MaxLength = 6,
                Sort = true,
            };
            _buyQuantityInput.TextBox.KeyPress += BuyQuantityInput_KeyPress;
            // Clamps first, so the price that UpdateBuyQuantityPrice shows uses the corrected
            // quantity.
            _buyQuantityInput.TextBox.TextChanged += (o, e) =>
            {
                ClampBuyQuantityInput();
                UpdateBuyQuantityPrice();
            };

            BuyPrevButton = new MirButton
            {
                Index = ArrowLeftNormal, HoverIndex = ArrowLeftHover, PressedIndex = ArrowLeftPressed,
                Library = Libraries.Title,
                Parent = this,
                Location = new Point(BuyPrevX, BuyPrevY),
                Sound = SoundList.ButtonA,
            };
            // The previous arrow stops at page 0.
            BuyPrevButton.Click += (o, e) => { if (BuyPageIndex > 0) { BuyPageIndex--; UpdateBuyList(); } };

            BuyNextButton = new MirButton
            {
                Index = ArrowRightNormal, HoverIndex = ArrowRightHover, PressedIndex = ArrowRightPressed,
                Library = Libraries.Title,
                Parent = this,
                Location = new Point(BuyNextX, BuyNextY),
                Sound = SoundList.ButtonA,
            };
            // The next arrow stops at the last page of the current filtered list, which is
            // recomputed on each click.
            BuyNextButton.Click += (o, e) => { if (BuyPageIndex < GetBuyMaxPage()) { BuyPageIndex++; UpdateBuyList(); } };

            BuyPageLabel = new MirLabel
            {
                Parent = this,
                Location = CenteredPageLabel(BuyPrevX, BuyNextX, BuyPageLabelW, BuyPageLabelY),
                Size = new Size(BuyPageLabelW, 14),
                Text = "1 / 1",
                DrawFormat = TextFormatFlags.HorizontalCenter,
                ForeColour = Color.White,
                NotControl = true,
            };

            // Buy category tabs (ALL / WEAPONS / ARMOUR / ACCESSORIES / MISC)
            for (int c = 0; c < BuyCategoryButtons.Length; c++)
            {
                // Copy of the loop index for the click closure. The cast makes tab position 0 to 4
                // the category value.
                int catIndex = c;
                BuyCategoryButtons[c] = new MirButton
                {
                    Index = BuyCategoryUnselectedIndex[c],
                    Library = Libraries.Title,
                    Parent = this,
                    Location = new Point(BuyCategoryTabX[c], BuyCategoryTabY),
                    Size = new Size(BuyCategoryTabW[c], 20),
                    Sound = SoundList.ButtonA,
                    Hint = BuyCategoryNames[c],
                };
                BuyCategoryButtons[c].Click += (o, e) => SetBuyCategory((ShopBuyCategory)catIndex);
            }

            BuySortLabel = new MirLabel
            {
                Parent = this,
                Location = new Point(BuySortLabelX, BuySortLabelY),
                Size = new Size(38, 16),
                Text = "Sort:",
                ForeColour = Color.Goldenrod,
                NotControl = true,
            };

            BuySortDropDown = new MirDropDownBox
            {
                Parent = this,
                Location = new Point(BuySortDropDownX, BuySortDropDownY),
                Size = new Size(110, 18),
                ForeColour = Color.White,
                Visible = true,
                Enabled = true,
                Sort = true
            };
            BuySortDropDown.Items.AddRange(BuySortLabels);
            BuySortDropDown.SelectedIndex = 0;
            // _WantedIndex is range-checked before the cast, so an out-of-range choice leaves the
            // sort unchanged. A new sort moves rows around, so the page goes back to the first and
            // the quantity box closes.
            BuySortDropDown.ValueChanged += (o, e) =>
            {
                if (BuySortDropDown._WantedIndex >= 0 && BuySortDropDown._WantedIndex < BuySortLabels.Length)
                {
                    _buySortMode = (ShopBuySortMode)BuySortDropDown._WantedIndex;
                    BuyPageIndex = 0;
                    HideBuyQuantityInput();
                    UpdateBuyList();
                }
            };

            // Buyback button
            BuyBackButton = new MirButton
            {
                Index = BuyBackNormal, HoverIndex = BuyBackHover, PressedIndex = BuyBackPressed,
                Library = Libraries.Title,
                Parent = this,
                Location = new Point(BuyBackX, BuyBackY),
                Sound = SoundList.ButtonA,
                Hint = "Buy back recently sold items",
            };
            BuyBackButton.Click += (o, e) => RequestBuyBack();

            // Sell grid (6x6)
            SellCells = new MirItemCell[SellGridSize];
            for (int slot = 0; slot < SellCells.Length; slot++)
            {
                // Slots are laid out row by row: slot 7 is column 1, row 1, placed at (27 + 51,
                // 139 + 51) = (78, 190).
                int slotIndex = slot;
                int col = slot % SellGridColumns;
                int row = slot / SellGridColumns;
                // Binding Items to the static SellSlots array is how IsShopSellCell recognises
                // these cells, and the bound slot is what FindEmptySellCell and UpdateSellSummary
                // read.
                SellCells[slot] = new MirItemCell
                {
                    Items = SellSlots,
                    ItemSlot = slotIndex,
                    Library = Libraries.Items,
                    Parent = this,
                    Size = new Size(SellCellW, SellCellH),
                    Location = new Point(SellGridOriginX + col * SellColStep, SellGridOriginY + row * SellRowStep),
                };
                // The click only stages an item held in GameScene.SelectedCell; see
                // SellCell_Click.
                SellCells[slot].Click += (o, e) => SellCell_Click(SellCells[slotIndex]);
            }

            SellItemCountLabel = new MirLabel
            {
                Parent = this,
                Location = new Point(SellCountX, SellCountY),
                Size = new Size(80, 16),
                Text = "0",
                NotControl = true,
            };

            SellTotalLabel = new MirLabel
            {
                Parent = this,
                Location = new Point(SellTotalX, SellTotalY),
                Size = new Size(100, 16),
                Text = "0",
                NotControl = true,
            };

            SellTaxLabel = new MirLabel
            {
                Parent = this,
                Location = new Point(SellTaxX, SellTaxY),
                Size = new Size(100, 16),
                Text = "0",
                NotControl = true,
            };

            SellReceiveLabel = new MirLabel
            {
                Parent = this,
                Location = new Point(SellReceiveX, SellReceiveY),
                Size = new Size(100, 16),
                Text = "0",
                ForeColour = Color.LimeGreen,
                NotControl = true,
            };

            // Sell grid pagination (under grid; grid keeps 6x6)
            SellPrevButton = new MirButton
            {
                Index = ArrowLeftNormal, HoverIndex = ArrowLeftHover, PressedIndex = ArrowLeftPressed,
                Library = Libraries.Title, Parent = this,
                Location = new Point(SellPrevX, SellPrevY), Sound = SoundList.ButtonA, Visible = false,
            };
            SellNextButton = new MirButton
            {
                Index = ArrowRightNormal, HoverIndex = ArrowRightHover, PressedIndex = ArrowRightPressed,
                Library = Libraries.Title, Parent = this,
                Location = new Point(SellNextX, SellNextY), Sound = SoundList.ButtonA, Visible = false,
            };
            SellPageLabel = new MirLabel
            {
                Parent = this,
                Location = CenteredPageLabel(SellPrevX, SellNextX, SellPageLabelW, SellPageLabelY),
                Size = new Size(SellPageLabelW, 14),
                Text = "1 / 1",
                DrawFormat = TextFormatFlags.HorizontalCenter,
                ForeColour = Color.White,
                NotControl = true,
                Visible = false,
            };

            SellItemsButton = new MirButton
            {
                Index = SellItemsNormal, HoverIndex = SellItemsHover, PressedIndex = SellItemsPressed,
                Library = Libraries.Title,
                Parent = this,
                Location = new Point(SellItemsX, SellItemsY),
                Sound = SoundList.ButtonA,
                Hint = "Sell all staged items",
            };
            // Sends all staged items at once; ConfirmSellAll does nothing when the grid is empty.
            SellItemsButton.Click += (o, e) => ConfirmSellAll();

            // Inventory mirror grid (6x10)
            InvMirrorCells = new MirItemCell[InvGridSize];
            // Mirror cells start bound to slots 0 to 59, but RefreshInventoryMirror rewrites
            // ItemSlot to the sorted inventory slot for each position. DisablePickup keeps them
            // from being dragged.
            for (int i = 0; i < InvMirrorCells.Length; i++)
            {
                int col = i % InvGridColumns;
                int row = i / InvGridColumns;
                InvMirrorCells[i] = new MirItemCell
                {
                    GridType = MirGridType.Inventory,
                    ItemSlot = i,
                    Library = Libraries.Items,
                    Parent = this,
                    Size = new Size(InvCellW, InvCellH),
                    DisablePickup = true,
                    Location = new Point(InvGridOriginX + col * InvColStep, InvGridOriginY + row * InvRowStep),
                };
            }

            InvSortLabel = new MirLabel
            {
                Parent = this,
                Location = new Point(InvSortLabelX, InvSortLabelY),
                Size = new Size(38, 16),
                Text = "Sort:",
                ForeColour = Color.Goldenrod,
                NotControl = true,
            };

            InvSortDropDown = new MirDropDownBox
            {
                Parent = this,
                Location = new Point(InvSortDropDownX, InvSortDropDownY),
                Size = new Size(110, 18),
                ForeColour = Color.White,
                Visible = true,
                Enabled = true,
                Sort = true
            };
            InvSortDropDown.Items.AddRange(InvSortLabels);
            InvSortDropDown.SelectedIndex = 0;
            // A new sort resets to the first mirror page and rebuilds the slot order.
            InvSortDropDown.ValueChanged += (o, e) =>
            {
                if (InvSortDropDown._WantedIndex >= 0 && InvSortDropDown._WantedIndex < InvSortLabels.Length)
                {
                    _invSortMode = (ShopInvSortMode)InvSortDropDown._WantedIndex;
                    InvPageIndex = 0;
                    RefreshInventoryMirror();
                }
            };

            InvPrevButton = new MirButton
            {
                Index = ArrowLeftNormal, HoverIndex = ArrowLeftHover, PressedIndex = ArrowLeftPressed,
                Library = Libraries.Title,
                Parent = this,
                Location = new Point(InvPrevX, InvPrevY),
                Sound = SoundList.ButtonA,
            };
            InvPrevButton.Click += (o, e) => { if (InvPageIndex > 0) { InvPageIndex--; RefreshInventoryMirror(); } };

            InvNextButton = new MirButton
            {
                Index = ArrowRightNormal, HoverIndex = ArrowRightHover, PressedIndex = ArrowRightPressed,
                Library = Libraries.Title,
                Parent = this,
                Location = new Point(InvNextX, InvNextY),
                Sound = SoundList.ButtonA,
            };
            // The next arrow stops at the last page from GetInvMaxPage, which may rebuild the
            // order first.
            InvNextButton.Click += (o, e) => { if (InvPageIndex < GetInvMaxPage()) { InvPageIndex++; RefreshInventoryMirror(); } };

            InvPageLabel = new MirLabel
            {
                Parent = this,
                Location = CenteredPageLabel(InvPrevX, InvNextX, InvPageLabelW, InvPageLabelY),
                Size = new Size(InvPageLabelW, 14),
                Text = "1 / 1",
                DrawFormat = TextFormatFlags.HorizontalCenter,
                NotControl = true,
            };

            NpcNameLabel = new MirLabel
            {
                Parent = this,
                Visible = false,
                NotControl = true,
            };

            NpcPortraitHost = new MirControl
            {
                Parent = this,
                Visible = false,
                NotControl = true,
            };

            GoldLabel = new MirLabel
            {
                Parent = this,
                Location = new Point(GoldX, GoldY),
                Size = new Size(140, 16),
                ForeColour = Color.Gold,
                NotControl = true,
            };

            // Applies the initial visibility. Both mode flags are still false here, so the buy and
            // sell panels start hidden until NewGoods, OnSellOpened or Show enable them.
            UpdateModePanels();
        }

        /// <summary>
        /// The shop follows the NPC dialog. If that dialog is hidden, this one hides itself, which
        /// also clears staging, and skips the label updates.
        /// </summary>
        private void NPCShopDialog_BeforeDraw(object sender, EventArgs e)
        {
            if (!GameScene.Scene.NPCDialog.Visible)
            {
                Hide();
                return;
            }

            GoldLabel.Text = GameScene.Gold.ToString("N0");
            UpdateSellSummary();
        }

        /// <summary>
        /// Switches between the buy and sell views, swapping the skin and resizing to it.
        /// </summary>
        public void SetSellMode(bool sell)
        {
            // Refuses a view that has not been opened. HasBuyMode and HasSellMode are set by
            // NewGoods and OnSellOpened.
            if (sell && !HasSellMode) return;
            if (!sell && !HasBuyMode) return;

            // Drops any picked-up cell from this dialog, so a selection made in the old view does
            // not carry into the new one.
            ClearShopSelection();

            // Must be read before _sellMode changes. It is true only when going from the sell view
            // back to the buy view while buy-back rows were last loaded.
            bool wasBuyBackView = !sell && _sellMode && ShowingBuyBack;

            _sellMode = sell;
            Index = sell ? SellSkinIndex : BuySkinIndex;
            Size = Library.GetTrueSize(Index);

            UpdateModePanels();
            // The mirror is rebuilt because the sell view leaves out items the NPC will not buy,
            // and the buy view shows them again.
            RefreshInventoryMirror();

            // Otherwise the buy list would show the old buy-back rows, so the normal catalogue is
            // requested again.
            if (wasBuyBackView)
                RequestFullShopGoods();
        }

        /// <summary>
        /// Requests the full catalog from the server.
        /// The response is marked so <see cref="GameScene"/> keeps this dialog open.
        /// </summary>
        private void RequestFullShopGoods()
        {
            // Resets the buy-back state before sending, so the coming NewGoods call builds the
            // normal catalogue.
            ShowingBuyBack = false;
            _showAllGoodsInstances = false;
            _suppressNextNpcResponseHide = true;
            HideBuyQuantityInput();

            // The key sent depends on whether selling is also open.
            string key = HasSellMode ? "[@BUYSELL]" : "[@BUY]";
            Network.Enqueue(new CallNPC
            {
                ObjectID = GameScene.NPCID,
                Key = key,
            });
        }

        /// <summary>
        /// Returns true once after a request from this dialog and clears the flag, so only the next
        /// NPC response is affected.
        /// </summary>
        public bool ConsumeSuppressNpcResponseHide()
        {
            if (!_suppressNextNpcResponseHide)
                return false;

            _suppressNextNpcResponseHide = false;
            return true;
        }

        /// <summary>
        /// Only cells belonging to this dialog are released. A selection in another window is left
        /// alone.
        /// </summary>
        private void ClearShopSelection()
        {
            if (GameScene.SelectedCell == null) return;
            if (IsShopMirrorCell(GameScene.SelectedCell) || IsShopSellCell(GameScene.SelectedCell))
            {
                GameScene.SelectedCell.Locked = false;
                GameScene.SelectedCell = null;
            }
        }

        /// <summary>
        /// Hiding also closes an open sort drop-down and the quantity box. Buy rows are only ever
        /// hidden here, because UpdateBuyList decides row by row which ones to show.
        /// </summary>
        private void SetBuyControlsVisible(bool visible)
        {
            BuyBackButton.Visible = visible;

            if (BuyPrevButton != null) BuyPrevButton.Visible = visible;
            if (BuyNextButton != null) BuyNextButton.Visible = visible;
            if (BuyPageLabel != null) BuyPageLabel.Visible = visible;
            if (BuySortLabel != null) BuySortLabel.Visible = visible;
            if (BuySortDropDown != null)
            {
                BuySortDropDown.Visible = visible;
                if (!visible)
                    BuySortDropDown.CloseDropDownIfOpen();
            }

            if (!visible)
                HideBuyQuantityInput();

            foreach (var b in BuyCategoryButtons)
            {
                if (b != null) b.Visible = visible;
            }

            if (BuyCells == null) return;
            foreach (var c in BuyCells)
            {
                if (c != null && !visible) c.Visible = false;
            }
        }

        /// <summary>
        /// The buy view needs both buy mode selected and buy goods opened, and the sell view
        /// likewise. With neither flag set, both panels stay hidden.
        /// </summary>
        private void UpdateModePanels()
        {
            bool buyView = !_sellMode && HasBuyMode;
            bool sellView = _sellMode && HasSellMode;

            SetBuyControlsVisible(buyView);

            foreach (var c in SellCells)
            {
                if (c != null) c.Visible = sellView;
            }

            SellItemCountLabel.Visible = sellView;
            SellTotalLabel.Visible = sellView;
            SellTaxLabel.Visible = sellView;
            SellReceiveLabel.Visible = sellView;
            SellItemsButton.Visible = sellView;
            if (SellPrevButton != null) SellPrevButton.Visible = sellView;
            if (SellNextButton != null) SellNextButton.Visible = false;
            if (SellPageLabel != null) SellPageLabel.Visible = sellView;
            // The inventory sort controls stay visible in both views.
            if (InvSortLabel != null) InvSortLabel.Visible = true;
            if (InvSortDropDown != null)
            {
                InvSortDropDown.Visible = true;
            }

            // Each tab uses its selected image when it matches the current view.
            BuyTabButton.Index = _sellMode ? BuyTabUnselected : BuyTabSelected;
            SellTabButton.Index = _sellMode ? SellTabSelected : SellTabUnselected;
            BuyTabButton.Visible = HasBuyMode;
            SellTabButton.Visible = HasSellMode;

            // Keep tabs on top
            BuyTabButton.BringToFront();
            SellTabButton.BringToFront();
            CloseButton?.BringToFront();

            // Highlights the tab whose position equals the current category's number.
            for (int i = 0; i < BuyCategoryButtons.Length; i++)
            {
                bool sel = (int)_buyCategory == i;
                BuyCategoryButtons[i].Index = sel ? BuyCategorySelectedIndex[i] : BuyCategoryUnselectedIndex[i];
            }

            // Only the buy view fills the buy rows.
            if (buyView) UpdateBuyList();
        }

        /// <summary>
        /// Filtering changes which rows exist, so the page resets and the quantity box closes.
        /// UpdateModePanels repaints the category tab images.
        /// </summary>
        private void SetBuyCategory(ShopBuyCategory category)
        {
            _buyCategory = category;
            BuyPageIndex = 0;
            HideBuyQuantityInput();
            UpdateModePanels();
            UpdateBuyList();
        }

        /// <summary>
        /// Sets ShowingBuyBack before the request, so the Buy tab and SetSellMode know to restore
        /// the catalogue later.
        /// </summary>
        private void RequestBuyBack()
        {
            ShowingBuyBack = true;
            _suppressNextNpcResponseHide = true;
            Network.Enqueue(new CallNPC
            {
                ObjectID = GameScene.NPCID,
                Key = "[@BUYBACK]",
            });
        }

        /// <summary>
        /// Replaces the goods lists. With showAllInstances true, every received item with Info is
        /// listed as it came and the current sort is kept. With false, the deduplicated catalogue
        /// is built and the sort returns to shop-first. A positive shopItemCount marks the first
        /// that many items as shop items.
        /// </summary>
        public void NewGoods(IEnumerable<UserItem> list, bool showAllInstances = false, int shopItemCount = -1)
        {
            // The selection is remembered by UniqueID, template index and whether it was a
            // catalogue row, because the old objects are thrown away below.
            ulong? previousId = SelectedItem?.UniqueID;
            int? previousInfoIndex = SelectedItem?.Info?.Index;
            bool previousWasCatalog = SelectedItem != null && !IsUsedStockRow(SelectedItem);
            bool hadSelection = SelectedItem != null;
            int savedPage = BuyPageIndex;
            var savedBuyCategory = _buyCategory;

            Goods.Clear();
            DisplayGoods.Clear();
            _usedStockIds.Clear();
            SelectedItem = null;
            _showAllGoodsInstances = showAllInstances;
            if (!showAllInstances)
                ShowingBuyBack = false;

            // Receiving goods always opens the buy view.
            HasBuyMode = true;
            _buyCategory = savedBuyCategory;
            if (!showAllInstances)
            {
                _buySortMode = ShopBuySortMode.ShopFirst;
                if (BuySortDropDown != null)
                    BuySortDropDown.SelectedIndex = 0;
            }

            // A null list leaves the lists empty and shows an empty first page.
            if (list == null)
            {
                BuyPageIndex = 0;
                UpdateBuyList();
                return;
            }

            foreach (UserItem item in list)
                Goods.Add(item);

            // Example: with 5 items and shopItemCount 3, items 0 to 2 become shop items and items
            // 3 and 4 become used stock. With 0 or less, the flags stay as received.
            if (shopItemCount > 0)
            {
                for (int i = 0; i < Goods.Count; i++)
                {
                    if (Goods[i] != null)
                        Goods[i].IsShopItem = i < shopItemCount;
                }
            }

            // Items are listed as they arrive, and non-shop ones are registered as used stock.
            if (showAllInstances)
            {
                foreach (UserItem item in Goods.Where(x => x?.Info != null))
                {
                    DisplayGoods.Add(item);
                    if (!item.IsShopItem)
                        _usedStockIds.Add(item.UniqueID);
                }
            }
            else
            {
                BuildCatalogDisplayGoods();
            }

            // Without an earlier selection the list opens at the first page.
            if (hadSelection)
                RestoreBuySelection(previousId, previousInfoIndex, previousWasCatalog, savedPage);
            else
                BuyPageIndex = 0;

            // The sub-goods dialog is hidden whenever the goods list is replaced.
            GameScene.Scene.NPCSubGoodsDialog.Hide();

            // When visible in the buy view, UpdateModePanels refreshes the tabs and then calls
            // UpdateBuyList. Otherwise only UpdateBuyList runs, and it hides the buy controls
            // while the sell view is active.
            if (Visible && !_sellMode)
                UpdateModePanels();
            else
                UpdateBuyList();
        }

        /// <summary>Appends player stock rows after an all-instances response while staying in buy mode.</summary>
        public void AppendUsedGoods(IEnumerable<UserItem> list)
        {
            // Adds rows on top of the existing lists without clearing anything.
            if (list == null)
                return;

            foreach (UserItem item in list)
            {
                if (item == null)
                    continue;
                // Appended rows are always forced to used stock. Rows without Info go into Goods
                // but stay out of DisplayGoods.
                item.IsShopItem = false;
                Goods.Add(item);
                if (item.Info != null)
                {
                    DisplayGoods.Add(item);
                    _usedStockIds.Add(item.UniqueID);
                }
            }

            if (Visible && !_sellMode)
                UpdateBuyList();
        }

        /// <summary>
        /// A catalogue selection is found again by template index among non-used rows, because the
        /// template object is new. Otherwise, or if that fails, it is found by UniqueID in
        /// DisplayGoods, then in Goods. The page then moves to the row's place in the filtered
        /// list, falls back to the saved page, and is clamped.
        /// </summary>
        private void RestoreBuySelection(ulong? selectedId, int? selectedInfoIndex, bool selectedWasCatalog, int savedPage)
        {
            SelectedItem = null;

            if (selectedWasCatalog && selectedInfoIndex.HasValue)
            {
                SelectedItem = DisplayGoods.FirstOrDefault(x =>
                    x?.Info != null && x.Info.Index == selectedInfoIndex.Value && !IsUsedStockRow(x));
            }

            if (SelectedItem == null && selectedId.HasValue)
            {
                SelectedItem = DisplayGoods.FirstOrDefault(x => x != null && x.UniqueID == selectedId.Value)
                    ?? Goods.FirstOrDefault(x => x != null && x.UniqueID == selectedId.Value);
            }

            var filtered = GetFilteredBuyGoods();
            if (SelectedItem != null)
            {
                int idx = filtered.FindIndex(x =>
                    ReferenceEquals(x, SelectedItem)
                    || (x != null && SelectedItem != null && x.UniqueID == SelectedItem.UniqueID)
                    || (selectedWasCatalog && selectedInfoIndex.HasValue
                        && x?.Info != null && x.Info.Index == selectedInfoIndex.Value
                        && !IsUsedStockRow(x)));
                // Example: a row at filtered index 30 gives page 30 / 13 = 2.
                BuyPageIndex = idx >= 0 ? idx / BuyListVisibleRows : savedPage;
            }
            else
            {
                BuyPageIndex = savedPage;
            }

            // Clamp: with 20 filtered rows, maxPage is 19 / 13 = 1, so a saved page of 3 becomes
            // 1.
            int maxPage = Math.Max(0, (filtered.Count - 1) / BuyListVisibleRows);
            if (BuyPageIndex > maxPage) BuyPageIndex = maxPage;
            if (BuyPageIndex < 0) BuyPageIndex = 0;
        }

        /// <summary>
        /// Keeps only the first shop item for each Info.Index as a template and keeps every
        /// non-shop item, then lists templates before stock. Example: shop items A, A, B and a
        /// stock A give DisplayGoods A, B, stock A.
        /// </summary>
        private void BuildCatalogDisplayGoods()
        {
            var templates = new List<UserItem>();
            var stock = new List<UserItem>();
            var templateIndices = new HashSet<int>();

            foreach (UserItem item in Goods)
            {
                if (item?.Info == null)
                    continue;

                if (item.IsShopItem)
                {
                    if (templateIndices.Add(item.Info.Index))
                        templates.Add(item);
                }
                else
                {
                    stock.Add(item);
                }
            }

            // Rebuilt only from the stock rows collected above.
            _usedStockIds.Clear();
            foreach (UserItem s in stock)
                _usedStockIds.Add(s.UniqueID);

            DisplayGoods.Clear();
            DisplayGoods.AddRange(templates);
            DisplayGoods.AddRange(stock);
        }

        /// <summary>
        /// Opens selling. Either a sell or a sell-all divisor is chosen, and the accepted item
        /// types replace any earlier list.
        /// </summary>
        public void OnSellOpened(bool isSellAll, List<ItemType> acceptedTypes = null)
        {
            IsSellAll = isSellAll;
            HasSellMode = true;

            _sellAcceptedTypes.Clear();
            // A null or empty list leaves the accepted types empty, which CanNpcBuyItem treats as
            // accepting every type.
            if (acceptedTypes != null && acceptedTypes.Count > 0)
                _sellAcceptedTypes.AddRange(acceptedTypes);

            UpdateSellSummary();
            UpdateModePanels();

            // The mirror is rebuilt at once only if the sell view is on screen, because that
            // filter depends on the new types.
            if (Visible && _sellMode)
                RefreshInventoryMirror();
        }

        /// <summary>
        /// Rejects null items, locked items and DontSell binds. Then it accepts anything when no
        /// types are set, otherwise only the listed types.
        /// </summary>
        public bool CanNpcBuyItem(UserItem item)
        {
            if (item?.Info == null) return false;
            if (item.Locked) return false;
            if (item.Info.Bind.HasFlag(BindMode.DontSell)) return false;
            if (_sellAcceptedTypes.Count == 0) return true;
            return _sellAcceptedTypes.Contains(item.Info.Type);
        }

        /// <summary>
        /// Null counts as a catalogue row. Any non-shop item is used stock, and a shop item is used
        /// stock only if its UniqueID was registered in _usedStockIds.
        /// </summary>
        private bool IsUsedStockRow(UserItem item)
        {
            if (item == null)
                return false;
            if (!item.IsShopItem)
                return true;
            return _usedStockIds.Contains(item.UniqueID);
        }

        /// <summary>
        /// Builds a new list on every call, from Goods or DisplayGoods, filtered by category and
        /// then sorted. Callers can keep and index it without affecting the stored lists.
        /// </summary>
        private List<UserItem> GetFilteredBuyGoods()
        {
            var source = _showAllGoodsInstances ? Goods : DisplayGoods;
            var filtered = source.Where(MatchesBuyCategory).ToList();
            return ApplyBuySort(filtered);
        }

        /// <summary>
        /// Lists of zero or one item are returned unchanged, since there is nothing to order.
        /// </summary>
        private List<UserItem> ApplyBuySort(List<UserItem> items)
        {
            if (items == null || items.Count <= 1)
                return items;

            switch (_buySortMode)
            {
                // Used rows come first, because true sorts above false in descending order. The
                // captured index keeps the received order within each group.
                case ShopBuySortMode.UsedFirst:
                    return items
                        .Select((item, index) => new { item, index })
                        .OrderByDescending(x => IsUsedStockRow(x.item))
                        .ThenBy(x => x.index)
                        .Select(x => x.item)
                        .ToList();
                // Dearest first, with ties broken by name ignoring case. The price compared is
                // Price() without the NPC rate.
                case ShopBuySortMode.ByPrice:
                    return items
                        .OrderByDescending(x => x.Price())
                        .ThenBy(x => x.Info?.FriendlyName ?? string.Empty, StringComparer.OrdinalIgnoreCase)
                        .ToList();
                // Alphabetical ignoring case. With equal names, the catalogue row comes before the
                // used one because false sorts before true.
                case ShopBuySortMode.ByName:
                    return items
                        .OrderBy(x => x.Info?.FriendlyName ?? string.Empty, StringComparer.OrdinalIgnoreCase)
                        .ThenBy(x => IsUsedStockRow(x))
                        .ToList();
                // The default keeps catalogue rows before used rows, each group in the order
                // received.
                case ShopBuySortMode.ShopFirst:
                default:
                    return items
                        .Select((item, index) => new { item, index })
                        .OrderBy(x => IsUsedStockRow(x.item) ? 1 : 0)
                        .ThenBy(x => x.index)
                        .Select(x => x.item)
                        .ToList();
            }
        }

        /// <summary>
        /// The accessory set includes shoes as well as the ring, necklace and bracelet types.
        /// </summary>
        private static bool IsAccessoryType(ItemType t)
        {
            return t == ItemType.Necklace ||
                t == ItemType.Bracelet ||
                t == ItemType.Ring ||
                t == ItemType.RingL ||
                t == ItemType.RingR ||
                t == ItemType.Shoes;
        }

        /// <summary>
        /// The armour set covers armour, helmet, boots, belt and shield.
        /// </summary>
        private static bool IsArmourType(ItemType t)
        {
            switch (t)
            {
                case ItemType.Armour:
                case ItemType.Helmet:
                case ItemType.Boots:
                case ItemType.Belt:
                case ItemType.Shield:
                    return true;
                default:
                    return false;
            }
        }

        /// <summary>
        /// Misc is everything that is not a weapon, armour or accessory. So each item with Info
        /// matches All and exactly one other category, and items without Info match none.
        /// </summary>
        private bool MatchesBuyCategory(UserItem item)
        {
            if (item?.Info == null) return false;
            if (_buyCategory == ShopBuyCategory.All) return true;

            var t = item.Info.Type;
            switch (_buyCategory)
            {
                case ShopBuyCategory.Weapons:
                    return t == ItemType.Weapon;
                case ShopBuyCategory.Armour:
                    return IsArmourType(t);
                case ShopBuyCategory.Accessories:
                    return IsAccessoryType(t);
                case ShopBuyCategory.Misc:
                    return t != ItemType.Weapon && !IsArmourType(t) && !IsAccessoryType(t);
                default:
                    return true;
            }
        }

        /// <summary>
        /// With 0 to 13 rows the result is 0. With 27 rows it is 26 / 13 = 2, meaning three pages.
        /// </summary>
        private int GetBuyMaxPage()
        {
            var filtered = GetFilteredBuyGoods();
            return Math.Max(0, (filtered.Count - 1) / BuyListVisibleRows);
        }

        /// <summary>
        /// Fills the 13 buy rows for the current page. Outside the buy view it only hides the buy
        /// controls.
        /// </summary>
        private void UpdateBuyList()
        {
            if (_sellMode || !HasBuyMode)
            {
                SetBuyControlsVisible(false);
                return;
            }

            var filtered = GetFilteredBuyGoods();
            int maxPage = GetBuyMaxPage();
            if (BuyPageIndex > maxPage) BuyPageIndex = maxPage;
            if (BuyPageIndex < 0) BuyPageIndex = 0;

            int start = BuyPageIndex * BuyListVisibleRows;
            // Arrows show only when there is more than one page and a page exists in that
            // direction.
            bool paginate = filtered.Count > BuyListVisibleRows;

            BuyPageLabel.Text = $"{BuyPageIndex + 1} / {maxPage + 1}";
            BuyPageLabel.Visible = true;
            BuyPrevButton.Visible = paginate && BuyPageIndex > 0;
            BuyNextButton.Visible = paginate && BuyPageIndex < maxPage;

            // Rows past the end of the list are hidden. Filled rows drop any quantity price
            // override, which SyncBuyQuantityInputToSelection then puts back on the selected row.
            for (int i = 0; i < BuyListVisibleRows; i++)
            {
                int idx = start + i;
                if (idx >= filtered.Count)
                {
                    BuyCells[i].Visible = false;
                }
                else
                {
                    BuyCells[i].Visible = true;
                    BuyCells[i].Item = filtered[idx];
                    BuyCells[i].UsePearls = UsePearls;
                    // The border marks the selected row by reference.
                    BuyCells[i].Border = SelectedItem != null && BuyCells[i].Item == SelectedItem;
                    BuyCells[i].MultipleAvailable = false;
                    BuyCells[i].IsUsedStock = IsUsedStockRow(filtered[idx]);
                    BuyCells[i].OverrideTotalPrice = null;
                }
            }

            // Runs after the rows are filled, so it can find the row now holding the selection.
            SyncBuyQuantityInputToSelection();
        }

        /// <summary>
        /// One standard wheel notch moves one page, and scrolling up (positive Delta) goes to
        /// earlier pages. Example: Delta 240 with the usual 120 per notch moves back two pages,
        /// clamped to the valid range.
        /// </summary>
        private void BuyList_MouseWheel(object sender, MouseEventArgs e)
        {
            int clicks = e.Delta / SystemInformation.MouseWheelScrollDelta;
            int maxPage = GetBuyMaxPage();
            BuyPageIndex -= clicks;
            if (BuyPageIndex < 0) BuyPageIndex = 0;
            if (BuyPageIndex > maxPage) BuyPageIndex = maxPage;
            UpdateBuyList();
        }

        /// <summary>
        /// Null rows are ignored.
        /// </summary>
        private void SelectBuyItem(int row, UserItem item)
        {
            if (item == null) return;

            // Clicking the row already being edited only refocuses the quantity box instead of
            // resetting it to 1.
            if (SelectedItem == item && _buyQuantityRow == row
                && _buyQuantityInput != null && _buyQuantityInput.Visible)
            {
                _buyQuantityInput.SetFocus();
                return;
            }

            HideBuyQuantityInput();

            SelectedItem = item;
            UpdateBuyList();

            // Stackable items wait for a quantity. Single items go straight to the confirmation
            // box with a count of 1.
            if (item.Info.StackSize > 1)
                ShowBuyQuantityInput(row, item);
            else
                ConfirmPurchase(item, 1);
        }

        /// <summary>
        /// Hides the quantity box and resets its row and limit.
        /// </summary>
        private void HideBuyQuantityInput()
        {
            // Shows again the count label that the box was covering.
            if (_buyQuantityRow >= 0 && _buyQuantityRow < BuyCells.Length && BuyCells[_buyQuantityRow] != null)
                BuyCells[_buyQuantityRow].CountLabel.Visible = true;

            _buyQuantityRow = -1;
            _buyQuantityMax = 0;

            if (_buyQuantityInput != null)
                _buyQuantityInput.Visible = false;
        }

        /// <summary>
        /// Only stackable items get the box. Anything else hides it.
        /// </summary>
        private void ShowBuyQuantityInput(int row, UserItem item)
        {
            if (item?.Info == null || item.Info.StackSize <= 1)
            {
                HideBuyQuantityInput();
                return;
            }

            // Zero means the player can afford or carry none. In the money cases,
            // GetMaxPurchaseAmount has already posted a chat message.
            uint maxAmount = GetMaxPurchaseAmount(item);
            if (maxAmount == 0)
            {
                HideBuyQuantityInput();
                return;
            }

            _buyQuantityRow = row;
            _buyQuantityMax = maxAmount;

            _buyQuantityInput.Location = new Point(BuyQtyColX, BuyListY + row * BuyRowHeight);
            _buyQuantityInput.Visible = true;
            // Starts at 1 and hides the count label underneath, then shows the price for that
            // quantity.
            _buyQuantityInput.Text = "1";
            BuyCells[row].CountLabel.Visible = false;
            _buyQuantityInput.TrySort();
            _buyQuantityInput.SetFocus();

            UpdateBuyQuantityPrice();
        }

        /// <summary>
        /// After the list is redrawn, moves the quantity box onto the row now holding SelectedItem,
        /// or hides it if that item is not on this page.
        /// </summary>
        private void SyncBuyQuantityInputToSelection()
        {
            if (_buyQuantityInput == null || !_buyQuantityInput.Visible || SelectedItem == null)
                return;

            if (SelectedItem.Info.StackSize <= 1)
            {
                HideBuyQuantityInput();
                return;
            }

            for (int i = 0; i < BuyCells.Length; i++)
            {
                if (BuyCells[i].Visible && BuyCells[i].Item == SelectedItem)
                {
                    if (_buyQuantityRow != i)
                    {
                        if (_buyQuantityRow >= 0 && _buyQuantityRow < BuyCells.Length)
                            BuyCells[_buyQuantityRow].CountLabel.Visible = true;

                        _buyQuantityRow = i;
                        BuyCells[i].CountLabel.Visible = false;
                    }

                    _buyQuantityInput.Location = new Point(BuyQtyColX, BuyListY + i * BuyRowHeight);
                    ClampBuyQuantityInput();
                    UpdateBuyQuantityPrice();
                    return;
                }
            }

            HideBuyQuantityInput();
        }

        /// <summary>
        /// Only lowers values above the maximum. Empty, zero or non-numeric text is left as it is,
        /// and ReadBuyQuantity reads it as 1. Example: with a maximum of 35, typing 50 becomes 35
        /// and the caret moves to the end.
        /// </summary>
        private void ClampBuyQuantityInput()
        {
            if (_buyQuantityInput == null || !_buyQuantityInput.Visible) return;

            if (!uint.TryParse(_buyQuantityInput.Text, out uint entered) || entered < 1)
                return;

            if (entered > _buyQuantityMax)
            {
                _buyQuantityInput.Text = _buyQuantityMax.ToString();
                _buyQuantityInput.TextBox.SelectionStart = _buyQuantityInput.Text.Length;
            }
        }

        /// <summary>
        /// Returns 1 when no box is active or the text is not a positive number. Otherwise it caps
        /// the value at _buyQuantityMax.
        /// </summary>
        private uint ReadBuyQuantity()
        {
            if (_buyQuantityRow < 0)
                return 1;

            if (!uint.TryParse(_buyQuantityInput?.Text, out uint entered) || entered < 1)
                return 1;

            return Math.Min(entered, _buyQuantityMax);
        }

        /// <summary>
        /// Shows the total for the typed quantity in the selected row's price column.
        /// </summary>
        private void UpdateBuyQuantityPrice()
        {
            if (_buyQuantityRow < 0 || SelectedItem == null || _buyQuantityRow >= BuyCells.Length)
                return;

            uint quantity = ReadBuyQuantity();
            uint total = GetPurchaseTotal(SelectedItem, quantity);
            BuyCells[_buyQuantityRow].OverrideTotalPrice = total;
            BuyCells[_buyQuantityRow].Redraw();
        }

        /// <summary>
        /// Lets through digits and control keys such as Backspace. Enter is a control character, so
        /// it passes the first test and is then taken as confirm.
        /// </summary>
        private void BuyQuantityInput_KeyPress(object sender, KeyPressEventArgs e)
        {
            if (!char.IsControl(e.KeyChar) && !char.IsDigit(e.KeyChar))
                e.Handled = true;

            if (e.KeyChar == (char)Keys.Enter)
            {
                e.Handled = true;
                TryConfirmSelectedPurchase();
            }
        }

        /// <summary>
        /// Confirms the highlighted row. Non-stackable items always use a count of 1, whatever the
        /// box holds.
        /// </summary>
        private void TryConfirmSelectedPurchase()
        {
            if (SelectedItem == null)
                return;

            uint count = SelectedItem.Info.StackSize > 1 ? ReadBuyQuantity() : 1;
            ConfirmPurchase(SelectedItem, count);
        }

        /// <summary>
        /// Temporarily sets the item's Count to the requested amount, at least 1, so Price() prices
        /// that many. It then applies the NPC rate, truncates to uint and restores Count. Example:
        /// if Price() gives 500 for that count and the rate is 1.2, the total is 600.
        /// </summary>
        private uint GetPurchaseTotal(UserItem item, uint count)
        {
            uint originalCount = item.Count;
            item.Count = Math.Max(1, count);
            uint total = (uint)(item.Price() * GameScene.NPCRate);
            item.Count = originalCount;
            return total;
        }

        /// <summary>
        /// Works out how many the player can buy: the stack or stock amount, then lowered by money,
        /// by what the player can carry, and by the listed stock. Returns 0 when none is possible.
        /// </summary>
        private uint GetMaxPurchaseAmount(UserItem item)
        {
            if (item?.Info == null)
                return 0;

            uint originalCount = item.Count;
            // Catalogue rows start from a full stack. Used rows start from the amount actually
            // listed, at least 1.
            uint maxAmount = IsUsedStockRow(item) ? Math.Max(1u, item.Count) : item.Info.StackSize;
            item.Count = maxAmount;

            if (UsePearls)
            {
                if (item.Price() > GameScene.User.PearlCount)
                {
                    // Unit cost comes from the full-amount price. Example: if 100 units cost 1,000
                    // and the player holds 350, the unit cost is 10 and the maximum becomes 35.
                    uint perCount = item.Price() / item.Count;
                    maxAmount = perCount == 0 ? 0 : (uint)(GameScene.User.PearlCount / perCount);
                    if (maxAmount == 0)
                    {
                        GameScene.Scene.ChatDialog.ReceiveChat("You do not have enough Pearls.", ChatType.System);
                        item.Count = originalCount;
                        return 0;
                    }
                }
            }
            else if (item.Price() > GameScene.Gold)
            {
                uint perCount = item.Price() / item.Count;
                maxAmount = perCount == 0 ? 0 : (GameScene.Gold / perCount);
                if (maxAmount == 0)
                {
                    GameScene.Scene.ChatDialog.ReceiveChat(GameLanguage.LowGold, ChatType.System);
                    item.Count = originalCount;
                    return 0;
                }
            }

            // GetMaxGain receives the item at the candidate count, and its resulting Count is
            // taken as how many the player can take. Count is restored right after.
            MapObject.User.GetMaxGain(item);
            uint gain = item.Count;
            item.Count = originalCount;

            if (gain == 0)
                return 0;

            if (gain < maxAmount)
                maxAmount = gain;

            // A used-stock row can never sell more than it lists.
            if (IsUsedStockRow(item) && maxAmount > originalCount)
                maxAmount = originalCount;

            return maxAmount;
        }

        /// <summary>
        /// Shows a yes/no box with the total. Only Yes sends the purchase.
        /// </summary>
        private void ConfirmPurchase(UserItem item, uint count)
        {
            if (item == null || count == 0) return;

            SelectedItem = item;

            uint total = GetPurchaseTotal(item, count);
            string currency = UsePearls ? "pearls" : "gold";
            string itemName = item.Info?.FriendlyName ?? "item";
            string countText = count > 1 ? $"{count} x " : string.Empty;

            // Captured now, so the Yes handler still knows what was picked even if NewGoods
            // replaces SelectedItem while the box is open.
            bool catalogPurchase = !IsUsedStockRow(item);
            int infoIndex = item.Info?.Index ?? -1;
            ulong uniqueId = item.UniqueID;

            var messageBox = new MirMessageBox($"Buy {countText}{itemName} for {total:N0} {currency}?", MirMessageBoxButtons.YesNo, true);
            // Only a catalogue purchase keeps its row selected afterwards, ready for another
            // purchase.
            messageBox.YesButton.Click += (o, e) =>
            {
                ExecutePurchase(item, count);
                if (catalogPurchase)
                    KeepBuySelectionAfterPurchase(uniqueId, infoIndex, true);
                messageBox.Dispose();
            };
            messageBox.Show();
        }

        /// <summary>
        /// Selects the bought row again. For a catalogue item this is the template with the same
        /// index; for others it is the same UniqueID. Then it moves to that row's page and, for
        /// stackable items, reopens the quantity box.
        /// </summary>
        private void KeepBuySelectionAfterPurchase(ulong uniqueId, int infoIndex, bool wasCatalog)
        {
            if (wasCatalog && infoIndex >= 0)
            {
                SelectedItem = DisplayGoods.FirstOrDefault(x =>
                    x?.Info != null && x.Info.Index == infoIndex && !IsUsedStockRow(x))
                    ?? Goods.FirstOrDefault(x => x?.Info != null && x.Info.Index == infoIndex && x.IsShopItem);
            }
            else
            {
                SelectedItem = DisplayGoods.FirstOrDefault(x => x != null && x.UniqueID == uniqueId);
            }

            if (SelectedItem == null)
                return;

            var filtered = GetFilteredBuyGoods();
            int idx = filtered.FindIndex(x =>
                ReferenceEquals(x, SelectedItem)
                || (wasCatalog && x?.Info != null && SelectedItem.Info != null
                    && x.Info.Index == SelectedItem.Info.Index && !IsUsedStockRow(x))
                || (x != null && x.UniqueID == SelectedItem.UniqueID));
            if (idx >= 0)
                BuyPageIndex = idx / BuyListVisibleRows;

            UpdateBuyList();

            // The on-page row is the remainder of the filtered index, for example 30 % 13 = 4.
            if (SelectedItem.Info.StackSize > 1 && idx >= 0)
            {
                int cellRow = idx % BuyListVisibleRows;
                if (cellRow >= 0 && cellRow < BuyCells.Length && BuyCells[cellRow].Visible)
                    ShowBuyQuantityInput(cellRow, SelectedItem);
            }
        }

        /// <summary>
        /// Checks money, then bag weight, then free slots. The first failure posts a chat message
        /// and stops.
        /// </summary>
        private bool ValidatePurchase(UserItem item, uint count)
        {
            uint total = GetPurchaseTotal(item, count);

            if (UsePearls)
            {
                if (total > GameScene.User.PearlCount)
                {
                    GameScene.Scene.ChatDialog.ReceiveChat("You do not have enough Pearls.", ChatType.System);
                    return false;
                }
            }
            else if (total > GameScene.Gold)
            {
                GameScene.Scene.ChatDialog.ReceiveChat(GameLanguage.LowGold, ChatType.System);
                return false;
            }

            // Weight times count must fit in the bag's remaining capacity.
            if (item.Weight * count > MapObject.User.MaxBagWeight - MapObject.User.CurrentBagWeight)
            {
                GameScene.Scene.ChatDialog.ReceiveChat("You do not have enough weight.", ChatType.System);
                return false;
            }

            // The loop reports the inventory as full only when it reaches the last slot without
            // finding an empty one.
            for (int i = 0; i < MapObject.User.Inventory.Length; i++)
            {
                if (MapObject.User.Inventory[i] == null)
                    break;

                if (i == MapObject.User.Inventory.Length - 1)
                {
                    GameScene.Scene.ChatDialog.ReceiveChat("You cannot purchase any more items.", ChatType.System);
                    return false;
                }
            }

            return true;
        }

        /// <summary>
        /// Nothing is sent unless validation passes.
        /// </summary>
        private void ExecutePurchase(UserItem item, uint count)
        {
            if (!ValidatePurchase(item, count))
                return;

            // The row's UniqueID is sent as the item to buy, together with the validated count.
            Network.Enqueue(new BuyItem
            {
                ItemIndex = item.UniqueID,
                Count = count,
                Type = PanelType.Buy,
            });
        }

        /// <summary>
        /// Public entry that confirms the highlighted row the same way a double click does.
        /// </summary>
        public void BuyItem()
        {
            TryConfirmSelectedPurchase();
        }

        /// <summary>
        /// If the order list is empty, it is rebuilt first, so the page count is right before
        /// RefreshInventoryMirror has run. Example: 75 items give 74 / 60 = 1, meaning two pages.
        /// </summary>
        public int GetInvMaxPage()
        {
            int count = _invMirrorSlotOrder.Count;
            if (count == 0 && MapObject.User?.Inventory != null)
                RebuildInventoryMirrorOrder();

            count = _invMirrorSlotOrder.Count;
            return Math.Max(0, (count - 1) / (InvGridColumns * InvGridRows));
        }

        /// <summary>
        /// Rebuilds the mirror's slot order from the live inventory.
        /// </summary>
        private void RebuildInventoryMirrorOrder()
        {
            _invMirrorSlotOrder.Clear();

            var inventory = MapObject.User?.Inventory;
            if (inventory == null) return;

            var rows = new List<(int slot, UserItem item)>();
            for (int slot = 0; slot < inventory.Length; slot++)
            {
                var item = inventory[slot];
                // Locked items are left out of the mirror. In the sell view, items that
                // CanNpcBuyItem rejects are left out too.
                if (item == null || item.Locked)
                    continue;

                if (_sellMode && HasSellMode && !CanNpcBuyItem(item))
                    continue;

                rows.Add((slot, item));
            }

            // The Inventory choice has no case here, so slots stay in inventory order.
            switch (_invSortMode)
            {
                case ShopInvSortMode.ByPrice:
                    // Dearest first.
                    rows.Sort((a, b) => b.item.Price().CompareTo(a.item.Price()));
                    break;
                case ShopInvSortMode.ByRarity:
                    // Higher effective grade first, with ties broken by name ignoring case.
                    rows.Sort((a, b) =>
                    {
                        int compare = RecipeIngredientHelper.GetEffectiveGrade(b.item)
                            .CompareTo(RecipeIngredientHelper.GetEffectiveGrade(a.item));
                        if (compare != 0) return compare;
                        return string.Compare(a.item.Info.FriendlyName, b.item.Info.FriendlyName, StringComparison.OrdinalIgnoreCase);
                    });
                    break;
                case ShopInvSortMode.ByCategory:
                    // Grouped by item type, then by name ignoring case.
                    rows.Sort((a, b) =>
                    {
                        int compare = a.item.Info.Type.CompareTo(b.item.Info.Type);
                        if (compare != 0) return compare;
                        return string.Compare(a.item.Info.FriendlyName, b.item.Info.FriendlyName, StringComparison.OrdinalIgnoreCase);
                    });
                    break;
            }

            foreach ((int slot, _) in rows)
                _invMirrorSlotOrder.Add(slot);
        }

        /// <summary>
        /// Binds the mirror cells for the current page to the sorted slots, hides the unused cells
        /// and updates the page controls.
        /// </summary>
        public void RefreshInventoryMirror()
        {
            if (MapObject.User?.Inventory == null) return;

            RebuildInventoryMirrorOrder();

            int total = _invMirrorSlotOrder.Count;
            int maxPage = Math.Max(0, (total - 1) / InvGridSize);
            if (InvPageIndex > maxPage) InvPageIndex = maxPage;
            if (InvPageIndex < 0) InvPageIndex = 0;

            int start = InvPageIndex * InvGridSize;
            for (int i = 0; i < InvMirrorCells.Length; i++)
            {
                int rowIndex = start + i;
                if (rowIndex >= total)
                {
                    InvMirrorCells[i].Visible = false;
                }
                else
                {
                    // Each mirror cell shows the inventory slot it points at, so cell 0 on page 2
                    // shows the 61st item in the sorted order.
                    InvMirrorCells[i].ItemSlot = _invMirrorSlotOrder[rowIndex];
                    InvMirrorCells[i].Visible = true;
                }
            }

            InvPageLabel.Text = $"{InvPageIndex + 1} / {maxPage + 1}";
            InvPrevButton.Visible = InvPageIndex > 0;
            InvNextButton.Visible = InvPageIndex < maxPage;
            // The page label appears only when there is more than one page.
            InvPageLabel.Visible = maxPage > 0 || total > InvGridSize;

            RefreshInventoryMirrorStagingVisual();
        }

        /// <summary>Gray out inventory/belt cells that are pending sale — does not mutate the inventory array.</summary>
        private void RefreshInventoryMirrorStagingVisual()
        {
            // Staged items are matched by UniqueID because the mirror cells and the staged source
            // cells are different controls.
            if (InvMirrorCells == null) return;

            var stagedUniqueIds = new HashSet<ulong>();
            foreach (MirItemCell invSource in _sellSourceLocks.Values)
            {
                if (invSource?.Item != null)
                    stagedUniqueIds.Add(invSource.Item.UniqueID);
            }

            foreach (MirItemCell cell in InvMirrorCells)
            {
                if (cell == null) continue;
                cell.GrayScale = cell.Item != null && stagedUniqueIds.Contains(cell.Item.UniqueID);
            }
        }

        /// <summary>
        /// Only visible cells are searched, so a slot on another mirror page returns null.
        /// </summary>
        public MirItemCell GetMirrorCellForSlot(int itemSlot)
        {
            for (int i = 0; i < InvMirrorCells.Length; i++)
            {
                if (InvMirrorCells[i].ItemSlot == itemSlot && InvMirrorCells[i].Visible)
                    return InvMirrorCells[i];
            }
            return null;
        }

        /// <summary>
        /// Returns the first free slot in row order, or null when all 36 are full.
        /// </summary>
        public MirItemCell FindEmptySellCell()
        {
            for (int i = 0; i < SellCells.Length; i++)
            {
                if (SellSlots[i] == null)
                    return SellCells[i];
            }
            return null;
        }

        /// <summary>
        /// Looks in the inventory dialog first, then the belt.
        /// </summary>
        private MirItemCell ResolveInventoryCell(UserItem item)
        {
            if (item == null)
                return null;

            GameScene scene = GameScene.Scene;
            MirItemCell cell = scene?.InventoryDialog?.GetCell(item.UniqueID);
            if (cell != null)
                return cell;

            return scene?.BeltDialog?.GetCell(item.UniqueID);
        }

        /// <summary>
        /// A mirror cell is swapped for the real inventory or belt cell, so the lock lands on the
        /// cell that owns the item. Other cells are used as given.
        /// </summary>
        private MirItemCell ResolveSellSource(MirItemCell source)
        {
            if (source == null) return null;
            if (!IsShopMirrorCell(source)) return source;
            return ResolveInventoryCell(source.Item);
        }

        /// <summary>
        /// Stages an item into the first free sell slot and locks its source cell. Returns false,
        /// usually with a chat message, when not in the sell view, when the item is locked,
        /// unsellable or rejected, when the grid is full, or when the item is already staged.
        /// </summary>
        public bool TryStageItem(MirItemCell source)
        {
            // Staging only works in the sell view.
            if (source?.Item == null || !_sellMode) return false;

            MirItemCell invCell = ResolveSellSource(source);
            if (invCell?.Item == null) return false;

            if (invCell.Item.Locked)
            {
                GameScene.Scene.ChatDialog.ReceiveChat("Cannot sell a locked item.", ChatType.System);
                return false;
            }

            if (invCell.Item.Info.Bind.HasFlag(BindMode.DontSell))
            {
                GameScene.Scene.ChatDialog.ReceiveChat("Cannot sell this item.", ChatType.System);
                return false;
            }

            // The two checks above give their own messages, and this one also covers item types
            // the NPC does not accept.
            if (!CanNpcBuyItem(invCell.Item))
            {
                GameScene.Scene.ChatDialog.ReceiveChat("You cannot sell this item here.", ChatType.System);
                return false;
            }

            var emptyCell = FindEmptySellCell();
            if (emptyCell == null)
            {
                GameScene.Scene.ChatDialog.ReceiveChat("Sell grid is full.", ChatType.System);
                return false;
            }

            // An item already staged in another slot is rejected without a message.
            foreach (var staged in _sellSourceLocks.Values)
            {
                if (staged?.Item != null && staged.Item.UniqueID == invCell.Item.UniqueID)
                    return false;
            }

            // Fills the sell slot, locks the source cell and records the pair so RemoveSellSlot
            // can undo the lock.
            emptyCell.Item = invCell.Item;
            invCell.Locked = true;
            _sellSourceLocks[emptyCell] = invCell;

            UpdateSellSummary();
            RefreshInventoryMirrorStagingVisual();
            return true;
        }

        /// <summary>
        /// Out-of-range slots are ignored. An empty slot is cleared harmlessly, which lets
        /// ClearSellStaging sweep every slot.
        /// </summary>
        public void RemoveSellSlot(int sellSlot)
        {
            if (sellSlot < 0 || sellSlot >= SellSlots.Length) return;

            MirItemCell sellCell = SellCells[sellSlot];
            if (_sellSourceLocks.TryGetValue(sellCell, out MirItemCell invSource))
            {
                invSource.Locked = false;
                _sellSourceLocks.Remove(sellCell);
            }

            SellSlots[sellSlot] = null;
            UpdateSellSummary();
            RefreshInventoryMirrorStagingVisual();
        }

        /// <summary>
        /// Unstages every slot, unlocking each recorded source cell.
        /// </summary>
        public void ClearSellStaging()
        {
            for (int i = 0; i < SellSlots.Length; i++)
                RemoveSellSlot(i);
        }

        /// <summary>
        /// A click on a sell cell while holding an item stages that item.
        /// </summary>
        private void SellCell_Click(MirItemCell cell)
        {
            if (!_sellMode) return;

            if (GameScene.SelectedCell != null && GameScene.SelectedCell.Item != null)
            {
                if (TryStageItem(GameScene.SelectedCell))
                {
                    // Clears the selection only if staging succeeded, so a rejected item stays
                    // picked up.
                    GameScene.SelectedCell.Locked = false;
                    GameScene.SelectedCell = null;
                }
            }
        }

        /// <summary>
        /// Public entry for staging from outside this dialog.
        /// </summary>
        public bool TryStageFromInventory(MirItemCell source)
        {
            return TryStageItem(source);
        }

        /// <summary>
        /// Sums the staged prices and splits them into payout and tax. Example: a total of 1,000
        /// pays 500 with 500 tax when IsSellAll is false, or 250 with 750 tax when it is true.
        /// </summary>
        private void UpdateSellSummary()
        {
            int count = 0;
            uint total = 0;

            for (int i = 0; i < SellSlots.Length; i++)
            {
                if (SellSlots[i] == null) continue;
                count++;
                total += SellSlots[i].Price();
            }

            uint taxDiv = (uint)(IsSellAll ? 4 : 2);
            uint receive = total / taxDiv;
            // Guard against underflow. When the total is 0, both receive and tax stay 0.
            uint tax = total > receive ? total - receive : 0;

            SellItemCountLabel.Text = count.ToString();
            SellTotalLabel.Text = total.ToString("N0");
            SellTaxLabel.Text = tax.ToString("N0");
            SellReceiveLabel.Text = receive.ToString("N0");

            if (SellPageLabel != null)
                SellPageLabel.Text = "1 / 1";
        }

        /// <summary>
        /// Collects every staged item first and sends nothing when the grid is empty. Slots are not
        /// cleared here; each one is unstaged by OnSellItemResult when the sale succeeds.
        /// </summary>
        private void ConfirmSellAll()
        {
            var stagedItems = new List<(ulong uniqueId, uint count)>();
            for (int i = 0; i < SellSlots.Length; i++)
            {
                if (SellSlots[i] != null)
                    stagedItems.Add((SellSlots[i].UniqueID, SellSlots[i].Count));
            }

            if (stagedItems.Count == 0) return;

            // One SellItem per staged item, each with its full count.
            foreach (var (uniqueId, count) in stagedItems)
            {
                Network.Enqueue(new SellItem
                {
                    UniqueID = uniqueId,
                    Count = count,
                });
            }
        }

        /// <summary>
        /// Failed sales leave the item staged. A success clears the first slot holding that
        /// UniqueID and rebuilds the mirror, so the sold item disappears from it.
        /// </summary>
        public void OnSellItemResult(ulong uniqueId, bool success)
        {
            if (!success) return;

            for (int i = 0; i < SellSlots.Length; i++)
            {
                if (SellSlots[i]?.UniqueID == uniqueId)
                {
                    RemoveSellSlot(i);
                    break;
                }
            }

            RefreshInventoryMirror();
        }

        /// <summary>
        /// Matches by reference to the shared static array that every sell cell is bound to.
        /// </summary>
        public static bool IsShopSellCell(MirItemCell cell)
        {
            return cell?.Items == SellSlots;
        }

        /// <summary>
        /// Looks the dialog up through GameScene, so it works from static code and returns false
        /// when there is no dialog.
        /// </summary>
        public static bool IsShopMirrorCell(MirItemCell cell)
        {
            var npc = GameScene.Scene?.NPCShopDialog;
            if (npc == null || cell == null || npc.InvMirrorCells == null) return false;
            return npc.InvMirrorCells.Contains(cell);
        }

        /// <summary>
        /// Closes the quantity box, releases the selection and unstages everything, which unlocks
        /// the source cells, before clearing the mode flags. A new NewGoods or OnSellOpened call is
        /// needed to open a view again.
        /// </summary>
        public override void Hide()
        {
            HideBuyQuantityInput();
            ClearShopSelection();
            ClearSellStaging();
            Visible = false;
            HasBuyMode = false;
            HasSellMode = false;
            ShowingBuyBack = false;
            _showAllGoodsInstances = false;
            _suppressNextNpcResponseHide = false;
            _sellAcceptedTypes.Clear();
        }

        /// <summary>
        /// Starts on the first mirror page and, when only one mode is open, switches to it. With
        /// both open, the current view is kept.
        /// </summary>
        public override void Show()
        {
            GameScene.Scene.NPCSubGoodsDialog.Hide();
            Visible = true;

            InvPageIndex = 0;

            RefreshInventoryMirror();

            if (HasBuyMode && !HasSellMode)
                SetSellMode(false);
            else if (HasSellMode && !HasBuyMode)
                SetSellMode(true);

            UpdateModePanels();

            if (HasBuyMode)
                UpdateBuyList();

            if (InvSortDropDown != null && InvSortDropDown.SelectedIndex < 0)
                InvSortDropDown.SelectedIndex = 0;
        }
    }
}
