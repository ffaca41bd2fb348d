/*
 * Lists the loot rolls the server announces, one row each with the item, a countdown, vote counts
 * and Roll and Pass buttons. OnRollStart, OnRollUpdate and OnRollResult keep _entries (keyed by
 * roll id) and _order (newest first) in step and call Refresh, which disposes the rows and
 * rebuilds at most five starting from _scrollOffset. Between rebuilds, Draw rewrites only the
 * seconds labels every frame. A vote sends a LootRollVote packet and is recorded on the entry, so
 * a rebuilt row keeps its buttons disabled. The dialog hides when no rolls remain and saves its
 * position to Settings while being moved.
 */
using System;
using System.Collections.Generic;
using System.Drawing;
using System.Linq;
using System.Windows.Forms;
using Client.MirControls;
using Client.MirGraphics;
using Client.MirNetwork;
using C = ClientPackets;

namespace Client.MirScenes.Dialogs
{
    /// <summary>
    /// Notification-style dialog for active loot rolls (up to 5 visible, scrollable).
    /// </summary>
    public sealed class LootRollDialog : MirImageControl
    {
        /// <summary>
        /// These feed ApplyDialogLayout: list width = 332 - 12 - 12 - 14 - 4 = 290, list height = 5
        /// * 42 = 210 and dialog height = 10 + 22 + 210 + 12 = 254.
        /// </summary>
        private const int VisibleRows = 5;
        private const int RowH = 42;
        private const int DialogWidth = 332;
        private const int PadLeft = 12;
        private const int PadRight = 12;
        private const int PadTop = 10;
        private const int PadBottom = 12;
        private const int TitleHeight = 22;
        private const int ScrollButtonW = 14;
        private const int ListScrollGap = 4;
        private const int RowEdgePad = 4;
        private const int ActionBtnGap = 4;
        private const int IconColW = 38;

        private MirControl _listPanel;
        private MirButton _scrollUp;
        private MirButton _scrollDown;
        /// <summary>
        /// Index into _order of the top visible row, kept between 0 and _order.Count - VisibleRows.
        /// </summary>
        private int _scrollOffset;

        /// <summary>
        /// Both size helpers fall back to 76x22 when the Title library is null or the lookup
        /// throws.
        /// </summary>
        private static Size RollButtonSize()
        {
            try { return Libraries.Title?.GetTrueSize(997) ?? new Size(76, 22); }
            catch { return new Size(76, 22); }
        }

        private static Size PassButtonSize()
        {
            try { return Libraries.Title?.GetTrueSize(994) ?? new Size(76, 22); }
            catch { return new Size(76, 22); }
        }

        /// <summary>
        /// Needs _listPanel and both scroll buttons to exist, so the constructor calls it last.
        /// With the constants above the list starts at y=32, the scroll buttons at x=306, and the
        /// down button at y = 32 + 210 - 14 = 228 so it ends level with the list.
        /// </summary>
        private void ApplyDialogLayout()
        {
            int listW = DialogWidth - PadLeft - PadRight - ScrollButtonW - ListScrollGap;
            int listH = VisibleRows * RowH;
            Size = new Size(DialogWidth, PadTop + TitleHeight + listH + PadBottom);

            int listY = PadTop + TitleHeight;
            _listPanel.Location = new Point(PadLeft, listY);
            _listPanel.Size = new Size(listW, listH);

            int scrollX = PadLeft + listW + ListScrollGap;
            _scrollUp.Location = new Point(scrollX, listY);
            _scrollDown.Location = new Point(scrollX, listY + listH - ScrollButtonW);
        }

        /// <summary>
        /// _entries finds a roll by id and _order holds display order with the newest first; every
        /// removal has to hit both, as OnRollResult does.
        /// </summary>
        private readonly Dictionary<int, LootRollEntry> _entries = new Dictionary<int, LootRollEntry>();
        private readonly List<int> _order = new List<int>();

        public LootRollDialog()
        {
            Index = 0;
            Library = null;
            DrawControlTexture = true;
            BackColour = Color.FromArgb(220, 25, 25, 28);
            Border = true;
            BorderColour = Color.FromArgb(255, 90, 90, 95);
            Movable = true;
            Visible = false;
            Sort = true;
            // Runs before ApplyDialogLayout sets Size, which is why ApplySavedLocation rebuilds
            // the height from the constants.
            ApplySavedLocation();

            OnMoving += (_, _) => { Settings.LootRollDialogLocation = Location; };

            var title = new MirLabel
            {
                Parent = this,
                Location = new Point(PadLeft, 12),
                Size = new Size(308, 18),
                AutoSize = false,
                Text = "Loot Rolls",
                ForeColour = Color.Gold,
                NotControl = true
            };

            // _listPanel positioned and sized by ApplyDialogLayout
            _listPanel = new MirControl
            {
                Parent = this,
                DrawControlTexture = true,
                BackColour = Color.FromArgb(140, 0, 0, 0),
                Border = true,
                BorderColour = Color.FromArgb(255, 60, 60, 60)
            };

            _scrollUp = new MirButton
            {
                Parent = this,
                Library = Libraries.Prguse2,
                Index = 197,
                HoverIndex = 198,
                PressedIndex = 199,
                Size = new Size(ScrollButtonW, ScrollButtonW),
                Sound = Client.MirSounds.SoundList.ButtonA,
                Visible = false
            };
            // Scroll up stops at 0 and scroll down at _order.Count - VisibleRows; e.g. 7 rolls
            // allow offsets 0 to 2, the last showing rolls 2 to 6.
            _scrollUp.Click += (s, e) => { _scrollOffset = Math.Max(0, _scrollOffset - 1); Refresh(); };

            _scrollDown = new MirButton
            {
                Parent = this,
                Library = Libraries.Prguse2,
                Index = 207,
                HoverIndex = 208,
                PressedIndex = 209,
                Size = new Size(ScrollButtonW, ScrollButtonW),
                Sound = Client.MirSounds.SoundList.ButtonA,
                Visible = false
            };
            _scrollDown.Click += (s, e) => { _scrollOffset = Math.Min(Math.Max(0, _order.Count - VisibleRows), _scrollOffset + 1); Refresh(); };

            ApplyDialogLayout();
        }

        private void ApplySavedLocation()
        {
            var loc = Settings.LootRollDialogLocation;
            // A saved point is kept only when its top-left corner is on screen; otherwise the
            // dialog goes 12 pixels in from the right edge at y=90.
            if (loc.X < 0 || loc.Y < 0 || loc.X >= Settings.ScreenWidth || loc.Y >= Settings.ScreenHeight ||
                loc.X + DialogWidth <= 0 || loc.Y + PadTop + TitleHeight + VisibleRows * RowH + PadBottom <= 0)
            {
                Location = new Point(Settings.ScreenWidth - DialogWidth - 12, 90);
                return;
            }

            Location = loc;
        }

        private static void ClampOnScreen(MirControl dlg)
        {
            if (dlg == null) return;
            try
            {
                // Bounds come from the parent when its size is positive, else from the screen; an
                // exception leaves the location as it was.
                int maxW = dlg.Parent?.Size.Width > 0 ? dlg.Parent.Size.Width : Settings.ScreenWidth;
                int maxH = dlg.Parent?.Size.Height > 0 ? dlg.Parent.Size.Height : Settings.ScreenHeight;
                int x = Math.Max(0, Math.Min(maxW - dlg.Size.Width, dlg.Location.X));
                int y = Math.Max(0, Math.Min(maxH - dlg.Size.Height, dlg.Location.Y));
                dlg.Location = new Point(x, y);
            }
            catch { }
        }

        public void OnRollStart(ServerPackets.LootRollStart p)
        {
            if (p?.Item == null)
                return;

            // An item arriving without Info is bound locally first; if it still has none the roll
            // is not shown at all.
            if (p.Item.Info == null)
                GameScene.Bind(p.Item);

            if (p.Item.Info == null)
                return;

            long now = CMain.Time;
            // EndTime is on the local CMain.Time clock in milliseconds: 30 seconds total gives now
            // + 30000.
            var entry = new LootRollEntry
            {
                RollId = p.RollId,
                Item = p.Item,
                DroppedBy = p.DroppedBy ?? "",
                EndTime = now + p.SecondsTotal * 1000L,
                Eligible = 0,
                Rolled = 0,
                Passed = 0
            };

            // A repeated start for a known id replaces the entry, resetting its counts and Voted,
            // but keeps its place; a new id goes to the top.
            _entries[p.RollId] = entry;
            if (!_order.Contains(p.RollId))
                _order.Insert(0, p.RollId);

            ClampOnScreen(this);
            Visible = true;
            BringToFront();
            Refresh();
        }

        public void OnRollUpdate(ServerPackets.LootRollUpdate p)
        {
            // Updates for ids not in _entries, such as ones arriving after the result, are
            // ignored.
            if (p == null || !_entries.TryGetValue(p.RollId, out LootRollEntry entry))
                return;

            entry.Rolled = p.RolledCount;
            entry.Passed = p.PassedCount;
            entry.Eligible = p.EligibleCount;
            Refresh();
        }

        public void OnRollResult(ServerPackets.LootRollResult p)
        {
            if (p == null)
                return;

            _entries.Remove(p.RollId);
            _order.Remove(p.RollId);
            Refresh();
        }

        public override void Draw()
        {
            // Only the countdown text is updated each frame; rows are rebuilt only by Refresh.
            if (Visible && _entries.Count > 0)
                RefreshTimersOnly();
            base.Draw();
        }

        private void RefreshTimersOnly()
        {
            long now = CMain.Time;
            foreach (var ctrl in _listPanel.Controls.OfType<MirControl>())
            {
                // Rows are matched to entries through Tag, which Refresh sets to the roll id; the
                // countdown label is the child tagged 1.
                if (ctrl == null || !_entries.TryGetValue(ctrl.Tag, out LootRollEntry entry))
                    continue;

                var secLabel = ctrl.Controls?.OfType<MirLabel>().FirstOrDefault(l => l != null && l.Tag == 1);
                if (secLabel == null)
                    continue;

                // Rounded up, so 2500 ms left shows 3s; once EndTime passes it stays at 0s, and
                // the row remains until OnRollResult removes it.
                int sec = Math.Max(0, (int)Math.Ceiling((entry.EndTime - now) / 1000.0));
                secLabel.Text = $"{sec}s";
            }
        }

        private void Refresh()
        {
            foreach (var child in _listPanel.Controls.ToList())
                child?.Dispose();

            // Clamps the offset after the list shrinks: offset 2 with the count falling to 6 gives
            // a maximum of 1.
            int scrollMax = Math.Max(0, _order.Count - VisibleRows);
            if (_scrollOffset > scrollMax)
                _scrollOffset = scrollMax;

            _scrollUp.Visible = _order.Count > VisibleRows;
            _scrollDown.Visible = _order.Count > VisibleRows;

            long now = CMain.Time;
            Size rollSize = RollButtonSize();
            Size passSize = PassButtonSize();

            // Full strip width inside scroll list
            int rowW = _listPanel.Size.Width;

            // Row i is placed at i * RowH inside the panel whatever its index in _order, so the
            // window shows _order[_scrollOffset] through _order[_scrollOffset + 4].
            for (int i = 0; i < VisibleRows; i++)
            {
                int srcIdx = _scrollOffset + i;
                if (srcIdx >= _order.Count)
                    break;

                int rollId = _order[srcIdx];
                if (!_entries.TryGetValue(rollId, out LootRollEntry entry))
                    continue;

                // Buttons stay right-aligned; icon + name left; no overlap
                int passBtnX = rowW - RowEdgePad - passSize.Width;
                // With 76x22 buttons and rowW = 290, passBtnX = 290 - 4 - 76 = 210, so rollBtnX =
                // 210 - 4 - 76 = 130 and nameColW = max(80, 130 - 38 - 4) = 88.
                int rollBtnX = passBtnX - ActionBtnGap - rollSize.Width;
                int nameColW = Math.Max(80, rollBtnX - IconColW - ActionBtnGap);
                int nameY = 3;
                int votesY = nameY + 17;

                var row = new MirControl
                {
                    Parent = _listPanel,
                    Location = new Point(0, i * RowH),
                    Size = new Size(rowW, RowH),
                    DrawControlTexture = true,
                    BackColour = (i % 2 == 0 ? Color.FromArgb(120, 35, 35, 38) : Color.FromArgb(120, 28, 28, 30)),
                    Border = true,
                    BorderColour = Color.FromArgb(255, 55, 55, 55),
                    Tag = entry.RollId
                };

                // Buttons sit 2 pixels above the row bottom, 42 - 22 - 2 = 18, and the icon goes
                // at y = max(2, (42 - 32) / 2) = 5.
                int btnY = RowH - Math.Max(rollSize.Height, passSize.Height) - 2;
                int iconY = Math.Max(2, (RowH - 32) / 2);

                var icon = new MirItemCell
                {
                    Parent = row,
                    Location = new Point(RowEdgePad, iconY),
                    ItemSlot = 0,
                    Items = new UserItem[] { entry.Item },
                    GridType = MirGridType.None,
                    NotControl = false
                };

                var nameLabel = new MirLabel
                {
                    Parent = row,
                    Location = new Point(IconColW, nameY),
                    Size = new Size(nameColW, 16),
                    AutoSize = false,
                    Text = entry.Item?.FriendlyName ?? "Item",
                    ForeColour = Color.White,
                    NotControl = true
                };

                int sec = Math.Max(0, (int)Math.Ceiling((entry.EndTime - now) / 1000.0));
                // Centres the 28-pixel label over the button pair: 130 + (76 + 4 + 76) / 2 - 14 =
                // 194, at y = 18 - 15 = 3.
                int secX = rollBtnX + (rollSize.Width + ActionBtnGap + passSize.Width) / 2 - 14;
                int secY = btnY - 15;

                // Tag = 1 is how RefreshTimersOnly finds this label each frame.
                var secLabel = new MirLabel
                {
                    Parent = row,
                    Location = new Point(secX, secY),
                    Size = new Size(28, 14),
                    AutoSize = false,
                    Text = sec + "s",
                    ForeColour = Color.Gold,
                    NotControl = true,
                    Tag = 1
                };

                // Reads e.g. "Roll/Pass: 2/1 (of 4)"; the "of" part is left out while Eligible is
                // 0, as it is until the first update.
                var votesLabel = new MirLabel
                {
                    Parent = row,
                    Location = new Point(IconColW, votesY),
                    Size = new Size(nameColW, 14),
                    AutoSize = false,
                    Text = $"Roll/Pass: {entry.Rolled}/{entry.Passed}" +
                           (entry.Eligible > 0 ? $" (of {entry.Eligible})" : ""),
                    ForeColour = Color.LightGray,
                    NotControl = true
                };

                var rollBtn = new MirButton
                {
                    Parent = row,
                    Library = Libraries.Title,
                    Index = 997,
                    HoverIndex = 998,
                    PressedIndex = 999,
                    Location = new Point(rollBtnX, btnY),
                    Size = rollSize,
                    Sound = Client.MirSounds.SoundList.ButtonA,
                    Hint = "Roll (0-99)"
                };

                var passBtn = new MirButton
                {
                    Parent = row,
                    Library = Libraries.Title,
                    Index = 994,
                    HoverIndex = 995,
                    PressedIndex = 996,
                    Location = new Point(passBtnX, btnY),
                    Size = passSize,
                    Sound = Client.MirSounds.SoundList.ButtonA,
                    Hint = "Pass"
                };

                // Either vote disables both buttons; the entry remembers it, so later rebuilds keep them disabled.
                rollBtn.Enabled = passBtn.Enabled = !entry.Voted;
                // The handlers capture the entry object, so Voted persists across rebuilds as long
                // as that entry stays in _entries. Buttons are disabled right after the packet is
                // queued, without waiting for the server.
                rollBtn.Click += (s, ev) =>
                {
                    Network.Enqueue(new C.LootRollVote { RollId = entry.RollId, Roll = true });
                    entry.Voted = true;
                    rollBtn.Enabled = false;
                    passBtn.Enabled = false;
                };

                passBtn.Click += (s, ev) =>
                {
                    Network.Enqueue(new C.LootRollVote { RollId = entry.RollId, Roll = false });
                    entry.Voted = true;
                    passBtn.Enabled = false;
                    rollBtn.Enabled = false;
                };
            }

            // Visibility follows _entries, so the dialog hides once the last roll is resolved.
            if (_entries.Count == 0)
                Visible = false;
        }

        /// <summary>
        /// Per-roll state: EndTime is in CMain.Time milliseconds, the three counts come from the
        /// latest LootRollUpdate, and Voted is set by either button.
        /// </summary>
        private sealed class LootRollEntry
        {
            public int RollId;
            public UserItem Item;
            public string DroppedBy;
            public long EndTime;
            public int Rolled;
            public int Passed;
            public int Eligible;
            public bool Voted;
        }
    }
}
