/*
 * Implements a clickable slot that reads and writes a shared item array rather than holding its
 * own item. Grid resolves that array on every access, Item indexes it with bounds checks, and the
 * drawing and mouse handlers all go through Item, so a cell shows whatever its grid holds now. A
 * left click runs a fixed chain of checks: season claims, then shop staging, then the pick-up and
 * drop cycle through GameScene.SelectedCell. The first check that applies ends the click.
 */
using System;
using System.Drawing;
using System.Windows.Forms;
using Client.MirGraphics;
using Client.MirScenes;
using Client.MirScenes.Dialogs;
using Client.MirScenes.Dialogs.MainDialog;

namespace Client.MirControls
{
    /// <summary>
    /// One item slot. It shows Items[ItemSlot] when Items is given, else the slot of the grid its
    /// GridType names. A click picks the item up into GameScene.SelectedCell, puts it back, or drops
    /// the item in hand on this cell (ItemAccepted).
    /// </summary>
    public class MirItemCell : MirImageControl
    {
        public MirGridType GridType { get; set; }
        public UserItem[] Items { get; set; }
        public int ItemSlot { get; set; }
        public bool DisablePickup { get; set; }
        public bool SuppressCraftSlotFrame { get; set; }

        // In use elsewhere (staged, placed in a recipe): it can't be picked up.
        private bool _locked;
        public bool Locked
        {
            get { return _locked; }
            set { _locked = value; Redraw(); }
        }

        public event EventHandler ItemAccepted;

        public MirItemCell()
        {
            Size = new Size(36, 32);
            Library = Libraries.Items; // the character and inspect windows set no library
        }

        private UserItem[] Grid
        {
            get
            {
                // An explicit Items array wins over GridType. Each access looks the grid up anew,
                // so a replaced array or user is picked up without rebinding the cell.
                if (Items != null) return Items;

                switch (GridType)
                {
                    case MirGridType.Inventory:
                        return GameScene.User?.Inventory;
                    case MirGridType.Equipment:
                        return GameScene.User?.Equipment;
                    case MirGridType.Bag:
                        return GameScene.User?.CraftBag;
                    case MirGridType.CraftingGrid:
                        return NewCraftDialog.Slots;
                    case MirGridType.Inspect:
                        return InspectDialog.Items;
                    case MirGridType.Season:
                        // Season grids come from the parent, so these cells get null unless they
                        // are placed directly in a SeasonPassDialog.
                        return (Parent as SeasonPassDialog)?.RewardItems;
                    case MirGridType.SeasonPremium:
                        return (Parent as SeasonPassDialog)?.PremiumRewardItems;
                    case MirGridType.SocketItem:
                        return GameScene.SelectedItem?.Slots;
                    default:
                        return null;
                }
            }
        }

        public UserItem Item
        {
            get
            {
                UserItem[] grid = Grid;
                // A missing grid or an out-of-range slot reads as an empty cell, and the setter
                // below ignores writes to it.
                return grid != null && ItemSlot >= 0 && ItemSlot < grid.Length ? grid[ItemSlot] : null;
            }
            set
            {
                UserItem[] grid = Grid;
                if (grid == null || ItemSlot < 0 || ItemSlot >= grid.Length) return;
                grid[ItemSlot] = value;
                Redraw();
            }
        }

        // The item a slot asks for, drawn greyed while the slot is empty.
        public UserItem ShadowItem => GridType == MirGridType.CraftingGrid && ItemSlot >= 0 && ItemSlot < NewCraftDialog.ShadowItems.Length
            ? NewCraftDialog.ShadowItems[ItemSlot] : null;

        /// <summary>
        /// Only the user's inventory, equipment and craft bag let an item be picked up; other grids
        /// only show items or take them through ItemAccepted.
        /// </summary>
        private bool CanPickUp => !DisablePickup && !Locked && Item != null &&
            (GridType == MirGridType.Inventory || GridType == MirGridType.Equipment || GridType == MirGridType.Bag);

        protected internal override void DrawControl()
        {
            base.DrawControl();

            UserItem item = Item ?? ShadowItem;
            if (item?.Info == null || Library == null) return;

            Size size = Library.GetTrueSize(item.Image);
            // Centres the image in the cell: a 32 by 32 icon in the 36 by 32 cell is drawn 2
            // pixels right of the cell's corner.
            Point at = new Point(DisplayLocation.X + (Size.Width - size.Width) / 2, DisplayLocation.Y + (Size.Height - size.Height) / 2);
            // The icon is greyed while the slot is locked, while it shows only the shadow item, or
            // while it is the cell currently picked up.
            bool grey = Locked || Item == null || GameScene.SelectedCell == this;
            Library.Draw(item.Image, at, grey ? Color.Gray : Color.White, false, Opacity);
        }

        public override void OnMouseEnter()
        {
            base.OnMouseEnter();
            GameScene.Scene?.CreateItemLabel(Item ?? ShadowItem);
        }

        public override void OnMouseLeave()
        {
            base.OnMouseLeave();
            GameScene.Scene?.DisposeItemLabel();
        }

        public override void OnMouseClick(MouseEventArgs e)
        {
            if (!Enabled) return;
            base.OnMouseClick(e);

            if (e.Button == MouseButtons.Right)
            {
                // A null Item makes the comparison false, so an empty slot opens nothing.
                if (Item?.Slots.Length > 0 && (GridType == MirGridType.Inventory || GridType == MirGridType.Equipment))
                    GameScene.Scene?.SocketDialog.Show(GridType, Item);
                return;
            }
            if (e.Button != MouseButtons.Left) return;

            // A season reward cell claims the reward of its level.
            if ((GridType == MirGridType.Season || GridType == MirGridType.SeasonPremium) && Item != null)
            {
                (Parent as SeasonPassDialog)?.ClaimReward(ItemSlot + 1, GridType == MirGridType.SeasonPremium);
                // Slots are 0-based and levels 1-based, so slot 0 claims level 1, and the claim
                // ends the click.
                return;
            }
            // In the shop's sell view an inventory item is staged for sale, and a staged one unstaged.
            NPCShopDialog shop = GameScene.Scene?.NPCShopDialog;
            if (NPCShopDialog.IsShopSellCell(this))
            {
                if (GameScene.SelectedCell == null && Item != null) shop.RemoveSellSlot(ItemSlot);
                return;
            }
            if (shop != null && shop.Visible && GridType == MirGridType.Inventory && GameScene.SelectedCell == null)
            {
                // While the shop is open and nothing is in hand, an inventory click ends here if
                // the item gets staged or the cell is a shop mirror cell.
                if (shop.TryStageFromInventory(this) || NPCShopDialog.IsShopMirrorCell(this)) return;
            }

            MirItemCell selected = GameScene.SelectedCell;
            if (selected == null)
            {
                // With nothing in hand, the click can only pick up, and only when CanPickUp allows
                // it.
                if (CanPickUp) GameScene.SelectedCell = this;
                return;
            }

            // ItemAccepted fires while SelectedCell still holds the source cell, so handlers can
            // read it. Clicking the picked-up cell again just puts it down.
            if (selected != this) ItemAccepted?.Invoke(this, EventArgs.Empty);
            GameScene.SelectedCell = null;
        }
    }
}
