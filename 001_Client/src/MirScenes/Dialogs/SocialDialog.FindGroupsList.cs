/*
 * Turns group-finder listings into display text and rebuilds the nearby-players and find-groups
 * panels as rows of controls. It also sends list requests and join applications to the server.
 * Each refresh disposes the panel's old children and builds new rows from a cache, starting at a
 * scroll offset. Row click handlers change shared state (SelectedLFMListing, _activeAppliedLeader)
 * and then call the refresh again, so the highlight and button states are redrawn. The state of
 * the Cancel-application button is updated at the end of each find-groups rebuild.
 */
using Client.MirControls;
using Client.MirGraphics;
using Client.MirNetwork;
using ClientPackets;
using ServerPackets;
using System;
using System.Drawing;
using System.Linq;
using System.Text;
using System.Windows.Forms;
using Client.MirObjects;
using Client.MirSounds;
using Font = System.Drawing.Font;

namespace Client.MirScenes.Dialogs
{
    public sealed partial class SocialDialog : MirImageControl
    {
        #region Find Groups helpers

        /// <summary>
        /// Only the value 1 means split gold. Every other byte, including 0 and unknown codes, is
        /// shown as free for all.
        /// </summary>
        private static string GetGoldLootModeName(byte goldLootMode) =>
            goldLootMode == 1 ? "Split gold" : "Free for all";

        /// <summary>
        /// A slot value of 0 means no limit and shows "any", 255 shows a need of 0, and any other
        /// value shows the free slots, never below zero. Example: WarriorSlots 3 with 1 warrior,
        /// WizardSlots 255, TaoistSlots 0 gives "War 2, Wiz 0, Tao any".
        /// </summary>
        private static string GetClassNeedsDisplay(LFMListingEntry e)
        {
            if (e == null) return "";
            bool anyWar = e.WarriorSlots == 0, anyWiz = e.WizardSlots == 0, anyTao = e.TaoistSlots == 0;
            // The short form "Any" is used only when all three classes are unlimited.
            if (anyWar && anyWiz && anyTao) return "Any";
            int warNeed = e.WarriorSlots == 0 ? -1 : (e.WarriorSlots == 255 ? 0 : Math.Max(0, e.WarriorSlots - e.CurrentWarriorCount));
            int wizNeed = e.WizardSlots == 0 ? -1 : (e.WizardSlots == 255 ? 0 : Math.Max(0, e.WizardSlots - e.CurrentWizardCount));
            int taoNeed = e.TaoistSlots == 0 ? -1 : (e.TaoistSlots == 255 ? 0 : Math.Max(0, e.TaoistSlots - e.CurrentTaoistCount));
            string warStr = warNeed < 0 ? "any" : warNeed.ToString();
            string wizStr = wizNeed < 0 ? "any" : wizNeed.ToString();
            string taoStr = taoNeed < 0 ? "any" : taoNeed.ToString();
            return $"War {warStr}, Wiz {wizStr}, Tao {taoStr}";
        }

        /// <summary>
        /// Builds the multi-line tooltip used on every part of a find-groups row. The header and a
        /// separator come first, then one labelled line per field, then the description last.
        /// </summary>
        private static string BuildLFMListingHoverHint(LFMListingEntry e)
        {
            if (e == null) return "";
            string meetDisp = "";
            // A non-negative map index means the meeting point can be shown. Otherwise the
            // visibility code explains why it is not shown.
            if (e.MeetingMapIndex >= 0)
            {
                string mapName = GetLfmMapDisplayName(e.MeetingMapIndex, e.MeetingMapTitle);
                meetDisp = string.IsNullOrEmpty(mapName) ? $"({e.MeetingX}, {e.MeetingY})" : $"{mapName} ({e.MeetingX}, {e.MeetingY})";
            }
            else
            {
                // Visibility 0 reads as hidden and 1 as visible only to the group. Any other code
                // reads as not set.
                switch (e.MeetingPointVisibility)
                {
                    case 0:
                        meetDisp = "Hidden";
                        break;
                    case 1:
                        meetDisp = "Group only (join to see)";
                        break;
                    default:
                        meetDisp = "Not set";
                        break;
                }
            }
            // An empty result, from zero, negative or unusable ticks, drops the Listed line
            // further down.
            string posted = FormatPostedTime(e.PostedTimeTicks);
            // A duration of 0 means the listing has no end time.
            string durDisp = e.DurationMinutes == 0 ? "No fixed end" : e.DurationMinutes + " min from listing";
            // Blank or whitespace-only descriptions become "(none)". Others are trimmed before
            // they are added.
            string desc = string.IsNullOrWhiteSpace(e.Description) ? "(none)" : e.Description.Trim();
            var sb = new StringBuilder();
            sb.AppendLine(e.Name ?? "");
            sb.AppendLine("────────────────");
            sb.AppendLine("Activity:  " + GetActivityName(e.Activity));
            sb.AppendLine("Leader:    " + e.LeaderName);
            sb.AppendLine("Members:   " + e.CurrentCount + " / " + e.MaxMembers);
            sb.AppendLine("Levels:    " + e.MinLevel + " – " + e.MaxLevel);
            sb.AppendLine("Password:  " + (e.PasswordProtected ? "Yes" : "No"));
            sb.AppendLine("Drops:     " + GetLootModeName(e.LootMode));
            sb.AppendLine("Gold:      " + GetGoldLootModeName(e.GoldLootMode));
            sb.AppendLine("Needs:     " + GetClassNeedsDisplay(e));
            sb.AppendLine("Meeting:   " + meetDisp);
            sb.AppendLine("Duration:  " + durDisp);
            if (!string.IsNullOrEmpty(posted))
                sb.AppendLine("Listed:    " + posted);
            sb.AppendLine("────────────────");
            sb.Append("Description:");
            sb.AppendLine();
            sb.Append(desc);
            return sb.ToString();
        }

        /// <summary>
        /// Codes 0 to 3 have their own names. Code 4 and any unknown code both read "Other".
        /// RequestLFMListWithFilters sends the same codes.
        /// </summary>
        private static string GetActivityName(byte activity)
        {
            switch (activity)
            {
                case 0: return "Leveling";
                case 1: return "Boss";
                case 2: return "Questing";
                case 3: return "Dungeon";
                case 4: return "Other";
                default: return "Other";
            }
        }
        #endregion

        #region LFM map meeting-point helpers
        /// <summary>
        /// These public wrappers expose the private naming helpers, so other code gets the same
        /// labels for meeting-point listings.
        /// </summary>
        public static string GetMapMeetingPointLootModeName(byte lootMode) => GetLootModeName(lootMode);
        public static string GetMapMeetingPointActivityName(byte activity) => GetActivityName(activity);
        public static string GetMapMeetingPointGoldModeName(byte goldLootMode) => GetGoldLootModeName(goldLootMode);
        /// <summary>
        /// Unlike GetClassNeedsDisplay, this shows the raw slot settings and does not subtract
        /// current members. Example: slots (2, 255, 0) give "War:2 Wiz:0 Tao:any".
        /// </summary>
        public static string GetMapMeetingPointNeedsName(byte warriorSlots, byte wizardSlots, byte taoistSlots)
        {
            if (warriorSlots == 0 && wizardSlots == 0 && taoistSlots == 0) return "Any";
            string w = warriorSlots == 255 ? "0" : (warriorSlots == 0 ? "any" : warriorSlots.ToString());
            string z = wizardSlots == 255 ? "0" : (wizardSlots == 0 ? "any" : wizardSlots.ToString());
            string t = taoistSlots == 255 ? "0" : (taoistSlots == 0 ? "any" : taoistSlots.ToString());
            return $"War:{w} Wiz:{z} Tao:{t}";
        }
        #endregion

        #region LFM list
        /// <summary>
        /// A negative index gives "". Otherwise a non-empty server title wins, then a titled entry
        /// in LFMMapListCache, and finally "Map " plus the index.
        /// </summary>
        private static string GetLfmMapDisplayName(int mapIndex, string serverTitle = null)
        {
            if (mapIndex < 0) return "";
            if (!string.IsNullOrEmpty(serverTitle)) return serverTitle;
            // If LFMMapListCache is null, the null-conditional makes map null, so the method falls
            // back to the numbered name.
            var map = LFMMapListCache?.FirstOrDefault(m => m.MapIndex == mapIndex);
            return map != null && !string.IsNullOrEmpty(map.Title) ? map.Title : "Map " + mapIndex;
        }

        /// <summary>
        /// The value is read as DateTime ticks, and only hours and minutes are shown.
        /// </summary>
        private static string FormatPostedTime(long ticks)
        {
            if (ticks <= 0) return "";
            // Tick values outside the DateTime range throw in the constructor. The catch turns
            // that into "", so the caller leaves out the time.
            try
            {
                var dt = new DateTime(ticks, DateTimeKind.Unspecified);
                return dt.ToString("HH:mm");
            }
            catch
            {
                return "";
            }
        }

        /// <summary>
        /// Rebuilds the nearby-players panel from NearbyPlayersCache. Clicking a row adds that
        /// player to the group.
        /// </summary>
        private void RefreshNearbyPlayersList()
        {
            if (NearbyPlayersListPanel == null) return;
            // The loop walks a copied list, so disposing children does not happen while the
            // panel's own collection is being enumerated.
            foreach (var child in NearbyPlayersListPanel.Controls.OfType<MirControl>().ToList())
            {
                if (child != NearbyPlayersListPanel)
                    child.Dispose();
            }

            // Clamps the offset so the last page stays full. Example: 12 players and 8 visible
            // rows give a maximum offset of 4, so an offset of 6 becomes 4.
            int maxScroll = Math.Max(0, NearbyPlayersCache.Count - NearbyPlayersVisibleRows);
            if (_nearbyPlayersScrollOffset > maxScroll)
                _nearbyPlayersScrollOffset = maxScroll;
            // The scroll arrows appear only when there are more players than rows.
            if (_nearbyScrollUp != null)
                _nearbyScrollUp.Visible = NearbyPlayersCache.Count > NearbyPlayersVisibleRows;
            if (_nearbyScrollDown != null)
                _nearbyScrollDown.Visible = NearbyPlayersCache.Count > NearbyPlayersVisibleRows;

            // An empty cache shows one grey placeholder label and no rows.
            if (NearbyPlayersCache.Count == 0)
            {
                var noPlayers = new MirLabel();
                noPlayers.Parent = NearbyPlayersListPanel;
                noPlayers.Location = new Point(4, 4);
                noPlayers.Size = new Size(200, 18);
                noPlayers.AutoSize = false;
                noPlayers.Text = "[No nearby players]";
                noPlayers.ForeColour = Color.Gray;
                noPlayers.BackColour = Color.FromArgb(255, 55, 55, 55);
                return;
            }

            for (int i = 0; i < NearbyPlayersVisibleRows; i++)
            {
                int idx = _nearbyPlayersScrollOffset + i;
                // The last page can be short, so the loop stops at the end of the cache.
                if (idx >= NearbyPlayersCache.Count) break;
                var entry = NearbyPlayersCache[idx];
                var rowContainer = new MirControl
                {
                    Parent = NearbyPlayersListPanel,
                    Location = new Point(0, i * NearbyPlayersRowHeight),
                    Size = new Size(NearbyPlayersListPanel.Size.Width - 2, 18),
                    BackColour = Color.FromArgb(255, 45, 45, 45)
                };
                string guildDisp = string.IsNullOrEmpty(entry.Guild) ? "" : " (" + entry.Guild + ")";
                string classDisp = ((MirClass)entry.Class).ToString();
                var rowLabel = new MirLabel
                {
                    Parent = rowContainer,
                    Location = new Point(4, 0),
                    Size = new Size(rowContainer.Size.Width - 8, 18),
                    AutoSize = false,
                    Text = $"{entry.Name} [{classDisp}]{guildDisp} Lv.{entry.Level}",
                    ForeColour = Color.White
                };
                // Both the label and its row container handle clicks, so a click anywhere on the
                // row invites the player. Nothing is sent once the group has 15 or more members.
                rowLabel.Click += (s, ev) => { if (GroupDialog.GroupList.Count >= 15) return; AddMember(entry.Name); };
                rowContainer.Click += (s, ev) => { if (GroupDialog.GroupList.Count >= 15) return; AddMember(entry.Name); };
            }
        }

        /// <summary>
        /// Rebuilds the find-groups panel from LFMListingsCache. It draws one four-line row per
        /// visible listing, with a Join or Edit button whose look and state depend on the user's
        /// group and application status.
        /// </summary>
        private void RefreshFindGroupsList()
        {
            if (FindGroupsListPanel == null) return;
            foreach (var child in FindGroupsListPanel.Controls.OfType<MirControl>().ToList())
            {
                if (child != FindGroupsListPanel) child.Dispose();
            }
            // Clamps the offset and toggles the scroll arrows the same way as the nearby-players
            // list.
            int maxScroll = Math.Max(0, LFMListingsCache.Count - _findGroupsVisibleRows);
            if (_findGroupsScrollOffset > maxScroll) _findGroupsScrollOffset = maxScroll;
            if (_findGroupsScrollUp != null) _findGroupsScrollUp.Visible = LFMListingsCache.Count > _findGroupsVisibleRows;
            if (_findGroupsScrollDown != null) _findGroupsScrollDown.Visible = LFMListingsCache.Count > _findGroupsVisibleRows;
            // Example: a 404-pixel panel gives panelW 400, and labelW is then 400 - 76 - 12 = 312.
            int panelW = Math.Max(200, FindGroupsListPanel.Size.Width - 4);
            int joinBtnW = 76;
            // A further 12 pixels are kept free beside the button width. The text columns are
            // kept to at least 120 pixels wide.
            int labelW = Math.Max(120, panelW - joinBtnW - 12);
            for (int i = 0; i < _findGroupsVisibleRows; i++)
            {
                int listing_idx = _findGroupsScrollOffset + i;
                if (listing_idx >= LFMListingsCache.Count) break;
                var entry = LFMListingsCache[listing_idx];
                // The selected listing's row gets a blue-grey highlight instead of the alternating
                // stripe colour.
                bool rowIsApplicationSelected = entry == SelectedLFMListing;
                // Odd rows are lighter than even rows, so neighbouring listings stand apart.
                var rowBg = i % 2 == 1 ? Color.FromArgb(255, 52, 52, 52) : Color.FromArgb(255, 28, 28, 28);
                var rowContainer = new MirControl
                {
                    Parent = FindGroupsListPanel,
                    Location = new Point(0, i * FindGroupsRowHeight),
                    Size = new Size(panelW, FindGroupsRowHeight - 2),
                    BackColour = rowIsApplicationSelected ? Color.FromArgb(255, 70, 70, 95) : rowBg,
                    DrawControlTexture = true,
                    Border = true,
                    BorderColour = Color.FromArgb(255, 60, 60, 60)
                };
                // A one-pixel line along the row's bottom edge separates it from the next row.
                var rowDivider = new MirControl
                {
                    Parent = rowContainer,
                    Location = new Point(0, rowContainer.Size.Height - 1),
                    Size = new Size(rowContainer.Size.Width, 1),
                    BackColour = Color.FromArgb(255, 70, 70, 70),
                    DrawControlTexture = true
                };
                // Empty when the listing has no meeting map index. Otherwise the map name gets the
                // coordinates appended.
                string meetDisp = GetLfmMapDisplayName(entry.MeetingMapIndex, entry.MeetingMapTitle);
                if (!string.IsNullOrEmpty(meetDisp))
                    meetDisp = meetDisp + " (" + entry.MeetingX + "," + entry.MeetingY + ")";
                string postedDisp = FormatPostedTime(entry.PostedTimeTicks);
                string needDisp = GetClassNeedsDisplay(entry);
                // The tooltip is built once per row and shared by the container and all four
                // labels, so hovering anywhere on the row shows it.
                string lfmHoverHint = BuildLFMListingHoverHint(entry);
                // EndEllipsis cuts long text at labelW with an ellipsis rather than spilling over
                // the button area.
                TextFormatFlags lfmLabelFlags = TextFormatFlags.Left | TextFormatFlags.VerticalCenter | TextFormatFlags.EndEllipsis;
                // The four text lines sit at y = 1, 16, 30 and 44 inside the row. The first line
                // holds activity, name, leader, member count, level range and a [P] marker for a
                // password.
                var nameLabel = new MirLabel
                {
                    Parent = rowContainer,
                    Location = new Point(4, 1),
                    Size = new Size(labelW, 15),
                    AutoSize = false,
                    DrawFormat = lfmLabelFlags,
                    Text = GetActivityName(entry.Activity) + " | " + entry.Name + " | Leader: " + entry.LeaderName + " | " + entry.CurrentCount + "/" + entry.MaxMembers + " | Lv." + entry.MinLevel + "-" + entry.MaxLevel + (entry.PasswordProtected ? " [P]" : ""),
                    ForeColour = Color.White,
                    Hint = lfmHoverHint
                };
                string descDisp = string.IsNullOrEmpty(entry.Description) ? "(No description)" : entry.Description;
                var descLabel = new MirLabel
                {
                    Parent = rowContainer,
                    Location = new Point(4, 16),
                    Size = new Size(labelW, 14),
                    AutoSize = false,
                    DrawFormat = lfmLabelFlags,
                    Text = descDisp,
                    ForeColour = Color.LightGray,
                    Hint = lfmHoverHint
                };
                string lootDisp = GetLootModeName(entry.LootMode);
                string goldOptsDisp = GetGoldLootModeName(entry.GoldLootMode);
                var optsLabel = new MirLabel
                {
                    Parent = rowContainer,
                    Location = new Point(4, 30),
                    Size = new Size(labelW, 14),
                    AutoSize = false,
                    DrawFormat = lfmLabelFlags,
                    Text = "Needs: " + needDisp + "  |  Drops: " + lootDisp + "  |  Gold: " + goldOptsDisp,
                    ForeColour = Color.FromArgb(255, 220, 210, 160),
                    Hint = lfmHoverHint
                };
                // The fourth line shows the meeting point plus the listed time when a meeting map
                // is set. Otherwise it shows the duration, with the listed time first if there is
                // one.
                string row4;
                if (!string.IsNullOrEmpty(meetDisp))
                {
                    row4 = "Meet: " + meetDisp + (string.IsNullOrEmpty(postedDisp) ? "" : "  |  Listed " + postedDisp);
                }
                else
                {
                    string durDisp = entry.DurationMinutes == 0 ? "no fixed end" : entry.DurationMinutes + " min";
                    row4 = string.IsNullOrEmpty(postedDisp)
                        ? "Duration: " + durDisp
                        : "Listed " + postedDisp + "  |  Duration: " + durDisp;
                }
                var metaLabel = new MirLabel
                {
                    Parent = rowContainer,
                    Location = new Point(4, 44),
                    Size = new Size(labelW, 14),
                    AutoSize = false,
                    DrawFormat = lfmLabelFlags,
                    Text = row4,
                    ForeColour = Color.Gray,
                    Hint = lfmHoverHint
                };
                rowContainer.Hint = lfmHoverHint;
                // Clicking any part of a row selects that listing and rebuilds the whole list,
                // which moves the highlight.
                nameLabel.Click += (s, ev) => { SelectedLFMListing = entry; RefreshFindGroupsList(); };
                descLabel.Click += (s, ev) => { SelectedLFMListing = entry; RefreshFindGroupsList(); };
                optsLabel.Click += (s, ev) => { SelectedLFMListing = entry; RefreshFindGroupsList(); };
                metaLabel.Click += (s, ev) => { SelectedLFMListing = entry; RefreshFindGroupsList(); };
                rowContainer.Click += (s, ev) => { SelectedLFMListing = entry; RefreshFindGroupsList(); };
                // Example: panelW 400 gives joinX 320. The button is drawn at x 308, and the "In
                // group" label at x 326.
                int joinX = panelW - joinBtnW - 4;
                // The user leads the listing when their name matches the leader name, ignoring
                // case. A missing user or empty name never counts as leader.
                bool isLeader = !string.IsNullOrEmpty(MapObject.User?.Name) && string.Equals(entry.LeaderName, MapObject.User.Name, StringComparison.OrdinalIgnoreCase);
                var joinBtn = new MirButton
                {
                    Index = 991,
                    HoverIndex = 992,
                    PressedIndex = 993,
                    Library = Libraries.Title,
                    Parent = rowContainer,
                    Location = new Point(joinX - 12, 0),
                    Size = new Size(joinBtnW, 22),
                    Sound = SoundList.ButtonA,
                    Hint = isLeader ? "Edit your listing" : "Request to join this group"
                };
                // For the leader the button uses the edit images and opens the create dialog in
                // edit mode with this listing. The list is rebuilt afterwards.
                if (isLeader)
                {
                    joinBtn.Index = 979;
                    joinBtn.HoverIndex = 980;
                    joinBtn.PressedIndex = 981;
                    joinBtn.Click += (s, ev) =>
                    {
                        SelectedLFMListing = entry;
                        ShowCreateGroupDialog(isEdit: true, existing: entry);
                        RefreshFindGroupsList();
                    };
                }
                else
                {
                    // For other users a click selects the row and sends an application. It prompts
                    // for a password first when the listing needs one.
                    joinBtn.Click += (s, ev) =>
                    {
                        SelectedLFMListing = entry;
                        SendGroupApplication(entry);
                    };
                    // A user already in a group sees an "In group" label in place of the hidden,
                    // disabled button.
                    bool inGroup = GroupDialog.GroupList.Count > 0;
                    bool thisRowIsApplied = !string.IsNullOrEmpty(_activeAppliedLeader) && string.Equals(_activeAppliedLeader, entry.LeaderName, StringComparison.OrdinalIgnoreCase);
                    bool appliedElsewhere = !string.IsNullOrEmpty(_activeAppliedLeader) && !thisRowIsApplied;
                    if (inGroup)
                    {
                        joinBtn.Enabled = false;
                        joinBtn.Visible = false;
                        var inGroupHint = new MirLabel
                        {
                            Parent = rowContainer,
                            Location = new Point(joinX + 6, 18),
                            Size = new Size(70, 16),
                            AutoSize = false,
                            Text = "In group",
                            ForeColour = Color.LightGray,
                            NotControl = true
                        };
                    }
                    else
                    {
                        // The row already applied to gets its own button images. All join buttons
                        // are disabled while any application is pending, so only one application
                        // at a time can go out from here.
                        if (thisRowIsApplied)
                        {
                            joinBtn.Index = 985;
                            joinBtn.HoverIndex = 986;
                            joinBtn.PressedIndex = 987;
                        }
                        joinBtn.Enabled = !thisRowIsApplied && !appliedElsewhere;
                        joinBtn.Hint = thisRowIsApplied ? "You already applied (click Cancel to withdraw)" : appliedElsewhere ? "You already applied to another group" : "Request to join this group";
                    }
                }
            }
            // Runs after every rebuild, so the Cancel button follows the current application
            // state.
            UpdateCancelGroupApplicationButton();
        }

        /// <summary>
        /// The Cancel button shows only while an application is pending and the user has no group.
        /// BringToFront keeps it above the newly created rows.
        /// </summary>
        private void UpdateCancelGroupApplicationButton()
        {
            if (_cancelGroupApplicationBtn == null || _cancelGroupApplicationBtn.IsDisposed) return;
            bool show = !string.IsNullOrEmpty(_activeAppliedLeader) && GroupDialog.GroupList.Count == 0;
            _cancelGroupApplicationBtn.Visible = show;
            if (show) _cancelGroupApplicationBtn.BringToFront();
        }

        private void RequestLFMListWithFilters()
        {
            int actSel = FindGroupsActivityDropDown?.SelectedIndex ?? 0;
            // Dropdown index 0 means any and sends 255. Other entries send index minus one,
            // matching the activity codes in GetActivityName. Example: index 2 sends 1, Boss.
            byte activityFilter = actSel == 0 ? (byte)255 : (byte)(actSel - 1);
            int clsSel = FindGroupsClassDropDown?.SelectedIndex ?? 0;
            // Index 0 (Any) sends 255, like the activity filter; the classes send their MirClass value.
            byte classFilter = 255;
            if (clsSel == 1) classFilter = 0;
            else if (clsSel == 2) classFilter = 1;
            else if (clsSel == 3) classFilter = 2;
            ushort minLevelFilter = 0, maxLevelFilter = 0;
            // TryParse sets the value to 0 when it fails, so empty or non-numeric text sends 0 as
            // the limit. A missing text box also sends 0.
            ushort.TryParse(FindGroupsMinLevelBox?.Text ?? "0", out minLevelFilter);
            ushort.TryParse(FindGroupsMaxLevelBox?.Text ?? "0", out maxLevelFilter);
            
            Network.Enqueue(new RequestLFMList 
            { 
                ActivityFilter = activityFilter, 
                ClassFilter = classFilter, 
                MinLevelFilter = minLevelFilter, 
                MaxLevelFilter = maxLevelFilter 
            });
        }

        /// <summary>
        /// Listings without a password send the application at once with an empty password.
        /// Protected listings open a password prompt first.
        /// </summary>
        private void SendGroupApplication(LFMListingEntry entry)
        {
            if (!entry.PasswordProtected)
            {
                Apply("");
                return;
            }
            var inputBox = new MirInputBox("This group needs a password.");
            // The application is sent only from the OK button, and the prompt is disposed after
            // sending.
            inputBox.OKButton.Click += (o, e) => { Apply(inputBox.InputTextBox.Text); inputBox.Dispose(); };
            inputBox.Show();

            // Records the leader as the active application as soon as the request is queued,
            // before any reply. The rebuild then disables every other join button and shows
            // Cancel.
            void Apply(string password)
            {
                Network.Enqueue(new ApplyToGroup { LeaderName = entry.LeaderName, Password = password });
                _activeAppliedLeader = entry.LeaderName;
                RefreshFindGroupsList();
            }
        }

        /// <summary>
        /// This overload passes a null existing listing to the two-argument form.
        /// </summary>
        private void ShowCreateGroupDialog(bool isEdit)
        {
            ShowCreateGroupDialog(isEdit, (LFMListingEntry)null);
        }
        #endregion
    }
}
