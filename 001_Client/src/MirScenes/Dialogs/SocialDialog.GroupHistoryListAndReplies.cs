/*
 * Shows a group's run history as a table, applies server replies to the social dialog's caches,
 * and fills the peer-rating editor and the live roll-ranking text. RequestGroupRunHistoryPage
 * sends a request. ReceiveGroupRunHistory later replaces _groupRunHistoryCache, stores the totals
 * and snapshot ticks, and calls RefreshGroupHistoryList, which filters, sorts, clamps the scroll
 * offset and rebuilds every row control. The static Receive handlers reach the live dialog through
 * GameScene.Scene and drop the packet when there is no dialog. The exception is the LFM map list,
 * which goes into a static cache first. Search text, sort mode, sort direction and scroll offset
 * are dialog fields, so any change to them takes effect on the next refresh.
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
using Font = System.Drawing.Font;

namespace Client.MirScenes.Dialogs
{
    public sealed partial class SocialDialog : MirImageControl
    {
        /// <summary>
        /// Loads a peer row's saved name, ratings and note into the rating editor. A null row does
        /// nothing.
        /// </summary>
        private void SelectPeerRow(PeerRatingRow r)
        {
            if (r == null) return;
            // A null name is stored as an empty string, so the label reads "Editing: " with
            // nothing after it.
            _peerSelectedName = r.Name ?? "";
            if (_peerSelectedNameLabel != null && !_peerSelectedNameLabel.IsDisposed)
                _peerSelectedNameLabel.Text = "Editing: " + _peerSelectedName;
            // Ratings 1..5 map to dropdown indexes 0..4 (Honesty 4 selects index 3). Any other
            // value leaves that dropdown's current selection alone, so it may still show the
            // previously selected row's rating.
            if (r.Honesty >= 1 && r.Honesty <= 5) _peerRateHonesty.SelectedIndex = r.Honesty - 1;
            if (r.Friendly >= 1 && r.Friendly <= 5) _peerRateFriendly.SelectedIndex = r.Friendly - 1;
            if (r.Sharing >= 1 && r.Sharing <= 5) _peerRateSharing.SelectedIndex = r.Sharing - 1;
            if (r.Useful >= 1 && r.Useful <= 5) _peerRateUseful.SelectedIndex = r.Useful - 1;
            // The note is copied only when the comment box exists and is not disposed. A null note
            // clears the box.
            if (_peerRateComment != null && !_peerRateComment.IsDisposed) _peerRateComment.Text = r.Note ?? "";
        }

        /// <summary>
        /// Asks the server for one page of run history starting at offset. Negative offsets are
        /// sent as 0.
        /// </summary>
        private void RequestGroupRunHistoryPage(int offset)
        {
            if (offset < 0) offset = 0;
            // The page size is fixed at 500 entries per request.
            const int pageSize = 500;
            // Only ask for new data; current rows stay visible until ReceiveGroupRunHistory replaces the cache.
            Network.Enqueue(new ClientPackets.RequestGroupRunHistory { Offset = offset, Count = pageSize });
            // The status text is overwritten by RefreshGroupHistoryList once the reply arrives.
            _historyStatusLabel.Text = "Loading...";
        }

        /// <summary>
        /// Rebuilds the header and the visible rows from _groupRunHistoryCache, applying the
        /// current search, sort mode, sort direction and scroll offset. It also rewrites the
        /// scroll-button visibility and the status line.
        /// </summary>
        private void RefreshGroupHistoryList()
        {
            // Nothing can be built until the panel exists.
            if (GroupHistoryListPanel == null) return;

            // The whole list is rebuilt on each refresh. Old row controls and their Click closures
            // are disposed and removed before new ones are added.
            foreach (var old in GroupHistoryListPanel.Controls.ToList())
                old.Dispose();
            GroupHistoryListPanel.Controls.Clear();
            // Column widths are fixed by default and add up to 840 pixels. tableW is the panel
            // width less 6 pixels of padding on each side, but never below 300.
            int panelWidth = GroupHistoryListPanel.Size.Width;
            int y = 0;
            int padX = 6;
            int tableW = Math.Max(300, panelWidth - padX * 2);
            int leaderW = 140;
            int durationW = 60;
            int killsW = 95;
            int goldW = 55;
            int itemsW = 120;
            int mapW = 140;
            int endW = 110;
            int rollsW = 120;
            int totalW = leaderW + durationW + killsW + goldW + itemsW + mapW + endW + rollsW;
            // When the columns do not fit, each is scaled down but kept at or above its minimum,
            // and Rolls takes what is left. For a 606-pixel panel, tableW is 594 and the scale is
            // about 0.707, so Leader and Map become 99, the others hit their minimums
            // (50/70/45/90/80), and Rolls gets max(90, 61) = 90. The minimums can therefore make
            // the row wider than tableW.
            if (totalW > tableW)
            {
                float scale = tableW / (float)totalW;
                leaderW = Math.Max(90, (int)(leaderW * scale));
                durationW = Math.Max(50, (int)(durationW * scale));
                killsW = Math.Max(70, (int)(killsW * scale));
                goldW = Math.Max(45, (int)(goldW * scale));
                itemsW = Math.Max(90, (int)(itemsW * scale));
                mapW = Math.Max(90, (int)(mapW * scale));
                endW = Math.Max(80, (int)(endW * scale));
                rollsW = Math.Max(90, tableW - (leaderW + durationW + killsW + goldW + itemsW + mapW + endW));
            }
            // Each column's X position is the previous column's X plus its width, starting at the
            // left padding.
            int leaderX = padX;
            int durationX = leaderX + leaderW;
            int killsX = durationX + durationW;
            int goldX = killsX + killsW;
            int itemsX = goldX + goldW;
            int mapX = itemsX + itemsW;
            int endX = mapX + mapW;
            int rollsX = endX + endW;

            // The filter is a trimmed, case-insensitive substring match. It checks leader, group,
            // start and end maps, end reason, the roll winners summary, and every start or end
            // member name. Null fields and null members count as empty text.
            IEnumerable<ServerPackets.GroupRunHistoryEntry> query = _groupRunHistoryCache;
            string filter = (_groupHistorySearch ?? "").Trim();
            if (!string.IsNullOrEmpty(filter))
            {
                query = query.Where(r =>
                    (r.LeaderName ?? "").IndexOf(filter, StringComparison.OrdinalIgnoreCase) >= 0
                    || (r.GroupName ?? "").IndexOf(filter, StringComparison.OrdinalIgnoreCase) >= 0
                    || (r.StartMapName ?? "").IndexOf(filter, StringComparison.OrdinalIgnoreCase) >= 0
                    || (r.EndMapName ?? "").IndexOf(filter, StringComparison.OrdinalIgnoreCase) >= 0
                    || (r.EndReason ?? "").IndexOf(filter, StringComparison.OrdinalIgnoreCase) >= 0
                    || (r.LootRollWinnersSummary ?? "").IndexOf(filter, StringComparison.OrdinalIgnoreCase) >= 0
                    || (r.MembersStart != null && r.MembersStart.Any(m => (m?.Name ?? "").IndexOf(filter, StringComparison.OrdinalIgnoreCase) >= 0))
                    || (r.MembersEnd != null && r.MembersEnd.Any(m => (m?.Name ?? "").IndexOf(filter, StringComparison.OrdinalIgnoreCase) >= 0))
                );
            }

            // Sort modes 1–5 order by gold, kills, bosses then sub-bosses, duration, and roll
            // count. Ties always fall back to newest StartTicks first, whatever the direction. Any
            // other mode keeps the order in which the server sent the runs.
            bool desc = _groupHistorySortDescending;
            switch (_groupHistorySortMode)
            {
                case 1:
                    query = desc
                        ? query.OrderByDescending(r => r.GoldCollected).ThenByDescending(r => r.StartTicks)
                        : query.OrderBy(r => r.GoldCollected).ThenByDescending(r => r.StartTicks);
                    break;
                case 2:
                    query = desc
                        ? query.OrderByDescending(r => r.MonstersKilled).ThenByDescending(r => r.StartTicks)
                        : query.OrderBy(r => r.MonstersKilled).ThenByDescending(r => r.StartTicks);
                    break;
                case 3:
                    query = desc
                        ? query.OrderByDescending(r => r.BossesKilled).ThenByDescending(r => r.SubBossesKilled).ThenByDescending(r => r.StartTicks)
                        : query.OrderBy(r => r.BossesKilled).ThenBy(r => r.SubBossesKilled).ThenByDescending(r => r.StartTicks);
                    break;
                case 4:
                    query = desc
                        ? query.OrderByDescending(r => r.DurationSeconds).ThenByDescending(r => r.StartTicks)
                        : query.OrderBy(r => r.DurationSeconds).ThenByDescending(r => r.StartTicks);
                    break;
                case 5:
                    query = desc
                        ? query.OrderByDescending(r => r.LootRollsTotal).ThenByDescending(r => r.StartTicks)
                        : query.OrderBy(r => r.LootRollsTotal).ThenByDescending(r => r.StartTicks);
                    break;
                default:
                    break;
            }

            // The scroll offset is clamped to the filtered count. With 30 matches and 10 visible
            // rows the largest offset is 20. If a new search leaves 5 matches, the offset drops to
            // 0.
            List<ServerPackets.GroupRunHistoryEntry> list = query.ToList();
            _groupHistoryScrollOffset = Math.Min(
                _groupHistoryScrollOffset,
                Math.Max(0, list.Count - _groupHistoryVisibleRows));
            // Keeps the offset non-negative even if it was negative before the refresh.
            if (_groupHistoryScrollOffset < 0) _groupHistoryScrollOffset = 0;

            // The scroll buttons appear only when the filtered list has more rows than fit.
            bool histScrollable = list.Count > _groupHistoryVisibleRows;
            if (_historyScrollUp != null) _historyScrollUp.Visible = histScrollable;
            if (_historyScrollDown != null) _historyScrollDown.Visible = histScrollable;

            // Header row
            var headerRow = new MirControl
            {
                Parent = GroupHistoryListPanel,
                Location = new Point(0, y),
                Size = new Size(panelWidth, GroupHistoryRowHeight),
                DrawControlTexture = true,
                BackColour = SocialPanelBackColour,
                Border = false
            };
            // Wheel events are wired on the header and on every row, so scrolling works wherever
            // the pointer sits over the table.
            headerRow.MouseWheel += GroupHistoryList_MouseWheel;
            var hLeader = new MirLabel { Parent = headerRow, Location = new Point(leaderX, 4), Size = new Size(leaderW, 16), AutoSize = false, Text = "Leader/Group", ForeColour = Color.Gold, NotControl = true };
            var hDur = new MirLabel { Parent = headerRow, Location = new Point(durationX, 4), Size = new Size(durationW, 16), AutoSize = false, Text = "Duration", ForeColour = Color.Gold, NotControl = true };
            var hKills = new MirLabel { Parent = headerRow, Location = new Point(killsX, 4), Size = new Size(killsW, 16), AutoSize = false, Text = "Kills (B/SB)", ForeColour = Color.Gold, NotControl = true };
            var hGold = new MirLabel { Parent = headerRow, Location = new Point(goldX, 4), Size = new Size(goldW, 16), AutoSize = false, Text = "Gold", ForeColour = Color.Gold, NotControl = true };
            var hItems = new MirLabel { Parent = headerRow, Location = new Point(itemsX, 4), Size = new Size(itemsW, 16), AutoSize = false, Text = "Items (C/R/L/M/G/A)", ForeColour = Color.Gold, NotControl = true };
            var hMap = new MirLabel { Parent = headerRow, Location = new Point(mapX, 4), Size = new Size(mapW, 16), AutoSize = false, Text = "Map", ForeColour = Color.Gold, NotControl = true };
            var hEnd = new MirLabel { Parent = headerRow, Location = new Point(endX, 4), Size = new Size(endW, 16), AutoSize = false, Text = "End reason", ForeColour = Color.Gold, NotControl = true };
            var hRolls = new MirLabel { Parent = headerRow, Location = new Point(rollsX, 4), Size = new Size(rollsW, 16), AutoSize = false, Text = "Rolls", ForeColour = Color.Gold, NotControl = true };
            // Data rows start one row height below the header.
            y += GroupHistoryRowHeight;

            // Number of rows to draw from the offset. With 25 matches, offset 20 and 10 visible
            // rows, only 5 are drawn.
            int visible = Math.Min(_groupHistoryVisibleRows, Math.Max(0, list.Count - _groupHistoryScrollOffset));
            for (int i = 0; i < visible; i++)
            {
                ServerPackets.GroupRunHistoryEntry r = list[_groupHistoryScrollOffset + i];
                // Each data row is a fresh control, with alternating shades based on its position
                // on screen rather than its index in the list.
                var row = new MirControl
                {
                    Parent = GroupHistoryListPanel,
                    Location = new Point(0, y),
                    Size = new Size(panelWidth, GroupHistoryRowHeight),
                    DrawControlTexture = true,
                    BackColour = (i % 2 == 0) ? Color.FromArgb(255, 31, 31, 31) : Color.FromArgb(255, 26, 26, 26),
                    Border = false
                };
                row.MouseWheel += GroupHistoryList_MouseWheel;
                // Shows "Leader (Group)", or only the leader name when there is no group name.
                string leaderGroup = r.LeaderName + (string.IsNullOrEmpty(r.GroupName) ? "" : " (" + r.GroupName + ")");
                // Formats the duration as minutes:seconds, so 754 becomes "12:34". Runs of 100
                // minutes or more show more minute digits, so 6000 seconds becomes "100:00".
                string durPart = string.Format("{0:D2}:{1:D2}", r.DurationSeconds / 60, r.DurationSeconds % 60);
                string killsPart = string.Format("{0} ({1}/{2})", r.MonstersKilled, r.BossesKilled, r.SubBossesKilled);
                string goldPart = string.Format("{0}", r.GoldCollected);
                string itemPart = string.Format("{0}/{1}/{2}/{3}/{4}/{5}",
                    r.ItemsCommon, r.ItemsRare, r.ItemsLegendary, r.ItemsMythical, r.ItemsGodly, r.ItemsAncient);
                // mapPart shows "start→end" for the hint and details. The table cell instead shows
                // only the end map, or the start map when no end map is set.
                string mapPart = !string.IsNullOrEmpty(r.EndMapName)
                    ? (r.StartMapName + "→" + r.EndMapName)
                    : (r.StartMapName ?? "");
                string endMapPart = !string.IsNullOrEmpty(r.EndMapName) ? (r.EndMapName ?? "") : (r.StartMapName ?? "");
                // A missing end reason shows as "-". An end reason of "In progress" (any case)
                // marks the run as live with a "[LIVE] " prefix on the leader cell.
                string endPart = string.IsNullOrEmpty(r.EndReason) ? "-" : r.EndReason;
                string livePrefix = string.Equals(endPart, "In progress", StringComparison.OrdinalIgnoreCase) ? "[LIVE] " : "";
                // Zero or negative roll counts show "-". Otherwise the cell shows the count
                // followed by the winners summary.
                string rollsPart = r.LootRollsTotal <= 0
                    ? "-"
                    : string.Format("{0}: {1}", r.LootRollsTotal, r.LootRollWinnersSummary ?? "");

                var cLeader = new MirLabel { Parent = row, Location = new Point(leaderX, 4), Size = new Size(leaderW, 16), AutoSize = false, Text = livePrefix + leaderGroup, ForeColour = Color.White, NotControl = true };
                var cDur = new MirLabel { Parent = row, Location = new Point(durationX, 4), Size = new Size(durationW, 16), AutoSize = false, Text = durPart, ForeColour = Color.White, NotControl = true };
                var cKills = new MirLabel { Parent = row, Location = new Point(killsX, 4), Size = new Size(killsW, 16), AutoSize = false, Text = killsPart, ForeColour = Color.White, NotControl = true };
                var cGold = new MirLabel { Parent = row, Location = new Point(goldX, 4), Size = new Size(goldW, 16), AutoSize = false, Text = goldPart, ForeColour = Color.White, NotControl = true };
                var cItems = new MirLabel { Parent = row, Location = new Point(itemsX, 4), Size = new Size(itemsW, 16), AutoSize = false, Text = itemPart, ForeColour = Color.White, NotControl = true };
                var cMap = new MirLabel { Parent = row, Location = new Point(mapX, 4), Size = new Size(mapW, 16), AutoSize = false, Text = endMapPart, ForeColour = Color.White, NotControl = true };
                var cEnd = new MirLabel { Parent = row, Location = new Point(endX, 4), Size = new Size(endW, 16), AutoSize = false, Text = endPart, ForeColour = Color.White, NotControl = true };
                var cRolls = new MirLabel { Parent = row, Location = new Point(rollsX, 4), Size = new Size(rollsW, 16), AutoSize = false, Text = rollsPart, ForeColour = Color.White, NotControl = true };

                // Tooltip text: compact hint + full details
                string membersStart = (r.MembersStart != null && r.MembersStart.Count > 0)
                    ? string.Join(", ", r.MembersStart.Select(m => string.Format("{0} (Lv{1})", m.Name, m.Level)))
                    : (r.LeaderName ?? "");
                // When a member list is null or empty, the start list falls back to the leader's
                // name and the end list falls back to "-".
                string membersEnd = (r.MembersEnd != null && r.MembersEnd.Count > 0)
                    ? string.Join(", ", r.MembersEnd.Select(m => string.Format("{0} (Lv{1})", m.Name, m.Level)))
                    : "-";
                string lootModeName = GetLootModeName(r.LootMode);
                // Only GoldLootMode 1 is shown as Split. Every other value reads as Free for all.
                string goldModeName = r.GoldLootMode == 1 ? "Split" : "Free for all";
                string rollDetail = r.LootRollsTotal > 0
                    ? string.Format("{0} | {1}", r.LootRollsTotal, r.LootRollWinnersSummary)
                    : "0";

                // The hover hint repeats the row data with more fields, such as run id, activity,
                // level range, map changes and member lists. It ends by pointing to the click
                // details.
                row.Hint =
                    string.Format("Group Run #{0}\n", r.RunId) +
                    string.Format("Leader: {0}\n", r.LeaderName) +
                    string.Format("Group: {0}\n", string.IsNullOrEmpty(r.GroupName) ? "-" : r.GroupName) +
                    string.Format("Activity: {0}\n", GetActivityName(r.Activity)) +
                    string.Format("Loot: {0} | Gold: {1}\n", lootModeName, goldModeName) +
                    string.Format("Levels: {0}-{1} | Max: {2}\n", r.MinLevel, r.MaxLevel, r.MaxMembers) +
                    string.Format("Duration: {0}\n", durPart) +
                    string.Format("Kills: {0} (Boss {1} / Sub {2})\n", r.MonstersKilled, r.BossesKilled, r.SubBossesKilled) +
                    string.Format("Gold: {0}\n", r.GoldCollected) +
                    string.Format("Items: {0}\n", itemPart) +
                    string.Format("Start map: {0}\n", r.StartMapName) +
                    string.Format("End map: {0}\n", r.EndMapName) +
                    string.Format("Map: {0} (changes {1})\n", mapPart, r.MapChanges) +
                    string.Format("End: {0}\n", string.IsNullOrEmpty(endPart) ? "-" : endPart) +
                    string.Format("Rolls: {0}\n", rollDetail) +
                    string.Format("Members (start): {0}\n", membersStart) +
                    string.Format("Members (end): {0}\n", membersEnd) +
                    "Click for full details.";

                // The click handler captures this row's entry and its prebuilt strings, so the
                // details match what the row showed when it was built. The handler is discarded
                // with the row on the next refresh.
                row.Click += (o, e) =>
                {
                    string detail =
                        string.Format("Run #{0}\n\n", r.RunId) +
                        string.Format("Leader: {0}\n", r.LeaderName) +
                        string.Format("Group: {0}\n", string.IsNullOrEmpty(r.GroupName) ? "-" : r.GroupName) +
                        string.Format("Activity: {0}\n", GetActivityName(r.Activity)) +
                        string.Format("Loot: {0}\n", lootModeName) +
                        string.Format("Gold: {0}\n", goldModeName) +
                        string.Format("Levels: {0}-{1} | Max: {2}\n\n", r.MinLevel, r.MaxLevel, r.MaxMembers) +
                        string.Format("Duration: {0}\n", durPart) +
                        string.Format("Kills: {0} (Boss {1} / Sub {2})\n", r.MonstersKilled, r.BossesKilled, r.SubBossesKilled) +
                        string.Format("Gold: {0}\n", r.GoldCollected) +
                        string.Format("Items: {0}\n", itemPart) +
                        string.Format("Map: {0} (changes {1})\n", mapPart, r.MapChanges) +
                        string.Format("End: {0}\n", string.IsNullOrEmpty(endPart) ? "-" : endPart) +
                        string.Format("Rolls: {0}\n\n", rollDetail) +
                        string.Format("Members (start):\n{0}\n\n", membersStart) +
                        string.Format("Members (end):\n{0}", membersEnd);
                    ShowGroupRunDetailDialog(string.Format("Run #{0}", r.RunId), detail);
                };
                y += GroupHistoryRowHeight;
            }

            // The status line is built from the filtered list, the server's total count, the
            // snapshot time and whether any run is live.
            if (_historyStatusLabel != null)
            {
                // First and last row numbers are 1-based and are both 0 for an empty list.
                int firstRow = list.Count == 0 ? 0 : _groupHistoryScrollOffset + 1;
                int lastRow = list.Count == 0 ? 0 : _groupHistoryScrollOffset + visible;
                string rangeText;
                // With total 1200, 40 matches, 10 visible rows and offset 10, this reads "Showing
                // 11-20 of 40 (loaded 1200 total)." When everything fits, it reads "Showing N of
                // total."
                if (_groupRunHistoryTotalCount <= 0)
                    rangeText = "No history yet.";
                else if (list.Count <= _groupHistoryVisibleRows)
                    rangeText = string.Format("Showing {0} of {1}.", list.Count, _groupRunHistoryTotalCount);
                else
                    rangeText = string.Format("Showing {0}-{1} of {2}{3}{4}.", 
                        firstRow, lastRow, list.Count,
                        _groupRunHistoryTotalCount > list.Count ? string.Format(" (loaded {0} total)", _groupRunHistoryTotalCount) : "",
                        "");
                string snapshotLabel = "";
                // The server snapshot is read as DateTime ticks and shown as a long time. Tick
                // values DateTime rejects throw, the exception is swallowed, and the "Updated"
                // part is then left out.
                if (_lastGroupHistoryServerTicks > 0)
                {
                    try { snapshotLabel = " | Updated " + new DateTime(_lastGroupHistoryServerTicks).ToString("T"); }
                    catch { }
                }
                // The live hint checks the whole cache rather than the filtered list, so it shows
                // even when the search hides the live run.
                string liveHint = _groupRunHistoryCache.Any(r => string.Equals(r.EndReason, "In progress", StringComparison.OrdinalIgnoreCase))
                    ? " | [LIVE] refreshes ~3s while tab open"
                    : "";
                _historyStatusLabel.Text = rangeText + snapshotLabel + liveHint;
            }

        }

        /// <summary>
        /// Applies a run-history reply. It replaces the cache instead of appending, then records
        /// total count, offset and snapshot ticks before redrawing.
        /// </summary>
        public static void ReceiveGroupRunHistory(ServerPackets.GroupRunHistory p)
        {
            var dlg = GameScene.Scene?.SocialDialog;
            if (dlg == null) return;
            dlg._groupRunHistoryCache.Clear();
            // A null run list leaves the cache empty, but the totals and ticks from the packet are
            // still stored.
            if (p.Runs != null)
                dlg._groupRunHistoryCache.AddRange(p.Runs);
            dlg._groupRunHistoryTotalCount = p.TotalCount;
            dlg._groupRunHistoryOffset = p.Offset;
            dlg._lastGroupHistoryServerTicks = p.ServerSnapshotTicks;
            dlg.RefreshGroupHistoryList();
        }

        /// <summary>
        /// Forwards live roll rankings to the dialog when one exists. Otherwise the packet is
        /// dropped.
        /// </summary>
        public static void ReceiveLiveGroupRollRankings(ServerPackets.LiveGroupRollRankings p)
        {
            GameScene.Scene?.SocialDialog?.ApplyLiveGroupRollRankings(p);
        }

        /// <summary>
        /// Writes one of three messages into the rankings body: no active data, active but no wins
        /// yet, or the resolved roll count with per-player wins. Does nothing if the body is
        /// missing or the packet is null.
        /// </summary>
        internal void ApplyLiveGroupRollRankings(ServerPackets.LiveGroupRollRankings p)
        {
            if (_rollRankingsBody == null) return;
            if (p == null) return;
            // When rankings are inactive, the hint depends on whether GroupDialog.GroupList has
            // more than one entry, that is, whether the player appears to be in a group.
            if (!p.Active)
            {
                _rollRankingsBody.ForeColour = Color.LightGray;
                _rollRankingsBody.Text = GroupDialog.GroupList.Count > 1
                    ? "No roll ranking data for this party yet (starts when the leader has an LFM listing and rollable loot is won)."
                    : "Join a group to see live roll win tallies for the current run.";
                return;
            }
            // An active ranking with no rolls, or a blank summary, still shows the grey "no wins
            // yet" text.
            if (p.TotalRolls <= 0 || string.IsNullOrWhiteSpace(p.Summary))
            {
                _rollRankingsBody.ForeColour = Color.LightGray;
                _rollRankingsBody.Text = "No roll wins recorded yet. Uses Roll System on the group listing and items marked rollable.";
                return;
            }
            _rollRankingsBody.ForeColour = Color.White;
            _rollRankingsBody.Text = string.Format("{0} roll(s) resolved — wins by player: {1}", p.TotalRolls, p.Summary);
        }

        /// <summary>
        /// Replaces the LFM listing cache and redraws the Find Groups list.
        /// </summary>
        public static void ReceiveLFMListings(List<ServerPackets.LFMListingEntry> list)
        {
            var dlg = GameScene.Scene?.SocialDialog;
            if (dlg == null) return;
            dlg.LFMListingsCache.Clear();
            if (list != null)
            {
                string meName = MapObject.User?.Name ?? "";
                // Listings led by the current user (matched by name, ignoring case) come first,
                // then newest PostedTimeTicks first. Without a known user name, the server's order
                // is kept.
                if (!string.IsNullOrEmpty(meName))
                    dlg.LFMListingsCache.AddRange(list.OrderByDescending(x => string.Equals(x.LeaderName, meName, StringComparison.OrdinalIgnoreCase)).ThenByDescending(x => x.PostedTimeTicks));
                else
                    dlg.LFMListingsCache.AddRange(list);
            }
            dlg.RefreshFindGroupsList();
        }

        /// <summary>
        /// Replaces the nearby-players cache and redraws that list. A null list leaves it empty.
        /// </summary>
        public static void ReceiveNearbyPlayers(List<ServerPackets.NearbyPlayerEntry> list)
        {
            var dlg = GameScene.Scene?.SocialDialog;
            if (dlg == null) return;
            dlg.NearbyPlayersCache.Clear();
            if (list != null) dlg.NearbyPlayersCache.AddRange(list);
            dlg.RefreshNearbyPlayersList();
        }

        /// <summary>
        /// The map list cache is static, so it is filled even when no social dialog exists. Only
        /// the notification needs the dialog.
        /// </summary>
        public static void ReceiveLFMMapList(List<ServerPackets.LFMMapListEntry> maps)
        {
            LFMMapListCache.Clear();
            if (maps != null) LFMMapListCache.AddRange(maps);
            GameScene.Scene?.SocialDialog?.OnLFMMapListCacheUpdated();
        }

        /// <summary>
        /// Runs the meeting-map refresh callback only if one has been assigned.
        /// </summary>
        internal void OnLFMMapListCacheUpdated() => _refreshCreateGroupMeetingMaps?.Invoke();

        /// <summary>Keep the expanded list above the host dialog; sort its items.</summary>
        private static void FixDropDownDrawOrder(MirDropDownBox dd, MirControl hostDialog)
        {
            if (dd == null || hostDialog == null) return;
            dd.Sort = true;
            // Before each draw, while the list is open, this raises the dropdown and then the host
            // dialog to the front. Each call attaches another handler, so calling it twice for the
            // same box runs this twice per draw.
            dd.BeforeDraw += (o, e) =>
            {
                if (dd.IsListOpen)
                {
                    dd.BringToFront();
                    hostDialog.BringToFront();
                }
            };
        }
        /// <summary>
        /// Maps loot mode bytes 0–2 to display names. Any other value shows as "Other".
        /// </summary>
        private static string GetLootModeName(byte lootMode)
        {
            switch (lootMode)
            {
                case 0: return "Free for all";
                case 1: return "Leader picks up & shares";
                case 2: return "Roll system";
                default: return "Other";
            }
        }

    }
}
