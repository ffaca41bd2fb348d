/*
 * Runs the social dialog's tab switching and the per-frame refresh of its group tab, and builds
 * the group run history panel and the scrollable run detail popup. The three BeforeDraw handlers
 * each return at once unless _currentTab equals their tab index. They throttle server requests
 * with CMain.Time deadlines: 5 s for nearby players, 3 or 8 s for history, 15 s for roll rankings.
 * SwitchTab sets _currentTab, swaps panel visibility and tab images, and sends the first requests
 * for the opened tab. The history list is filtered by _groupHistorySearch and windowed by
 * _groupHistoryScrollOffset before RefreshGroupHistoryList redraws it. The detail popup shows a
 * window of body lines from _groupRunDetailScrollIndex, kept in step with a draggable position
 * bar.
 */
using System;
using System.Linq;
using System.Windows.Forms;
using Client.MirControls;
using Client.MirGraphics;
using Client.MirNetwork;
using Client.MirObjects;
using Client.MirScenes;
using ClientPackets;
using Client.MirSounds;
using static Client.MirScenes.GameScene;
using S = ServerPackets;
using C = ClientPackets;
using System.Drawing;

namespace Client.MirScenes.Dialogs
{
    public sealed partial class SocialDialog : MirImageControl
    {
        #region Methods

        /// <summary>
        /// Returns the member cap for the current group. It starts at 15 and only changes when a
        /// cached LFM listing has a leader name matching the group's first member, ignoring case,
        /// and a positive MaxMembers. For example, leader "Ann" with a listing of MaxMembers 8
        /// gives 8, and no group or no listing gives 15. Any exception while reading the cache
        /// leaves max as it stands, so callers still get a number.
        /// </summary>
        private byte GetActiveGroupMaxMembers()
        {
            byte max = 15;

            try
            {
                // The first entry of GroupList is treated as the leader everywhere in this file.
                if (GroupDialog.GroupList.Count <= 0)
                    return max;

                string leader = GroupDialog.GroupList[0].PlayerName;
                if (string.IsNullOrEmpty(leader))
                    return max;

                var match = LFMListingsCache?.FirstOrDefault(x => string.Equals(x.LeaderName, leader, StringComparison.OrdinalIgnoreCase));
                if (match != null && match.MaxMembers > 0)
                    max = match.MaxMembers;
            }
            catch { /* ignore */ }

            return max;
        }

        /// <summary>
        /// Sends an AddMember request for a given name without prompting, at most once per 5000 ms
        /// of CMain.Time. The deadline is set before the cap and leader checks, so a rejected
        /// attempt also blocks the next one for five seconds.
        /// </summary>
        public void AddMember(string name)
        {
            if (CMain.Time < _nextAddTime) return;
            _nextAddTime = CMain.Time + 5000;

            if (GroupDialog.GroupList.Count >= GetActiveGroupMaxMembers())
            {
                GameScene.Scene.ChatDialog.ReceiveChat("Your group already has the maximum number of members.", ChatType.System);
                return;
            }

            // An empty group skips the leader check. Otherwise only the player whose name equals
            // the first entry, by ordinal comparison, may invite.
            if ((GroupDialog.GroupList.Count > 0) && (GroupDialog.GroupList[0].PlayerName != MapObject.User.Name))
            {
                GameScene.Scene.ChatDialog.ReceiveChat("You are not the leader of your group.", ChatType.System);
                return;
            }

            Network.Enqueue(new AddMember { Name = name });
        }
        /// <summary>
        /// Runs only while the friends-and-group tab (0) is shown. It refreshes blacklist state,
        /// the applicant queue, button images and visibility, member labels with their summary-hide
        /// checkboxes, the member count, the summary options and the meeting point. It also polls
        /// live roll rankings.
        /// </summary>
        private void SocialDialog_BeforeDraw(object sender, EventArgs e)
        {
            if (_currentTab != 0)
                return;

            // A failure while reading the friend dialog is swallowed so the rest of the refresh
            // still runs.
            try
            {
                var fd = GameScene.Scene?.FriendDialog;
                if (fd != null)
                    _friendBlacklistSelected = fd.IsBlacklistSelected;
            }
            catch { /* ignore */ }

            UpdateFriendTabOverlay();

            GameScene.Scene?.LfmApplicantDialog?.RefreshQueue();

            // Once the player is in a group, any remembered leader they applied to is cleared.
            if (GroupDialog.GroupList.Count > 0)
                _activeAppliedLeader = null;

            if (GroupDialog.GroupList.Count == 0)
            {
                AddButton.Index = 108;
                AddButton.HoverIndex = 109;
                AddButton.PressedIndex = 107;
                LeaderLabel.Index = 110;
            }
            else
            {
                AddButton.Index = 108;
                AddButton.HoverIndex = 109;
                AddButton.PressedIndex = 107;
                LeaderLabel.Index = 110;
            }

            // Add and Del are visible to the leader or to a player with no group. The vote button
            // needs at least two members.
            if (GroupDialog.GroupList.Count > 0 && GroupDialog.GroupList[0].PlayerName != MapObject.User.Name)
            {
                AddButton.Visible = false;
                DelButton.Visible = false;
                LeaderLabel.Visible = false;
                if (_voteNewLeaderBtn != null)
                    _voteNewLeaderBtn.Visible = false;
            }
            else
            {
                AddButton.Visible = true;
                DelButton.Visible = true;
                if (_voteNewLeaderBtn != null)
                    _voteNewLeaderBtn.Visible = GroupDialog.GroupList.Count >= 2;
            }

            // This recomputes the label hidden above: the leader label shows whenever any group
            // exists, for leaders and non-leaders alike.
            LeaderLabel.Visible = GroupDialog.GroupList.Count > 0;

            // The switch button art follows AllowGroup: indices 117–119 when grouping is allowed,
            // 114–116 when it is not.
            if (GroupDialog.AllowGroup)
            {
                SwitchButton.Index = 117;
                SwitchButton.HoverIndex = 118;
                SwitchButton.PressedIndex = 119;
            }
            else
            {
                SwitchButton.Index = 114;
                SwitchButton.HoverIndex = 115;
                SwitchButton.PressedIndex = 116;
            }

            // The hide-session sync runs before the loop below reads
            // Settings.HiddenGroupSummaryPlayers for each member.
            SyncGroupSummaryHideSession();
            // Label slots past the member count are blanked and hidden.
            for (int i = 0; i < GroupMembers.Length; i++)
            {
                bool inGroup = i < GroupDialog.GroupList.Count;
                GroupMembers[i].Text = inGroup ? GroupDialog.GroupList[i].PlayerName : string.Empty;
                GroupMembers[i].Visible = inGroup;

                if (_groupSummaryHideChecks != null && i < _groupSummaryHideChecks.Length &&
                    _groupSummaryHideChecks[i] != null && !_groupSummaryHideChecks[i].IsDisposed)
                {
                    // A hide checkbox shows only for other members; the player's own row is
                    // matched by name, ignoring case. Checked means the name is absent from
                    // HiddenGroupSummaryPlayers.
                    bool isSelf = inGroup && !string.IsNullOrEmpty(MapObject.User?.Name) &&
                                  string.Equals(GroupMembers[i].Text, MapObject.User.Name, StringComparison.OrdinalIgnoreCase);
                    _groupSummaryHideChecks[i].Visible = inGroup && !isSelf;
                    _groupSummaryHideChecks[i].Checked = inGroup && !Settings.HiddenGroupSummaryPlayers.Contains(GroupMembers[i].Text);
                }
            }

            // This repeats the cap lookup without a try/catch. For example, 3 members with a
            // listing MaxMembers of 6 shows "3 / 6", and with no listing it shows "3 / 15".
            byte gMax = 15;
            if (GroupDialog.GroupList.Count > 0)
            {
                string leader = GroupDialog.GroupList[0].PlayerName;
                var match = LFMListingsCache?.FirstOrDefault(x => string.Equals(x.LeaderName, leader, StringComparison.OrdinalIgnoreCase));
                if (match != null && match.MaxMembers > 0)
                    gMax = match.MaxMembers;
            }

            GroupCount.Text = $"{GroupDialog.GroupList.Count} / {gMax}";
            RefreshGroupMemberHints();

            // The level, class, location, HP and MP options and their labels are hidden together
            // when the summary dialog is turned off in settings.
            bool sumVis = !Settings.HideGroupSummaryDialog;
            if (_summaryShowLevel != null) _summaryShowLevel.Visible = sumVis;
            if (_summaryShowLevelLabel != null) _summaryShowLevelLabel.Visible = sumVis;
            if (_summaryShowClass != null) _summaryShowClass.Visible = sumVis;
            if (_summaryShowClassLabel != null) _summaryShowClassLabel.Visible = sumVis;
            if (_summaryShowLocation != null) _summaryShowLocation.Visible = sumVis;
            if (_summaryShowLocationLabel != null) _summaryShowLocationLabel.Visible = sumVis;
            if (_summaryShowHP != null) _summaryShowHP.Visible = sumVis;
            if (_summaryShowHPLabel != null) _summaryShowHPLabel.Visible = sumVis;
            if (_summaryShowMP != null) _summaryShowMP.Visible = sumVis;
            if (_summaryShowMPLabel != null) _summaryShowMPLabel.Visible = sumVis;

            // Meeting point display (shows map name and coordinates)
            if (MeetingPointLabel != null)
            {
                // The label shows only when the meeting point is enabled and its map index is zero
                // or more. Without a cached title it falls back to the number, e.g. "Meet at: Map
                // 12 (100, 200)".
                if (MeetingPointEnabled && MeetingPointMapIndex >= 0)
                {
                    // Try to get map name from cached map list
                    string mapName = LFMMapListCache?.FirstOrDefault(m => m.MapIndex == MeetingPointMapIndex)?.Title;
                    string displayMapName = !string.IsNullOrEmpty(mapName) ? mapName : $"Map {MeetingPointMapIndex}";

                    MeetingPointLabel.Text = $"Meet at: {displayMapName} ({MeetingPointX}, {MeetingPointY})";
                    MeetingPointLabel.Visible = true;
                }
                else
                {
                    MeetingPointLabel.Visible = false;
                }
            }

            // Show removal button only if player is group leader and meeting point is set
            if (_removeMeetingPointBtn != null)
            {
                // Here the leader is matched ignoring case, and a missing user name gives false.
                bool isLeader = GroupDialog.GroupList.Count > 0 &&
                               string.Equals(GroupDialog.GroupList[0].PlayerName, MapObject.User?.Name, StringComparison.OrdinalIgnoreCase);
                _removeMeetingPointBtn.Visible = isLeader && MeetingPointMapIndex >= 0 && MeetingPointEnabled;
            }

            // Refresh live roll rankings while the group tab is visible.
            if (GroupDialog.GroupList.Count > 1 && CMain.Time >= _nextLiveRollRankingsRequest)
            {
                _nextLiveRollRankingsRequest = CMain.Time + 15000;
                Network.Enqueue(new ClientPackets.RequestLiveGroupRollRankings());
            }
        }

        /// <summary>
        /// While the Find Groups tab (1) is shown, this asks for nearby players every 5000 ms.
        /// SwitchTab zeroes the deadline so polling starts on the next frame.
        /// </summary>
        private void FindGroups_BeforeDraw(object sender, EventArgs e)
        {
            if (_currentTab != 1)
                return;

            if (CMain.Time < _nextNearbyPlayersRefreshTime)
                return;

            _nextNearbyPlayersRefreshTime = CMain.Time + 5000;
            Network.Enqueue(new ClientPackets.RequestNearbyPlayers());
        }

        /// <summary>
        /// While the history tab (2) is shown, this re-requests the current page. It polls every
        /// 3000 ms if any cached run has EndReason "In progress" (ignoring case), and every 8000 ms
        /// otherwise.
        /// </summary>
        private void GroupHistory_BeforeDraw(object sender, EventArgs e)
        {
            if (_currentTab != 2)
                return;

            if (CMain.Time < _nextGroupHistoryRefreshTime)
                return;

            bool hasOpenRun = _groupRunHistoryCache.Any(r =>
                string.Equals(r.EndReason, "In progress", StringComparison.OrdinalIgnoreCase));
            int delayMs = hasOpenRun ? 3000 : 8000;

            _nextGroupHistoryRefreshTime = CMain.Time + delayMs;
            RequestGroupRunHistoryPage(_groupRunHistoryOffset);
        }

        /// <summary>
        /// Applies the same cap and leader checks as the named overload, without the 5-second
        /// throttle. It then prompts for a name, and OK sends whatever text is in the box and
        /// disposes it.
        /// </summary>
        private void AddMember()
        {
            if (GroupDialog.GroupList.Count >= GetActiveGroupMaxMembers())
            {
                GameScene.Scene.ChatDialog.ReceiveChat("Your group already has the maximum number of members.", ChatType.System);
                return;
            }

            if ((GroupDialog.GroupList.Count > 0) && (GroupDialog.GroupList[0].PlayerName != MapObject.User.Name))
            {
                GameScene.Scene.ChatDialog.ReceiveChat("You are not the leader of your group.", ChatType.System);
                return;
            }

            MirInputBox inputBox = new MirInputBox(GameLanguage.GroupAddEnterName);

            inputBox.OKButton.Click += (o, e) =>
            {
                Network.Enqueue(new AddMember { Name = inputBox.InputTextBox.Text });
                inputBox.Dispose();
            };
            inputBox.Show();
        }

        /// <summary>
        /// Removal checks only leadership, not the member count. With no group the prompt still
        /// opens.
        /// </summary>
        private void DelMember()
        {

            if (GroupDialog.GroupList.Count > 0 && GroupDialog.GroupList[0].PlayerName != MapObject.User.Name)
            {
                GameScene.Scene.ChatDialog.ReceiveChat("You are not the leader of your group.", ChatType.System);
                return;
            }

            MirInputBox inputBox = new MirInputBox(GameLanguage.GroupRemoveEnterName);

            inputBox.OKButton.Click += (o, e) =>
            {
                Network.Enqueue(new DelMember { Name = inputBox.InputTextBox.Text });
                inputBox.Dispose();
            };
            inputBox.Show();
        }

        /// <summary>
        /// Tab indices are 0 friends and group, 1 find groups, 2 group history and 3 peer notes.
        /// Leaving the history tab closes the run detail popup.
        /// </summary>
        private void SwitchTab(int tab)
        {
            if (tab != 2)
                HideGroupRunDetailDialog();

            _currentTab = tab;
            
            FriendsAndGroupPanel.Visible = (tab == 0);
            FindGroupsPanel.Visible = (tab == 1);
            if (GroupHistoryPanel != null) GroupHistoryPanel.Visible = (tab == 2);
            if (PeerNotesPanel != null) PeerNotesPanel.Visible = (tab == 3);
            // Re-applying the current suppression flag makes the search box follow the history
            // panel's new visibility.
            SetGroupHistorySearchSuppressed(_groupHistorySearchSuppressed);

            // Each tab button uses one image index when selected and another when not; null
            // buttons are skipped.
            if (FriendsAndGroupTabButton != null)
                FriendsAndGroupTabButton.Index = (tab == 0) ? 848 : 847;
            if (FindGroupsTabButton != null)
                FindGroupsTabButton.Index = (tab == 1) ? 967 : 968;
            if (GroupHistoryTabButton != null)
                GroupHistoryTabButton.Index = (tab == 2) ? 969 : 970;
            if (PeerNotesTabButton != null)
                PeerNotesTabButton.Index = (tab == 3) ? 971 : 972;

            // The dialog background is image 110 on tab 0 and 111 on every other tab.
            Index = (tab == 0) ? 110 : 111;

            // Opening Find Groups resets both scroll offsets and zeroes the nearby-players
            // deadline. It also requests the map list, the filtered listings and nearby players
            // straight away.
            if (tab == 1)
            {
                // Reset scroll position when switching to Find Groups tab
                _findGroupsScrollOffset = 0;
                _nearbyPlayersScrollOffset = 0;
                _nextNearbyPlayersRefreshTime = 0;
                
                // Request LFM map list and listings
                Network.Enqueue(new ClientPackets.RequestLFMMapList());
                _requestedLfmMapList = true;
                RequestLFMListWithFilters();
                
                // Request nearby players
                Network.Enqueue(new ClientPackets.RequestNearbyPlayers());
            }
            else if (tab == 2)
            {
                // History always reopens at the first page with the list scrolled to the top.
                _groupRunHistoryOffset = 0;
                _groupHistoryScrollOffset = 0;
                RequestGroupRunHistoryPage(0);
            }
            else if (tab == 3)
            {
                // Zeroing the peer notes deadline lets the next timed request go out at once; the
                // ratings are also requested right away.
                _nextPeerNotesRequestTime = 0;
                Network.Enqueue(new ClientPackets.RequestMyGroupPeerRatings());
            }
            else if (tab == 0)
            {
                // Tab 0 refreshes the applicant queue and zeroes the rankings deadline as well as
                // sending a request immediately.
                GameScene.Scene?.LfmApplicantDialog?.RefreshQueue();
                _nextLiveRollRankingsRequest = 0;
                Network.Enqueue(new ClientPackets.RequestLiveGroupRollRankings());
            }
        }

        /// <summary>
        /// Builds the history tab: a title, a status line, a search box, a sort dropdown with a
        /// direction checkbox, a bordered list area and up/down scroll buttons. The list height is
        /// one row more than the visible row count; for example, 10 rows of 20 px gives 220 px.
        /// </summary>
        private void CreateGroupHistoryPanel()
        {
            int panelW = Size.Width - 30;
            int panelH = Size.Height - 100;
            _groupHistoryVisibleRows = GroupHistoryVisibleRows;
            int listH = (1 + _groupHistoryVisibleRows) * GroupHistoryRowHeight;

            GroupHistoryPanel = new MirControl
            {
                Parent = this,
                Location = new Point(FriendsPanelOriginX, FriendsPanelOriginY),
                Size = new Size(panelW, panelH),
                Visible = false,
                DrawControlTexture = true,
                BackColour = SocialPanelBackColour,
                Border = false
            };

            // Title inside panel.
            var title = new MirLabel
            {
                Parent = GroupHistoryPanel,
                Location = new Point(10, 8),
                Size = new Size(panelW - 20, 18),
                AutoSize = false,
                Text = "Recent group runs (server recorded).",
                ForeColour = Color.Gold,
                NotControl = true
            };

            // The status label starts empty and is left for other code to fill.
            _historyStatusLabel = new MirLabel
            {
                Parent = GroupHistoryPanel,
                Location = new Point(10, 30),
                Size = new Size(panelW - 20, 18),
                AutoSize = false,
                Text = "",
                ForeColour = Color.White,
                NotControl = true
            };

            var searchLbl = new MirLabel
            {
                Parent = GroupHistoryPanel,
                Location = new Point(10, 48),
                Size = new Size(50, 18),
                AutoSize = false,
                Text = "Search:",
                ForeColour = Color.White,
                NotControl = true
            };

            // The search box is at least 140 px wide, so on narrow panels it does not shrink below
            // that.
            _historySearchBox = new MirTextBox
            {
                Parent = GroupHistoryPanel,
                Location = new Point(62, 46),
                Size = new Size(Math.Max(140, panelW - 250), 18),
                Visible = true
            };
            // Each keystroke stores the text, jumps back to the top and rebuilds the filtered
            // list.
            _historySearchBox.TextBox.TextChanged += (o, e) =>
            {
                _groupHistorySearch = _historySearchBox.Text ?? "";
                _groupHistoryScrollOffset = 0;
                RefreshGroupHistoryList();
            };

            // The item order fixes the sort mode number stored from SelectedIndex: 0 Newest, 1
            // Gold, 2 Kills, 3 Bosses, 4 Duration, 5 Roll winners.
            _historySortDropDown = new MirDropDownBox
            {
                Parent = GroupHistoryPanel,
                Location = new Point(panelW - 180, 45),
                Size = new Size(170, 18),
                Enabled = true
            };
            _historySortDropDown.Items.Add("Newest");
            _historySortDropDown.Items.Add("Gold");
            _historySortDropDown.Items.Add("Kills");
            _historySortDropDown.Items.Add("Bosses");
            _historySortDropDown.Items.Add("Duration");
            _historySortDropDown.Items.Add("Roll winners");
            _historySortDropDown.SelectedIndex = 0;
            _historySortDropDown.ValueChanged += (o, e) =>
            {
                _groupHistorySortMode = _historySortDropDown.SelectedIndex;
                _groupHistoryScrollOffset = 0;
                RefreshGroupHistoryList();
            };

            // Checked means descending, matching the initial label text. The click handler uses
            // the label created below, which exists by the time a click can happen.
            _historySortDescCheckBox = new MirCheckBox
            {
                Parent = GroupHistoryPanel,
                Location = new Point(panelW - 180, 26),
                Library = Libraries.Prguse, Index = 2086, UnTickedIndex = 2086, TickedIndex = 2087,
                Checked = true
            };
            _historySortDescCheckBox.Click += (o, e) =>
            {
                _groupHistorySortDescending = _historySortDescCheckBox.Checked;
                _historySortDescLabel.Text = _groupHistorySortDescending ? "Sort: high → low" : "Sort: low → high";
                _groupHistoryScrollOffset = 0;
                RefreshGroupHistoryList();
            };

            _historySortDescLabel = new MirLabel
            {
                Parent = GroupHistoryPanel,
                Location = new Point(panelW - 160, 26),
                Size = new Size(150, 18),
                AutoSize = false,
                Text = "Sort: high → low",
                ForeColour = Color.White,
                NotControl = true
            };

            // The list width leaves room for the 16 px scroll button column plus a 4 px gap.
            GroupHistoryListPanel = new MirControl
            {
                Parent = GroupHistoryPanel,
                Location = new Point(10, 70),
                Size = new Size(panelW - 20 - 16 - 4, listH),
                DrawControlTexture = true,
                BackColour = SocialPanelBackColour,
                Border = true,
                BorderColour = SocialPanelBorderColour
            };
            // The wheel is hooked on both the list and the surrounding panel, so scrolling works
            // over either.
            GroupHistoryListPanel.MouseWheel += GroupHistoryList_MouseWheel;
            GroupHistoryPanel.MouseWheel += GroupHistoryList_MouseWheel;

            int scrollX = panelW - 10 - 16;
            _historyScrollUp = new MirButton
            {
                Parent = GroupHistoryPanel,
                Library = Libraries.Prguse2,
                Index = 197,
                HoverIndex = 198,
                PressedIndex = 199,
                Location = new Point(scrollX, 70),
                Size = new Size(16, 14),
                Sound = SoundList.ButtonA,
                Hint = "Scroll up"
            };
            _historyScrollUp.Click += (o, e) => { ScrollGroupHistory(-1); };

            // The down button sits 18 px above the bottom of the list area, aligned with the
            // list's last row.
            _historyScrollDown = new MirButton
            {
                Parent = GroupHistoryPanel,
                Library = Libraries.Prguse2,
                Index = 207,
                HoverIndex = 208,
                PressedIndex = 209,
                Location = new Point(scrollX, 70 + listH - 18),
                Size = new Size(16, 14),
                Sound = SoundList.ButtonA,
                Hint = "Scroll down"
            };
            _historyScrollDown.Click += (o, e) => { ScrollGroupHistory(1); };

            // Fills the list once at build time, with whatever the cache already holds.
            RefreshGroupHistoryList();
        }

        /// <summary>
        /// Turns wheel notches into whole rows. Delta divided by
        /// SystemInformation.MouseWheelScrollDelta truncates, so partial deltas below one notch are
        /// dropped. Wheel-down gives a negative delta, which scrolls forward: Delta -240 gives rows
        /// -2, and the offset moves by +2.
        /// </summary>
        private void GroupHistoryList_MouseWheel(object sender, MouseEventArgs e)
        {
            if (_currentTab != 2)
                return;
            int rows = e.Delta / SystemInformation.MouseWheelScrollDelta;
            if (rows == 0)
                return;
            ScrollGroupHistory(-rows);
        }

        /// <summary>
        /// Clamps the offset to between 0 and the filtered count minus the visible rows. For
        /// example, 25 matches with 10 visible gives a maximum of 15, so offset 14 plus 3 becomes
        /// 15. An unchanged offset skips the redraw.
        /// </summary>
        private void ScrollGroupHistory(int deltaRows)
        {
            if (deltaRows == 0)
                return;
            int count = GetGroupHistoryFilteredCount();
            int maxOff = Math.Max(0, count - _groupHistoryVisibleRows);
            int next = Math.Max(0, Math.Min(maxOff, _groupHistoryScrollOffset + deltaRows));
            if (next == _groupHistoryScrollOffset)
                return;
            _groupHistoryScrollOffset = next;
            RefreshGroupHistoryList();
        }

        /// <summary>
        /// Counts the cached runs that pass the search, which the scroll clamp relies on. A blank
        /// or whitespace query counts every run. Otherwise the trimmed query must appear, ignoring
        /// case, in the leader, group, start or end map, end reason, roll winners, or any start or
        /// end member name. Null fields are treated as empty.
        /// </summary>
        private int GetGroupHistoryFilteredCount()
        {
            var q = (_groupHistorySearch ?? "").Trim();
            if (string.IsNullOrEmpty(q))
                return _groupRunHistoryCache.Count;
            return _groupRunHistoryCache.Count(r =>
                (r.LeaderName ?? "").IndexOf(q, StringComparison.OrdinalIgnoreCase) >= 0 ||
                (r.GroupName ?? "").IndexOf(q, StringComparison.OrdinalIgnoreCase) >= 0 ||
                (r.StartMapName ?? "").IndexOf(q, StringComparison.OrdinalIgnoreCase) >= 0 ||
                (r.EndMapName ?? "").IndexOf(q, StringComparison.OrdinalIgnoreCase) >= 0 ||
                (r.EndReason ?? "").IndexOf(q, StringComparison.OrdinalIgnoreCase) >= 0 ||
                (r.LootRollWinnersSummary ?? "").IndexOf(q, StringComparison.OrdinalIgnoreCase) >= 0 ||
                (r.MembersStart != null && r.MembersStart.Any(m => (m?.Name ?? "").IndexOf(q, StringComparison.OrdinalIgnoreCase) >= 0)) ||
                (r.MembersEnd != null && r.MembersEnd.Any(m => (m?.Name ?? "").IndexOf(q, StringComparison.OrdinalIgnoreCase) >= 0)));
        }

        /// <summary>
        /// Builds the movable run detail popup. Its up/down buttons and position bar start hidden
        /// and appear only when the lines overflow. Each line label sits GroupRunDetailLineHeight
        /// below the previous one, starting at GroupRunDetailTextTop.
        /// </summary>
        private void CreateGroupRunDetailDialog()
        {
            _groupRunDetailDialog = new MirImageControl
            {
                Parent = this,
                Library = Libraries.CustomUI,
                Index = 115,
                Visible = false,
                Movable = true,
                Sort = true
            };

            _groupRunDetailTitle = new MirLabel
            {
                Parent = _groupRunDetailDialog,
                Font = new Font(Settings.FontName, 10F, FontStyle.Bold),
                ForeColour = Color.BurlyWood,
                Location = new Point(214, 10),
                AutoSize = true,
                NotControl = true
            };

            _groupRunDetailClose = new MirButton
            {
                HoverIndex = 358,
                Index = 357,
                Location = new Point(465, 0),
                Library = Libraries.Prguse2,
                Parent = _groupRunDetailDialog,
                PressedIndex = 359,
                Sound = SoundList.ButtonA
            };
            _groupRunDetailClose.Click += (o, e) => HideGroupRunDetailDialog();

            _groupRunDetailUp = new MirButton
            {
                Index = 197,
                HoverIndex = 198,
                PressedIndex = 199,
                Library = Libraries.Prguse2,
                Parent = _groupRunDetailDialog,
                Size = new Size(16, 14),
                Location = new Point(466, 40),
                Sound = SoundList.ButtonA,
                Hint = "Scroll details up",
                Visible = false
            };
            _groupRunDetailUp.Click += (o, e) =>
            {
                // Up stops at the first line.
                if (_groupRunDetailScrollIndex <= 0)
                    return;
                _groupRunDetailScrollIndex--;
                RefreshGroupRunDetailDialog();
            };

            _groupRunDetailDown = new MirButton
            {
                Index = 207,
                HoverIndex = 208,
                PressedIndex = 209,
                Library = Libraries.Prguse2,
                Parent = _groupRunDetailDialog,
                Size = new Size(16, 14),
                Location = new Point(466, 181),
                Sound = SoundList.ButtonA,
                Hint = "Scroll details down",
                Visible = false
            };
            _groupRunDetailDown.Click += (o, e) =>
            {
                // Down stops once the last line is inside the visible window.
                if (_groupRunDetailScrollIndex + GroupRunDetailVisibleLines >= _groupRunDetailLines.Count)
                    return;
                _groupRunDetailScrollIndex++;
                RefreshGroupRunDetailDialog();
            };

            _groupRunDetailPositionBar = new MirButton
            {
                Index = 205,
                HoverIndex = 206,
                PressedIndex = 206,
                Library = Libraries.Prguse2,
                Location = new Point(466, 73),
                Parent = _groupRunDetailDialog,
                Movable = true,
                Sound = SoundList.None,
                Visible = false
            };
            // Dragging the bar drives the scroll index through GroupRunDetailPositionBar_OnMoving.
            _groupRunDetailPositionBar.OnMoving += GroupRunDetailPositionBar_OnMoving;

            for (int i = 0; i < _groupRunDetailLineLabels.Length; i++)
            {
                _groupRunDetailLineLabels[i] = new MirLabel
                {
                    Parent = _groupRunDetailDialog,
                    Font = new Font(Settings.FontName, 8F),
                    DrawFormat = TextFormatFlags.WordBreak,
                    Size = new Size(420, GroupRunDetailLineHeight),
                    Location = new Point(9, GroupRunDetailTextTop + i * GroupRunDetailLineHeight),
                    NotControl = true,
                    Visible = false
                };
            }

            _groupRunDetailDialog.MouseWheel += GroupRunDetailDialog_MouseWheel;
        }

        /// <summary>
        /// Scrolls the detail lines by wheel notches; a positive delta moves toward the top. It
        /// does nothing when hidden or when all lines fit, and it returns early at either end to
        /// skip a redraw. After that the index is clamped. For example, 30 lines with 10 visible
        /// gives a maximum of 20, and index 19 with Delta -360 becomes 22, clamped to 20.
        /// </summary>
        private void GroupRunDetailDialog_MouseWheel(object sender, MouseEventArgs e)
        {
            if (_groupRunDetailDialog == null || !_groupRunDetailDialog.Visible)
                return;
            if (_groupRunDetailLines.Count <= GroupRunDetailVisibleLines)
                return;

            int rows = e.Delta / SystemInformation.MouseWheelScrollDelta;
            if (_groupRunDetailScrollIndex == 0 && rows >= 0)
                return;
            if (_groupRunDetailScrollIndex >= _groupRunDetailLines.Count - GroupRunDetailVisibleLines && rows <= 0)
                return;

            _groupRunDetailScrollIndex -= rows;
            int maxScroll = Math.Max(0, _groupRunDetailLines.Count - GroupRunDetailVisibleLines);
            if (_groupRunDetailScrollIndex < 0)
                _groupRunDetailScrollIndex = 0;
            if (_groupRunDetailScrollIndex > maxScroll)
                _groupRunDetailScrollIndex = maxScroll;
            RefreshGroupRunDetailDialog();
        }

        /// <summary>
        /// Maps the bar's y position, clamped to 53–163, to a scroll index. The step is 108 divided
        /// by the maximum scroll, using integer division with a floor of 1. For example, 30 lines
        /// with 10 visible gives a maximum of 20 and a step of 5, so y 103 travels 50 and shows
        /// index 10.
        /// </summary>
        private void GroupRunDetailPositionBar_OnMoving(object sender, MouseEventArgs e)
        {
            if (_groupRunDetailLines.Count <= GroupRunDetailVisibleLines)
                return;

            int my = _groupRunDetailPositionBar.Location.Y;
            if (my >= 163)
                my = 163;
            if (my <= 53)
                my = 53;

            int travel = my - 53;
            int maxScroll = Math.Max(1, _groupRunDetailLines.Count - GroupRunDetailVisibleLines);
            int step = Math.Max(1, 108 / maxScroll);
            _groupRunDetailScrollIndex = Math.Max(0, Math.Min(maxScroll, (int)Math.Floor(travel / (double)step)));
            RefreshGroupRunDetailDialog();

            // The refresh above moves the bar to its computed spot. Putting it back at the clamped
            // drag position keeps it under the pointer, pinned to x 466.
            if (_groupRunDetailPositionBar != null)
                _groupRunDetailPositionBar.Location = new Point(466, my);
        }

        /// <summary>
        /// Places the bar at 53 + index × step, clamped to 53–163. With a step of 5, index 20 lands
        /// at y 153. When the maximum scroll exceeds 108 the step is 1, so the bar stops at 163
        /// from index 110 onward.
        /// </summary>
        private void UpdateGroupRunDetailPositionBar()
        {
            if (_groupRunDetailPositionBar == null || _groupRunDetailLines.Count <= GroupRunDetailVisibleLines)
                return;

            int maxScroll = Math.Max(1, _groupRunDetailLines.Count - GroupRunDetailVisibleLines);
            int step = Math.Max(1, 108 / maxScroll);
            int y = 53 + _groupRunDetailScrollIndex * step;
            if (y >= 163)
                y = 163;
            if (y <= 53)
                y = 53;
            _groupRunDetailPositionBar.Location = new Point(466, y);
        }

        /// <summary>
        /// Shows the scroll controls only when the lines overflow. It fills the first
        /// GroupRunDetailVisibleLines labels from the scroll index and hides the other labels, then
        /// moves the position bar.
        /// </summary>
        private void RefreshGroupRunDetailDialog()
        {
            if (_groupRunDetailDialog == null)
                return;

            bool canScroll = _groupRunDetailLines.Count > GroupRunDetailVisibleLines;
            if (_groupRunDetailUp != null)
                _groupRunDetailUp.Visible = canScroll;
            if (_groupRunDetailDown != null)
                _groupRunDetailDown.Visible = canScroll;
            if (_groupRunDetailPositionBar != null)
                _groupRunDetailPositionBar.Visible = canScroll;

            for (int i = 0; i < _groupRunDetailLineLabels.Length; i++)
            {
                var lbl = _groupRunDetailLineLabels[i];
                if (lbl == null)
                    continue;
                if (i < GroupRunDetailVisibleLines)
                {
                    int lineIdx = _groupRunDetailScrollIndex + i;
                    if (lineIdx < _groupRunDetailLines.Count)
                    {
                        lbl.Text = _groupRunDetailLines[lineIdx];
                        lbl.Visible = true;
                    }
                    else
                    {
                        lbl.Text = string.Empty;
                        lbl.Visible = false;
                    }
                }
                else
                {
                    lbl.Text = string.Empty;
                    lbl.Visible = false;
                }
            }

            UpdateGroupRunDetailPositionBar();
        }

        /// <summary>
        /// Remembers the flag and shows the search box only when it is not suppressed and the
        /// history panel is visible.
        /// </summary>
        private void SetGroupHistorySearchSuppressed(bool suppressed)
        {
            _groupHistorySearchSuppressed = suppressed;
            if (_historySearchBox != null)
                _historySearchBox.Visible = !suppressed && GroupHistoryPanel != null && GroupHistoryPanel.Visible;
        }

        /// <summary>
        /// Splits the body on '\n' into lines, resets the view to the top and refreshes before
        /// positioning. It hides the history search box while the popup is open, then brings the
        /// popup forward and the dialog itself in front of other controls.
        /// </summary>
        private void ShowGroupRunDetailDialog(string title, string body)
        {
            if (_groupRunDetailDialog == null)
                return;
            _groupRunDetailLines = (body ?? string.Empty).Split('\n').ToList();
            _groupRunDetailScrollIndex = 0;
            if (_groupRunDetailTitle != null)
                _groupRunDetailTitle.Text = title ?? string.Empty;
            RefreshGroupRunDetailDialog();
            PositionGroupRunDetailDialog();
            SetGroupHistorySearchSuppressed(true);
            _groupRunDetailDialog.Visible = true;
            _groupRunDetailDialog.BringToFront();
            this.BringToFront();
        }

        #endregion

    }
}
