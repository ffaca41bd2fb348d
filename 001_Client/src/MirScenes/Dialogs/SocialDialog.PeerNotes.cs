/*
 * Runs the private peer-rating tab of the social dialog, plus two helpers that place and hide the
 * group run detail dialog. CreatePeerNotesPanel builds the controls once. While tab 3 is showing,
 * PeerNotes_BeforeDraw asks the server for the rating list at a fixed interval. Each reply reaches
 * ReceiveMyGroupPeerRatings, which refills two caches: eligible names and saved entries.
 * RefreshPeerRatingsTable then merges those caches through BuildPeerRatingRows, filters by the
 * search text, sorts, clamps the page offset and rebuilds every visible row. Clicking a row sets
 * _peerSelectedName, and the save button sends that name with the four dropdown scores and the
 * comment.
 */
using System;
using System.Collections.Generic;
using System.Drawing;
using System.Linq;
using System.Windows.Forms;
using Client.MirControls;
using Client.MirGraphics;
using Client.MirNetwork;
using Client.MirSounds;
using ClientPackets;
using ServerPackets;

namespace Client.MirScenes.Dialogs
{
    public sealed partial class SocialDialog : MirImageControl
    {
        /// <summary>
        /// Centres the detail dialog inside this dialog and never lets its left or top edge go
        /// negative.
        /// </summary>
        private void PositionGroupRunDetailDialog()
        {
            if (_groupRunDetailDialog == null) return;
            // Sizes are floored at 1, so a dialog with no measured size is still placed as if it
            // were 1×1.
            var w = Math.Max(1, _groupRunDetailDialog.TrueSize.Width);
            var h = Math.Max(1, _groupRunDetailDialog.TrueSize.Height);
            // Centring example: in a 400×300 dialog, a 500×200 child gives x = max(0, -50) = 0 and
            // y = 50.
            var x = Math.Max(0, (Size.Width - w) / 2);
            var y = Math.Max(0, (Size.Height - h) / 2);
            // The centred position can only overflow when the child is wider or taller than this
            // dialog. In that case it is pinned to 0, so the left or top edge stays in view.
            if (x + w > Size.Width) x = Math.Max(0, Size.Width - w);
            if (y + h > Size.Height) y = Math.Max(0, Size.Height - h);
            _groupRunDetailDialog.Location = new Point(x, y);
        }

        private void HideGroupRunDetailDialog()
        {
            if (_groupRunDetailDialog != null)
                _groupRunDetailDialog.Visible = false;
            // This runs even when no detail dialog exists, so the search suppression is always
            // cleared on hide.
            SetGroupHistorySearchSuppressed(false);
        }

        /// <summary>
        /// Builds the hidden peer-notes panel, from top to bottom: intro text, search box, reload
        /// button, the paged table with its scroll buttons, the selected-name label, four score
        /// dropdowns, the comment box and the save button. It ends by drawing the table once.
        /// </summary>
        private void CreatePeerNotesPanel()
        {
            // The panel is 30 pixels narrower and 100 pixels shorter than the dialog. Every later
            // x position is measured from this pw.
            var pw = Size.Width - 30;
            var ph = Size.Height - 100;
            PeerNotesPanel = new MirControl
            {
                Parent = this,
                Location = new Point(FriendsPanelOriginX, FriendsPanelOriginY),
                Size = new Size(pw, ph),
                Visible = false,
                DrawControlTexture = true,
                BackColour = SocialPanelBackColour,
                Border = false,
            };
            var intro = new MirLabel
            {
                Parent = PeerNotesPanel,
                Location = new Point(10, 8),
                Size = new Size(pw - 20, 54),
                AutoSize = false,
                Text =
                    "My past ratings (private)\n" +
                    "Only you see these. Anyone you grouped with in the last week appears here.\n" +
                    "Pick a name, choose 1–5 for each, optionally add a comment, then confirm. You can update a rating later.",
                ForeColour = Color.Gold,
                NotControl = true
            };
            var gridTop = 64;
            var padX = 10;
            var searchLbl = new MirLabel
            {
                Parent = PeerNotesPanel,
                Location = new Point(padX, gridTop + 4),
                Size = new Size(50, 18),
                AutoSize = false,
                Text = "Search:",
                ForeColour = Color.White,
                NotControl = true
            };
            _peerSearchBox = new MirTextBox
            {
                Parent = PeerNotesPanel,
                Location = new Point(padX + 52, gridTop + 2),
                Size = new Size(170, 18),
                Visible = true
            };
            // Each keystroke stores the search text and jumps back to the first page, so a
            // narrower result is never shown from a stale offset.
            _peerSearchBox.TextBox.TextChanged += (_, _) =>
            {
                _peerSearch = _peerSearchBox.Text ?? "";
                _peerTableOffset = 0;
                RefreshPeerRatingsTable();
            };
            var rl = new MirButton
            {
                Parent = PeerNotesPanel,
                Library = Libraries.Prguse,
                Index = 663,
                HoverIndex = 664,
                PressedIndex = 665,
                Location = new Point(pw - 30, 8),
                Sound = SoundList.ButtonA,
                Hint = "Reload list from server",
            };
            // Reload only resets the page and sends a request. The table changes later, when
            // ReceiveMyGroupPeerRatings handles the reply.
            rl.Click += (_, _) =>
            {
                _peerTableOffset = 0;
                Network.Enqueue(new ClientPackets.RequestMyGroupPeerRatings());
            };

            var headerTop = gridTop + 26;
            // The table's fixed height of 240 sets the page size. The header takes 20 of it, and
            // the rest is divided by PeerRowHeight in both scroll handlers and in
            // RefreshPeerRatingsTable.
            _peerTablePanel = new MirControl
            {
                Parent = PeerNotesPanel,
                Location = new Point(padX, headerTop),
                Size = new Size(pw - 20, 240),
                DrawControlTexture = true,
                BackColour = SocialPanelBackColour,
                Border = true,
                BorderColour = SocialPanelBorderColour,
            };
            _peerScrollUp = new MirButton
            {
                Parent = PeerNotesPanel,
                Library = Libraries.Prguse2,
                Index = 197,
                HoverIndex = 198,
                PressedIndex = 199,
                Location = new Point(pw - 45, headerTop),
                Sound = SoundList.ButtonA,
            };
            // Scrolls up one full page and stops at 0.
            _peerScrollUp.Click += (_, _) =>
            {
                if (_peerTableOffset <= 0)
                    return;
                // Page size example: with a row height of 20, (240 - 20) / 20 gives 11 rows. The
                // Math.Max keeps it at 1 or more for very tall rows.
                var pageSize = Math.Max(1, (_peerTablePanel.Size.Height - 20) / PeerRowHeight);
                _peerTableOffset = Math.Max(0, _peerTableOffset - pageSize);
                RefreshPeerRatingsTable();
            };
            _peerScrollDown = new MirButton
            {
                Parent = PeerNotesPanel,
                Library = Libraries.Prguse2,
                Index = 200,
                HoverIndex = 201,
                PressedIndex = 202,
                Location = new Point(pw - 45, headerTop + _peerTablePanel.Size.Height - 18),
                Sound = SoundList.ButtonA,
            };
            // Scrolling down adds a page without checking the end. RefreshPeerRatingsTable then
            // clamps the offset to the last full page.
            _peerScrollDown.Click += (_, _) =>
            {
                var pageSize = Math.Max(1, (_peerTablePanel.Size.Height - 20) / PeerRowHeight);
                _peerTableOffset = Math.Max(0, _peerTableOffset + pageSize);
                RefreshPeerRatingsTable();
            };

            // The edit area starts 10 pixels below the table.
            var bottomTop = headerTop + _peerTablePanel.Size.Height + 10;

            _peerSelectedNameLabel = new MirLabel
            {
                Parent = PeerNotesPanel,
                Location = new Point(padX, bottomTop),
                Size = new Size(pw - 20, 18),
                AutoSize = false,
                Text = "Select a row above to edit.",
                ForeColour = Color.Gold,
                NotControl = true
            };
            bottomTop += 22;

            // Each label-plus-dropdown pair moves xCur by 60 + 64 + 6 + 10 = 140, so the four
            // pairs start at x 10, 150, 290 and 430.
            var colDropW = 64;
            var colGap = 6;
            var xCur = padX;
            new MirLabel
            {
                Parent = PeerNotesPanel,
                Location = new Point(xCur, bottomTop + 4),
                Size = new Size(60, 16),
                AutoSize = false,
                Text = "Honesty",
                ForeColour = Color.Gold,
                NotControl = true
            };
            _peerRateHonesty = new MirDropDownBox
            {
                Parent = PeerNotesPanel,
                Location = new Point(xCur + 60, bottomTop),
                Size = new Size(colDropW, 20),
                Enabled = true
            };
            FixDropDownDrawOrder(_peerRateHonesty, this);
            xCur += 60 + colDropW + colGap + 10;

            new MirLabel
            {
                Parent = PeerNotesPanel,
                Location = new Point(xCur, bottomTop + 4),
                Size = new Size(60, 16),
                AutoSize = false,
                Text = "Friendly",
                ForeColour = Color.Gold,
                NotControl = true
            };
            _peerRateFriendly = new MirDropDownBox
            {
                Parent = PeerNotesPanel,
                Location = new Point(xCur + 60, bottomTop),
                Size = new Size(colDropW, 20),
                Enabled = true
            };
            FixDropDownDrawOrder(_peerRateFriendly, this);
            xCur += 60 + colDropW + colGap + 10;

            new MirLabel
            {
                Parent = PeerNotesPanel,
                Location = new Point(xCur, bottomTop + 4),
                Size = new Size(60, 16),
                AutoSize = false,
                Text = "Sharing",
                ForeColour = Color.Gold,
                NotControl = true
            };
            _peerRateSharing = new MirDropDownBox
            {
                Parent = PeerNotesPanel,
                Location = new Point(xCur + 60, bottomTop),
                Size = new Size(colDropW, 20),
                Enabled = true
            };
            FixDropDownDrawOrder(_peerRateSharing, this);
            xCur += 60 + colDropW + colGap + 10;

            new MirLabel
            {
                Parent = PeerNotesPanel,
                Location = new Point(xCur, bottomTop + 4),
                Size = new Size(60, 16),
                AutoSize = false,
                Text = "Useful",
                ForeColour = Color.Gold,
                NotControl = true
            };
            _peerRateUseful = new MirDropDownBox
            {
                Parent = PeerNotesPanel,
                Location = new Point(xCur + 60, bottomTop),
                Size = new Size(colDropW, 20),
                Enabled = true
            };
            FixDropDownDrawOrder(_peerRateUseful, this);

            // All four dropdowns share one list instance. Index 0..4 stands for score 1..5, which
            // is why SubmitSelectedPeerRating adds 1.
            var ratingList = new List<string> { "1", "2", "3", "4", "5" };
            _peerRateHonesty.Items = ratingList;
            _peerRateFriendly.Items = ratingList;
            _peerRateSharing.Items = ratingList;
            _peerRateUseful.Items = ratingList;
            // Index 2 makes 3 the starting score on every scale.
            _peerRateHonesty.SelectedIndex = 2;
            _peerRateFriendly.SelectedIndex = 2;
            _peerRateSharing.SelectedIndex = 2;
            _peerRateUseful.SelectedIndex = 2;

            bottomTop += 26;
            new MirLabel
            {
                Parent = PeerNotesPanel,
                Location = new Point(padX, bottomTop + 4),
                Size = new Size(70, 16),
                AutoSize = false,
                Text = "Comment",
                ForeColour = Color.Gold,
                NotControl = true
            };
            // The comment box is pw - 220 wide, which leaves the right-hand 140 pixels for the
            // save button at pw - 120.
            _peerRateComment = new MirTextBox
            {
                Parent = PeerNotesPanel,
                Location = new Point(padX + 70, bottomTop),
                Size = new Size(pw - (padX + 70) - 140, 40)
            };
            _peerRateComment.MultiLine();
            _peerRateSaveBtn = new MirButton
            {
                Parent = PeerNotesPanel,
                Library = Libraries.Title,
                Index = 973,
                HoverIndex = 974,
                PressedIndex = 975,
                Location = new Point(pw - 120, bottomTop + 8),
                Size = new Size(110, 22),
                Sound = SoundList.ButtonA,
                Hint = "Save / update this player's private rating"
            };
            _peerRateSaveBtn.Click += (_, _) => SubmitSelectedPeerRating();

            // The first refresh draws the header and an empty table before any server data
            // arrives. It needs the table panel and both scroll buttons, which were created above.
            RefreshPeerRatingsTable();
        }

        /// <summary>
        /// Sends the four scores and the comment for the player picked by a row click. With no
        /// selection it posts a chat hint and sends nothing.
        /// </summary>
        private void SubmitSelectedPeerRating()
        {
            var name = (_peerSelectedName ?? "").Trim();
            if (string.IsNullOrEmpty(name))
            {
                GameScene.Scene.ChatDialog.ReceiveChat("Select a row in the table first.", ChatType.System);
                return;
            }

            // Dropdown index plus 1 gives the 1..5 score. For example, index 4 is sent as 5.
            var hv = (byte)(_peerRateHonesty.SelectedIndex + 1);
            var fv = (byte)(_peerRateFriendly.SelectedIndex + 1);
            var sv = (byte)(_peerRateSharing.SelectedIndex + 1);
            var uv = (byte)(_peerRateUseful.SelectedIndex + 1);
            var noteText = (_peerRateComment?.Text ?? "").Trim();
            // The local caches are not touched here. The table shows the new rating only after the
            // next MyGroupPeerRatings reply.
            Network.Enqueue(new SubmitGroupPeerRating
            {
                TargetName = name,
                Honesty = hv,
                Friendly = fv,
                Sharing = sv,
                Useful = uv,
                Note = noteText,
            });
        }

        /// <summary>
        /// Throttled polling: it sends a request only while tab 3 is current and CMain.Time has
        /// reached the stored mark, then moves the mark 30000 ahead.
        /// </summary>
        private void PeerNotes_BeforeDraw(object sender, EventArgs e)
        {
            if (_currentTab != 3)
                return;
            if (CMain.Time < _nextPeerNotesRequestTime)
                return;
            _nextPeerNotesRequestTime = CMain.Time + 30000;
            Network.Enqueue(new RequestMyGroupPeerRatings());
        }

        /// <summary>
        /// Handles the server list. It replaces both caches outright, so entries missing from a
        /// reply disappear from the table.
        /// </summary>
        public static void ReceiveMyGroupPeerRatings(MyGroupPeerRatings p)
        {
            var d = GameScene.Scene?.SocialDialog;
            // If the panel was never built or is already disposed, the reply is dropped and the
            // caches keep their old contents.
            if (d?.PeerNotesPanel == null || d.PeerNotesPanel.IsDisposed)
                return;
            d._peerNotesCache.Clear();
            d._peerEligibleCache.Clear();
            if (p?.EligibleNames != null)
                d._peerEligibleCache.AddRange(p.EligibleNames.Where(x => !string.IsNullOrEmpty(x)));
            if (p?.Entries != null)
                d._peerNotesCache.AddRange(p.Entries);

            // A fresh list always opens on the first page.
            d._peerTableOffset = 0;
            d.RefreshPeerRatingsTable();
        }

        /// <summary>
        /// Merges eligible names and saved entries into one row per player, matching names without
        /// regard to case. Names with no saved entry become unrated rows.
        /// </summary>
        private List<PeerRatingRow> BuildPeerRatingRows()
        {
            // Entry names are trimmed and blank ones skipped. If two entries share a name, the
            // later one wins.
            var existing = new Dictionary<string, MyGroupPeerRatingEntry>(StringComparer.OrdinalIgnoreCase);
            foreach (var e in _peerNotesCache)
            {
                var nm = (e?.TargetName ?? "").Trim();
                if (nm.Length == 0) continue;
                existing[nm] = e;
            }

            // Eligible names are added first, so their casing is kept when a saved entry spells
            // the same name differently. Rated names not on the eligible list are still added.
            var allNames = new HashSet<string>(
                _peerEligibleCache
                    .Where(x => !string.IsNullOrEmpty(x))
                    .Select(x => x.Trim()),
                StringComparer.OrdinalIgnoreCase);
            foreach (var k in existing.Keys)
                allNames.Add(k);

            var list = new List<PeerRatingRow>(allNames.Count);
            foreach (var name in allNames)
            {
                // Eligible names that were only whitespace trim down to empty and are skipped
                // here.
                if (string.IsNullOrEmpty(name)) continue;
                if (existing.TryGetValue(name, out var e) && e != null)
                {
                    // An entry counts as rated if any score is above 0 or its note is non-empty.
                    // For example, an entry with all zeros and the note "ok" is rated.
                    list.Add(new PeerRatingRow
                    {
                        Name = name,
                        HasRating = e.Honesty > 0 || e.Friendly > 0 || e.Sharing > 0 || e.Useful > 0 || (e.Note?.Length ?? 0) > 0,
                        Honesty = e.Honesty,
                        Friendly = e.Friendly,
                        Sharing = e.Sharing,
                        Useful = e.Useful,
                        Note = e.Note ?? "",
                        RatedTimeTicks = e.RatedTimeTicks
                    });
                }
                else
                {
                    list.Add(new PeerRatingRow
                    {
                        Name = name,
                        HasRating = false
                    });
                }
            }

            return list;
        }

        /// <summary>
        /// Rebuilds the whole table from the caches on each call: filter, sort, clamp the offset,
        /// dispose the old controls, then draw the header and one page of rows.
        /// </summary>
        private void RefreshPeerRatingsTable()
        {
            if (_peerTablePanel == null || _peerTablePanel.IsDisposed)
                return;
            var list = BuildPeerRatingRows();
            var q = (_peerSearch ?? "").Trim();
            // The search is a case-insensitive substring match on the name, so "ar" matches
            // "Karl".
            if (q.Length > 0)
                list = list.Where(r => (r.Name ?? "").IndexOf(q, StringComparison.OrdinalIgnoreCase) >= 0).ToList();

            IOrderedEnumerable<PeerRatingRow> ordered;
            // Every mode sorts rated rows above unrated ones first. The chosen column and
            // direction apply only within each group, and ties fall back to ascending name.
            switch (_peerSortMode)
            {
                case PeerSortMode.Name:
                    ordered = _peerSortDescending
                        ? list.OrderBy(r => r.HasRating ? 0 : 1).ThenByDescending(r => r.Name, StringComparer.OrdinalIgnoreCase)
                        : list.OrderBy(r => r.HasRating ? 0 : 1).ThenBy(r => r.Name, StringComparer.OrdinalIgnoreCase);
                    break;
                case PeerSortMode.Honesty:
                    ordered = _peerSortDescending
                        ? list.OrderBy(r => r.HasRating ? 0 : 1).ThenByDescending(r => r.Honesty).ThenBy(r => r.Name, StringComparer.OrdinalIgnoreCase)
                        : list.OrderBy(r => r.HasRating ? 0 : 1).ThenBy(r => r.Honesty).ThenBy(r => r.Name, StringComparer.OrdinalIgnoreCase);
                    break;
                case PeerSortMode.Friendly:
                    ordered = _peerSortDescending
                        ? list.OrderBy(r => r.HasRating ? 0 : 1).ThenByDescending(r => r.Friendly).ThenBy(r => r.Name, StringComparer.OrdinalIgnoreCase)
                        : list.OrderBy(r => r.HasRating ? 0 : 1).ThenBy(r => r.Friendly).ThenBy(r => r.Name, StringComparer.OrdinalIgnoreCase);
                    break;
                case PeerSortMode.Sharing:
                    ordered = _peerSortDescending
                        ? list.OrderBy(r => r.HasRating ? 0 : 1).ThenByDescending(r => r.Sharing).ThenBy(r => r.Name, StringComparer.OrdinalIgnoreCase)
                        : list.OrderBy(r => r.HasRating ? 0 : 1).ThenBy(r => r.Sharing).ThenBy(r => r.Name, StringComparer.OrdinalIgnoreCase);
                    break;
                case PeerSortMode.Useful:
                    ordered = _peerSortDescending
                        ? list.OrderBy(r => r.HasRating ? 0 : 1).ThenByDescending(r => r.Useful).ThenBy(r => r.Name, StringComparer.OrdinalIgnoreCase)
                        : list.OrderBy(r => r.HasRating ? 0 : 1).ThenBy(r => r.Useful).ThenBy(r => r.Name, StringComparer.OrdinalIgnoreCase);
                    break;
                default:
                    // RatedTime, the mode chosen by the Note header, sorts by the stored tick
                    // count. Unrated rows have 0 there and sit together in their own group.
                    ordered = _peerSortDescending
                        ? list.OrderBy(r => r.HasRating ? 0 : 1).ThenByDescending(r => r.RatedTimeTicks)
                            .ThenBy(r => r.Name, StringComparer.OrdinalIgnoreCase)
                        : list.OrderBy(r => r.HasRating ? 0 : 1).ThenBy(r => r.RatedTimeTicks)
                            .ThenBy(r => r.Name, StringComparer.OrdinalIgnoreCase);
                    break;
            }
            list = ordered.ToList();

            var totalRows = list.Count;
            var pageSize = Math.Max(1, (_peerTablePanel.Size.Height - 20) / PeerRowHeight);
            // Clamp example: 25 rows with an 11-row page give a max offset of 14, so an offset of
            // 22 after two scroll-downs is pulled back to 14.
            var maxOffset = Math.Max(0, totalRows - pageSize);
            if (_peerTableOffset > maxOffset) _peerTableOffset = maxOffset;

            // The scroll buttons show only when the rows don't fit on one page.
            _peerScrollUp.Visible = totalRows > pageSize;
            _peerScrollDown.Visible = totalRows > pageSize;

            // The previous header, rows and labels are disposed before the list is cleared, so no
            // controls from earlier refreshes are left behind.
            foreach (var old in _peerTablePanel.Controls.ToList())
                old.Dispose();
            _peerTablePanel.Controls.Clear();
            var pw = _peerTablePanel.Size.Width;
            var y = 0;
            var header = new MirControl
            {
                Parent = _peerTablePanel,
                Location = new Point(0, y),
                Size = new Size(pw, 20),
                DrawControlTexture = true,
                BackColour = Color.FromArgb(255, 52, 38, 32),
                Border = true,
                BorderColour = Color.FromArgb(200, 120, 88, 60),
            };
            header.Hint = "Click a column header to sort. Rated entries always stay above unrated.";

            var x = 6;
            var colName = 170;
            var colH = 70;
            // The note column takes the width left after Name, four score columns and margins,
            // with 60 as the minimum. A 500-pixel table gives 500 - 466 = 34, so 60 is used.
            var colNote = Math.Max(60, pw - (x + colName + colH * 4 + 10));
            var sortArrow = _peerSortDescending ? "▼" : "▲";
            PeerRatingsHeaderMakeClickable("Name", colName, PeerSortMode.Name);
            PeerRatingsHeaderMakeClickable("Honesty", colH, PeerSortMode.Honesty);
            PeerRatingsHeaderMakeClickable("Friendly", colH, PeerSortMode.Friendly);
            PeerRatingsHeaderMakeClickable("Sharing", colH, PeerSortMode.Sharing);
            PeerRatingsHeaderMakeClickable("Useful", colH, PeerSortMode.Useful);
            // The Note header sorts by rated time and shows the active mode and direction, such as
            // "Note (Honesty▼)".
            var noteHeader = PeerRatingsHeaderMakeClickable("Note", colNote, PeerSortMode.RatedTime);
            noteHeader.Text = $"Note ({_peerSortMode}{sortArrow})";

            y += 20;
            // The offset was clamped above, so this index range is always inside the list.
            var startIdx = _peerTableOffset;
            var endIdx = Math.Min(totalRows, startIdx + pageSize);
            for (var i = startIdx; i < endIdx; i++)
            {
                var r = list[i];
                var row = new MirControl
                {
                    Parent = _peerTablePanel,
                    Location = new Point(0, y),
                    Size = new Size(pw, PeerRowHeight),
                    DrawControlTexture = true,
                    BackColour = (i - startIdx) % 2 == 0 ? Color.FromArgb(255, 40, 28, 24) : Color.FromArgb(255, 32, 22, 18),
                    Border = true,
                    BorderColour = Color.FromArgb(180, 95, 72, 52),
                };
                var note = r.Note ?? "";
                // Notes longer than 60 characters are cut to 57 plus an ellipsis. The row hint
                // still holds the full text.
                if (note.Length > 60) note = note.Substring(0, 57) + "…";
                var dtxt = "";
                // Ticks are turned into month and day. Tick values the DateTime constructor
                // rejects leave the date text empty instead of throwing.
                if (r.RatedTimeTicks > 0)
                {
                    try
                    {
                        dtxt = new DateTime(r.RatedTimeTicks).ToString("MM-dd");
                    }
                    catch { }
                }
                var noteOut = note + (dtxt.Length > 0 ? " (" + dtxt + ")" : "");
                row.Hint = r.HasRating ? (r.Note ?? "") : "Not rated yet.";
                // The lambda captures this iteration's r, so each row selects its own player.
                row.Click += (_, _) =>
                {
                    _peerSelectedName = r.Name ?? "";
                    _peerSelectedNameLabel.Text = _peerSelectedName.Length > 0
                        ? "Editing rating for: " + _peerSelectedName
                        : "Select a row above to edit.";
                    _peerSelectedNameLabel.ForeColour = _peerSelectedName.Length > 0 ? Color.Gold : Color.White;
                    SelectPeerRow(r);
                };

                var cx = 6;
                // Unrated rows are drawn in silver, and their scores show as "-" through FmtScore.
                var fg = r.HasRating ? Color.White : Color.Silver;
                var c0 = new MirLabel
                {
                    Parent = row,
                    Location = new Point(cx, 2),
                    Size = new Size(colName, 16),
                    AutoSize = false,
                    Text = r.Name ?? "",
                    ForeColour = fg,
                    NotControl = true
                };
                cx += colName;
                var hL = new MirLabel
                {
                    Parent = row,
                    Location = new Point(cx, 2),
                    Size = new Size(colH, 16),
                    AutoSize = false,
                    Text = FmtScore(r.Honesty),
                    ForeColour = fg,
                    NotControl = true
                };
                cx += colH;
                var fL = new MirLabel
                {
                    Parent = row,
                    Location = new Point(cx, 2),
                    Size = new Size(colH, 16),
                    AutoSize = false,
                    Text = FmtScore(r.Friendly),
                    ForeColour = fg,
                    NotControl = true
                };
                cx += colH;
                var shL = new MirLabel
                {
                    Parent = row,
                    Location = new Point(cx, 2),
                    Size = new Size(colH, 16),
                    AutoSize = false,
                    Text = FmtScore(r.Sharing),
                    ForeColour = fg,
                    NotControl = true
                };
                cx += colH;
                var uL = new MirLabel
                {
                    Parent = row,
                    Location = new Point(cx, 2),
                    Size = new Size(colH, 16),
                    AutoSize = false,
                    Text = FmtScore(r.Useful),
                    ForeColour = fg,
                    NotControl = true
                };
                cx += colH;
                var notL = new MirLabel
                {
                    Parent = row,
                    Location = new Point(cx, 2),
                    Size = new Size(Math.Max(10, pw - cx - 6), 16),
                    AutoSize = false,
                    Text = noteOut,
                    ForeColour = fg,
                    NotControl = true
                };
                y += PeerRowHeight;
            }

            // Local helper that adds one header caption at the running x and then advances x by
            // the column width, so the header captions line up with the row cells.
            MirLabel PeerRatingsHeaderMakeClickable(string caption, int width, PeerSortMode mode)
            {
                var label = new MirLabel
                {
                    Parent = header, Location = new Point(x, 2), Size = new Size(width, 16), AutoSize = false,
                    Text = caption, ForeColour = _peerSortMode == mode ? Color.Gold : Color.White, Sound = SoundList.ButtonA
                };
                label.Click += (_, _) =>
                {
                    // Clicking the active column again turns the order round.
                    if (_peerSortMode == mode) _peerSortDescending = !_peerSortDescending;
                    // Picking a different column keeps the current direction and only changes the
                    // sort key.
                    _peerSortMode = mode;
                    RefreshPeerRatingsTable();
                };
                x += width;
                return label;
            }
        }

        /// <summary>
        /// RatedTime is the first member, so it is the enum's default value.
        /// </summary>
        private enum PeerSortMode { RatedTime, Name, Honesty, Friendly, Sharing, Useful }

        /// <summary>
        /// Only scores from 1 to 5 are shown as digits. Anything else, including the 0 of an
        /// unrated row, shows "-".
        /// </summary>
        private static string FmtScore(byte v)
        {
            if (v < 1 || v > 5) return "-";
            return v.ToString();
        }
    }
}
