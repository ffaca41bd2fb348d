/*
 * Runs the crafting window: a category list on the left, a scrollable six-by-seven grid of recipe
 * outputs, an output preview, and an eight-slot ring that takes tools first and then ingredients
 * from inventory or bag cells. Goods arrive through NewGoods. RefreshCategories and
 * UpdateCategories build the category labels, and UpdateProductGrid copies the visible window of
 * the selected category into ProductDisplayItems. Clicking a grid cell runs SelectRecipe, which
 * fills the cost labels and calls RefreshRingCells to lay out shadow items and decide whether
 * Craft is enabled. RingGrid_Click and AutoFill lock each source cell and record it in _selected,
 * which CraftItem turns into a CraftItem packet; ResetCells must run to unlock those sources
 * again. The Slots, ShadowItems, ProductDisplayItems and OutputDisplayItems arrays are static, so
 * every instance shares them.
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
using Client.MirScenes.Dialogs.MainDialog;
using Client.MirSounds;
using ClientPackets;

namespace Client.MirScenes.Dialogs
{
    public sealed class NewCraftDialog : MirImageControl
    {
        private const int ToolCount = 3;
        /// <summary>
        /// Upper bound for every ring loop and the length of the static Slots and ShadowItems
        /// arrays; with the recipe layout of tools then ingredients, anything past eight required
        /// entries gets no slot.
        /// </summary>
        private const int RingSlotCount = 8;
        /// <summary>
        /// Catalogue item chosen in the grid; SelectRecipe and ResetCells set it together with
        /// Recipe, and CraftItem sends its ItemIndex.
        /// </summary>
        public UserItem RecipeItem;
        /// <summary>
        /// Recipe info for RecipeItem, found through FindRecipeInfo; it is null when nothing is
        /// selected, and most ring and label methods return early in that case.
        /// </summary>
        public ClientRecipeInfo Recipe;

        // Ring slots: tools first, then ingredients
        public static UserItem[] Slots = new UserItem[RingSlotCount];
        /// <summary>
        /// Rebuilt by RefreshRingCells in ring order, with tool entries first and then ingredient
        /// display shadows; ResetCells clears it.
        /// </summary>
        public static UserItem[] ShadowItems = new UserItem[RingSlotCount];

        private const int GridColumns = 6;
        private const int GridRows = 7;
        private const int GridCellSize = 42;
        private const int GridHGap = 5;
        private const int GridVGap = 5;
        /// <summary>
        /// Top-left corner of the output preview cell, in dialog coordinates.
        /// </summary>
        private static readonly Point OutputSlotPos = new Point(543, 176);
        /// <summary>
        /// Index i gives the top-left of ring slot i; entries 0–3 have the larger Y values and sit
        /// below entries 4–7.
        /// </summary>
        private static readonly Point[] CraftRingSlotPositions =
        {
            // Four columns × two rows
            new Point(463, 234), new Point(514, 253), new Point(569, 253), new Point(621, 234),
            new Point(463, 120), new Point(514, 100), new Point(569, 100), new Point(621, 120),
        };
        /// <summary>
        /// One entry per visible grid cell (42), holding display copies of only the rows currently
        /// scrolled into view, not the whole filtered list.
        /// </summary>
        public static UserItem[] ProductDisplayItems = new UserItem[GridColumns * GridRows];
        /// <summary>
        /// Single-entry backing array for OutputCell; slot 0 holds the graded preview of the
        /// selected recipe or null.
        /// </summary>
        public static UserItem[] OutputDisplayItems = new UserItem[1];

        public MirButton CloseButton;
        public MirButton CraftButton;
        public MirButton AutoFillButton;
        private MirLabel _craftProgressButton;
        public MirButton CategoryUpButton, CategoryDownButton, CategoryPositionBar;
        public MirItemCell OutputCell;
        public MirLabel GoldLabel, TimeLabel, ChanceLabel, WoodLabel, MineralsLabel, HerbsLabel, MeatLabel, TimerLabel;

        public MirItemCell[] RingGrid = new MirItemCell[RingSlotCount];
        public MirItemCell[] ProductGrid = new MirItemCell[GridColumns * GridRows];
        private readonly List<MirLabel> _categoryButtons = new List<MirLabel>();
        private string _selectedCategory;
        /// <summary>
        /// Maps each inventory or bag cell placed in the ring to its item's UniqueID; the keys are
        /// what ResetCells and RemoveRingSlot unlock, and their ItemSlot values become the packet's
        /// slot lists.
        /// </summary>
        private readonly Dictionary<MirItemCell, ulong> _selected = new Dictionary<MirItemCell, ulong>();
        /// <summary>
        /// Full list of craftable goods from NewGoods, never null after NewGoods runs.
        /// </summary>
        public List<UserItem> CraftGoods = new List<UserItem>();
        private List<string> _categories = new List<string>();
        /// <summary>
        /// Goods of the selected category; grid cell k shows _filteredGoods[_gridRowStartIndex * 6
        /// + k].
        /// </summary>
        private List<UserItem> _filteredGoods = new List<UserItem>();
        /// <summary>
        /// Duration text of the selected recipe, put back on TimeLabel whenever no countdown is
        /// shown.
        /// </summary>
        private string _recipeTimeText = "Instant";
        /// <summary>
        /// First filtered row shown in the grid; UpdateProductGrid and UpdateGridScrollBar keep it
        /// within 0..GetMaxGridRowStart().
        /// </summary>
        private int _gridRowStartIndex;

        // Category list on the left
        private const int CatX = 22;
        private const int CatListTop = 58;
        /// <summary>
        /// Rows are placed every 15px and a row is dropped once its bottom passes 370, so at most
        /// 20 categories show: row 19 ends at 58 + 285 + 14 = 357, row 20 would end at 372.
        /// </summary>
        private const int CatListBottom = 370;
        private const int CategoryRowHeight = 14;
        private const int CategoryRowStep = 15;
        private const int CategoryLineWidth = 99;
        private const int CategoryTextPadX = 2;
        private const float CategoryFontSize = 8f;

        // Recipe grid: 6 cols × 7 rows of 42px cells with hGap/vGap.
        private const int GridOriginX = 155;
        /// <summary>
        /// Cells repeat every 47px (42 + 5 gap), so the seventh row starts at 61 + 6 × 47 = 343.
        /// </summary>
        private const int GridOriginY = 61;

        // Bottom numeric labels
        private const int GoldLabelX = 475, GoldLabelY = 304;
        private const int TimeLabelX = 556, TimeLabelY = 305;
        private const int ChanceLabelX = 624, ChanceLabelY = 305;
        private const int WoodLabelX = 476, WoodLabelY = 328;
        private const int MineralsLabelX = 532, MineralsLabelY = 328;
        private const int HerbsLabelX = 589, HerbsLabelY = 328;
        private const int MeatLabelX = 639, MeatLabelY = 328;

        // Grid scroll bar
        private const int GridScrollX = 129;
        private const int GridScrollUpY = 57;
        private const int GridScrollTrackTop = 72;
        /// <summary>
        /// The thumb moves between 72 and this value minus its own height.
        /// </summary>
        private const int GridScrollTrackBottom = 371;
        private const int GridScrollDownY = 375;

        /// <summary>
        /// Looked up from the scene on each access and may be null, so every property below checks
        /// it before use.
        /// </summary>
        private CraftProgressDialog CraftProgress => GameScene.Scene?.CraftProgressDialog;
        private bool IsCraftInProgress => CraftProgress != null && CraftProgress.IsInProgress;
        private bool IsViewingActiveCraft => RecipeItem != null && CraftProgress != null && CraftProgress.HasActiveCraftForItem(RecipeItem.ItemIndex);
        /// <summary>
        /// True once eight crafts are active; both CraftItem and UpdateCraftButtonState refuse to
        /// craft at that point.
        /// </summary>
        private bool AtCraftLimit => CraftProgress != null && CraftProgress.ActiveCount >= 8;

        /// <summary>
        /// Sizes the dialog from its background image, hooks the per-frame BeforeDraw check, then
        /// builds all child controls.
        /// </summary>
        public NewCraftDialog()
        {
            Index = 923;
            Library = MirGraphics.Libraries.Title;
            Movable = true;
            Sort = true;
            Location = new Point(80, 60);
            Size = Library.GetTrueSize(Index);
            BeforeDraw += NewCraftDialog_BeforeDraw;

            BuildLayout();
        }

        /// <summary>
        /// Puts every child control at its fixed position; the null checks cover controls that were
        /// never created. It also rebuilds the category labels and the scroll bar state, which is
        /// why Show calls it each time the dialog opens.
        /// </summary>
        private void ApplyLayoutPositions()
        {
            if (CategoryUpButton != null) CategoryUpButton.Location = new Point(GridScrollX, GridScrollUpY);
            if (CategoryDownButton != null) CategoryDownButton.Location = new Point(GridScrollX, GridScrollDownY);
            if (CategoryPositionBar != null) CategoryPositionBar.Location = new Point(GridScrollX, GridScrollTrackTop);

            if (ProductGrid != null)
            {
                for (int i = 0; i < ProductGrid.Length; i++)
                {
                    if (ProductGrid[i] == null) continue;
                    // For i = 13 this gives column 1, row 2, so the cell lands at (155 + 47, 61 +
                    // 94) = (202, 155).
                    int col = i % GridColumns;
                    int row = i / GridColumns;
                    ProductGrid[i].Size = new Size(GridCellSize, GridCellSize);
                    ProductGrid[i].Location = new Point(GridOriginX + col * (GridCellSize + GridHGap), GridOriginY + row * (GridCellSize + GridVGap));
                }
            }

            if (OutputCell != null)
            {
                OutputCell.Size = new Size(GridCellSize, GridCellSize);
                OutputCell.Location = OutputSlotPos;
            }

            if (RingGrid != null)
            {
                for (int i = 0; i < RingGrid.Length; i++)
                {
                    if (RingGrid[i] == null) continue;
                    RingGrid[i].Size = new Size(GridCellSize, GridCellSize);
                    // Math.Min keeps the index inside the position table; with eight slots and
                    // eight points each slot gets its own point.
                    RingGrid[i].Location = CraftRingSlotPositions[System.Math.Min(i, CraftRingSlotPositions.Length - 1)];
                }
            }

            if (GoldLabel != null) GoldLabel.Location = new Point(GoldLabelX, GoldLabelY);
            if (TimeLabel != null) TimeLabel.Location = new Point(TimeLabelX, TimeLabelY);
            if (ChanceLabel != null) ChanceLabel.Location = new Point(ChanceLabelX, ChanceLabelY);
            if (WoodLabel != null) WoodLabel.Location = new Point(WoodLabelX, WoodLabelY);
            if (MineralsLabel != null) MineralsLabel.Location = new Point(MineralsLabelX, MineralsLabelY);
            if (HerbsLabel != null) HerbsLabel.Location = new Point(HerbsLabelX, HerbsLabelY);
            if (MeatLabel != null) MeatLabel.Location = new Point(MeatLabelX, MeatLabelY);
            // TimerLabel stays hidden and parked on the TimeLabel spot, because BeforeDraw writes
            // the countdown into TimeLabel.
            if (TimerLabel != null)
            {
                // Timer display merged into TimeLabel.
                TimerLabel.Visible = false;
                TimerLabel.Location = new Point(TimeLabelX, TimeLabelY);
            }

            if (AutoFillButton != null) AutoFillButton.Location = new Point(470, 360);
            if (CraftButton != null) CraftButton.Location = new Point(580, 360);
            if (_craftProgressButton != null) _craftProgressButton.Location = new Point(580, 389);
            // Keeps the close button 28px from the right edge of the background image.
            if (CloseButton != null) CloseButton.Location = new Point(Size.Width - 28, 8);

            UpdateCategories();
            UpdateGridScrollBar();
        }

        /// <summary>
        /// Ceiling division gives the number of filled rows, and the last seven rows can be at most
        /// the window. For example, 50 goods make 9 rows and a maximum start of 2; 30 goods make 5
        /// rows and a start of 0.
        /// </summary>
        private int GetMaxGridRowStart()
        {
            int totalRows = (_filteredGoods.Count + GridColumns - 1) / GridColumns;
            return System.Math.Max(0, totalRows - GridRows);
        }

        private void BuildLayout()
        {
            // Width of the background image, used to place the close button from the right edge.
            int width = Size.Width;

            // Grid scroll up/down/thumb
            CategoryUpButton = new MirButton
            {
                Index = 197, HoverIndex = 198, PressedIndex = 199,
                Library = MirGraphics.Libraries.Prguse2, Parent = this,
                Location = new Point(GridScrollX, GridScrollUpY),
                Sound = SoundList.ButtonA,
            };
            // Scrolls up one row, stopping at row 0.
            CategoryUpButton.Click += (o, e) => { if (_gridRowStartIndex > 0) { _gridRowStartIndex--; UpdateProductGrid(); } };
            CategoryDownButton = new MirButton
            {
                Index = 207, HoverIndex = 208, PressedIndex = 209,
                Library = MirGraphics.Libraries.Prguse2, Parent = this,
                Location = new Point(GridScrollX, GridScrollDownY),
                Sound = SoundList.ButtonA,
            };
            // Scrolls down one row, stopping once the last filled row is inside the seven-row
            // window.
            CategoryDownButton.Click += (o, e) =>
            {
                int maxStart = GetMaxGridRowStart();
                if (_gridRowStartIndex >= maxStart) return;
                _gridRowStartIndex++;
                UpdateProductGrid();
            };
            // Draggable thumb: moving it raises OnMoving, which maps its Y to a row, and releasing
            // it redraws the grid at the final row.
            CategoryPositionBar = new MirButton
            {
                Index = 205, HoverIndex = 206, Library = MirGraphics.Libraries.Prguse2,
                Location = new Point(GridScrollX, GridScrollTrackTop), Parent = this,
                PressedIndex = 206, Movable = true, Sound = SoundList.None,
            };
            CategoryPositionBar.OnMoving += GridPositionBar_OnMoving;
            CategoryPositionBar.MouseUp += (o, e) => UpdateProductGrid();

            // Recipes grid with item cells (42x42 each)
            for (int i = 0; i < GridColumns * GridRows; i++)
            {
                int col = i % GridColumns;
                int row = i / GridColumns;
                // DisablePickup keeps recipe entries from being picked up; cell i reads slot i of
                // ProductDisplayItems, so its contents depend on the current scroll row.
                ProductGrid[i] = new MirItemCell
                {
                    ItemSlot = i,
                    Items = ProductDisplayItems,
                    DisablePickup = true,
                    Library = MirGraphics.Libraries.Items,
                    Parent = this,
                    Size = new Size(GridCellSize, GridCellSize),
                    Location = new Point(GridOriginX + col * (GridCellSize + GridHGap), GridOriginY + row * (GridCellSize + GridVGap)),
                };
                ProductGrid[i].Click += ProductCell_Click;
            }

            // Output preview
            OutputCell = new MirItemCell
            {
                ItemSlot = 0,
                Items = OutputDisplayItems,
                DisablePickup = true,
                Library = MirGraphics.Libraries.Items,
                Parent = this,
                Size = new Size(GridCellSize, GridCellSize),
                Location = OutputSlotPos,
                Visible = true,
            };

            // Ring slots (42x42 each)
            for (int i = 0; i < RingSlotCount; i++)
            {
                // Ring cells get the CraftingGrid grid type and no Items array; RingGrid_Click
                // decides what may be placed in them.
                RingGrid[i] = new MirItemCell
                {
                    ItemSlot = i,
                    GridType = MirGridType.CraftingGrid,
                    Library = MirGraphics.Libraries.Items,
                    Parent = this,
                    Size = new Size(GridCellSize, GridCellSize),
                    Location = CraftRingSlotPositions[System.Math.Min(i, CraftRingSlotPositions.Length - 1)],
                    SuppressCraftSlotFrame = true,
                };
                RingGrid[i].Click += RingGrid_Click;
            }

            // Bottom labels (right side)
            GoldLabel = MakeLabel(GoldLabelX, GoldLabelY);
            TimeLabel = MakeLabel(TimeLabelX, TimeLabelY);
            ChanceLabel = MakeLabel(ChanceLabelX, ChanceLabelY);
            WoodLabel = MakeLabel(WoodLabelX, WoodLabelY);
            MineralsLabel = MakeLabel(MineralsLabelX, MineralsLabelY);
            HerbsLabel = MakeLabel(HerbsLabelX, HerbsLabelY);
            MeatLabel = MakeLabel(MeatLabelX, MeatLabelY);
            // Created at the TimeLabel position and hidden right away, since the countdown is
            // shown in TimeLabel.
            TimerLabel = MakeLabel(TimeLabelX, TimeLabelY);
            TimerLabel.Visible = false;

            AutoFillButton = new MirButton
            {
                HoverIndex = 181, Index = 180, PressedIndex = 182,
                Library = MirGraphics.Libraries.Title, Parent = this,
                Location = new Point(470, 360), Sound = SoundList.ButtonA,
                Hint = "Auto-fill ingredients",
            };
            AutoFillButton.Click += (o, e) => AutoFill();

            // Text link that opens the progress window; BeforeDraw shows it only while a craft is
            // in progress.
            _craftProgressButton = new MirLabel
            {
                Parent = this, Location = new Point(580, 389), Size = new Size(68, 16),
                Text = "Progress", Font = new Font(Settings.FontName, 8F, FontStyle.Underline),
                ForeColour = Color.Gold,
                DrawFormat = TextFormatFlags.HorizontalCenter | TextFormatFlags.VerticalCenter,
                Visible = false, Hint = "Show craft progress window", Sound = SoundList.ButtonA,
            };
            _craftProgressButton.Click += (o, e) => CraftProgress?.ShowIfInProgress();
            // Starts disabled and greyed; UpdateCraftButtonState enables it only when a recipe is
            // selected, unlocked and fully placed.
            CraftButton = new MirButton
            {
                HoverIndex = 337, Index = 336, PressedIndex = 338,
                Library = MirGraphics.Libraries.Title, Parent = this,
                Location = new Point(580, 360), Sound = SoundList.ButtonA,
                GrayScale = true, Enabled = false, Hint = "Craft",
            };
            CraftButton.Click += (o, e) => CraftItem();

            CloseButton = new MirButton
            {
                HoverIndex = 361, Index = 360, PressedIndex = 362,
                Library = MirGraphics.Libraries.Prguse2, Parent = this,
                Location = new Point(width - 28, 8), Sound = SoundList.ButtonA,
            };
            // Hide also runs ResetCells, so closing unlocks every inventory cell placed in the
            // ring.
            CloseButton.Click += (o, e) => Hide();

            // Runs after every control exists; this pass also builds the category labels and sets
            // scroll bar visibility.
            ApplyLayoutPositions();
        }

        /// <summary>
        /// Creates a white 8pt auto-sized label for cost and chance values, marked NotControl,
        /// unlike the clickable category labels.
        /// </summary>
        private MirLabel MakeLabel(int x, int y)
        {
            return new MirLabel
            {
                AutoSize = true, Parent = this, Location = new Point(x, y),
                Font = new Font(Settings.FontName, 8F),
                ForeColour = Color.White, NotControl = true,
            };
        }

        private void GridPositionBar_OnMoving(object sender, MouseEventArgs e)
        {
            // With seven rows or fewer there is nothing to scroll, so the thumb position is
            // ignored.
            int maxRowStart = GetMaxGridRowStart();
            if (maxRowStart <= 0) return;

            int currentY = CategoryPositionBar.Location.Y;
            int trackTop = GridScrollTrackTop;
            // Subtracting the thumb height keeps the whole thumb inside the track.
            int trackBottom = GridScrollTrackBottom - CategoryPositionBar.Size.Height;

            if (currentY < trackTop) currentY = trackTop;
            if (currentY > trackBottom) currentY = trackBottom;

            int trackRange = trackBottom - trackTop;
            // Each row of scroll corresponds to trackRange / maxRowStart pixels, so the offset is
            // converted back to a row. With a 270px range and 3 extra rows, y = trackTop + 135
            // gives round(135 / 90) = row 2 of 0..3.
            _gridRowStartIndex = trackRange <= 0
                ? 0
                : (int)System.Math.Round((currentY - trackTop) / ((float)trackRange / maxRowStart));

            // Resets X to the track column and Y to the clamped value, so a diagonal drag cannot
            // move the thumb off the track.
            CategoryPositionBar.Location = new Point(GridScrollX, currentY);
            UpdateProductGrid();
        }

        /// <summary>
        /// Maps the current row back to a thumb position, the reverse of GridPositionBar_OnMoving.
        /// With a 270px range and a maximum start of 3, row 2 puts the thumb at 72 + 270 × 2/3 =
        /// 252.
        /// </summary>
        private void UpdateGridScrollBar()
        {
            if (CategoryPositionBar == null) return;

            int maxRowStart = GetMaxGridRowStart();
            bool canScroll = maxRowStart > 0;

            // The arrows and thumb are shown only when there are more than seven filled rows.
            CategoryPositionBar.Visible = canScroll;
            CategoryUpButton.Visible = canScroll;
            CategoryDownButton.Visible = canScroll;

            if (!canScroll)
            {
                // Parks the thumb at the top of the track so it starts there when scrolling
                // becomes possible again.
                CategoryPositionBar.Location = new Point(GridScrollX, GridScrollTrackTop);
                return;
            }

            // Clamps a stale row index, for example after switching to a smaller category.
            if (_gridRowStartIndex > maxRowStart) _gridRowStartIndex = maxRowStart;
            if (_gridRowStartIndex < 0) _gridRowStartIndex = 0;

            int trackTop = GridScrollTrackTop;
            int trackRange = GridScrollTrackBottom - CategoryPositionBar.Size.Height - trackTop;
            int currentY = trackTop + (maxRowStart == 0
                ? 0
                : (int)(trackRange * ((float)_gridRowStartIndex / maxRowStart)));
            CategoryPositionBar.Location = new Point(GridScrollX, currentY);
        }
        /// <summary>
        /// Runs before every frame. The dialog closes as soon as the inventory is hidden, because
        /// ring items come from inventory and bag cells. While a craft is in progress, it shows the
        /// remaining time of the viewed recipe and re-checks the Craft button.
        /// </summary>
        private void NewCraftDialog_BeforeDraw(object sender, EventArgs e)
        {
            if (!GameScene.Scene.InventoryDialog.Visible)
            {
                Hide();
                return;
            }
            if (_craftProgressButton != null)
                _craftProgressButton.Visible = IsCraftInProgress;
            if (IsCraftInProgress)
            {
                if (TimeLabel != null)
                {
                    if (IsViewingActiveCraft && CraftProgress != null && RecipeItem != null)
                    {
                        // Remaining time of the active craft for the shown recipe; at zero or
                        // below the label keeps its last text.
                        long ms = CraftProgress.RemainingMillisecondsForItem(RecipeItem.ItemIndex);
                        if (ms > 0)
                        {
                            double seconds = ms / 1000.0;
                            // Whole seconds from ten seconds up and one decimal below that: 12500
                            // ms shows "12s" and 4300 ms shows "4.3s".
                            TimeLabel.Text = seconds >= 10
                                ? $"{(int)seconds}s"
                                : $"{seconds:F1}s";
                            TimeLabel.ForeColour = Color.Gold;
                        }
                    }
                    else
                    {
                        TimeLabel.Text = _recipeTimeText;
                        TimeLabel.ForeColour = Color.White;
                    }
                }
                // Checked every frame so Craft becomes available again as soon as fewer than eight
                // crafts are active.
                UpdateCraftButtonState();
            }
            else if (TimeLabel != null)
            {
                TimeLabel.Text = _recipeTimeText;
                TimeLabel.ForeColour = Color.White;
            }
        }

        /// <summary>
        /// A null list is stored as empty; the scroll position resets before categories and grid
        /// are rebuilt.
        /// </summary>
        public void NewGoods(List<UserItem> list)
        {
            CraftGoods = list ?? new List<UserItem>();
            _gridRowStartIndex = 0;
            RefreshCategories();
            UpdateProductGrid();
        }

        /// <summary>
        /// Orders categories with the scene's display list first, limited to categories that have
        /// goods, then any remaining goods categories alphabetically, comparing case-insensitively.
        /// For example, a display list of Weapons, Armour and goods categories armour, Potion give
        /// Armour, Potion: Weapons has no goods, and armour is already listed.
        /// </summary>
        public void RefreshCategories()
        {
            var fromGoods = CraftGoods
                .Select(g => GetRecipeCategory(FindRecipeInfo(g), g))
                .Distinct(System.StringComparer.OrdinalIgnoreCase).ToList();

            _categories = new List<string>();

            if (GameScene.CraftDisplayCategories != null && GameScene.CraftDisplayCategories.Count > 0)
            {
                // Categories with no visible recipes are hidden from the list.
                foreach (var c in GameScene.CraftDisplayCategories)
                {
                    if (fromGoods.Any(cat => string.Equals(cat, c, System.StringComparison.OrdinalIgnoreCase)))
                        _categories.Add(c);
                }
            }

            foreach (var cat in fromGoods.OrderBy(c => c))
            {
                if (!_categories.Any(c => string.Equals(c, cat, System.StringComparison.OrdinalIgnoreCase)))
                    _categories.Add(cat);
            }

            // "Other" is added when there are no goods, so _categories[0] always exists for the
            // selection below.
            if (_categories.Count == 0) _categories.Add("Other");

            // The previous selection is kept if it still exists; otherwise the first category is
            // chosen.
            if (string.IsNullOrEmpty(_selectedCategory) || !_categories.Any(c => string.Equals(c, _selectedCategory, System.StringComparison.OrdinalIgnoreCase)))
                _selectedCategory = _categories[0];

            _gridRowStartIndex = 0;
            UpdateCategories();
            UpdateProductGrid();
        }

        /// <summary>
        /// Throws away and rebuilds all category labels, with the selected one in gold; the loop
        /// stops at the first row that would pass the list bottom.
        /// </summary>
        private void UpdateCategories()
        {
            foreach (var b in _categoryButtons) b.Dispose();
            _categoryButtons.Clear();

            for (int i = 0; i < _categories.Count; i++)
            {
                int rowY = CatListTop + i * CategoryRowStep;
                int rowBottom = rowY + CategoryRowHeight;
                if (rowBottom > CatListBottom) break;
                string cat = _categories[i];
                bool selected = string.Equals(cat, _selectedCategory, System.StringComparison.OrdinalIgnoreCase);
                MirLabel lbl = new MirLabel
                {
                    Parent = this,
                    Location = new Point(CatX + CategoryTextPadX, rowY),
                    Size = new Size(CategoryLineWidth - CategoryTextPadX, CategoryRowHeight),
                    Text = cat,
                    Font = new Font(Settings.FontName, CategoryFontSize),
                    ForeColour = selected ? Color.Gold : Color.Gainsboro,
                    DrawFormat = TextFormatFlags.VerticalCenter | TextFormatFlags.EndEllipsis,
                    NotControl = false,
                    Sound = SoundList.ButtonA,
                };
                // Each handler captures its own cat, so a click selects that row, returns to the
                // top of the grid and rebuilds the labels to move the gold highlight.
                lbl.Click += (o, e) =>
                {
                    _selectedCategory = cat;
                    _gridRowStartIndex = 0;
                    UpdateCategories();
                    UpdateProductGrid();
                };
                _categoryButtons.Add(lbl);
            }
        }

        /// <summary>
        /// Filters CraftGoods by the selected category, clamps the scroll row, then copies only the
        /// visible 42-item window into ProductDisplayItems, greying cells whose recipe is still
        /// locked.
        /// </summary>
        private void UpdateProductGrid()
        {
            _filteredGoods = CraftGoods
                .Where(g => string.Equals(GetRecipeCategory(FindRecipeInfo(g), g), _selectedCategory, System.StringComparison.OrdinalIgnoreCase))
                .ToList();

            // Clamp scroll offset based on filtered goods count
            int maxRowStart = GetMaxGridRowStart();
            if (_gridRowStartIndex > maxRowStart) _gridRowStartIndex = maxRowStart;
            if (_gridRowStartIndex < 0) _gridRowStartIndex = 0;

            // Clear all visible display slots first
            for (int i = 0; i < ProductDisplayItems.Length; i++)
                ProductDisplayItems[i] = null;

            // Fill display array with only the items in the current visible window
            int startSlot = _gridRowStartIndex * GridColumns;
            for (int i = 0; i < ProductDisplayItems.Length; i++)
            {
                int dataIndex = startSlot + i;
                if (dataIndex < _filteredGoods.Count)
                {
                    UserItem item = _filteredGoods[dataIndex];
                    ClientRecipeInfo rec = FindRecipeInfo(item);
                    // The grid shows the Clone result with the recipe's output grade applied, not
                    // the CraftGoods entry itself.
                    UserItem display = item.Clone();
                    if (rec != null)
                        RecipeIngredientHelper.ApplyDisplayGrade(display, rec.OutputGrade);
                    ProductDisplayItems[i] = display;
                    ProductGrid[i].GrayScale = !IsRecipeUnlocked(rec);
                }
            }

            for (int i = 0; i < ProductGrid.Length; i++)
            {
                // Empty cells clear GrayScale so a locked recipe that was shown there before does
                // not leave a grey cell behind.
                if (ProductDisplayItems[i] == null) ProductGrid[i].GrayScale = false;
                ProductGrid[i].Redraw();
            }

            UpdateGridScrollBar();
        }

        /// <summary>
        /// Returns the first recipe whose item has the same ItemIndex or the same Info.Index as the
        /// given item; null for a null item or when nothing matches.
        /// </summary>
        private static ClientRecipeInfo FindRecipeInfo(UserItem item)
        {
            if (item == null) return null;
            return GameScene.RecipeInfoList.FirstOrDefault(r =>
                r.Item != null &&
                (r.Item.ItemIndex == item.ItemIndex ||
                 (r.Item.Info != null && item.Info != null && r.Item.Info.Index == item.Info.Index)));
        }

        /// <summary>
        /// Goods with no recipe info count as unlocked, as do recipes that need no unlock.
        /// </summary>
        private static bool IsRecipeUnlocked(ClientRecipeInfo recipe)
        {
            return recipe == null || !recipe.RequiresUnlock || recipe.IsUnlocked;
        }

        /// <summary>
        /// Uses the trimmed recipe category, then the item type name, then "Other", so every good
        /// lands in some category.
        /// </summary>
        private static string GetRecipeCategory(ClientRecipeInfo recipe, UserItem item)
        {
            if (recipe != null && !string.IsNullOrWhiteSpace(recipe.Category))
                return recipe.Category.Trim();

            if (item?.Info != null)
                return item.Info.Type.ToString();

            return "Other";
        }

        /// <summary>
        /// ItemSlot is the visible position, so the scroll offset is added. With the scroll row at
        /// 1, slot 4 maps to _filteredGoods[10].
        /// </summary>
        private void ProductCell_Click(object sender, EventArgs e)
        {
            MirItemCell cell = (MirItemCell)sender;
            if (cell == null) return;

            int absoluteIndex = (_gridRowStartIndex * GridColumns) + cell.ItemSlot;
            if (absoluteIndex < 0 || absoluteIndex >= _filteredGoods.Count) return;

            UserItem item = _filteredGoods[absoluteIndex];
            if (!IsRecipeUnlocked(FindRecipeInfo(item)))
            {
                GameScene.Scene.ChatDialog.ReceiveChat("You have not unlocked this recipe yet.", ChatType.System);
                return;
            }

            SelectRecipe(item);
        }

        /// <summary>
        /// Clears the old recipe and placements unless keepCraftProgress is set, then shows the
        /// output preview, costs, time and chance, and lays out the ring. A locked recipe clears
        /// the selection and the preview instead.
        /// </summary>
        public void SelectRecipe(UserItem item, bool keepCraftProgress = false)
        {
            if (!keepCraftProgress)
                ResetCells(clearRecipe: true);
            RecipeItem = item;
            Recipe = FindRecipeInfo(item);
            if (Recipe == null) return;

            if (!IsRecipeUnlocked(Recipe))
            {
                RecipeItem = null;
                Recipe = null;
                OutputDisplayItems[0] = null;
                OutputCell.Redraw();
                return;
            }

            UserItem output = item?.Clone();
            if (output != null)
                RecipeIngredientHelper.ApplyDisplayGrade(output, Recipe.OutputGrade);
            OutputDisplayItems[0] = output;
            OutputCell.Redraw();

            // "###,###,##0" groups thousands and always prints at least one digit: 1234567 becomes
            // "1,234,567" and 0 becomes "0".
            GoldLabel.Text = Recipe.Gold.ToString("###,###,##0");
            _recipeTimeText = Recipe.DurationSeconds > 0L
                ? $"{Recipe.DurationSeconds}s"
                : "Instant";
            TimeLabel.Text = _recipeTimeText;
            TimeLabel.ForeColour = Color.White;
            UpdateChanceLabel();
            WoodLabel.Text = Recipe.Wood.ToString("###,###,##0");
            MineralsLabel.Text = Recipe.Minerals.ToString("###,###,##0");
            HerbsLabel.Text = Recipe.Herbs.ToString("###,###,##0");
            MeatLabel.Text = Recipe.Meat.ToString("###,###,##0");

            RefreshRingCells();
        }

        /// <summary>
        /// Number of ring slots the recipe fills, tools plus ingredients; for example, 2 tools and
        /// 3 ingredients make 5 and leave slots 5–7 spare.
        /// </summary>
        private int GetRequiredRingSlots()
        {
            return Recipe != null ? Recipe.Tools.Count + Recipe.Ingredients.Count : 0;
        }

        // True while a required ring slot is empty or its item falls short, by the rules RefreshRingCells uses.
        private bool IsRingIncomplete()
        {
            // Stops at the ring size even when the recipe lists more than eight entries.
            for (int i = 0; i < GetRequiredRingSlots() && i < RingSlotCount; i++)
                if (RingGrid[i].Item == null ||
                    (i < Recipe.Tools.Count ? RingGrid[i].Item.CurrentDura < 1000 : RingGrid[i].Item.Count < RingGrid[i].ShadowItem.Count))
                    return true;
            return false;
        }

        /// <summary>
        /// A slot past the required ones takes boosters only when the recipe allows boosting; with
        /// 5 required, slots 5, 6 and 7 qualify.
        /// </summary>
        private bool IsSpareBoostRingSlot(int slotIndex)
        {
            return Recipe != null && Recipe.AllowBoost && slotIndex >= GetRequiredRingSlots() && slotIndex < RingSlotCount;
        }

        /// <summary>
        /// Takes an item out of the ring. It finds the source cell holding the same item reference,
        /// unlocks it, drops it from _selected, empties the slot and re-checks the ring; empty
        /// slots and out-of-range indexes are ignored.
        /// </summary>
        public void RemoveRingSlot(int slotIndex)
        {
            if (slotIndex < 0 || slotIndex >= RingSlotCount)
                return;

            MirItemCell cell = RingGrid[slotIndex];
            if (cell?.Item == null)
                return;

            MirItemCell source = _selected.Keys.FirstOrDefault(c => c.Item == cell.Item);
            if (source != null)
            {
                source.Locked = false;
                _selected.Remove(source);
            }

            Slots[slotIndex] = null;
            cell.Item = null;
            RefreshRingCells();
        }

        /// <summary>
        /// Adds the chance bonus of each booster in the spare slots past the required ones, capped
        /// at 100; recipes without boosting always give 0.
        /// </summary>
        private int GetPlacedBoostBonus()
        {
            if (Recipe == null || !Recipe.AllowBoost)
                return 0;

            int bonus = 0;
            for (int slot = GetRequiredRingSlots(); slot < RingSlotCount; slot++)
            {
                UserItem item = RingGrid[slot]?.Item;
                if (item?.Info != null && CraftBoosterHelper.IsCraftBooster(item.Info))
                    bonus += CraftBoosterHelper.GetChanceBonus(item.Info);
            }

            return System.Math.Min(100, bonus);
        }

        /// <summary>
        /// The recipe chance plus the booster bonus, clamped to 0..100; a base of 70 with a bonus
        /// of 45 shows 100.
        /// </summary>
        private int GetDisplayCraftChance()
        {
            if (Recipe == null)
                return 0;

            int chance = Recipe.Chance + GetPlacedBoostBonus();
            return System.Math.Max(0, System.Math.Min(100, chance));
        }

        /// <summary>
        /// Shows the bonus only when one is placed, for example "85% (+15)".
        /// </summary>
        private void UpdateChanceLabel()
        {
            if (ChanceLabel == null || Recipe == null)
                return;

            int displayChance = GetDisplayCraftChance();
            int bonus = GetPlacedBoostBonus();
            ChanceLabel.Text = bonus > 0
                ? $"{displayChance}% (+{bonus})"
                : $"{displayChance}%";
        }

        /// <summary>
        /// With nothing held, clicking a filled slot removes its item. With an unlocked inventory
        /// or bag item held, an empty slot takes it only if it fits the slot's rule: a required
        /// slot needs a matching shadow, and a spare slot needs a booster.
        /// </summary>
        private void RingGrid_Click(object sender, EventArgs e)
        {
            MirItemCell cell = (MirItemCell)sender;
            if (cell == null || Recipe == null)
                return;

            // Put back an item placed in the craft ring.
            if (cell.Item != null && GameScene.SelectedCell == null)
            {
                RemoveRingSlot(cell.ItemSlot);
                return;
            }

            if (GameScene.SelectedCell == null ||
                (GameScene.SelectedCell.GridType != MirGridType.Inventory &&
                 GameScene.SelectedCell.GridType != MirGridType.Bag) ||
                GameScene.SelectedCell.Locked)
                return;

            // A filled slot ignores a held item; it has to be emptied first.
            if (cell.Item != null)
                return;

            bool spareBoostSlot = IsSpareBoostRingSlot(cell.ItemSlot);

            // A required slot needs the same Info and a grade that meets the shadow's. Tools also
            // need CurrentDura of at least 1000; ingredients need at least the shadow's count and,
            // when the shadow sets one, its durability.
            if (cell.ShadowItem != null)
            {
                if (GameScene.SelectedCell.Item.Info != cell.ShadowItem.Info)
                    return;
                if (!RecipeIngredientHelper.MeetsGradeRequirement(GameScene.SelectedCell.Item, cell.ShadowItem))
                    return;

                if (cell.ItemSlot < Recipe.Tools.Count)
                {
                    if (GameScene.SelectedCell.Item.CurrentDura < 1000)
                        return;
                }
                else
                {
                    if (GameScene.SelectedCell.Item.Count < cell.ShadowItem.Count)
                        return;
                    if (cell.ShadowItem.CurrentDura > 0 && GameScene.SelectedCell.Item.CurrentDura < cell.ShadowItem.CurrentDura)
                        return;
                }
            }
            else if (spareBoostSlot)
            {
                // A spare slot takes only a craft booster with at least one in the stack.
                if (!CraftBoosterHelper.IsCraftBooster(GameScene.SelectedCell.Item.Info))
                    return;
                if (GameScene.SelectedCell.Item.Count < 1)
                    return;
            }
            else
            {
                // Slots past the required ones take nothing when the recipe does not allow
                // boosting.
                return;
            }

            // The ring cell refers to the held item itself. The source cell is locked and recorded
            // so it cannot be used twice, and the selection is cleared so the item is no longer
            // held.
            cell.Item = GameScene.SelectedCell.Item;
            _selected.Add(GameScene.SelectedCell, GameScene.SelectedCell.Item.UniqueID);

            GameScene.SelectedCell.Locked = true;
            GameScene.SelectedCell = null;
            RefreshRingCells();
        }

        /// <summary>
        /// Rebuilds the shadow list from the recipe, then disables Craft as soon as one required
        /// slot is empty or short; otherwise UpdateCraftButtonState applies the other conditions.
        /// The chance label is refreshed on both paths so booster changes always show.
        /// </summary>
        public void RefreshRingCells()
        {
            if (Recipe == null)
                return;

            for (int i = 0; i < ShadowItems.Length; i++)
                ShadowItems[i] = null;

            int index = 0;
            // Tools are shown as given; ingredients go through the helper that makes their display
            // shadow.
            for (int i = 0; i < Recipe.Tools.Count && index < RingSlotCount; i++, index++)
                ShadowItems[index] = Recipe.Tools[i];

            for (int i = 0; i < Recipe.Ingredients.Count && index < RingSlotCount; i++, index++)
                ShadowItems[index] = RecipeIngredientHelper.CreateIngredientDisplayShadow(Recipe.Ingredients[i]);

            int requiredSlots = GetRequiredRingSlots();
            for (int i = 0; i < requiredSlots && i < RingSlotCount; i++)
            {
                if (RingGrid[i].Item == null ||
                    (i < Recipe.Tools.Count ? RingGrid[i].Item.CurrentDura < 1000 : RingGrid[i].Item.Count < RingGrid[i].ShadowItem.Count))
                {
                    CraftButton.Enabled = false;
                    CraftButton.GrayScale = true;
                    UpdateChanceLabel();
                    return;
                }
            }

            UpdateCraftButtonState();
            UpdateChanceLabel();
        }

        private void AutoFill()
        {
            // The current placements are cleared but the recipe is kept. Each tool and ingredient
            // with a ring slot then takes the first eligible unlocked inventory item, and
            // selectedIndexes stops one inventory slot from filling two ring slots.
            ResetCells(clearRecipe: false);
            if (Recipe == null)
                return;

            List<int> selectedIndexes = new List<int>();
            int index = 0;
            // Tools match by Info.Index and need CurrentDura of at least 1000. index moves on even
            // when no tool is found, so each recipe entry keeps its own ring slot.
            foreach (UserItem tool in Recipe.Tools.Take(RingSlotCount))
            {
                for (int i = 0; i < MapObject.User.Inventory.Length; i++)
                {
                    if (selectedIndexes.Contains(i)) continue;
                    var u = MapObject.User.Inventory[i];
                    if (u == null || tool.Info.Index != u.Info.Index || u.CurrentDura < 1000) continue;
                    var invCell = GameScene.Scene.GetInventoryItem(u.UniqueID);
                    if (invCell != null && !invCell.Locked)
                    {
                        _selected.Add(invCell, invCell.Item.UniqueID);
                        invCell.Locked = true;
                        RingGrid[index].Item = invCell.Item;
                        selectedIndexes.Add(i);
                        break;
                    }
                }
                index++;
            }
            // Take keeps ingredients within the slots left after the tools, matching the shadow
            // layout in RefreshRingCells.
            foreach (UserItem material in Recipe.Ingredients.Take(RingSlotCount - index))
            {
                bool found = false;
                for (int i = 0; i < MapObject.User.Inventory.Length; i++)
                {
                    if (selectedIndexes.Contains(i)) continue;
                    var u = MapObject.User.Inventory[i];
                    if (u == null || material.Info.Index != u.Info.Index || u.Count < material.Count
                        || !RecipeIngredientHelper.MeetsGradeRequirement(u, material))
                        continue;
                    if (material.CurrentDura > 0 && u.CurrentDura < material.CurrentDura) continue;
                    var invCell = GameScene.Scene.GetInventoryItem(u.UniqueID);
                    if (invCell != null && !invCell.Locked)
                    {
                        _selected.Add(invCell, invCell.Item.UniqueID);
                        invCell.Locked = true;
                        RingGrid[index].Item = invCell.Item;
                        selectedIndexes.Add(i);
                        found = true;
                        break;
                    }
                }
                // Fallback: craft bag grid
                if (!found)
                {
                    // Ingredients not found in the inventory are looked for in the inventory
                    // dialog's craft grid, with the same count, grade and durability rules and
                    // only in unlocked cells.
                    foreach (var gridCell in GameScene.Scene.InventoryDialog.CraftGrid)
                    {
                        var u = gridCell?.Item;
                        if (u == null || material.Info.Index != u.Info.Index || u.Count < material.Count
                            || !RecipeIngredientHelper.MeetsGradeRequirement(u, material))
                            continue;
                        if (material.CurrentDura > 0 && u.CurrentDura < material.CurrentDura) continue;
                        if (!gridCell.Locked)
                        {
                            _selected.Add(gridCell, gridCell.Item.UniqueID);
                            gridCell.Locked = true;
                            RingGrid[index].Item = gridCell.Item;
                            found = true;
                            break;
                        }
                    }
                }
                index++;
            }

            // Re-checks the ring so Craft is enabled if every required slot was filled.
            RefreshRingCells();
        }

                /// <summary>
                /// Checks in order: craft limit, selection, unlock, ring, currencies and bag
                /// weight. The first failure posts a system chat line and nothing is sent.
                /// </summary>
                private void CraftItem()
        {
            if (AtCraftLimit)
            {
                GameScene.Scene.ChatDialog.ReceiveChat($"You can only craft {8} items at once.", ChatType.System);
                return;
            }

            if (RecipeItem == null || Recipe == null)
            {
                GameScene.Scene.ChatDialog.ReceiveChat("Select a recipe to craft.", ChatType.System);
                return;
            }

            if (!IsRecipeUnlocked(Recipe))
            {
                GameScene.Scene.ChatDialog.ReceiveChat("You have not unlocked this recipe yet.", ChatType.System);
                return;
            }

            int requiredSlots = Recipe.Tools.Count + Recipe.Ingredients.Count;
            // Boosters in spare slots count in _selected too, so each required slot is checked as well.
            if (_selected.Count < requiredSlots || IsRingIncomplete())
            {
                GameScene.Scene.ChatDialog.ReceiveChat("Place all required tools and ingredients in the craft ring.", ChatType.System);
                return;
            }

            // Each cost is checked against the scene's balance separately; any single shortfall
            // stops the craft.
            if (Recipe.Gold > GameScene.Gold ||
                Recipe.Wood > GameScene.Wood ||
                Recipe.Minerals > GameScene.Minerals ||
                Recipe.Herbs > GameScene.Herbs ||
                Recipe.Meat > GameScene.Meat)
            {
                GameScene.Scene.ChatDialog.ReceiveChat("You do not have enough currency.", ChatType.System);
                return;
            }

            // Uses the selected item's own weight when positive, else its Info weight. For
            // example, a bag at 480 of 500 and a weight of 30 give 510, so the craft is refused.
            int recipeWeight = RecipeItem.Weight > 0 ? (int)RecipeItem.Weight : (RecipeItem.Info?.Weight ?? 0);
            long maxWeight = MapObject.User.MaxBagWeight;
            long curWeight = MapObject.User.CurrentBagWeight;
            long projected = curWeight + recipeWeight;
            if (projected > maxWeight)
            {
                GameScene.Scene.ChatDialog.ReceiveChat($"You are too heavy to craft this ({curWeight}/{maxWeight} weight). Move or drop items from your bag and craft bag.", ChatType.System);
                return;
            }

            // Prefer the catalogue recipe UID when present.
            ulong recipeUniqueId = Recipe?.Item?.UniqueID ?? 0;
            if (recipeUniqueId == 0) recipeUniqueId = RecipeItem.UniqueID;

            // Inventory-type sources go in Slots and bag-type sources in CraftSlots, each as the
            // cell's ItemSlot; Count is always 1 and BoostSlot is -1.
            Network.Enqueue(new ClientPackets.CraftItem
            {
                UniqueID = recipeUniqueId,
                ItemIndex = RecipeItem.ItemIndex,
                Count = 1,
                Slots = _selected.Where(x => x.Key.GridType == MirGridType.Inventory).Select(x => x.Key.ItemSlot).ToArray(),
                CraftSlots = _selected.Where(x => x.Key.GridType == MirGridType.Bag).Select(x => x.Key.ItemSlot).ToArray(),
                BoostSlot = -1,
            });
        }

        /// <summary>
        /// Shows the progress link and re-checks Craft, which disables it once eight crafts are
        /// active.
        /// </summary>
        public void OnCraftStarted(uint durationSeconds, ulong recipeUniqueId = 0, int craftId = 0)
        {
            if (_craftProgressButton != null)
                _craftProgressButton.Visible = true;
            UpdateCraftButtonState();
        }

        private void UpdateCraftButtonState()
        {
            if (CraftButton == null)
                return;

            if (AtCraftLimit)
            {
                CraftButton.Enabled = false;
                CraftButton.GrayScale = true;
                return;
            }
            if (Recipe == null || RecipeItem == null)
            {
                CraftButton.Enabled = false;
                CraftButton.GrayScale = true;
                return;
            }

            if (!IsRecipeUnlocked(Recipe) || IsRingIncomplete())
            {
                CraftButton.Enabled = false;
                CraftButton.GrayScale = true;
                return;
            }

            CraftButton.Enabled = true;
            CraftButton.GrayScale = false;
        }

        /// <summary>
        /// An itemIndex of 0 or less counts as a match. When the finished item is the shown recipe,
        /// or no recipe is shown, the selection and placements are cleared; the Craft button and
        /// the player's stats are then refreshed.
        /// </summary>
        public void OnCraftComplete(int itemIndex = 0)
        {
            if (_craftProgressButton != null)
                _craftProgressButton.Visible = IsCraftInProgress;
            // Only clear the craft recipe cells when the finished item is the
            // recipe currently shown in this dialog
            if (TimeLabel != null)
            {
                // The time text is restored unless the dialog is showing an active craft for a
                // different item.
                if (!IsViewingActiveCraft || itemIndex <= 0 || RecipeItem?.ItemIndex == itemIndex)
                {
                    TimeLabel.Text = _recipeTimeText;
                    TimeLabel.ForeColour = Color.White;
                }
            }

            if (RecipeItem == null || itemIndex <= 0 || RecipeItem.ItemIndex == itemIndex)
            {
                ResetCells(clearRecipe: true);
                RefreshRingCells();
            }
            UpdateCraftButtonState();
            MapObject.User?.RefreshStats();
        }

        /// <summary>
        /// Unlike OnCraftComplete, a failure keeps the selected recipe and its placements and only
        /// re-checks the ring for the matching recipe.
        /// </summary>
        public void OnCraftFailed(int itemIndex = 0)
        {
            if (_craftProgressButton != null)
                _craftProgressButton.Visible = IsCraftInProgress;
            if (TimeLabel != null)
            {
                if (!IsViewingActiveCraft || itemIndex <= 0 || RecipeItem?.ItemIndex == itemIndex)
                {
                    TimeLabel.Text = _recipeTimeText;
                    TimeLabel.ForeColour = Color.White;
                }
            }

            if (RecipeItem == null || itemIndex <= 0 || RecipeItem.ItemIndex == itemIndex)
            {
                RefreshRingCells();
            }
            UpdateCraftButtonState();
        }

        /// <summary>
        /// Every update rebuilds categories and the grid, since category or lock state may have
        /// changed. Only an update for the selected item replaces Recipe, takes a non-zero
        /// catalogue UniqueID and refreshes labels and ring.
        /// </summary>
        public void OnRecipeInfoUpdated(ClientRecipeInfo info)
        {
            if (info?.Item == null)
                return;

            // Always refresh the categories and the product grid when the recipe cache updates
            // (category, lock state, or availability changed server-side)
            RefreshCategories();

            if (RecipeItem == null || info.Item.ItemIndex != RecipeItem.ItemIndex)
                return;

            Recipe = info;
            if (info.Item.UniqueID != 0)
                RecipeItem.UniqueID = info.Item.UniqueID;
            GoldLabel.Text = Recipe.Gold.ToString("###,###,##0");
            _recipeTimeText = Recipe.DurationSeconds > 0
                ? $"{Recipe.DurationSeconds}s"
                : "Instant";
            TimeLabel.Text = _recipeTimeText;
            TimeLabel.ForeColour = Color.White;
            UpdateChanceLabel();
            RefreshRingCells();
        }

        /// <summary>
        /// Clears Slots and ShadowItems for every ring index and unlocks every recorded source
        /// cell. With clearRecipe it also drops the selected recipe and its preview; AutoFill
        /// passes false to keep the recipe.
        /// </summary>
        public void ResetCells(bool clearRecipe = true)
        {
            if (clearRecipe)
            {
                RecipeItem = null;
                Recipe = null;
                OutputDisplayItems[0] = null;
                OutputCell.Redraw();
            }
            for (int i = 0; i < RingGrid.Length; i++)
            {
                Slots[i] = null;
                ShadowItems[i] = null;
            }
            foreach (MirItemCell cell in _selected.Keys.ToList())
                cell.Locked = false;
            _selected.Clear();
        }

        public override void Hide()
        {
            // Repeated calls on a closed dialog do nothing, so the cells are reset only once.
            if (!Visible) return;

            ResetCells(clearRecipe: true);
            Visible = false;
        }

        /// <summary>
        /// Opens the inventory and places the dialog 8px to its left, or to its right when the left
        /// side would go below x = 0, then clamps it to the screen. For example, with the inventory
        /// at x = 300 and the dialog 600 wide, x becomes −308, so it moves to the right of the
        /// inventory.
        /// </summary>
        public override void Show()
        {
            var inv = GameScene.Scene.InventoryDialog;
            inv.Show();

            // Preferred: craft panel to the LEFT of inventory. Fall back to right if it would go off-screen.
            int x = inv.Location.X - Size.Width - 8;
            int y = inv.Location.Y;
            if (x < 0)
                x = inv.Location.X + inv.Size.Width + 8;

            if (x + Size.Width > Settings.ScreenWidth)
                x = Settings.ScreenWidth - Size.Width - 8;

            if (x < 0)
                x = 0;

            // Clamp vertically too.
            if (y < 0) y = 0;
            if (y + Size.Height > Settings.ScreenHeight)
                y = System.Math.Max(0, Settings.ScreenHeight - Size.Height - 8);

            Location = new Point(x, y);
            ApplyLayoutPositions();
            Visible = true;
        }
    }
}
