/*
 * Builds and drives a fixed-size, movable social window with four tabs: friends and group, group
 * finder, group run history and private peer ratings. The constructor creates the tab buttons,
 * then each tab's panel, then lifts the buttons above the panels. It then chains four BeforeDraw
 * handlers that refresh the tabs every frame. The fields hold the caches, scroll offsets, sort
 * choices and timers those builders and handlers share. Group roster code lays out a leader slot
 * and a two-column member grid and builds hover hints from several sources. It also clears the
 * hidden-summary player set whenever the group leader changes or the group ends.
 */
using Client.MirGraphics;
using Client.MirSounds;
using Client.MirControls;
using System;
using System.Collections.Generic;
using System.Drawing;
using System.Linq;
using System.Windows.Forms;
using ClientPackets;
using ServerPackets;
using Client.MirObjects;

namespace Client.MirScenes.Dialogs
{
    public sealed partial class SocialDialog : MirImageControl
    {
        public List<LFMListingEntry> LFMListingsCache = new List<LFMListingEntry>();
        public List<NearbyPlayerEntry> NearbyPlayersCache = new List<NearbyPlayerEntry>();
        public MirButton CloseButton, FriendsAndGroupTabButton, FindGroupsTabButton, GroupHistoryTabButton, PeerNotesTabButton;

        public MirControl FindGroupsPanel;
        public MirControl FriendsAndGroupPanel;
        public MirControl GroupHistoryPanel;
        public MirControl PeerNotesPanel;

        public MirImageControl LeaderLabel;
        public MirButton SwitchButton, AddButton, DelButton;
        /// <summary>
        /// Slot 0 is the leader line and every later slot is a member cell in the two-column grid
        /// laid out by LayoutGroupMemberSlots.
        /// </summary>
        public MirLabel[] GroupMembers;
        public MirLabel GroupCount;
        /// <summary>
        /// Indexed in parallel with GroupMembers; each non-null, undisposed box is placed at the
        /// left of the label with the same index.
        /// </summary>
        private MirCheckBox[] _groupSummaryHideChecks;
        public MirCheckBox HideSummaryCheckBox;
        public MirLabel HideSummaryLabel;
        public MirLabel MeetingPointLabel;
        public MirCheckBox ShowMeetingPointCheckBox;
        public MirLabel ShowMeetingPointLabel;
        private MirCheckBox _summaryShowLevel, _summaryShowClass, _summaryShowLocation, _summaryShowHP, _summaryShowMP;
        private MirLabel _summaryShowLevelLabel, _summaryShowClassLabel, _summaryShowLocationLabel, _summaryShowHPLabel, _summaryShowMPLabel;
        public MirControl FriendsContainer;
        /// <summary>
        /// While this is set and not disposed, Escape closes only this child window and leaves the
        /// social dialog open.
        /// </summary>
        private MirControl _activeCreateGroupDialog;
        private MirLabel _friendsTabLabel, _findGroupsTabLabel, _historyTabLabel;

        private readonly List<GroupRunHistoryEntry> _groupRunHistoryCache = new List<GroupRunHistoryEntry>();
        private int _currentTab;
        private string _activeAppliedLeader;
        private long _nextGroupHistoryRefreshTime;

        /// <summary>
        /// Server timestamp of the cache we last rebuilt the table for. Used to avoid
        /// redundant RefreshGroupHistoryTable() calls every poll (which resets scroll).
        /// </summary>
        private long _lastGroupHistoryServerTicks;

        private int _groupRunHistoryTotalCount;   // total rows the server has for me
        private int _groupRunHistoryOffset;        // first row in _groupRunHistoryCache

        private int _groupHistorySortMode; // matches server constants

        private string _groupHistorySearch = "";
        private bool _groupHistorySortDescending = true;

        /// <summary>
        /// Only the starting value for _groupHistoryVisibleRows; the mutable field is what the
        /// history code reads and may change.
        /// </summary>
        private const int GroupHistoryVisibleRows = 15;
        private const int GroupHistoryRowHeight = 24;
        private int _groupHistoryVisibleRows = GroupHistoryVisibleRows;
        private int _groupHistoryScrollOffset;
        private MirControl GroupHistoryListPanel;
        private MirControl FindGroupsListPanel, NearbyPlayersListPanel;
        private Action _refreshCreateGroupMeetingMaps;
        private int _findGroupsScrollOffset;

        private MirButton _historyScrollUp, _historyScrollDown;
        private MirLabel _historyStatusLabel;
        private MirTextBox _historySearchBox;

        private MirImageControl _groupRunDetailDialog;
        private MirLabel _groupRunDetailTitle;
        private const int GroupRunDetailTextTop = 45;
        /// <summary>Compact text prevents overlap with the INVITE MEMBERS boss row.</summary>
        private const int GroupRunDetailLineHeight = 17;
        private const int GroupRunDetailVisibleLines = 10;
        private readonly MirLabel[] _groupRunDetailLineLabels = new MirLabel[GroupRunDetailVisibleLines + 2];
        private List<string> _groupRunDetailLines = new List<string>();
        private MirButton _groupRunDetailClose;
        private MirButton _groupRunDetailUp;
        private MirButton _groupRunDetailDown;
        private MirButton _groupRunDetailPositionBar;
        private int _groupRunDetailScrollIndex;
        private bool _groupHistorySearchSuppressed;

        private MirDropDownBox _historySortDropDown;
        private MirCheckBox _historySortDescCheckBox;
        private MirLabel _historySortDescLabel;
        private MirControl _rollRankingsPanel;
        private MirLabel _rollRankingsBody;
        private MirButton _removeMeetingPointBtn;
        /// <summary>
        /// Starts from a constant declared further down, which C# allows because consts are
        /// resolved at compile time.
        /// </summary>
        private int _findGroupsVisibleRows = FindGroupsVisibleRowsDefault;
        private long _nextLiveRollRankingsRequest;
        private MirLabel _groupMembersTitle;
        private MirControl _groupMembersArea;

        // Active tab hit areas (FriendDialog-style)
        private MirControl _friendTabHit;
        private MirControl _blacklistTabHit;

        /// <summary>Main Social panel is this minus (15,85) in world coordinates — keep overlays aligned.</summary>
        private const int FriendsPanelOriginX = 15;
        private const int FriendsPanelOriginY = 85;
        /// <summary>Top-left of the dark group block (stone tile area) — LEADER + MEMBERS grid.</summary>
        private const int GroupMembersAreaDialogX = 291;
        private const int GroupMembersAreaDialogY = 147;
        private const int GroupMembersAreaW = 299;
        private const int GroupMembersAreaH = 219;
        private const int GroupMembersPadTop = 8;
        private const int GroupMembersPadLeft = 8;
        private const int GroupMembersPadRight = 8;
        private const int GroupMembersPadBottom = 8;
        /// <summary>Building leader mark icon size (in-world, before scale).</summary>
        private const int GroupMembersLeaderIconW = 16;
        private const int GroupMembersLeaderIconH = 16;
        private const int GroupMembersColGap = 10;
        private const int GroupMembersListOffsetX = 33;

        /// <summary>
        /// Names of the current group's members joined with '|', with the first entry taken as the
        /// leader; null means no group has been seen yet or the last group ended.
        /// </summary>
        private string _groupSummarySessionKey;
        private const int GroupCountDialogX = 502;
        private const int GroupCountDialogY = 134;
        private const int MeetingPointDialogX = 317;
        private const int MeetingPointDialogY = 131;
        private const int MeetingPointDialogW = 220;
        private const int MeetingPointDialogH = 19;
        private const int MeetingPointClearDialogX = 292;
        private const int MeetingPointClearDialogY = 127;
        private const int FindGroupsCancelApplicationDialogX = 677;
        private const int FindGroupsCancelApplicationDialogY = 149;
        private MirImageControl _friendTabSelectedOverlay;
        private MirImageControl _blacklistTabSelectedOverlay;
        private bool _friendBlacklistSelected; // false=Friends, true=Blacklist

        // Find Groups filter selections
        private MirTextBox FindGroupsMinLevelBox, FindGroupsMaxLevelBox;
        private MirDropDownBox FindGroupsActivityDropDown, FindGroupsClassDropDown;
        private LFMListingEntry SelectedLFMListing;

        private const int FindGroupsVisibleRowsDefault = 5;
        private const int FindGroupsRowHeight = 60;
        private const int NearbyPlayersBoxHeight = 105;
        private const int NearbyPlayersVisibleRows = 6;
        private const int NearbyPlayersRowHeight = 20;

        private int _nearbyPlayersScrollOffset;
        private long _nextNearbyPlayersRefreshTime;

        private MirButton _findGroupsScrollUp, _findGroupsScrollDown, _nearbyScrollUp, _nearbyScrollDown;
        private MirButton _voteNewLeaderBtn, _cancelGroupApplicationBtn;

        /// <summary>
        /// Static, so the meeting point is shared by every instance and outlives a closed dialog.
        /// </summary>
        public static int MeetingPointX, MeetingPointY;
        /// <summary>
        /// Static flag, so its value survives across dialog instances.
        /// </summary>
        private static bool _requestedLfmMapList;

        private long _nextPeerNotesRequestTime;
        private readonly List<MyGroupPeerRatingEntry> _peerNotesCache = new List<MyGroupPeerRatingEntry>();
        private readonly List<string> _peerEligibleCache = new List<string>();
        private PeerSortMode _peerSortMode;
        private bool _peerSortDescending = true;
        private int _peerTableOffset;
        private const int PeerVisibleRows = 12;
        private const int PeerRowHeight = 20;
        private string _peerSearch = "";
        private string _peerSelectedName = "";
        private MirControl _peerTablePanel;
        private MirButton _peerScrollUp, _peerScrollDown;
        private MirTextBox _peerSearchBox;
        private MirLabel _peerSelectedNameLabel;
        private MirDropDownBox _peerRateHonesty, _peerRateFriendly, _peerRateSharing, _peerRateUseful;
        private MirTextBox _peerRateComment;
        private MirButton _peerRateSaveBtn;

        private long _nextAddTime;

        /// <summary>
        /// Size.Empty means no size has been assigned, so both size getters fall back to the base
        /// values.
        /// </summary>
        private Size _forcedSize = Size.Empty;

        /// <summary>
        /// Assigning Size also records it in _forcedSize, so later reads return the assigned
        /// dimensions and not whatever the base control reports.
        /// </summary>
        public override Size Size
        {
            get
            {
                if (!_forcedSize.IsEmpty) return _forcedSize;
                return base.Size;
            }
            set
            {
                _forcedSize = value;
                base.Size = value;
            }
        }

        /// <summary>
        /// Returns the same forced size as Size so that code using TrueSize sees the dimensions
        /// that were assigned.
        /// </summary>
        public override Size TrueSize
        {
            get
            {
                if (!_forcedSize.IsEmpty) return _forcedSize;
                return base.TrueSize;
            }
        }

        public SocialDialog()
        {
            Index = 110;
            Library = Libraries.AchievementUI;
            Movable = true;
            Sort = true;
            // Each side is clamped to the screen; on an 800x600 screen the window becomes 800x569.
            Size = new Size(Math.Min(818, Settings.ScreenWidth), Math.Min(569, Settings.ScreenHeight));//818,569 640*480
            Location = Center;
            Visible = false;
            NotControl = false;
            Enabled = true;

            CloseButton = new MirButton
            {
                HoverIndex = 361,
                Index = 360,
                Location = new Point(791, 5),
                Library = Libraries.Prguse2,
                Parent = this,
                PressedIndex = 362,
                Sound = SoundList.ButtonA,
            };
            // Close only hides the window, so panels, caches and scroll positions are still there
            // when it is shown again.
            CloseButton.Click += (o, e) => Hide();

            FriendsAndGroupTabButton = new MirButton
            {
                Index = 847,
                Library = Libraries.Title,
                PressedIndex = 848,
                Location = new Point(20, 42),
                Parent = this,
                Sound = SoundList.ButtonA,
                Hint = "Friends & Group"
            };
            // The four tab buttons pass 0 to 3 to SwitchTab, and these numbers are the tab
            // identifiers used for _currentTab.
            FriendsAndGroupTabButton.Click += (o, e) => SwitchTab(0);

            FindGroupsTabButton = new MirButton
            {
                Index = 968,
                Library = Libraries.Title,
                PressedIndex = 967,
                Location = new Point(140, 42),
                Parent = this,
                Sound = SoundList.ButtonA,
                Hint = "Find Groups"
            };
            FindGroupsTabButton.Click += (o, e) => SwitchTab(1);

            GroupHistoryTabButton = new MirButton
            {
                Index = 970,
                Library = Libraries.Title,
                PressedIndex = 969,
                Location = new Point(260, 42),
                Parent = this,
                Sound = SoundList.ButtonA,
                Hint = "Group History"
            };
            GroupHistoryTabButton.Click += (o, e) => SwitchTab(2);

            PeerNotesTabButton = new MirButton
            {
                Index = 972,
                Library = Libraries.Title,
                PressedIndex = 971,
                Location = new Point(380, 42),
                Parent = this,
                Sound = SoundList.ButtonA,
                Hint = "My past ratings — private teammate notes (only you see these)"
            };
            PeerNotesTabButton.Click += (o, e) => SwitchTab(3);

            // The Friends button takes its pressed frame as its normal image, the same value as
            // its PressedIndex, so tab 0 looks selected at start; the other three keep their
            // normal frames.
            FriendsAndGroupTabButton.Index = 848;
            FindGroupsTabButton.Index = 968;
            GroupHistoryTabButton.Index = 970;
            PeerNotesTabButton.Index = 972;

            // Create and overlay tab text labels
            _friendsTabLabel = new MirLabel
            {
                Parent = this,
                Location = new Point(FriendsAndGroupTabButton.Location.X + 34, FriendsAndGroupTabButton.Location.Y + 6),
                Size = new Size(120, 18),
                AutoSize = false,
                Text = "Social",
                ForeColour = Color.Gold,
                NotControl = true
            };

            _findGroupsTabLabel = new MirLabel
            {
                Parent = this,
                Location = new Point(FindGroupsTabButton.Location.X + 30, FindGroupsTabButton.Location.Y + 6),
                Size = new Size(120, 18),
                AutoSize = false,
                Text = "Find Groups",
                ForeColour = Color.White,
                NotControl = true
            };

            _historyTabLabel = new MirLabel
            {
                Parent = this,
                Location = new Point(GroupHistoryTabButton.Location.X + 22, GroupHistoryTabButton.Location.Y + 6),
                Size = new Size(120, 18),
                AutoSize = false,
                Text = "History",
                ForeColour = Color.White,
                NotControl = true
            };

            // Text labels are shown based on tab in SwitchTab — hide all initially
            _friendsTabLabel.Visible = false;
            _findGroupsTabLabel.Visible = false;
            _historyTabLabel.Visible = false;

            // Panels are built after the tab buttons, so they are added later and would draw over
            // the buttons without the BringToFront calls below.
            CreateFriendsAndGroupPanel();
            CreateFindGroupsPanel();
            CreateGroupHistoryPanel();
            CreateGroupRunDetailDialog();
            CreatePeerNotesPanel();

            // Bring buttons to front AFTER panels are created (panels are added after buttons,
            // which would cover them visually and allow overdraw to hide button textures).
            FriendsAndGroupTabButton?.BringToFront();
            FindGroupsTabButton?.BringToFront();
            GroupHistoryTabButton?.BringToFront();
            PeerNotesTabButton?.BringToFront();
            CloseButton?.BringToFront();

            // The handlers run in the order they are added, once before every draw.
            BeforeDraw += SocialDialog_BeforeDraw;
            BeforeDraw += FindGroups_BeforeDraw;
            BeforeDraw += GroupHistory_BeforeDraw;
            BeforeDraw += PeerNotes_BeforeDraw;
        }

        /// <summary>
        /// Keeps both overlays visible and only swaps their frames by _friendBlacklistSelected. The
        /// hit areas are brought forward first and the overlays last, so the overlays end up on top
        /// of the hit areas.
        /// </summary>
        private void UpdateFriendTabOverlay()
        {
            // Match FriendDialog behavior:
            // - Friends selected shows aFriendTab overlay at Index 118 (friends.png #1)
            // - Blacklist selected shows bFriendTab overlay at Index 120 (friends.png #3)
            if (_friendTabSelectedOverlay != null)
            {
                _friendTabSelectedOverlay.Visible = true;
                _friendTabSelectedOverlay.Index = _friendBlacklistSelected ? 120 : 118;
            }

            if (_blacklistTabSelectedOverlay != null)
            {
                _blacklistTabSelectedOverlay.Visible = true;
                _blacklistTabSelectedOverlay.Index = _friendBlacklistSelected ? 119 : 121;
            }

            _friendTabHit?.BringToFront();
            _blacklistTabHit?.BringToFront();

            _friendTabSelectedOverlay?.BringToFront();
            _blacklistTabSelectedOverlay?.BringToFront();
        }

        /// <summary>World-space mins for panel children are relative to panel origin.</summary>
        private static Point GroupMembersPanelPoint(int dialogX, int dialogY)
        {
            // Example: the group area at dialog point (291,147) becomes (276,62) inside the panel.
            return new Point(dialogX - FriendsPanelOriginX, dialogY - FriendsPanelOriginY);
        }

        /// <summary>
        /// Uses the same origin shift as GroupMembersPanelPoint; for example the cancel-application
        /// button at (677,149) becomes (662,64).
        /// </summary>
        private static Point FindGroupsPanelPoint(int dialogX, int dialogY)
        {
            return new Point(dialogX - FriendsPanelOriginX, dialogY - FriendsPanelOriginY);
        }

        /// <summary>
        /// Layout LEADER name then MEMBERS grid in a stone dialog.
        /// </summary>
        private void LayoutGroupMemberSlots()
        {
            // Returns without changes if the roster labels have not been created.
            if (GroupMembers == null || GroupMembers.Length == 0) return;

            Point p = GroupMembersPanelPoint(GroupMembersAreaDialogX, GroupMembersAreaDialogY);
            int ax = p.X;
            int ay = p.Y;

            // With the current constants: innerW = 299-16 = 283, contentW = 283 and colW =
            // (283-10)/2 = 136.
            int innerW = GroupMembersAreaW - GroupMembersPadLeft - GroupMembersPadRight;
            int contentW = Math.Max(80, innerW);
            int colW = Math.Max(80, (contentW - GroupMembersColGap) / 2);

            // ax = 276, so centerX = 276+149 = 425 in panel coordinates.
            int centerX = ax + GroupMembersAreaW / 2; // horizontal center of the group area
            TextFormatFlags leaderFmt = TextFormatFlags.HorizontalCenter | TextFormatFlags.VerticalCenter | TextFormatFlags.EndEllipsis;
            TextFormatFlags memberFmt =
                TextFormatFlags.Left | TextFormatFlags.VerticalCenter | TextFormatFlags.EndEllipsis;

            // LEADER: section title, then (row right below) name box + inline leader icon overlap so it reads as one unit
            int y = ay + GroupMembersPadTop;
            // Worked values: y = 62+8 = 70, leaderY = 70+18 = 88, rowTop = 88+22 = 110.
            int leaderY = y + GroupMembersLeaderIconH + 2;
            const int leaderNameBoxH = 18;
            int rowTop = leaderY + leaderNameBoxH + 4;
            // Subtracting the 40-pixel leader block leaves membersH = 219-16-40 = 163, and
            // dividing by seven rows gives memberCellH = 23.
            int membersH = GroupMembersAreaH - GroupMembersPadTop - GroupMembersPadBottom - (GroupMembersLeaderIconH + 2 + leaderNameBoxH + 4);
            int memberCellH = Math.Max(16, membersH / 7);
            // The leader icon is centred over the area: (425-8, 70) = (417,70).
            if (LeaderLabel != null) LeaderLabel.Location = new Point(centerX - GroupMembersLeaderIconW / 2, y);

            for (int i = 0; i < GroupMembers.Length; i++)
            {
                Point cellLoc;
                int labelW;

                if (i == 0)
                {
                    // Single leader line — use full content width for text (no indent; icon sits on the name like full-screen BigMap)
                    int leaderLabelW = Math.Min(160, contentW);
                    int leaderTextLeft = centerX - leaderLabelW / 2;
                    cellLoc = new Point(leaderTextLeft, leaderY);
                    labelW = leaderLabelW;
                    GroupMembers[i].DrawFormat = leaderFmt;
                }
                else
                {
                    // Members fill rows left to right, two per row: slot i=3 gives idx 2, row 1,
                    // column 0. That cell lands at x = 276+8+33 = 317 and y = 110+23 = 133. Column
                    // 1 starts at 317+146 = 463.
                    int idx = i - 1;
                    int row = idx / 2;
                    int col = idx % 2;
                    int eachColLeft = ax + GroupMembersPadLeft + GroupMembersListOffsetX + col * (colW + GroupMembersColGap);
                    cellLoc = new Point(eachColLeft, rowTop + row * memberCellH);
                    labelW = colW;
                    GroupMembers[i].DrawFormat = memberFmt;
                }

                if (_groupSummaryHideChecks != null && i < _groupSummaryHideChecks.Length && _groupSummaryHideChecks[i] != null && !_groupSummaryHideChecks[i].IsDisposed)
                {
                    // The leader's box sits 14 pixels left of the centred name but is kept inside
                    // the left padding: max(284, 345-14) = 331. Member boxes sit at the cell's own
                    // left edge.
                    int cbx = i == 0
                        ? Math.Max(ax + GroupMembersPadLeft, cellLoc.X - (12 + 2))
                        : cellLoc.X;
                    // The 12-pixel box is centred vertically in its row: the leader box lands at
                    // 88+3 = 91, a member box 5 pixels below its cell top.
                    int cby = cellLoc.Y + Math.Max(0, ((i == 0 ? leaderNameBoxH : memberCellH) - 12) / 2);
                    _groupSummaryHideChecks[i].Location = new Point(cbx, cby);
                    _groupSummaryHideChecks[i].Size = new Size(12, 12);
                    _groupSummaryHideChecks[i].BringToFront();
                }

                if (i == 0)
                {
                    GroupMembers[i].Location = cellLoc;
                    GroupMembers[i].Size = new Size(labelW, leaderNameBoxH);
                }
                else
                {
                    // Member labels start after the 12-pixel box and a 2-pixel gap, so a 136-wide
                    // cell leaves a 122-wide label, never narrower than 10.
                    GroupMembers[i].Location = new Point(cellLoc.X + 12 + 2, cellLoc.Y);
                    GroupMembers[i].Size = new Size(Math.Max(10, labelW - 14), memberCellH);
                }
                GroupMembers[i].BringToFront();
            }
        }

        public override void OnKeyDown(KeyEventArgs e)
        {
            // The base handler runs first, so a child that marks the key handled stops the plain
            // Escape-to-hide below. It does not stop the create-group close.
            base.OnKeyDown(e);
            // Escape with an open create-group window disposes only that window and returns, so
            // one press never also hides the social dialog.
            if (e.KeyCode == Keys.Escape && _activeCreateGroupDialog != null && !_activeCreateGroupDialog.IsDisposed)
            {
                e.Handled = true;
                _activeCreateGroupDialog.Dispose();
                _activeCreateGroupDialog = null;
                return;
            }
            if (e.KeyCode == Keys.Escape && Visible && !e.Handled)
            {
                e.Handled = true;
                Hide();
            }
        }

        /// <summary>
        /// Tooltip for group panel rows: level, class, map for online members, and peer rating if you have one.
        /// </summary>
        private string BuildGroupMemberHoverHint(string name)
        {
            // An empty or null name gives an empty hint and skips all lookups.
            if (string.IsNullOrEmpty(name)) return string.Empty;

            string mapName = null;
            // Each lookup sits in its own try with the exception swallowed, so a failure only
            // leaves that item shown as "-".
            try
            {
                GroupDialog.GroupMembersMap?.TryGetValue(name, out mapName);
            }
            catch { /* ignore */ }

            ushort? level = null;
            MirClass? cclass = null;

            try
            {
                GroupMember member = GroupDialog.GroupList?.FirstOrDefault(
                    m => string.Equals(m.PlayerName, name, StringComparison.OrdinalIgnoreCase));
                if (member != null)
                {
                    // Zero level or zero class counts as unknown here, so the map scan below can
                    // still fill it in.
                    if (member.Level > 0) level = member.Level;
                    if (member.Class != 0) cclass = (MirClass)member.Class;
                }
            }
            catch { /* ignore */ }

            // The map scan runs only when level or class is still unknown and fills only the
            // missing one.
            if (!level.HasValue || !cclass.HasValue)
            {
                try
                {
                    // The scan runs from the end, and the first object whose name matches ends it.
                    // If that object is not a PlayerObject, nothing is filled in.
                    for (int i = MapControl.Objects.Count - 1; i >= 0; i--)
                    {
                        MapObject obj = MapControl.Objects[i];
                        if (obj == null) continue;
                        if (!string.Equals(obj.Name, name, StringComparison.OrdinalIgnoreCase)) continue;
                        if (obj is PlayerObject po)
                        {
                            if (!level.HasValue) level = po.Level;
                            if (!cclass.HasValue) cclass = po.Class;
                        }
                        break;
                    }
                }
                catch { /* ignore */ }
            }

            MyGroupPeerRatingEntry rating = null;
            try
            {
                rating = _peerNotesCache?.FirstOrDefault(
                    e => string.Equals(e.TargetName, name, StringComparison.OrdinalIgnoreCase));
            }
            catch { /* ignore */ }

            string hint = name;
            // The Level/Class line is left out only when both are unknown; the Map and Rating
            // lines are always added, with "-" when empty.
            if (level.HasValue || cclass.HasValue)
            {
                hint += $"\nLevel: {(level.HasValue ? level.Value.ToString() : "-")} | Class: {(cclass.HasValue ? cclass.Value.ToString() : "-")}";
            }

            hint += $"\nMap: {(string.IsNullOrEmpty(mapName) ? "-" : mapName)}";

            if (rating != null)
            {
                // The average is the plain mean of the four scores, for example 5, 4, 3 and 4 give
                // 16/4 = 4.0.
                double avg = (rating.Honesty + rating.Friendly + rating.Sharing + rating.Useful) / 4.0;
                string rd = "";
                try
                {
                    // RatedTimeTicks is read as DateTime ticks; zero or less gives no date, and a
                    // value DateTime rejects is caught and also gives no date.
                    rd = rating.RatedTimeTicks > 0
                        ? new DateTime(rating.RatedTimeTicks).ToString("yyyy-MM-dd")
                        : "";
                }
                catch { /* ignore */ }

                hint += $"\nRating: H{rating.Honesty} F{rating.Friendly} S{rating.Sharing} U{rating.Useful} (avg {avg:0.0}){(string.IsNullOrEmpty(rd) ? "" : " on " + rd)}";
                if (!string.IsNullOrWhiteSpace(rating.Note))
                {
                    hint += $"\nNote: {rating.Note}";
                }
            }
            else
            {
                hint += "\nRating: -";
            }

            return hint;
        }

        /// <summary>Reset group summary visibility when the group leader changes or the group ends.</summary>
        public void SyncGroupSummaryHideSession()
        {
            // GroupDialog.GroupList is read in order, and its first entry is treated as the leader
            // when keys are compared.
            List<GroupMember> list = GroupDialog.GroupList;
            if (list == null || list.Count == 0)
            {
                // When the group is gone, the hidden set is cleared only once, on the switch from
                // a known group to none.
                if (_groupSummarySessionKey != null)
                {
                    _groupSummarySessionKey = null;
                    Settings.HiddenGroupSummaryPlayers.Clear();
                }
                return;
            }

            // Example key for a three-player group: "P1|P2|P3", with P1 as the leader.
            string key = string.Join("|", list.Select(m => m.PlayerName ?? ""));
            // The first group seen starts with nobody hidden, and the summary window is refreshed
            // to match.
            if (_groupSummarySessionKey == null)
            {
                // First time we see a group in this client session: start with nobody hidden.
                Settings.HiddenGroupSummaryPlayers.Clear();
                _groupSummarySessionKey = key;
                GameScene.Scene?.GroupSummaryDialog?.Update();
                return;
            }

            // Same roster, case ignored: nothing changes and hidden choices are kept.
            if (string.Equals(_groupSummarySessionKey, key, StringComparison.OrdinalIgnoreCase)) return;
            // The old leader is the first '|' segment of the stored key. Going from "P1|P2" to
            // "P1|P2|P3" keeps the hidden players, while "P2|P3" clears them.
            string oldLeader = _groupSummarySessionKey.Split('|')[0];
            string newLeader = list[0].PlayerName ?? "";
            if (!string.Equals(oldLeader, newLeader, StringComparison.OrdinalIgnoreCase))
            {
                Settings.HiddenGroupSummaryPlayers.Clear();
                GameScene.Scene?.GroupSummaryDialog?.Update();
            }
            // The key is updated even when the leader is unchanged, so later calls compare against
            // the current roster.
            _groupSummarySessionKey = key;
        }

        /// <summary>Refresh hover hints on group roster labels.</summary>
        public void RefreshGroupMemberHints()
        {
            // Does nothing if the roster labels have not been created.
            if (GroupMembers == null) return;
            for (int i = 0; i < GroupMembers.Length; i++)
            {
                MirLabel lbl = GroupMembers[i];
                if (lbl == null || lbl.IsDisposed) continue;
                // Hidden slots are skipped, so their hints can be out of date until a later
                // refresh after they are shown.
                if (!lbl.Visible) continue;
                // The label text is used as the player name, so it must hold exactly the name the
                // group list, map objects and peer notes use.
                lbl.Hint = BuildGroupMemberHoverHint(lbl.Text);
            }
        }

    }
}
