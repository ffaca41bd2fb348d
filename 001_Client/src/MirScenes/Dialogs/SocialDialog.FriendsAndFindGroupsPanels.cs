/*
 * Builds two SocialDialog panels that share one origin and size. The friends-and-group panel
 * starts visible and the find-groups panel starts hidden. Clicks either write display choices into
 * Settings and then call GroupSummaryDialog.Update, or queue server requests through
 * Network.Enqueue. The find-groups and nearby-players lists are redrawn by RefreshFindGroupsList
 * and RefreshNearbyPlayersList from their caches, using scroll offsets that the arrow handlers
 * clamp. State shared across handlers includes _friendBlacklistSelected,
 * Settings.HiddenGroupSummaryPlayers, _activeAppliedLeader and both scroll offsets.
 */
using Client.MirControls;
using Client.MirGraphics;
using Client.MirNetwork;
using Client.MirObjects;
using Client.MirSounds;
using ClientPackets;
using System;
using System.Collections.Generic;
using System.Drawing;
using System.Linq;
using System.Windows.Forms;

namespace Client.MirScenes.Dialogs
{
    public sealed partial class SocialDialog : MirImageControl
    {
        #region Friends and Group Panel

        /// <summary>Group dialog + Hide Summary → separate Group Summary window (Settings).</summary>
        private void CreateFriendsAndGroupPanel()
        {
            // Converts dialog-space coordinates into coordinates local to the panel by subtracting
            // the panel origin. With an origin of (20, 50), for example, (45, 98) becomes (25,
            // 48). Every literal position passed through it is therefore given as if measured from
            // the dialog's own top-left corner.
            Point PanelPoint(int x, int y) => new Point(x - FriendsPanelOriginX, y - FriendsPanelOriginY);
            // The panel is 30 pixels narrower and 100 pixels shorter than the dialog. The same
            // formula in CreateFindGroupsPanel makes the two panels occupy the same rectangle.
            int innerW = Size.Width - 30;
            int innerH = Size.Height - 100;
            // The friends container is as tall as the panel but never shorter than 200. With
            // innerH of 150 it stays at 200 and extends past the panel's bottom edge.
            int vPad = Math.Max(200, innerH);
            // Width of the options column: from four pixels past the checkbox column's left edge
            // to the panel's right edge, with a floor of 180. If innerW is 770 and the column
            // starts at local X 596, the width is 770 - 600 = 170, which is raised to 180.
            int meetW = Math.Max(180, innerW - (PanelPoint(616, 158).X + 4));

            FriendsAndGroupPanel = new MirControl
            {
                Parent = this,
                Location = new Point(FriendsPanelOriginX, FriendsPanelOriginY),
                Size = new Size(innerW, innerH),
                Visible = true,
            };

            FriendsContainer = new MirControl
            {
                Parent = FriendsAndGroupPanel,
                Location = new Point(0, 0),
                Size = new Size(268, vPad),
                Visible = true
            };

            // The two tab overlays are stacked at the tab positions. They are set NotControl so
            // that clicks fall to the hit areas created below them.
            _friendTabSelectedOverlay = new MirImageControl
            {
                Parent = FriendsContainer,
                Library = Libraries.AchievementUI,
                Index = 120,
                Location = PanelPoint(45, 98),
                Visible = true,
                NotControl = true
            };
            _blacklistTabSelectedOverlay = new MirImageControl
            {
                Parent = FriendsContainer,
                Library = Libraries.AchievementUI,
                Index = 121,
                Location = PanelPoint(150, 99),
                Visible = true,
                NotControl = true
            };
            // Called only after both overlay fields are assigned. The tab click handlers call it
            // again each time _friendBlacklistSelected changes.
            UpdateFriendTabOverlay();

            // Invisible clickable rectangle over the Friends tab image. The overlay above it draws
            // the tab, and this control receives the click.
            _friendTabHit = new MirControl
            {
                Parent = FriendsContainer,
                Location = PanelPoint(45, 98),
                Size = new Size(105, 32),
                Hint = "Friends list",
                Visible = true,
                Sound = SoundList.ButtonA
            };
            // Sets the local flag and refreshes the overlay before telling the friend dialog. The
            // null-conditionals skip the last step when there is no scene or friend dialog yet.
            _friendTabHit.Click += (o, e) =>
            {
                _friendBlacklistSelected = false;
                UpdateFriendTabOverlay();
                GameScene.Scene?.FriendDialog?.SetEmbeddedFriendTab(false);
            };
            _blacklistTabHit = new MirControl
            {
                Parent = FriendsContainer,
                Location = PanelPoint(150, 99),
                Size = new Size(105, 32),
                Hint = "Blacklist",
                Visible = true,
                Sound = SoundList.ButtonA
            };
            // Mirror of the Friends tab handler, but it passes true so the embedded list switches
            // to the blacklist.
            _blacklistTabHit.Click += (o, e) =>
            {
                _friendBlacklistSelected = true;
                UpdateFriendTabOverlay();
                GameScene.Scene?.FriendDialog?.SetEmbeddedFriendTab(true);
            };

            new MirControl
            {
                Parent = FriendsContainer,
                Location = PanelPoint(40, 132),
                Size = new Size(214, 216),
                NotControl = true
            };


            // Backdrop rectangle for the roster, placed with GroupMembersPanelPoint rather than
            // PanelPoint. It is NotControl, so it does not take clicks from the row labels drawn
            // over it.
            _groupMembersArea = new MirControl
            {
                Parent = FriendsAndGroupPanel,
                Location = GroupMembersPanelPoint(GroupMembersAreaDialogX, GroupMembersAreaDialogY),
                Size = new Size(GroupMembersAreaW, GroupMembersAreaH),
                NotControl = true
            };

            // Fifteen roster slots, matching the "0 / 15" start text of GroupCount. Each row index
            // pairs one name label with one checkbox.
            GroupMembers = new MirLabel[15];
            _groupSummaryHideChecks = new MirCheckBox[15];
            // One Font instance is shared by all fifteen row labels instead of being created per
            // row.
            Font rowRosterFont = new Font(Settings.FontName1, 8.5f);
            for (int i = 0; i < GroupMembers.Length; i++)
            {
                // Copies the loop variable so that each checkbox handler keeps its own row number,
                // not the final value of i.
                int idx = i;
                _groupSummaryHideChecks[i] = new MirCheckBox
                {
                    Parent = FriendsAndGroupPanel,
                    Library = Libraries.Prguse,
                    Index = 2086,
                    UnTickedIndex = 2086,
                    TickedIndex = 2087,
                    NotControl = false,
                    Visible = false,
                    Hint = "Include/exclude this player in the Group Summary overlay"
                };
                // The row's label text is used as the player name, so blank or unused rows do
                // nothing. A ticked box means the player is shown in the Group Summary, so ticked
                // removes the name from the hidden set and unticked adds it. The summary is then
                // redrawn at once.
                _groupSummaryHideChecks[i].Click += (o, e) =>
                {
                    if (idx < 0 || idx >= GroupMembers.Length)
                        return;
                    var nm = GroupMembers[idx]?.Text;
                    if (string.IsNullOrWhiteSpace(nm))
                        return;

                    if (_groupSummaryHideChecks[idx].Checked)
                        Settings.HiddenGroupSummaryPlayers.Remove(nm);
                    else
                        Settings.HiddenGroupSummaryPlayers.Add(nm);

                    GameScene.Scene?.GroupSummaryDialog?.Update();
                };

                // Row labels have AutoSize off and use EndEllipsis, so long names are cut off at
                // the slot width instead of pushing into the next column.
                GroupMembers[i] = new MirLabel
                {
                    Parent = FriendsAndGroupPanel,
                    AutoSize = false,
                    Font = rowRosterFont,
                    ForeColour = Color.White,
                    DrawFormat = TextFormatFlags.VerticalCenter | TextFormatFlags.EndEllipsis,
                    NotControl = false,
                    Visible = true
                };
                // Right-click shortcut that toggles the same hidden-player setting as the row
                // checkbox. It reads the name from the clicked label itself and uses Contains to
                // decide between adding and removing. Left and middle clicks are ignored.
                GroupMembers[i].MouseUp += (o, e) =>
                {
                    if (e.Button != MouseButtons.Right)
                        return;
                    var nm = (o as MirLabel)?.Text;
                    if (string.IsNullOrWhiteSpace(nm))
                        return;
                    if (Settings.HiddenGroupSummaryPlayers.Contains(nm))
                        Settings.HiddenGroupSummaryPlayers.Remove(nm);
                    else
                        Settings.HiddenGroupSummaryPlayers.Add(nm);
                    GameScene.Scene?.GroupSummaryDialog?.Update();
                };
            }

            // Leader icon. It starts hidden and is created before LayoutGroupMemberSlots so it
            // already exists when the layout pass runs.
            LeaderLabel = new MirImageControl
            {
                Index = 110,
                Library = Libraries.GUIGame,
                Parent = FriendsAndGroupPanel,
                Hint = "Group leader",
                Visible = false,
            };
            // Runs only after all fifteen labels, their checkboxes and LeaderLabel are assigned,
            // so none of them is null when it places the roster.
            LayoutGroupMemberSlots();

            _groupMembersTitle = new MirLabel
            {
                Parent = FriendsAndGroupPanel,
                Location = GroupMembersPanelPoint(GroupMembersAreaDialogX, 127),
                Size = new Size(GroupMembersAreaW, 18),
                AutoSize = false,
                Text = "Group Members",
                ForeColour = Color.Gold,
                Font = new Font(Settings.FontName1, 9f),
                NotControl = true,
                Visible = false
            };

            // Centred count label that starts at "0 / 15" before any group data arrives.
            GroupCount = new MirLabel
            {
                Parent = FriendsAndGroupPanel,
                Location = PanelPoint(GroupCountDialogX, GroupCountDialogY),
                Size = new Size(72, 18),
                Font = new Font(Settings.FontName1, 9f),
                ForeColour = Color.White,
                DrawFormat = TextFormatFlags.VerticalCenter | TextFormatFlags.HorizontalCenter,
                NotControl = true,
                Text = "0 / 15",
            };

            new MirLabel
            {
                Parent = FriendsAndGroupPanel,
                Location = PanelPoint(616, 8),
                Size = new Size(meetW, 18),
                AutoSize = false,
                Text = "Group Options",
                ForeColour = Color.Gold,
                Font = new Font(Settings.FontName1, 9f),
                NotControl = true,
                Visible = false
            };

            // Requests the opposite of the current GroupDialog.AllowGroup value. The handler does
            // not change the local flag; it only sends the request.
            SwitchButton = new MirButton
            {
                HoverIndex = 115,
                Index = 114,
                Location = PanelPoint(757, 147),
                Library = Libraries.Prguse,
                Parent = FriendsAndGroupPanel,
                PressedIndex = 116,
                Sound = SoundList.ButtonA,
                Hint = "Enable/Disable Group Invites"
            };
            SwitchButton.Click += (o, e) => Network.Enqueue(new SwitchGroup {AllowGroup = !GroupDialog.AllowGroup});


            AddButton = new MirButton
            {
                HoverIndex = 109,
                Index = 108,
                Location = PanelPoint(638, 327),
                Library = Libraries.GUIGame,
                Parent = FriendsAndGroupPanel,
                PressedIndex = 107,
                Sound = SoundList.ButtonA,
            };
            // Add and Del only forward to AddMember and DelMember, which carry out the actual
            // work.
            AddButton.Click += (o, e) => AddMember();

            DelButton = new MirButton
            {
                HoverIndex = 106,
                Index = 105,
                Location = PanelPoint(638, 361),
                Library = Libraries.GUIGame,
                Parent = FriendsAndGroupPanel,
                PressedIndex = 104,
                Sound = SoundList.ButtonA,
            };
            DelButton.Click += (o, e) => DelMember();

            // Hidden at creation. The hint describes the follow-up chat command, because the
            // button itself only sends the vote request.
            _voteNewLeaderBtn = new MirButton
            {
                Index = 976,
                HoverIndex = 977,
                PressedIndex = 978,
                Library = Libraries.Title,
                Location = PanelPoint(400, 367),
                Parent = FriendsAndGroupPanel,
                Size = new Size(120, 22),
                Sound = SoundList.ButtonA,
                Visible = false,
                Hint = "Start a vote for a new group leader (need 2+ members). Then type @vote <name> or @vote <number>.",
            };
            _voteNewLeaderBtn.Click += (o, e) => Network.Enqueue(new RequestGroupLeaderVote());

            // Anchor for the column of option checkboxes. Each following row sits 22 pixels lower,
            // and its label is offset 14 pixels right and 1 pixel up from the box.
            Point displayOptionsOrigin = PanelPoint(616, 158);
            HideSummaryCheckBox = new MirCheckBox
            {
                Index = 2086,
                UnTickedIndex = 2086,
                TickedIndex = 2087,
                Parent = FriendsAndGroupPanel,
                Checked = Settings.HideGroupSummaryDialog,
                Location = displayOptionsOrigin,
                Library = Libraries.Prguse
            };
            // Stores the box state in Settings.HideGroupSummaryDialog, then has the summary dialog
            // re-read its settings.
            HideSummaryCheckBox.Click += (o, e) =>
            {
                Settings.HideGroupSummaryDialog = HideSummaryCheckBox.Checked;
                GameScene.Scene.GroupSummaryDialog.Update();
            };
            HideSummaryLabel = new MirLabel
            {
                AutoSize = true,
                Location = new Point(displayOptionsOrigin.X + 14, displayOptionsOrigin.Y - 1),
                Parent = FriendsAndGroupPanel,
                NotControl = true,
                Text = "Hide Summary Dialog"
            };

            Point showMeetingOrigin = new Point(displayOptionsOrigin.X, displayOptionsOrigin.Y + 22);
            ShowMeetingPointCheckBox = new MirCheckBox
            {
                Index = 2086,
                UnTickedIndex = 2086,
                TickedIndex = 2087,
                Parent = FriendsAndGroupPanel,
                Checked = MeetingPointEnabled,
                Location = showMeetingOrigin,
                Library = Libraries.Prguse
            };
            // Only changes the MeetingPointEnabled property. Unlike the other option boxes, it
            // sends nothing and does not refresh the summary dialog.
            ShowMeetingPointCheckBox.Click += (o, e) =>
            {
                MeetingPointEnabled = ShowMeetingPointCheckBox.Checked;
            };
            ShowMeetingPointLabel = new MirLabel
            {
                AutoSize = true,
                Location = new Point(showMeetingOrigin.X + 14, showMeetingOrigin.Y - 1),
                Parent = FriendsAndGroupPanel,
                NotControl = true,
                Text = "Show Meeting Point"
            };

            // gsLevelOrigin is reused and moved down 22 pixels for each following option row,
            // giving level, class, location, HP and MP in that order.
            Point gsLevelOrigin = new Point(showMeetingOrigin.X, showMeetingOrigin.Y + 22);
            _summaryShowLevel = new MirCheckBox
            {
                Index = 2086,
                UnTickedIndex = 2086,
                TickedIndex = 2087,
                Parent = FriendsAndGroupPanel,
                Checked = Settings.ShowGroupSummaryLevel,
                Location = gsLevelOrigin,
                Library = Libraries.Prguse
            };
            // Each of the five summary-field boxes follows the same pattern: copy Checked into its
            // Settings flag, then refresh the Group Summary dialog so the change shows at once.
            _summaryShowLevel.Click += (o, e) =>
            {
                Settings.ShowGroupSummaryLevel = _summaryShowLevel.Checked;
                GameScene.Scene.GroupSummaryDialog.Update();
            };
            _summaryShowLevelLabel = new MirLabel
            {
                AutoSize = true,
                Location = new Point(gsLevelOrigin.X + 14, gsLevelOrigin.Y - 1),
                Parent = FriendsAndGroupPanel,
                NotControl = true,
                Text = "Show level"
            };

            gsLevelOrigin = new Point(gsLevelOrigin.X, gsLevelOrigin.Y + 22);
            _summaryShowClass = new MirCheckBox
            {
                Index = 2086,
                UnTickedIndex = 2086,
                TickedIndex = 2087,
                Parent = FriendsAndGroupPanel,
                Checked = Settings.ShowGroupSummaryClass,
                Location = gsLevelOrigin,
                Library = Libraries.Prguse
            };
            _summaryShowClass.Click += (o, e) =>
            {
                Settings.ShowGroupSummaryClass = _summaryShowClass.Checked;
                GameScene.Scene.GroupSummaryDialog.Update();
            };
            _summaryShowClassLabel = new MirLabel
            {
                AutoSize = true,
                Location = new Point(gsLevelOrigin.X + 14, gsLevelOrigin.Y - 1),
                Parent = FriendsAndGroupPanel,
                NotControl = true,
                Text = "Show class"
            };

            gsLevelOrigin = new Point(gsLevelOrigin.X, gsLevelOrigin.Y + 22);
            _summaryShowLocation = new MirCheckBox
            {
                Index = 2086,
                UnTickedIndex = 2086,
                TickedIndex = 2087,
                Parent = FriendsAndGroupPanel,
                Checked = Settings.ShowGroupSummaryLocation,
                Location = gsLevelOrigin,
                Library = Libraries.Prguse
            };
            _summaryShowLocation.Click += (o, e) =>
            {
                Settings.ShowGroupSummaryLocation = _summaryShowLocation.Checked;
                GameScene.Scene.GroupSummaryDialog.Update();
            };
            _summaryShowLocationLabel = new MirLabel
            {
                AutoSize = true,
                Location = new Point(gsLevelOrigin.X + 14, gsLevelOrigin.Y - 1),
                Parent = FriendsAndGroupPanel,
                NotControl = true,
                Text = "Show location"
            };

            gsLevelOrigin = new Point(gsLevelOrigin.X, gsLevelOrigin.Y + 22);
            _summaryShowHP = new MirCheckBox
            {
                Index = 2086,
                UnTickedIndex = 2086,
                TickedIndex = 2087,
                Parent = FriendsAndGroupPanel,
                Checked = Settings.ShowGroupSummaryHP,
                Location = gsLevelOrigin,
                Library = Libraries.Prguse
            };
            _summaryShowHP.Click += (o, e) =>
            {
                Settings.ShowGroupSummaryHP = _summaryShowHP.Checked;
                GameScene.Scene.GroupSummaryDialog.Update();
            };
            _summaryShowHPLabel = new MirLabel
            {
                AutoSize = true,
                Location = new Point(gsLevelOrigin.X + 14, gsLevelOrigin.Y - 1),
                Parent = FriendsAndGroupPanel,
                NotControl = true,
                Text = "Show HP"
            };

            gsLevelOrigin = new Point(gsLevelOrigin.X, gsLevelOrigin.Y + 22);
            _summaryShowMP = new MirCheckBox
            {
                Index = 2086,
                UnTickedIndex = 2086,
                TickedIndex = 2087,
                Parent = FriendsAndGroupPanel,
                Checked = Settings.ShowGroupSummaryMP,
                Location = gsLevelOrigin,
                Library = Libraries.Prguse
            };
            _summaryShowMP.Click += (o, e) =>
            {
                Settings.ShowGroupSummaryMP = _summaryShowMP.Checked;
                GameScene.Scene.GroupSummaryDialog.Update();
            };
            _summaryShowMPLabel = new MirLabel
            {
                AutoSize = true,
                Location = new Point(gsLevelOrigin.X + 14, gsLevelOrigin.Y - 1),
                Parent = FriendsAndGroupPanel,
                NotControl = true,
                Text = "Show MP"
            };

            // The meeting-point text starts empty. AutoSize is off and EndEllipsis is set, so a
            // long location is cut off to fit the fixed MeetingPointDialogW by MeetingPointDialogH
            // box.
            Point mpRowOrigin = PanelPoint(MeetingPointDialogX, MeetingPointDialogY);
            MeetingPointLabel = new MirLabel
            {
                AutoSize = false,
                Location = mpRowOrigin,
                Parent = FriendsAndGroupPanel,
                NotControl = true,
                ForeColour = Color.LightSteelBlue,
                Text = "",
                Size = new Size(MeetingPointDialogW, MeetingPointDialogH),
                DrawFormat = TextFormatFlags.VerticalCenter | TextFormatFlags.EndEllipsis,
                Hint = "Meeting location set by group leader"
            };

            // Clear button placed next to the meeting-point text. Its click only queues
            // ClearLFMMeetingPoint; the label text is not emptied here.
            _removeMeetingPointBtn = new MirButton
            {
                Parent = FriendsAndGroupPanel,
                Library = Libraries.Prguse2,
                Index = 357,
                HoverIndex = 358,
                PressedIndex = 359,
                Location = PanelPoint(MeetingPointClearDialogX, MeetingPointClearDialogY),
                Size = new Size(16, 14),
                Sound = SoundList.ButtonA,
                Hint = "Clear meeting point"
            };
            _removeMeetingPointBtn.Click += (o, e) => Network.Enqueue(new ClearLFMMeetingPoint());
            // Hidden after construction, so the clear button does not show by default.
            _removeMeetingPointBtn.Visible = false;

            // Panel for roll rankings at the bottom of the friends-and-group panel. Its body label
            // starts with a prompt to join a group.
            _rollRankingsPanel = new MirControl
            {
                Parent = FriendsAndGroupPanel,
                Location = PanelPoint(28, 440),
                Size = new Size(759, 112)
            };
            new MirLabel
            {
                Parent = _rollRankingsPanel,
                Location = new Point(8, 8),
                Size = new Size(743, 18),
                AutoSize = false,
                Text = "Group roll rankings (this run)",
                ForeColour = Color.Gold,
                NotControl = true
            };
            _rollRankingsBody = new MirLabel
            {
                Parent = _rollRankingsPanel,
                Location = new Point(8, 30),
                Size = new Size(743, 74),
                AutoSize = false,
                Text = "Join a group to see live roll win tallies for the current run.",
                ForeColour = Color.LightGray,
                NotControl = true
            };

        }

        #endregion

        #region Find Groups Panel

        /// <summary>
        /// Builds the find-groups view in the same rectangle as the friends-and-group panel but
        /// hidden. It holds a filter row, a scrolling listings list, an application-cancel button
        /// and a nearby-players box whose heights are derived from the space available.
        /// </summary>
        private void CreateFindGroupsPanel()
        {
            int innerW = Size.Width - 30;
            int innerH = Size.Height - 100;

            FindGroupsPanel = new MirControl
            {
                Parent = this,
                Location = new Point(FriendsPanelOriginX, FriendsPanelOriginY),
                Size = new Size(innerW, innerH),
                Visible = false,
            };

            // All filter controls share Y 8. X positions are fixed offsets from the 10-pixel left
            // pad, and labels sit 2 pixels lower so their text lines up with the boxes.
            int filterRowY = 8;
            int pad = 10;

            // Refresh re-sends the listing request with the current filter values. No reference to
            // the button is kept; only its Click handler is attached.
            new MirButton
            {
                Index = 663,
                HoverIndex = 664,
                PressedIndex = 665,
                Library = Libraries.Prguse,
                Location = new Point(pad, filterRowY),
                Parent = FindGroupsPanel,
                Sound = SoundList.ButtonA,
                Hint = "Refresh",
            }.Click += (o, e) => RequestLFMListWithFilters();

            FindGroupsActivityDropDown = new MirDropDownBox
            {
                Parent = FindGroupsPanel,
                Location = new Point(pad + 78, filterRowY),
                Size = new Size(78, 20),
                Enabled = true
            };
            // Index 0 is "Any" in both dropdowns, and the Clear filters handler resets each
            // dropdown to that index.
            FindGroupsActivityDropDown.Items = new List<string>
            {
                "Any",
                "Leveling",
                "Boss",
                "Questing",
                "Dungeon",
                "Other",
            };
            FindGroupsActivityDropDown.SelectedIndex = 0;

            FindGroupsClassDropDown = new MirDropDownBox
            {
                Parent = FindGroupsPanel,
                Location = new Point(pad + 200, filterRowY),
                Size = new Size(78, 20),
                Enabled = true
            };
            FindGroupsClassDropDown.Items = new List<string>
            {
                "Any",
                "Warrior",
                "Wizard",
                "Taoist",
            };
            FindGroupsClassDropDown.SelectedIndex = 0;

            Color levelBorder = Color.FromArgb(255, 160, 130, 80);
            // The level boxes start at "0", and the Clear filters handler resets them to "0". Both
            // share the same border colour.
            FindGroupsMinLevelBox = new MirTextBox
            {
                Parent = FindGroupsPanel,
                Location = new Point(pad + 332, filterRowY),
                Size = new Size(40, 20),
                Border = true,
                BorderColour = levelBorder,
                Text = "0"
            };
            FindGroupsMaxLevelBox = new MirTextBox
            {
                Parent = FindGroupsPanel,
                Location = new Point(pad + 425, filterRowY),
                Size = new Size(40, 20),
                Border = true,
                BorderColour = levelBorder,
                Text = "0"
            };

            new MirButton
            {
                Parent = FindGroupsPanel,
                Library = Libraries.Title,
                Index = 955,
                HoverIndex = 956,
                PressedIndex = 957,
                Location = new Point(pad + 478, filterRowY - 1),
                Size = new Size(84, 22),
                Sound = SoundList.ButtonA,
                Hint = "Clear filters"
            }.Click += (o, e) =>
            {
                // Resets every filter to its start value, then requests the list again so the
                // shown results match the cleared filters.
                FindGroupsActivityDropDown.SelectedIndex = 0;
                FindGroupsClassDropDown.SelectedIndex = 0;
                FindGroupsMinLevelBox.Text = "0";
                FindGroupsMaxLevelBox.Text = "0";
                RequestLFMListWithFilters();
            };

            new MirButton
            {
                Parent = FindGroupsPanel,
                Library = Libraries.Title,
                Index = 961,
                HoverIndex = 962,
                PressedIndex = 963,
                Location = new Point(pad + 610, filterRowY - 1),
                Size = new Size(96, 22),
                Sound = SoundList.ButtonA,
                Hint = "Create Group / Advertise (LFM)"
            }.Click += (o, e) =>
            {
                // The first GroupList entry is treated as the leader. A player in a group who is
                // not that entry gets a chat hint and no dialog. A player with no group at all
                // passes the check and may create a listing.
                if (GroupDialog.GroupList.Count > 0 && GroupDialog.GroupList[0].PlayerName != MapObject.User.Name)
                {
                    GameScene.Scene.ChatDialog.ReceiveChat("Only the group leader can create or edit the listing.", ChatType.Hint);
                    return;
                }
                ShowCreateGroupDialog(false);
            };

            new MirLabel { Parent = FindGroupsPanel, Location = new Point(pad + 32, filterRowY + 2), Size = new Size(42, 18), AutoSize = false, Text = "Activity:", ForeColour = Color.White, NotControl = true };
            new MirLabel { Parent = FindGroupsPanel, Location = new Point(pad + 162, filterRowY + 2), Size = new Size(35, 18), AutoSize = false, Text = "Class:", ForeColour = Color.White, NotControl = true };
            new MirLabel { Parent = FindGroupsPanel, Location = new Point(pad + 284, filterRowY + 2), Size = new Size(45, 18), AutoSize = false, Text = "Min Lvl:", ForeColour = Color.White, NotControl = true };
            new MirLabel { Parent = FindGroupsPanel, Location = new Point(pad + 374, filterRowY + 2), Size = new Size(48, 18), AutoSize = false, Text = "Max Lvl:", ForeColour = Color.White, NotControl = true };

            int listLabelY = 36;
            // The list block is at least 520 pixels wide. With innerW of 500, innerW - 20 is 480,
            // which is raised to 520.
            int innerW2 = Math.Max(520, innerW - 20);
            // The nearby box is placed NearbyPlayersBoxHeight + 8 pixels above the panel bottom,
            // but never higher than Y 244. That floor is 36 (list top) + 180 (minimum list area) +
            // 16 (tip height) + 12 (gaps), which keeps room for the list and tip above it.
            int findGroupsBlockY = Math.Max(listLabelY + 180 + 16 + 12, innerH - NearbyPlayersBoxHeight - 8);
            // The tip line is 16 pixels tall and sits 6 pixels above the nearby box.
            int listTipY = findGroupsBlockY - 16 - 6;
            int availListAreaH = Math.Max(180, listTipY - 6 - listLabelY);
            // Row count is the available height divided by FindGroupsRowHeight, clamped to between
            // 3 and 5. If the row height were 40, 180 / 40 = 4 rows; if it were 30, 180 / 30 = 6,
            // which is capped at 5. The list panel height is then an exact multiple of the row
            // height.
            _findGroupsVisibleRows = Math.Max(3, Math.Min(5, availListAreaH / FindGroupsRowHeight));
            int listH = _findGroupsVisibleRows * FindGroupsRowHeight;
            FindGroupsListPanel = new MirControl
            {
                Parent = FindGroupsPanel,
                Location = new Point(pad, listLabelY),
                Size = new Size(innerW2 - 20, listH),
                BackColour = Color.FromArgb(40, 40, 40)
            };

            // The up arrow sits at the list's top-right corner and the down arrow 20 pixels above
            // the list bottom. Each click scrolls one row and redraws.
            _findGroupsScrollUp = new MirButton
            {
                Index = 197,
                HoverIndex = 198,
                PressedIndex = 199,
                Library = Libraries.Prguse2,
                Parent = FindGroupsPanel,
                Location = new Point(pad + innerW2 - 24, listLabelY),
                Size = new Size(16, 16),
                Sound = SoundList.ButtonA
            };
            // The offset never drops below 0, so clicking up at the top keeps the list where it
            // is.
            _findGroupsScrollUp.Click += (o, e) => { _findGroupsScrollOffset = Math.Max(0, _findGroupsScrollOffset - 1); RefreshFindGroupsList(); };
            _findGroupsScrollDown = new MirButton
            {
                Index = 207,
                HoverIndex = 208,
                PressedIndex = 209,
                Library = Libraries.Prguse2,
                Parent = FindGroupsPanel,
                Location = new Point(pad + innerW2 - 24, listLabelY + listH - 20),
                Size = new Size(16, 16),
                Sound = SoundList.ButtonA
            };
            // The largest offset is the listing count minus the visible rows, floored at 0. With 8
            // listings and 5 rows the offset stops at 3; with 2 listings it stays at 0.
            _findGroupsScrollDown.Click += (o, e) => { _findGroupsScrollOffset = Math.Min(Math.Max(0, LFMListingsCache.Count - _findGroupsVisibleRows), _findGroupsScrollOffset + 1); RefreshFindGroupsList(); };

            // Hidden at creation. It acts on whichever leader name is held in
            // _activeAppliedLeader.
            _cancelGroupApplicationBtn = new MirButton
            {
                Parent = FindGroupsPanel,
                Library = Libraries.Title,
                Index = 1000,
                HoverIndex = 1001,
                PressedIndex = 1002,
                Location = FindGroupsPanelPoint(FindGroupsCancelApplicationDialogX, FindGroupsCancelApplicationDialogY),
                Size = new Size(76, 22),
                Sound = SoundList.ButtonA,
                Hint = "Cancel your application",
                Visible = false
            };
            // Does nothing when no application is recorded. Otherwise it sends the cancel for that
            // leader, clears the local record and redraws the list without waiting for a server
            // reply.
            _cancelGroupApplicationBtn.Click += (o, e) =>
            {
                if (string.IsNullOrEmpty(_activeAppliedLeader))
                    return;
                Network.Enqueue(new CancelGroupApplication { LeaderName = _activeAppliedLeader });
                _activeAppliedLeader = null;
                RefreshFindGroupsList();
            };

            new MirLabel
            {
                Parent = FindGroupsPanel,
                Location = new Point(pad, listTipY),
                Size = new Size(innerW2 - 8, 16),
                AutoSize = false,
                Text = "Tip: click a row to highlight it, then use Join. Hover a row for full details. Arrows scroll.",
                ForeColour = Color.FromArgb(200, 180, 160),
                NotControl = true
            };

            // Bordered box for nearby players, placed at findGroupsBlockY below the tip. Its child
            // controls use coordinates relative to this box, not the panel.
            var findGroupsNearbyChrome = new MirControl
            {
                Parent = FindGroupsPanel,
                Location = new Point(pad, findGroupsBlockY),
                Size = new Size(innerW2, NearbyPlayersBoxHeight),
                BackColour = Color.FromArgb(45, 45, 45),
                Border = true,
                BorderColour = Color.Gray
            };
            new MirLabel
            {
                Parent = findGroupsNearbyChrome,
                Location = new Point(10, 4),
                Size = new Size(100, 18),
                AutoSize = false,
                Text = "Nearby Players",
                ForeColour = Color.White,
                NotControl = true
            };
            new MirButton
            {
                Index = 663,
                HoverIndex = 664,
                PressedIndex = 665,
                Library = Libraries.Prguse,
                Location = new Point(110, 2),
                Parent = findGroupsNearbyChrome,
                Sound = SoundList.ButtonA,
                Hint = "Refresh nearby"
            }.Click += (o, e) =>
            {
                // Asks the server for the nearby-player list. This handler does not change the
                // panel.
                Network.Enqueue(new RequestNearbyPlayers());
            };

            // Fixed 120-pixel list area with its scroll arrows to the right, at Y 24 and Y 126
            // inside the box.
            NearbyPlayersListPanel = new MirControl
            {
                Parent = findGroupsNearbyChrome,
                Location = new Point(10, 24),
                Size = new Size(innerW2 - 28, 120),
                BackColour = Color.FromArgb(35, 35, 35)
            };

            _nearbyScrollUp = new MirButton
            {
                Index = 197,
                HoverIndex = 198,
                PressedIndex = 199,
                Library = Libraries.Prguse2,
                Parent = findGroupsNearbyChrome,
                Location = new Point(innerW2 - 16, 24),
                Size = new Size(14, 14),
                Sound = SoundList.ButtonA
            };
            _nearbyScrollUp.Click += (o, e) =>
            {
                _nearbyPlayersScrollOffset = Math.Max(0, _nearbyPlayersScrollOffset - 1);
                RefreshNearbyPlayersList();
            };
            _nearbyScrollDown = new MirButton
            {
                Index = 207,
                HoverIndex = 208,
                PressedIndex = 209,
                Library = Libraries.Prguse2,
                Parent = findGroupsNearbyChrome,
                Location = new Point(innerW2 - 16, 126),
                Size = new Size(14, 14),
                Sound = SoundList.ButtonA
            };
            _nearbyScrollDown.Click += (o, e) =>
            {
                // Uses the same clamp as the listings arrows, but with the fixed
                // NearbyPlayersVisibleRows instead of a computed row count. With 10 nearby players
                // and 6 visible rows, the offset stops at 4.
                _nearbyPlayersScrollOffset = Math.Min(Math.Max(0, NearbyPlayersCache.Count - NearbyPlayersVisibleRows), _nearbyPlayersScrollOffset + 1);
                RefreshNearbyPlayersList();
            };

        }

        #endregion
    }
}
