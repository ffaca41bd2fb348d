/*
 * The box remembers its closed height in _headerHeight. Opening the list grows the box to that
 * height plus the panel's rows and brings the box to the front of its siblings, so its rectangle
 * covers the list. The panel reuses a fixed set of MaxRows labels, which show Items from
 * ScrollBarIndex onward, and refills them whenever the list opens or scrolls. A click on a row
 * goes through Choose, which closes the list before selecting.
 */
using System;
using System.Collections.Generic;
using System.Drawing;
using System.Windows.Forms;

namespace Client.MirControls
{
    /// <summary>
    /// A closed box that shows the selected item; a click opens the list below it (the control
    /// grows to cover it) and a click on a row picks it: _WantedIndex and SelectedIndex are set, then
    /// ValueChanged is raised. Setting SelectedIndex from code raises nothing.
    /// </summary>
    public class MirDropDownBox : MirControl
    {
        /// <summary>
        /// For example, 20 items show 8 rows at a time, giving a panel 128 px high.
        /// </summary>
        public const int RowHeight = 16, MaxRows = 8;

        private List<string> _items = new List<string>();
        public List<string> Items
        {
            get { return _items; }
            set
            {
                // A null list becomes an empty one, and a new list clears the selection; changing
                // the existing list in place leaves SelectedIndex as it is.
                _items = value ?? new List<string>();
                SelectedIndex = -1;
            }
        }

        public int SelectedIndex { get; set; } = -1;
        /// <summary>
        /// Set only by Choose, to the same value as SelectedIndex.
        /// </summary>
        public int _WantedIndex;
        public event EventHandler ValueChanged;

        public DropDownPanel ItemPanel { get; }
        public bool IsListOpen => ItemPanel.Visible;

        private readonly MirLabel _label;
        private int _headerHeight;

        public MirDropDownBox()
        {
            ForeColour = Color.White;
            BackColour = Color.FromArgb(255, 24, 24, 24);
            BorderColour = Color.Gray;
            Border = true;
            DrawControlTexture = true;

            _label = new MirLabel { Parent = this, Location = new Point(3, 0), NotControl = true, DrawFormat = TextFormatFlags.VerticalCenter };
            // The panel starts hidden, and IsListOpen follows its visibility.
            ItemPanel = new DropDownPanel(this) { Parent = this, Visible = false };
        }

        protected override void OnSizeChanged()
        {
            base.OnSizeChanged();
            // While the list is open the grown size is not taken as the header height. For
            // example, closed at 20 px and opened with 8 rows, the box becomes 148 px high while
            // _headerHeight stays 20.
            if (IsListOpen) return;
            _headerHeight = Size.Height;
            _label.Size = new Size(Math.Max(0, Size.Width - 6), Size.Height);
        }

        public override void Draw()
        {
            // Refreshed on every draw; a selection outside the list shows empty text.
            _label.Text = SelectedIndex >= 0 && SelectedIndex < Items.Count ? Items[SelectedIndex] : string.Empty;
            _label.ForeColour = ForeColour;
            base.Draw();
        }

        public override void OnMouseClick(MouseEventArgs e)
        {
            if (!Enabled) return;
            // Sound and Click run first, then the click toggles the list open or closed.
            base.OnMouseClick(e);

            if (IsListOpen) CloseDropDownIfOpen();
            else OpenList();
        }

        private void OpenList()
        {
            // An empty list never opens.
            if (Items.Count == 0) return;

            // The selected item becomes the first visible row, limited so the last page stays
            // full. With 20 items and item 15 selected, min(15, 12) gives rows 12 to 19; with no
            // selection (-1) or 8 or fewer items the list starts at 0.
            ItemPanel.ScrollBarIndex = Math.Max(0, Math.Min(SelectedIndex, Items.Count - MaxRows));
            ItemPanel.Location = new Point(0, _headerHeight);
            ItemPanel.Visible = true;
            // The bar's visibility is set before UpdateRows because the row width depends on it.
            ItemPanel.ShowVerticalScrollBar = ItemPanel.CheckScrollBar();
            ItemPanel.UpdateRows();
            Size = new Size(Size.Width, _headerHeight + ItemPanel.Size.Height);
            BringToFront();
        }

        public void CloseDropDownIfOpen()
        {
            if (!IsListOpen) return;
            ItemPanel.Visible = false;
            Size = new Size(Size.Width, _headerHeight);
        }

        internal void Choose(int index)
        {
            CloseDropDownIfOpen();
            // The list is closed even when the index is out of range, and in that case nothing is
            // selected or raised.
            if (index < 0 || index >= Items.Count) return;

            _WantedIndex = index;
            SelectedIndex = index;
            ValueChanged?.Invoke(this, EventArgs.Empty);
        }

        /// <summary>
        /// The open list: up to MaxRows rows from ScrollBarIndex, scrolled by the wheel or the bar.
        /// </summary>
        public sealed class DropDownPanel : MirControl
        {
            private readonly MirDropDownBox _owner;
            private readonly MirLabel[] _rows = new MirLabel[MaxRows];
            public DropDownScrollBar VerticalScrollBar { get; }
            public int ScrollBarIndex { get; set; }

            public bool ShowVerticalScrollBar
            {
                get { return VerticalScrollBar.Visible; }
                set { VerticalScrollBar.Visible = value; }
            }

            public DropDownPanel(MirDropDownBox owner)
            {
                _owner = owner;
                BackColour = Color.FromArgb(255, 16, 16, 16);
                DrawControlTexture = true;

                for (int i = 0; i < _rows.Length; i++)
                {
                    // The loop variable of a for loop is shared across iterations, so each handler
                    // captures its own copy; without it every row would choose ScrollBarIndex + 8.
                    int row = i;
                    _rows[i] = new MirLabel { Parent = this, Location = new Point(3, i * RowHeight), DrawFormat = TextFormatFlags.VerticalCenter };
                    // The item index uses the scroll offset at the time of the click, not at the
                    // time the row was made.
                    _rows[i].Click += (o, e) => _owner.Choose(ScrollBarIndex + row);
                }

                VerticalScrollBar = new DropDownScrollBar(this) { Parent = this, Visible = false };
                // A positive delta (wheel away from the user) scrolls up one row; any other value
                // scrolls down one.
                MouseWheel += (o, e) => Scroll(e.Delta > 0 ? -1 : 1);
            }

            public bool CheckScrollBar()
            {
                return _owner.Items.Count > MaxRows;
            }

            public void Scroll(int rows)
            {
                // The offset is kept between 0 and Count - MaxRows; for example, with 20 items an
                // offset of 12 plus 1 stays 12. With 8 or fewer items the upper bound is not
                // positive, so the offset is always 0.
                ScrollBarIndex = Math.Max(0, Math.Min(ScrollBarIndex + rows, _owner.Items.Count - MaxRows));
                UpdateRows();
            }

            internal void UpdateRows()
            {
                int count = Math.Min(MaxRows, _owner.Items.Count);
                Size = new Size(_owner.Size.Width, count * RowHeight);
                // The labels start at x = 3, so 6 px of width go to margins, plus the bar's width
                // when it is shown.
                int width = Size.Width - 6 - (ShowVerticalScrollBar ? VerticalScrollBar.Size.Width : 0);

                for (int i = 0; i < _rows.Length; i++)
                {
                    int index = ScrollBarIndex + i;
                    // Rows beyond the number of items are hidden and their text is cleared.
                    _rows[i].Visible = i < count && index < _owner.Items.Count;
                    _rows[i].Size = new Size(width, RowHeight);
                    // The selected item is drawn in yellow, and the other rows in the box's
                    // ForeColour.
                    _rows[i].ForeColour = index == _owner.SelectedIndex ? Color.Yellow : _owner.ForeColour;
                    _rows[i].Text = _rows[i].Visible ? _owner.Items[index] : string.Empty;
                }

                // The bar sits at the panel's right edge and stretches to the panel's height.
                VerticalScrollBar.Location = new Point(Size.Width - VerticalScrollBar.Size.Width, 0);
                VerticalScrollBar.Size = new Size(VerticalScrollBar.Size.Width, Size.Height);
            }
        }

        /// <summary>
        /// Up and down buttons at the list's right edge; Length is the track between them and
        /// Value the position on it.
        /// </summary>
        public sealed class DropDownScrollBar : MirControl
        {
            public MirButton UpButton { get; }
            public MirButton DownButton { get; }
            public int Length { get; set; }
            public int Value { get; set; }

            public DropDownScrollBar(DropDownPanel panel)
            {
                // The height is replaced by UpdateRows once the list opens.
                Size = new Size(12, RowHeight * 2);
                UpButton = new MirButton { Parent = this, Size = new Size(12, 12), Text = "^", CenterText = true, Border = true, BorderColour = Color.Gray };
                DownButton = new MirButton { Parent = this, Size = new Size(12, 12), Text = "v", CenterText = true, Border = true, BorderColour = Color.Gray };
                UpButton.Click += (o, e) => panel.Scroll(-1);
                DownButton.Click += (o, e) => panel.Scroll(1);
            }

            protected override void OnSizeChanged()
            {
                base.OnSizeChanged();
                // This also runs for the Size set in the constructor, before DownButton exists,
                // hence the null check; UpButton stays at the top left.
                if (DownButton != null) DownButton.Location = new Point(0, Size.Height - DownButton.Size.Height);
            }
        }
    }
}
