/*
 * Socket panel showing up to twelve item cells for the item in GameScene.SelectedItem, one cell
 * per entry in its Slots array. Show stores the item, picks a background image that fits the slot
 * count, hides surplus cells and docks the panel under the inventory or character dialog. Hide
 * clears the selection again, so the visible panel and GameScene.SelectedItem stay in step.
 */
using Client.MirControls;
using Client.MirGraphics;
using Client.MirSounds;
using System;
using System.Drawing;
using System.Windows.Forms;

namespace Client.MirScenes.Dialogs
{
    public sealed class SocketDialog : MirImageControl
    {
        public MirItemCell[] Grid;

        public MirButton CloseButton;

        public SocketDialog()
        {
            Index = 20;
            Library = Libraries.Prguse3;
            Movable = true;
            Sort = true;

            Location = new Point(0, 0);

            Grid = new MirItemCell[12];

            for (int x = 0; x < 6; x++)
            {
                for (int y = 0; y < 2; y++)
                {
                    // Cells are numbered row by row, six per row, so (x 2, y 1) is slot 8. Columns
                    // step 37 px and rows 34 px, which puts slot 8 at (97, 49).
                    int slot = 6 * y + x;
                    Grid[slot] = new MirItemCell
                    {
                        ItemSlot = slot,
                        GridType = MirGridType.SocketItem,
                        Library = Libraries.Items,
                        Parent = this,
                        Location = new Point((x * 36) + 23 + x, (y * 33) + 15 + y)
                    };
                }
            }

            CloseButton = new MirButton
            {
                HoverIndex = 361,
                Index = 360,
                Location = new Point(Size.Width - 23, 3),
                Library = Libraries.Prguse2,
                Parent = this,
                PressedIndex = 362,
                Sound = SoundList.ButtonA,
            };
            CloseButton.Click += (o, e) =>
            {
                Hide();
            };
        }

        private void BindGrid()
        {
            int slotCount = 0;
            // With no selected item every cell is hidden. Otherwise a cell is hidden when its slot
            // is at or beyond Slots.Length, e.g. 3 slots show cells 0 to 2 of the top row.
            if (GameScene.SelectedItem != null)
                slotCount = GameScene.SelectedItem.Slots.Length;
            for (int x = 0; x < 6; x++)
            {
                for (int y = 0; y < 2; y++)
                {
                    int slot = 6 * y + x;
                    Grid[slot].Visible = slot < slotCount;
                }
            }
        }

        public MirItemCell GetCell(ulong id)
        {
            for (int i = 0; i < Grid.Length; i++)
                if (Grid[i].Item != null && Grid[i].Item.UniqueID == id) return Grid[i];
            return null;
        }

        /// <summary>
        /// Because SelectedItem is cleared here, any path that hides the panel, including the close
        /// button, also drops the selection.
        /// </summary>
        public override void Hide()
        {
            GameScene.SelectedItem = null;
            base.Hide();
        }

        public void Show(MirGridType grid, UserItem item)
        {
            // An item without sockets never opens the panel and clears any earlier selection.
            if (item.Slots.Length == 0)
            {
                GameScene.SelectedItem = null;
                Visible = false;
                return;
            }

            GameScene.SelectedItem = item;

            // The background index grows with the slot count (1 slot uses 20, 4 slots use 23),
            // which changes Size. The close button is therefore moved to the new right edge
            // afterwards.
            Index = 20 + (GameScene.SelectedItem.Slots.Length - 1);
            BindGrid();
            CloseButton.Location = new Point(Size.Width - 23, 3);

            // Centres the panel horizontally under the source dialog, 5 px below it. Other grid
            // types keep the previous location.
            switch (grid)
            {
                case MirGridType.Inventory:
                    Location = new Point(GameScene.Scene.InventoryDialog.Location.X + (GameScene.Scene.InventoryDialog.Size.Width - Size.Width) / 2, GameScene.Scene.InventoryDialog.Location.Y + GameScene.Scene.InventoryDialog.Size.Height + 5);
                    break;
                case MirGridType.Equipment:
                    Location = new Point(GameScene.Scene.CharacterDialog.Location.X + (GameScene.Scene.CharacterDialog.Size.Width - Size.Width) / 2, GameScene.Scene.CharacterDialog.Location.Y + GameScene.Scene.CharacterDialog.Size.Height + 5);
                    break;
            }

            Visible = true;
        }
    }
}
