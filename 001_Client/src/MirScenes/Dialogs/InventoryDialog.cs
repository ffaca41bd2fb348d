/*
 * Lays out the bag window and the belt bar as grids of item cells. Each cell's ItemSlot maps it
 * onto the player's inventory array: belt cells are slots 0 to 5, and bag cells continue from
 * BeltSize. A separate craft-bag grid numbers its own slots from 0. Both dialogs expose GetCell to
 * find the cell holding an item by unique id, which GameScene.GetInventoryItem tries on the bag
 * first and then on the belt.
 */
using System.Drawing;
using System.Linq;
using Client.MirControls;
using Client.MirGraphics;
using Client.MirSounds;

namespace Client.MirScenes.Dialogs
{
    /// <summary>
    /// The player's bag: the inventory slots after the belt's, and the craft bag below them.
    /// </summary>
    public sealed class InventoryDialog : MirImageControl
    {
        /// <summary>
        /// Eight 36x32 cells per row. The window width is 8*36+16 = 304, which leaves an 8-pixel
        /// margin on each side of the grid.
        /// </summary>
        private const int Columns = 8, CellWidth = 36, CellHeight = 32;

        /// <summary>
        /// Forty bag cells make five rows, at y = 30 up to 30+4*32 = 158. The craft grid below
        /// starts at y = 200.
        /// </summary>
        public MirItemCell[] Grid = new MirItemCell[40];
        /// <summary>
        /// Sixteen craft cells make two rows of eight.
        /// </summary>
        public MirItemCell[] CraftGrid = new MirItemCell[16];
        public MirButton CloseButton;

        public InventoryDialog()
        {
            Size = new Size(Columns * CellWidth + 16, 300);
            // Right-aligned with a 10-pixel gap; this reads Size, so it must follow the line that
            // sets Size.
            Location = new Point(Settings.ScreenWidth - Size.Width - 10, 60);
            Movable = true;
            Sort = true;

            // Cell i is inventory slot BeltSize + i, so with a belt of 6 the bag covers slots 6 to
            // 45. For example, cell 9 is column 9%8 = 1 and row 9/8 = 1, which puts it at (44,
            // 62).
            for (int i = 0; i < Grid.Length; i++)
                Grid[i] = new MirItemCell
                {
                    Parent = this,
                    GridType = MirGridType.Inventory,
                    ItemSlot = BeltDialog.BeltSize + i,
                    Library = Libraries.Items,
                    Size = new Size(CellWidth, CellHeight),
                    Location = new Point(8 + i % Columns * CellWidth, 30 + i / Columns * CellHeight),
                };

            // Craft cells use the Bag grid type and slots 0 to 15, apart from the inventory
            // numbering. For example, cell 10 sits at (8+2*36, 200+32) = (80, 232).
            for (int i = 0; i < CraftGrid.Length; i++)
                CraftGrid[i] = new MirItemCell
                {
                    Parent = this,
                    GridType = MirGridType.Bag,
                    ItemSlot = i,
                    Library = Libraries.Items,
                    Size = new Size(CellWidth, CellHeight),
                    Location = new Point(8 + i % Columns * CellWidth, 200 + i / Columns * CellHeight),
                };

            // The close button is placed from the width set above: 304-26 = 278.
            CloseButton = new MirButton
            {
                Parent = this,
                Index = 360, HoverIndex = 361, PressedIndex = 362,
                Library = Libraries.Prguse2,
                Location = new Point(Size.Width - 26, 4),
                Sound = SoundList.ButtonA,
            };
            CloseButton.Click += (o, e) => Hide();
        }

        public MirItemCell GetCell(ulong uniqueId)
        {
            // Searches only the 40 bag cells. Empty cells never match because their null Item
            // makes the comparison false, and the result is null when no bag cell holds the item.
            return Grid.FirstOrDefault(x => x.Item?.UniqueID == uniqueId);
        }
    }

    /// <summary>
    /// The belt: the first inventory slots, always on screen.
    /// </summary>
    public sealed class BeltDialog : MirImageControl
    {
        /// <summary>
        /// Number of belt cells, and also the first inventory slot used by the bag grid.
        /// </summary>
        public const int BeltSize = 6;

        public MirItemCell[] Grid = new MirItemCell[BeltSize];

        public BeltDialog()
        {
            // Six 36-wide cells give a 216x32 bar.
            Size = new Size(BeltSize * 36, 32);
            // Bottom centre, just above the chat box, so it covers none of the box's controls.
            Location = new Point((Settings.ScreenWidth - Size.Width) / 2, GameScene.Scene.ChatDialog.Location.Y - Size.Height - 4);

            // Belt cell i is inventory slot i, drawn at x = i*36.
            for (int i = 0; i < Grid.Length; i++)
                Grid[i] = new MirItemCell
                {
                    Parent = this,
                    GridType = MirGridType.Inventory,
                    ItemSlot = i,
                    Library = Libraries.Items,
                    Size = new Size(36, 32),
                    Location = new Point(i * 36, 0),
                };
        }

        public MirItemCell GetCell(ulong uniqueId)
        {
            // The same unique-id lookup, over the belt cells only.
            return Grid.FirstOrDefault(x => x.Item?.UniqueID == uniqueId);
        }
    }
}
