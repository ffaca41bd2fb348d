/*
 * Shows a movable window that lists monsters with their pity-drop progress toward a guaranteed
 * drop. The list can show all monsters or the current map, and it can be filtered by a search box.
 * UpdateData stores a full server packet and shows the window, and UpdateProgress merges
 * single-entry updates into that stored packet. Every change goes through RebuildList, which
 * filters and sorts the entries, clamps the shared _scrollOffset and recreates the controls for
 * one page of rows. The scroll buttons, mouse wheel and draggable thumb all move _scrollOffset.
 * Each row is built from a PityDropProgressBar that draws a clipped fill image and a
 * PityMonsterPortrait that animates the monster's frames while it is registered in a static list.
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
using Client.MirScenes;
using ClientPackets;
using Library;
using Shared.Data;

namespace Client.MirScenes.Dialogs
{
    /// <summary>
    /// Rows are not reused: each rebuild disposes the previous page's controls and creates new ones
    /// from _displayEntries, starting at _scrollOffset.
    /// </summary>
    public sealed class PityDropDialog : MirImageControl
    {
        public MirButton CloseButton;
        public MirButton RefreshButton;
        public MirButton AllTabButton;
        public MirButton MapTabButton;
        public MirTextBox SearchBox;
        public MirLabel TitleLabel;
        public MirLabel MapTitleLabel;
        public MirLabel HintLabel;
        public MirLabel SearchLabel;
        public MirLabel FooterLabel;

        private static readonly Color RowLineColour = Color.FromArgb(255, 75, 65, 55);
        private static readonly Color TabBackColour = Color.FromArgb(255, 42, 36, 30);
        private static readonly Color TabBackSelectedColour = Color.FromArgb(255, 72, 52, 28);
        private static readonly Color TabBorderColour = Color.FromArgb(255, 140, 110, 55);
        private const int DialogWidth = 750;
        /// <summary>
        /// ContentTop and ContentBottom bound the list viewport: 468 − 100 = 368 pixels, which
        /// holds nine 40-pixel rows.
        /// </summary>
        private const int ContentTop = 100;
        private const int DialogHeight = 520;
        private const int HintY = 58;
        private const int ToolbarY = 78;
        private const int ContentBottom = 468;
        private const int RowHeight = 40;
        private const int PortraitWidth = 40;
        private const int NameWidth = 100;
        private const int IconSize = 28;
        private const int IconSpacing = 2;
        private const int MaxIconsPerRow = 5;

        /// <summary>
        /// The list host spans from x = 24 to ListWidth = 690 pixels wide, which leaves the column
        /// at 718 for the scroll controls.
        /// </summary>
        private const int ScrollBarX = 718;
        private MirControl _listHost;
        private MirButton _scrollUpButton;
        private MirButton _scrollDownButton;
        private MirButton _scrollBarBody;
        /// <summary>
        /// The thumb's travel range runs from just below the up button to just above the down
        /// button, less the thumb's height: 114 to 440, which is 326 pixels.
        /// </summary>
        private int _scrollBarMinY;
        private int _scrollBarMaxY;
        /// <summary>
        /// One click on a scroll button moves the list by one row.
        /// </summary>
        private const int ScrollStep = 1;
        /// <summary>
        /// Chooses between the all-monsters entries and the current-map entries when the list is
        /// rebuilt.
        /// </summary>
        private bool _showAllTab = true;

        private int ViewportHeight
        {
            get { return ContentBottom - ContentTop; }
        }

        private int ListWidth
        {
            get { return ScrollBarX - 28; }
        }

        private int VisibleRowCount
        {
            // 368 / 40 = 9 rows. Math.Max keeps at least one row if the constants ever make the
            // viewport shorter than a row.
            get { return Math.Max(1, ViewportHeight / RowHeight); }
        }

        /// <summary>
        /// Stays null until the first UpdateData call; RebuildList and UpdateProgress both do
        /// nothing useful before that.
        /// </summary>
        private ServerPackets.PityDropDialogData _data;
        /// <summary>
        /// Holds every control made for the current page, so the next rebuild can dispose all of
        /// them.
        /// </summary>
        private readonly List<MirControl> _rowControls = new List<MirControl>();
        /// <summary>
        /// Holds the filtered, sorted entries of the active tab. MaxScrollOffset and the paging
        /// loop both read it.
        /// </summary>
        private List<PityDropEntryData> _displayEntries = new List<PityDropEntryData>();
        /// <summary>
        /// Holds the index in _displayEntries of the first visible row. It is kept between 0 and
        /// MaxScrollOffset().
        /// </summary>
        private int _scrollOffset;

        public PityDropDialog()
        {
            Index = 109;
            Library = Libraries.AchievementUI;
            Movable = true;
            Sort = true;
            Size = new Size(DialogWidth, DialogHeight);
            Location = TopLeft;
            Visible = false;
            NotControl = false;
            Enabled = true;

            TitleLabel = new MirLabel
            {
                Parent = this,
                Location = new Point(20, 12),
                Size = new Size(DialogWidth - 50, 24),
                DrawFormat = TextFormatFlags.HorizontalCenter | TextFormatFlags.VerticalCenter,
                Text = "Pity Drops",
                ForeColour = Color.Gold,
                Font = new Font(Settings.FontName, 11, FontStyle.Bold),
                NotControl = true,
            };

            CloseButton = new MirButton
            {
                Parent = this,
                Location = new Point(DialogWidth - 28, 8),
                Size = new Size(20, 20),
                Index = 360,
                HoverIndex = 361,
                PressedIndex = 362,
                Library = Libraries.Prguse2,
                Sound = SoundList.ButtonA,
            };
            // Hiding keeps _data, so reopening the window shows the last list received.
            CloseButton.Click += (o, e) => Hide();

            MapTitleLabel = new MirLabel
            {
                Parent = this,
                Location = new Point(24, 40),
                Size = new Size(DialogWidth - 48, 16),
                DrawFormat = TextFormatFlags.VerticalCenter,
                ForeColour = Color.LightGreen,
                Font = new Font(Settings.FontName, 8),
                NotControl = true,
            };

            HintLabel = new MirLabel
            {
                Parent = this,
                Location = new Point(24, HintY),
                Size = new Size(DialogWidth - 48, 16),
                DrawFormat = TextFormatFlags.VerticalCenter,
                ForeColour = Color.Gray,
                Font = new Font(Settings.FontName, 7),
                Text = "1/50 = progress toward guaranteed pity drop (resets when a rare drops normally).",
                NotControl = true,
            };

            AllTabButton = CreateTabButton(this, "All Mobs", new Point(24, ToolbarY - 1), new Size(76, 22));
            // Switching tabs goes back to the top before rebuilding, because the old offset may
            // not fit the other list.
            AllTabButton.Click += (o, e) => { _showAllTab = true; _scrollOffset = 0; UpdateTabButtons(); RebuildList(); };

            MapTabButton = CreateTabButton(this, "This Map", new Point(106, ToolbarY - 1), new Size(84, 22));
            MapTabButton.Click += (o, e) => { _showAllTab = false; _scrollOffset = 0; UpdateTabButtons(); RebuildList(); };

            SearchBox = new MirTextBox
            {
                Parent = this,
                Location = new Point(DialogWidth - 244, ToolbarY),
                Size = new Size(220, 18),
                MaxLength = 40,
                BackColour = Color.FromArgb(255, 25, 25, 25),
            };
            // Every keystroke in the search box refilters and goes back to the first row.
            SearchBox.TextBox.TextChanged += (o, e) => { _scrollOffset = 0; RebuildList(); };

            SearchLabel = new MirLabel
            {
                Parent = this,
                Location = new Point(SearchBox.Location.X - 52, ToolbarY + 2),
                Size = new Size(48, 18),
                Text = "Search:",
                DrawFormat = TextFormatFlags.Right | TextFormatFlags.VerticalCenter,
                ForeColour = Color.LightGray,
                Font = new Font(Settings.FontName, 8),
                NotControl = true,
            };

            // Up button spans 100–114; the down button starts at 454, and a 12-pixel thumb at 440
            // ends at 452.
            _scrollBarMinY = ContentTop + 14;
            _scrollBarMaxY = ContentBottom - 28;

            _scrollUpButton = new MirButton
            {
                Parent = this, Index = 197, HoverIndex = 198, PressedIndex = 199,
                Library = Libraries.Prguse2,
                Location = new Point(ScrollBarX, ContentTop),
                Size = new Size(16, 14), Sound = SoundList.ButtonA, Visible = false,
            };
            _scrollUpButton.Click += (o, e) => ScrollBy(-ScrollStep);

            _scrollDownButton = new MirButton
            {
                Parent = this, Index = 207, HoverIndex = 208, PressedIndex = 209,
                Library = Libraries.Prguse2,
                Location = new Point(ScrollBarX, ContentBottom - 14),
                Size = new Size(16, 14), Sound = SoundList.ButtonA, Visible = false,
            };
            _scrollDownButton.Click += (o, e) => ScrollBy(ScrollStep);

            _scrollBarBody = new MirButton
            {
                Parent = this, Index = 205, HoverIndex = 206, PressedIndex = 206,
                Library = Libraries.Prguse2,
                Location = new Point(ScrollBarX, _scrollBarMinY),
                Size = new Size(16, 12), Movable = true, Sound = SoundList.None, Visible = false,
            };
            // OnMoving fires while the thumb is being dragged, and the drag position is turned
            // into a scroll offset.
            _scrollBarBody.OnMoving += ScrollBarBody_OnMoving;

            _listHost = new MirControl
            {
                Parent = this,
                Location = new Point(24, ContentTop),
                Size = new Size(ListWidth, ViewportHeight),
                NotControl = false,
                Enabled = true,
            };
            // The wheel handler is attached to both the list host and the dialog itself (below),
            // so the wheel works over either.
            _listHost.MouseWheel += ListHost_MouseWheel;

            RefreshButton = CreateTabButton(this, "Refresh", new Point(24, DialogHeight - 36), new Size(80, 24));
            // Refresh only sends a request; the rows stay unchanged until new data is passed to
            // UpdateData.
            RefreshButton.Click += (o, e) => Network.Enqueue(new ClientPackets.OpenPityDropDialog());

            FooterLabel = new MirLabel
            {
                Parent = this,
                Location = new Point(24 + 80 + 11, DialogHeight - 40),
                Size = new Size(DialogWidth - 48 - 92, 32),
                DrawFormat = TextFormatFlags.VerticalCenter | TextFormatFlags.WordBreak,
                ForeColour = Color.DarkGray,
                Font = new Font(Settings.FontName, 7),
                Text = "Open with @PITY — scroll wheel / drag bar — Esc to close.",
                NotControl = true,
            };
            MouseWheel += ListHost_MouseWheel;
            // Highlights the All Mobs tab to match the initial _showAllTab = true.
            UpdateTabButtons();
        }

        /// <summary>
        /// Builds a flat, bordered text button. It is used for both tabs and for Refresh;
        /// UpdateTabButtons later recolours the tabs.
        /// </summary>
        private static MirButton CreateTabButton(MirControl parent, string text, Point location, Size size)
        {
            return new MirButton
            {
                Parent = parent,
                Location = location,
                Size = size,
                Text = text,
                Sound = SoundList.ButtonA,
                DrawImage = false,
                DrawControlTexture = true,
                Border = true,
                BorderColour = TabBorderColour,
                BackColour = TabBackColour,
                CenterText = true,
                FontColour = Color.White,
                Font = new Font(Settings.FontName, 8, FontStyle.Bold),
            };
        }

        public override void OnKeyDown(KeyEventArgs e)
        {
            // The base handler runs first, so a child such as the search box can claim the key
            // before Escape is checked.
            base.OnKeyDown(e);

            if (e.Handled)
                return;

            // Escape is consumed only while the window is visible, so a hidden dialog leaves the
            // key for other handlers.
            if (e.KeyCode != Keys.Escape || !Visible)
                return;

            e.Handled = true;
            Hide();
        }

        private void UpdateTabButtons()
        {
            // Exactly one tab gets the selected background and gold text; the other gets the
            // normal colours.
            AllTabButton.BackColour = _showAllTab ? TabBackSelectedColour : TabBackColour;
            AllTabButton.FontColour = _showAllTab ? Color.Gold : Color.White;
            MapTabButton.BackColour = !_showAllTab ? TabBackSelectedColour : TabBackColour;
            MapTabButton.FontColour = !_showAllTab ? Color.Gold : Color.White;
        }

        private int MaxScrollOffset()
        {
            // Example: 25 entries with 9 visible rows give a maximum offset of 16. With 9 or fewer
            // entries it is 0, and no scrolling is possible.
            return Math.Max(0, _displayEntries.Count - VisibleRowCount);
        }

        private void ScrollBy(int delta)
        {
            // Clamps the target to 0..MaxScrollOffset(). If clamping leaves the offset unchanged,
            // for example pressing up at the top, it returns without a rebuild.
            int next = _scrollOffset + delta;
            if (next < 0) next = 0;
            if (next > MaxScrollOffset()) next = MaxScrollOffset();
            if (next == _scrollOffset) return;

            _scrollOffset = next;
            RebuildList(updateScrollBar: true);
        }

        private void ScrollBarBody_OnMoving(object sender, EventArgs e)
        {
            // When everything fits, the thumb is pinned at the top of its track and the offset is
            // left alone.
            var max = MaxScrollOffset();
            if (max <= 0)
            {
                _scrollBarBody.Location = new Point(ScrollBarX, _scrollBarMinY);
                return;
            }

            // Clamps the dragged Y into the track, then maps it linearly onto 0..max. Example:
            // thumb at 277 with max 16 gives (277 − 114) / 326 × 16 = 8.
            var anchoredY = _scrollBarBody.Location.Y;
            if (anchoredY < _scrollBarMinY) anchoredY = _scrollBarMinY;
            if (anchoredY > _scrollBarMaxY) anchoredY = _scrollBarMaxY;

            var travel = _scrollBarMaxY - _scrollBarMinY;
            _scrollOffset = travel <= 0
                ? 0
                : (int)Math.Round((anchoredY - _scrollBarMinY) / (double)travel * max);

            // Snaps the thumb back to the clamped Y, so it cannot be dragged past the ends of the
            // track.
            _scrollBarBody.Location = new Point(ScrollBarX, anchoredY);
            // Passes updateScrollBar: false so the thumb is not moved to the rounded offset's
            // position, which would make it jump under the cursor while dragging.
            RebuildList(updateScrollBar: false);
        }

        private void UpdateScrollBarPosition(int max)
        {
            if (max <= 0)
            {
                _scrollBarBody.Location = new Point(ScrollBarX, _scrollBarMinY);
                return;
            }

            // Does the reverse of the drag mapping: an offset of 8 of 16 puts the thumb at 114 +
            // round(326 × 0.5) = 277.
            var ratio = _scrollOffset / (double)max;
            var travel = _scrollBarMaxY - _scrollBarMinY;
            var y = _scrollBarMinY + (int)Math.Round(travel * ratio);
            _scrollBarBody.Location = new Point(ScrollBarX, y);
        }

        private void RefreshScrollBarVisibility()
        {
            var max = MaxScrollOffset();
            // The up button, down button and thumb are shown only when there are more entries than
            // visible rows.
            var needsScroll = max > 0;
            _scrollUpButton.Visible = needsScroll;
            _scrollDownButton.Visible = needsScroll;
            _scrollBarBody.Visible = needsScroll;
            if (needsScroll) UpdateScrollBarPosition(max);
        }

        private void ListHost_MouseWheel(object sender, MouseEventArgs e)
        {
            if (!Visible) return;
            // One standard notch (a delta of 120) gives 1, and smaller partial deltas round to 0
            // and are ignored. Wheel-up is positive, so it is negated to move toward the first
            // row.
            var notches = e.Delta / SystemInformation.MouseWheelScrollDelta;
            if (notches == 0) return;

            ScrollBy(-notches);
        }

        /// <summary>
        /// Replaces the whole data set, updates the map caption, returns to the top and opens the
        /// window if it is closed.
        /// </summary>
        public void UpdateData(ServerPackets.PityDropDialogData data)
        {
            _data = data;
            MapTitleLabel.Text = "Current map: " + data.CurrentMapTitle;
            _scrollOffset = 0;
            RebuildList();
            if (!Visible)
                Show();
        }

        public void UpdateProgress(ServerPackets.PityDropProgressUpdate update)
        {
            // Single-entry updates are dropped until a full data set has arrived.
            if (_data == null)
                return;

            // Upsert keyed by MonsterIndex: an existing entry is replaced and an unknown one is
            // appended to the all-mobs list; the current-map list only takes monsters it holds.
            void Merge(List<PityDropEntryData> list, bool add)
            {
                var index = list.FindIndex(e => e.MonsterIndex == update.Entry.MonsterIndex);
                if (index >= 0)
                    list[index] = update.Entry;
                else if (add)
                    list.Add(update.Entry);
            }

            // Unknown monsters are added only to the all-mobs list; the map list is updated only
            // for monsters it already contains.
            Merge(_data.AllEntries, true);
            Merge(_data.CurrentMapEntries, false);
            RebuildList();
            // Plays the gold sound only when the server marks that this update filled a bar.
            if (update.BarJustFilled)
                SoundManager.PlaySound(SoundList.Gold, false);
        }

        private void RebuildList(bool updateScrollBar = true)
        {
            // Disposing the old row controls also unregisters old portraits from
            // PityMonsterPortrait.Animations.
            foreach (var control in _rowControls)
                control.Dispose();
            _rowControls.Clear();

            if (_data == null)
            {
                // With no data there are no rows to build, so only the scroll controls are hidden.
                RefreshScrollBarVisibility();
                return;
            }

            var source = _showAllTab ? _data.AllEntries : _data.CurrentMapEntries;
            // The search text is trimmed, and a null text counts as no filter.
            var filter = SearchBox.Text?.Trim() ?? string.Empty;
            var filtered = source.AsEnumerable();

            if (!string.IsNullOrEmpty(filter))
            {
                // An entry matches if its monster name or any of its item names contains the text,
                // ignoring case. A null monster name or an item index missing from ItemInfoList
                // never matches.
                filtered = filtered.Where(e =>
                    (e.MonsterName?.IndexOf(filter, StringComparison.OrdinalIgnoreCase) ?? -1) >= 0
                    || e.Items.Any(it =>
                    {
                        var info = GameScene.ItemInfoList.FirstOrDefault(i => i.Index == it.ItemIndex);
                        return info != null && info.Name.IndexOf(filter, StringComparison.OrdinalIgnoreCase) >= 0;
                    }));
            }

            // Entries with any progress come first, then they are ordered by fill ratio descending
            // and then by name. Example: 5/10 (0.5) is placed before 10/50 (0.2), and an entry
            // with a zero threshold ranks with ratio 0.
            _displayEntries = filtered
                .OrderByDescending(e => e.Progress > 0)
                .ThenByDescending(e => e.Threshold > 0 ? (float)e.Progress / e.Threshold : 0f)
                .ThenBy(e => e.MonsterName)
                .ToList();

            // Pulls the offset back if the list shrank, for example after filtering 25 entries
            // down to 12, where the maximum becomes 3.
            var maxOffset = MaxScrollOffset();
            if (_scrollOffset > maxOffset)
                _scrollOffset = maxOffset;

            // One full-size label replaces the rows, and its text depends on which tab is active.
            if (_displayEntries.Count == 0)
            {
                _rowControls.Add(new MirLabel
                {
                    Parent = _listHost,
                    Location = Point.Empty,
                    Size = new Size(ListWidth, ViewportHeight),
                    DrawFormat = TextFormatFlags.Top | TextFormatFlags.WordBreak,
                    Font = new Font(Settings.FontName, 8),
                    ForeColour = Color.White,
                    NotControl = true,
                    Text = _showAllTab
                        ? "No monsters have Pity Drop enabled in the Monster DB yet.\r\nAsk staff to enable pity on monsters you want to farm."
                        : "No pity-enabled monsters spawn on this map.\r\nUse the All Mobs tab to see the full list.",
                });
                RefreshScrollBarVisibility();
                return;
            }

            // Column X positions within the list host: the name starts at 40, the bar at 146 and
            // the item icons at 146 + 150 + 6 = 302.
            var colMob = PortraitWidth;
            var colBar = colMob + NameWidth + 6;
            var colItems = colBar + PityDropProgressBar.BarWidth + 6;

            // Only the rows from _scrollOffset up to nine rows later get controls; the loop stops
            // early at the end of the list.
            int firstIndex = _scrollOffset;
            int pageCount = VisibleRowCount;
            for (var slot = 0; slot < pageCount; slot++)
            {
                var row = firstIndex + slot;
                if (row >= _displayEntries.Count)
                    break;

                var entry = _displayEntries[row];
                var y = slot * RowHeight;
                // A row counts as ready at 90% or more, for example 45/50. percent is truncated,
                // so 44/50 shows 88.
                var fillRatio = entry.Threshold > 0 ? (float)entry.Progress / entry.Threshold : 0f;
                var percent = (int)(fillRatio * 100);
                var ready = fillRatio >= 0.9f;

                // Centres the 32-pixel portrait in the 40-pixel row: 4 pixels from the row's top.
                var portraitTop = y + (RowHeight - PityMonsterPortrait.CellHeight) / 2;
                _rowControls.Add(new PityMonsterPortrait(entry.MonsterIndex)
                {
                    Parent = _listHost,
                    Location = new Point(2, portraitTop),
                });

                _rowControls.Add(new MirLabel
                {
                    Parent = _listHost,
                    Location = new Point(colMob, y + 11),
                    Size = new Size(NameWidth, 16),
                    Text = entry.MonsterName,
                    ForeColour = ready ? Color.Gold : Color.White,
                    Font = new Font(Settings.FontName, 8, ready ? FontStyle.Bold : FontStyle.Regular),
                    NotControl = true,
                });

                var fillBar = new PityDropProgressBar
                {
                    Parent = _listHost,
                    Location = new Point(colBar, y + 12),
                    Progress = entry.Progress,
                    Threshold = entry.Threshold,
                    NearFull = ready,
                };
                _rowControls.Add(fillBar);

                // Shows "—" when there is no threshold. The percentage is appended only once some
                // progress exists, for example "30/50 (60%)".
                var progressText = entry.Threshold > 0
                    ? $"{entry.Progress}/{entry.Threshold}"
                    : "—";
                if (entry.Progress > 0 && entry.Threshold > 0)
                    progressText = $"{entry.Progress}/{entry.Threshold} ({percent}%)";

                // This label sits exactly over the bar, at the same X and width, with the text
                // centred and outlined so it stays readable on the fill.
                _rowControls.Add(new MirLabel
                {
                    Parent = _listHost,
                    Location = new Point(colBar, y + 11),
                    Size = new Size(PityDropProgressBar.BarWidth, 16),
                    Text = progressText,
                    DrawFormat = TextFormatFlags.HorizontalCenter | TextFormatFlags.VerticalCenter,
                    ForeColour = ready ? Color.Orange : Color.White,
                    Font = new Font(Settings.FontName, 8, FontStyle.Bold),
                    OutLine = true,
                    OutLineColour = Color.Black,
                    NotControl = true,
                });

                var itemX = colItems;
                var shown = 0;
                // At most five icons are drawn. An item index with no ItemInfo is skipped without
                // using up an icon slot.
                foreach (var preview in entry.Items)
                {
                    if (shown >= MaxIconsPerRow)
                        break;

                    var info = GameScene.ItemInfoList.FirstOrDefault(i => i.Index == preview.ItemIndex);
                    if (info == null)
                        continue;

                    var icon = new MirImageControl
                    {
                        Parent = _listHost,
                        Location = new Point(itemX + (shown * (IconSize + IconSpacing)), y + 5),
                        Size = new Size(IconSize, IconSize),
                        Library = Libraries.Items,
                        Index = info.Image,
                        DrawImage = true,
                    };

                    // A UserItem built from the item info lets hovering show the standard item
                    // tooltip, which is removed on leave.
                    var itemRef = new UserItem(info);
                    icon.MouseEnter += (o, e) => GameScene.Scene.CreateItemLabel(itemRef);
                    icon.MouseLeave += (o, e) => GameScene.Scene.DisposeItemLabel();
                    _rowControls.Add(icon);
                    shown++;
                }

                // "no drops" appears only when the entry has no items at all.
                if (entry.Items.Count == 0)
                {
                    _rowControls.Add(new MirLabel
                    {
                        Parent = _listHost,
                        Location = new Point(itemX, y + 12),
                        Size = new Size(80, 14),
                        Text = "no drops",
                        ForeColour = Color.Gray,
                        Font = new Font(Settings.FontName, 7),
                        NotControl = true,
                    });
                }
                else if (entry.Items.Count > MaxIconsPerRow)
                {
                    // The "+N" badge sits after the last icon. N is Items.Count − 5, so eight
                    // items show "+3".
                    _rowControls.Add(new MirLabel
                    {
                        Parent = _listHost,
                        Location = new Point(itemX + (shown * (IconSize + IconSpacing)), y + 10),
                        Size = new Size(36, 16),
                        Text = $"+{entry.Items.Count - MaxIconsPerRow}",
                        ForeColour = Color.Gray,
                        NotControl = true,
                    });
                }

                // Separators are drawn between rows only: never below the last slot of the page or
                // below the last entry.
                if (slot < pageCount - 1 && row < _displayEntries.Count - 1)
                {
                    _rowControls.Add(new MirControl
                    {
                        Parent = _listHost,
                        Location = new Point(0, y + RowHeight - 1),
                        Size = new Size(ListWidth, 1),
                        BackColour = RowLineColour,
                        DrawControlTexture = true,
                        NotControl = true,
                    });
                }
            }

            // The scroll controls are raised above the list host so rows never cover them.
            if (updateScrollBar) RefreshScrollBarVisibility();
            _scrollUpButton.BringToFront();
            _scrollDownButton.BringToFront();
            _scrollBarBody.BringToFront();
        }
    }

    /// <summary>
    /// A fixed 150 × 14 bar over a dark backing panel. RebuildList sets Progress, Threshold and
    /// NearFull when it creates each row.
    /// </summary>
    internal sealed class PityDropProgressBar : MirControl
    {
        public const int BarWidth = 150;
        public const int BarHeight = 14;
        private static readonly Color TrackBackColour = Color.FromArgb(255, 28, 24, 20);
        private static readonly Color TrackTint = Color.FromArgb(255, 90, 85, 80);
        private static readonly Color FillTint = System.Drawing.Color.White;

        public int Progress;
        public int Threshold;
        public bool NearFull;

        public PityDropProgressBar()
        {
            Size = new Size(BarWidth, BarHeight);
            NotControl = true;

            var backing = new MirControl
            {
                Parent = this,
                Location = Point.Empty,
                Size = Size,
                BackColour = TrackBackColour,
                DrawControlTexture = true,
                NotControl = true,
            };

            AfterDraw += OnAfterDraw;
        }

        private void OnAfterDraw(object sender, EventArgs e)
        {
            var location = DisplayRectangle.Location;
            // The full track is drawn first with a grey tint. Then the same image is drawn again
            // clipped to the fill width.
            Libraries.AchievementUI.Draw(10, new Rectangle(0, 0, BarWidth, BarHeight), location, TrackTint, false);

            // With no threshold, only the empty track is shown.
            if (Threshold <= 0)
                return;

            // The ratio is capped at 1, so progress past the threshold draws a full bar. Example:
            // 30/50 gives 150 × 0.6 = 90 pixels of fill.
            var percent = Math.Min(1f, Progress / (float)Threshold);
            var fillWidth = (int)(BarWidth * percent);
            if (fillWidth <= 0)
                return;

            // A bar that is at least 90% full is tinted orange; otherwise the image is drawn
            // untinted.
            var fillTint = NearFull ? Color.Orange : FillTint;
            Libraries.AchievementUI.Draw(10, new Rectangle(0, 0, fillWidth, BarHeight), location, fillTint, false);
        }
    }

    internal sealed partial class PityMonsterPortrait : MirControl
    {
        /// <summary>
        /// Each portrait occupies a fixed 36 × 32 cell; its inner drawing box is 32 × 28 after the
        /// 2-pixel padding.
        /// </summary>
        public const int CellWidth = 36;
        public const int CellHeight = 32;
        private const int Padding = 2;
        private static readonly Color BackColour = Color.FromArgb(255, 22, 18, 16);
        /// <summary>
        /// Registry of live portraits that have a usable animation. The constructor adds them and
        /// Dispose removes them.
        /// </summary>
        public static readonly List<PityMonsterPortrait> Animations = new List<PityMonsterPortrait>();

        private readonly MLibrary _bodyLibrary;
        private readonly Frame _frame;
        private readonly bool _valid;
        /// <summary>
        /// _frameIndex counts frames from the start of the chosen direction; _nextFrameTime is the
        /// CMain.Time at which the next frame is due.
        /// </summary>
        private int _frameIndex;
        private long _nextFrameTime;
        private readonly MirDirection _direction = MirDirection.Down;

        public PityMonsterPortrait(int monsterIndex)
        {
            Size = new Size(CellWidth, CellHeight);
            NotControl = true;
            DrawControlTexture = false;

            var backing = new MirControl
            {
                Parent = this,
                Location = Point.Empty,
                Size = Size,
                BackColour = BackColour,
                DrawControlTexture = true,
                NotControl = true,
            };

            // TryResolve supplies the body library, frame set and action. The portrait is usable
            // only if that action has a frame with at least one image.
            _valid = TryResolve(monsterIndex, out _bodyLibrary, out FrameSet frames, out MirAction action);
            if (_valid && frames != null)
            {
                if (!frames.TryGetValue(action, out _frame) || _frame == null || _frame.Count <= 0)
                    _valid = false;
            }

            if (_valid)
            {
                // Only usable portraits are registered, and their first advance is due
                // immediately.
                Animations.Add(this);
                _nextFrameTime = CMain.Time;
            }

            AfterDraw += OnAfterDraw;
        }

        /// <summary>
        /// The reported size stays at the cell size, whatever the drawn monster image measures.
        /// </summary>
        public override Size TrueSize => new Size(CellWidth, CellHeight);

        /// <summary>Advance the animation while visible.</summary>
        public void ProcessAnimation()
        {
            // Hidden or unusable portraits do not advance.
            if (!_valid || _frame == null || !Visible)
                return;

            if (CMain.Time < _nextFrameTime)
                return;

            // Moves one frame and wraps to the first, then waits at least 80 milliseconds even if
            // the frame interval is shorter.
            _frameIndex++;
            if (_frameIndex >= _frame.Count)
                _frameIndex = 0;

            _nextFrameTime = CMain.Time + Math.Max(80, _frame.Interval);
            Redraw();
        }

        private void OnAfterDraw(object sender, EventArgs e)
        {
            if (!_valid || _bodyLibrary == null || _frame == null)
                return;

            // The image index is the action's start, plus one block of OffSet images per direction
            // step (always Down here), plus the current frame.
            var imageIndex = _frame.Start + (_frame.OffSet * (int)_direction) + _frameIndex;
            // The trimmed bounds give the visible part of the image; a frame with empty bounds is
            // not drawn.
            var rect = _bodyLibrary.GetTrueBounds(imageIndex);
            if (rect.Width <= 0 || rect.Height <= 0)
                return;

            var cell = DisplayLocation;
            var innerW = Math.Max(1, CellWidth - 2 * Padding);
            var innerH = Math.Max(1, CellHeight - 2 * Padding);

            // A sprite that fits the 32 × 28 inner box is drawn at its natural size, with its
            // visible part centred in the cell.
            if (rect.Width <= innerW && rect.Height <= innerH)
            {
                var center = new Point(
                    cell.X + (CellWidth - rect.Width) / 2 - rect.X,
                    cell.Y + (CellHeight - rect.Height) / 2 - rect.Y);
                _bodyLibrary.Draw(imageIndex, center, Color.White, false);
                return;
            }

            var size = _bodyLibrary.GetSize(imageIndex);
            if (size.Width <= 0 || size.Height <= 0)
                return;

            // Larger sprites are scaled down uniformly to fit the inner box. Example: visible
            // bounds 64 × 56 at (10, 20) give scale 0.5, a 32 × 28 visible part and a position of
            // cell + (2 − 5, 2 − 10) = cell + (−3, −8).
            var scale = Math.Min(innerW / (float)rect.Width, innerH / (float)rect.Height);
            // The whole image is scaled by the same factor, so that the trimmed region lands where
            // it was centred.
            var drawWidth = Math.Max(1, (int)Math.Round(size.Width * scale));
            var drawHeight = Math.Max(1, (int)Math.Round(size.Height * scale));
            var trimmedW = Math.Max(1, (int)Math.Round(rect.Width * scale));
            var trimmedH = Math.Max(1, (int)Math.Round(rect.Height * scale));
            var trimmedX = (int)Math.Round(rect.X * scale);
            var trimmedY = (int)Math.Round(rect.Y * scale);
            var position = new Point(
                cell.X + (CellWidth - trimmedW) / 2 - trimmedX,
                cell.Y + (CellHeight - trimmedH) / 2 - trimmedY);

            _bodyLibrary.Draw(imageIndex, position, new Size(drawWidth, drawHeight), Color.White);
        }

        protected override void Dispose(bool disposing)
        {
            // Unregisters the portrait so the static list does not keep disposed rows from earlier
            // rebuilds.
            Animations.Remove(this);
            base.Dispose(disposing);
        }
    }
}
