/*
 * Shows one goods row: an item icon on the left and three labels for the item's name, count and
 * price. Setting Item, UsePearls or OverrideTotalPrice rebuilds all three labels at once through
 * UpdateLabels. DrawControl paints the icon from the item library whenever the cell draws.
 */
using System.Drawing;
using Client.MirGraphics;
using Client.MirScenes;

namespace Client.MirControls
{
    /// <summary>
    /// One row of an NPC's goods: the item's icon, name, count and price (in gold, or pearls).
    /// </summary>
    public class MirGoodsCell : MirControl
    {
        public MirLabel NameLabel, CountLabel, PriceLabel;
        /// <summary>
        /// CompactPrice is read only inside UpdateLabels, so it takes effect on the next set of
        /// Item, UsePearls or OverrideTotalPrice.
        /// </summary>
        public bool ShopRowLayout, CompactPrice, MultipleAvailable, IsUsedStock;
        public int ShopIconWidth = 32;

        private UserItem _item;
        public UserItem Item
        {
            get { return _item; }
            set { _item = value; UpdateLabels(); }
        }

        private bool _usePearls;
        public bool UsePearls
        {
            get { return _usePearls; }
            set { _usePearls = value; UpdateLabels(); }
        }

        // The price shown instead of the item's own, such as the total of a chosen quantity.
        private uint? _overrideTotalPrice;
        public uint? OverrideTotalPrice
        {
            get { return _overrideTotalPrice; }
            set { _overrideTotalPrice = value; UpdateLabels(); }
        }

        public MirGoodsCell()
        {
            BorderColour = Color.Lime;
            NameLabel = new MirLabel { Parent = this, AutoSize = true, NotControl = true, Location = new Point(44, 0) };
            CountLabel = new MirLabel { Parent = this, AutoSize = true, NotControl = true, Location = new Point(44, 14) };
            PriceLabel = new MirLabel { Parent = this, AutoSize = true, NotControl = true, ForeColour = Color.Gold, Location = new Point(120, 14) };
        }

        private void UpdateLabels()
        {
            NameLabel.Text = _item?.FriendlyName ?? string.Empty;
            CountLabel.Text = _item == null ? string.Empty : _item.Count.ToString();

            // An override wins over the item's own price even when it is 0. Otherwise Price() is
            // scaled by GameScene.NPCRate, so a price of 200 at a rate of 2 shows 400.
            uint price = _overrideTotalPrice ?? (_item == null ? 0 : (uint)(_item.Price() * GameScene.NPCRate));
            // A null item clears the price even when an override is set. N0 adds group separators,
            // so 1500 shows as "1,500 Gold" in an English culture.
            PriceLabel.Text = _item == null ? string.Empty : CompactPrice ? price.ToString("N0") : $"{price:N0} {(UsePearls ? "Pearls" : "Gold")}";
            Redraw();
        }

        protected internal override void DrawControl()
        {
            base.DrawControl();
            if (_item?.Info == null) return;

            Size size = Libraries.Items.GetTrueSize(_item.Image);
            // The icon is centred in a column 40 pixels wide, or ShopIconWidth wide in the shop
            // row layout; a 28-pixel image in the 40-pixel column starts 6 pixels in.
            int width = ShopRowLayout ? ShopIconWidth : 40;
            Libraries.Items.Draw(_item.Image, new Point(DisplayLocation.X + (width - size.Width) / 2, DisplayLocation.Y + (Size.Height - size.Height) / 2), Color.White, false, Opacity);
        }
    }
}
