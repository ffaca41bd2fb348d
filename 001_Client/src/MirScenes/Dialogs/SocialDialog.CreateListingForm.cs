/*
 * Builds the modal form that creates or edits a group listing, and also shows and hides the social
 * dialog, moving the friend list in and out of it. ShowCreateGroupDialog asks the server for the
 * meeting map list and hides the tab panels. It fills each field from an existing listing or from
 * defaults, then fills the meeting map dropdown from LFMMapListCache. It keeps that reload routine
 * in _refreshCreateGroupMeetingMaps so it can run again while the form is open. On submit it
 * checks and clamps the inputs, sends either a create or an update packet, and asks for a fresh
 * listing list. Show and Hide pair AttachFriendsDialog with DetachFriendsDialog, which move the
 * shared FriendDialog into FriendsContainer and back out.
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
using C = ClientPackets;
using S = ServerPackets;

namespace Client.MirScenes.Dialogs
{
    public sealed partial class SocialDialog : MirImageControl
    {
        private static readonly Color SocialPanelBackColour = Color.FromArgb(255, 26, 26, 26);
        private static readonly Color SocialPanelBorderColour = Color.FromArgb(255, 58, 58, 58);

        public static int MeetingPointMapIndex = -1;

        public static bool MeetingPointEnabled = true;

        /// <summary>
        /// Map index that ReloadCreateMeetingMapList tries first when it picks a row; -1 skips that
        /// step, so the choice falls to desiredMapId or the previous selection.
        /// </summary>
        public static int MapMeetingPointsMapIndex = -1;
        public static List<ServerPackets.MapMeetingPointEntry> MapMeetingPointsCache = new();
        /// <summary>
        /// Static map list that feeds the meeting map dropdown; ReloadCreateMeetingMapList turns
        /// each entry into one row.
        /// </summary>
        public static List<ServerPackets.LFMMapListEntry> LFMMapListCache = new();

        /// <summary>
        /// One peer's rating: four byte scores, a free-text note and the rating time as ticks, with
        /// HasRating marking whether a rating exists.
        /// </summary>
        private sealed class PeerRatingRow
        {
            public string Name = "";
            public bool HasRating;
            public byte Honesty, Friendly, Sharing, Useful;
            public string Note = "";
            public long RatedTimeTicks;
        }

        /// <summary>
        /// Opens the listing form; existing may be null, and then every field gets its default,
        /// while isEdit only picks the title, password hint, action button images and which packet
        /// is sent.
        /// </summary>
        private void ShowCreateGroupDialog(bool isEdit, ServerPackets.LFMListingEntry existing)
        {
            // The map list is requested before the form is built, so the cache may still hold
            // older data when the dropdown is first filled below.
            Network.Enqueue(new ClientPackets.RequestLFMMapList());
            _requestedLfmMapList = true;
            // These locals are declared first so the Disposing handler and the local functions can
            // capture them before they are assigned further down.
            Action meetingReloadHandler = null;
            MirTextBox pwdBox = null;
            MirDropDownBox meetingMapDropDown = null;
            List<int> meetingMapIndices = null;
            int desiredMapId = 0;
            List<string> meetingMapNames = null;
            MirTextBox meetingXBox = null;
            MirTextBox meetingYBox = null;

            // Only one form is kept. Disposing the old one runs its Disposing handler, which
            // clears _activeCreateGroupDialog and shows the tab panels again, before the new form
            // takes their place.
            if (_activeCreateGroupDialog != null && !_activeCreateGroupDialog.IsDisposed)
            {
                _activeCreateGroupDialog.Dispose();
            }

            var muted = Color.FromArgb(255, 210, 210, 210);
            var sub = Color.FromArgb(255, 160, 160, 165);

            // The form is centred inside this dialog; for example, if this dialog is 800x600, the
            // form sits at (140, 20).
            var dlg = new MirControl
            {
                Size = new Size(520, 560),
                Location = new Point((Size.Width - 520) / 2, (Size.Height - 560) / 2),
                Parent = this,
                Modal = true,
                Movable = true,
                Sort = true,
                BackColour = Color.FromArgb(255, 44, 44, 48),
                DrawControlTexture = true,
                Border = true,
                BorderColour = Color.FromArgb(255, 120, 120, 125),
            };
            _activeCreateGroupDialog = dlg;
            // Tab panels are hidden while the modal form is open and are shown again by the
            // Disposing handler.
            if (FindGroupsPanel != null)
                FindGroupsPanel.Visible = false;
            if (PeerNotesPanel != null)
                PeerNotesPanel.Visible = false;
            if (FriendsAndGroupPanel != null)
                FriendsAndGroupPanel.Visible = false;
            // On close, the stored reload delegate is detached from
            // GameScene.MeetingPointMapsReloadRequested and cleared, and only the panel for
            // _currentTab is shown again (0 friends, 1 find groups, 3 peer notes).
            dlg.Disposing += (o, e) =>
            {
                if (meetingReloadHandler != null)
                {
                    GameScene.MeetingPointMapsReloadRequested -= meetingReloadHandler;
                    meetingReloadHandler = null;
                }
                _refreshCreateGroupMeetingMaps = null;
                // ReferenceEquals keeps a form that is being replaced from clearing the field once
                // the newer form owns it.
                if (ReferenceEquals(_activeCreateGroupDialog, dlg)) _activeCreateGroupDialog = null;
                FindGroupsPanel.Visible = _currentTab == 1;
                PeerNotesPanel.Visible = _currentTab == 3;
                FriendsAndGroupPanel.Visible = _currentTab == 0;
            };
            dlg.BringToFront();

            var closeBtn = new MirButton
            {
                Index = 360, HoverIndex = 361, PressedIndex = 362,
                Location = new Point(dlg.Size.Width - 24, 6),
                Library = Libraries.Prguse2, Parent = dlg, Sound = SoundList.ButtonA,
            };
            closeBtn.Click += (o, e) => dlg.Dispose();

            var title = new MirLabel
            {
                Parent = dlg, Location = new Point(20, 16), Size = new Size(460, 22), AutoSize = false,
                Text = isEdit ? "Update Group Listing" : "Create Group Listing",
                ForeColour = Color.Gold, NotControl = true,
            };

            // Row cursor for the layout; most rows add 26 pixels, and taller controls add more.
            int inputY = 52;
            new MirLabel
            {
                Parent = dlg, Location = new Point(24, inputY + 4), Size = new Size(140, 18), AutoSize = false,
                Text = "Group name", ForeColour = muted, NotControl = true
            };
            var nameBox = new MirTextBox
            {
                Parent = dlg,
                Location = new Point(164, inputY),
                Size = new Size(320, 20),
                Border = true,
                MaxLength = 30,
            };
            if (existing != null)
                nameBox.Text = existing.Name ?? "";
            inputY += 26;

            // Activity type
            new MirLabel
            {
                Parent = dlg, Location = new Point(24, inputY + 4), Size = new Size(140, 18), AutoSize = false,
                Text = "Activity", ForeColour = muted, NotControl = true
            };
            var activityDropDown = new MirDropDownBox
            {
                Parent = dlg, Location = new Point(164, inputY), Size = new Size(180, 20), Enabled = true,
            };
            activityDropDown.Items = new List<string> { "Leveling", "Boss", "Questing", "Dungeon", "Other" };
            // A stored activity outside the list is clamped to the nearest row; for example,
            // Activity 7 selects row 4, "Other".
            activityDropDown.SelectedIndex = existing != null ? Math.Max(0, Math.Min(activityDropDown.Items.Count - 1, (int)existing.Activity)) : 0;
            FixDropDownDrawOrder(activityDropDown, dlg);
            inputY += 26;

            // Drop type
            new MirLabel
            {
                Parent = dlg, Location = new Point(24, inputY + 4), Size = new Size(140, 18), AutoSize = false,
                Text = "Drop type", ForeColour = muted, NotControl = true
            };
            var lootDropDown = new MirDropDownBox
            {
                Parent = dlg, Location = new Point(164, inputY), Size = new Size(320, 20), Enabled = true,
            };
            lootDropDown.Items = new List<string> { "Free for all", "Leader picks up & shares", "Roll system" };
            lootDropDown.SelectedIndex = existing != null ? Math.Max(0, Math.Min(lootDropDown.Items.Count - 1, (int)existing.LootMode)) : 0;
            FixDropDownDrawOrder(lootDropDown, dlg);
            inputY += 26;

            // Gold mode
            new MirLabel
            {
                Parent = dlg, Location = new Point(24, inputY + 4), Size = new Size(140, 18), AutoSize = false,
                Text = "Gold", ForeColour = muted, NotControl = true
            };
            var goldDropDown = new MirDropDownBox
            {
                Parent = dlg, Location = new Point(164, inputY), Size = new Size(180, 20), Enabled = true,
            };
            goldDropDown.Items = new List<string> { "Free for all", "Split gold" };
            // A new listing defaults to row 1, "Split gold", while the other dropdowns default to
            // row 0.
            goldDropDown.SelectedIndex = existing != null ? Math.Max(0, Math.Min(goldDropDown.Items.Count - 1, (int)existing.GoldLootMode)) : 1;
            FixDropDownDrawOrder(goldDropDown, dlg);
            inputY += 26;

            // Class slots
            new MirLabel
            {
                Parent = dlg, Location = new Point(24, inputY + 4), Size = new Size(140, 18), AutoSize = false,
                Text = "Class slots", ForeColour = muted, NotControl = true
            };
            // Seventeen rows: "Any", "0", then "1" to "15"; row n for n >= 2 means n - 1 slots.
            var slotOpts = new List<string> { "Any", "0" };
            for (int i = 1; i <= 15; i++) slotOpts.Add(i.ToString());

            var warSlots = new MirDropDownBox
            {
                Parent = dlg, Location = new Point(164, inputY), Size = new Size(90, 20), Enabled = true,
            };
            var wizSlots = new MirDropDownBox
            {
                Parent = dlg, Location = new Point(264, inputY), Size = new Size(90, 20), Enabled = true,
            };
            var taoSlots = new MirDropDownBox
            {
                Parent = dlg, Location = new Point(364, inputY), Size = new Size(90, 20), Enabled = true,
            };
            warSlots.Items = new List<string>(slotOpts);
            wizSlots.Items = new List<string>(slotOpts);
            taoSlots.Items = new List<string>(slotOpts);
            FixDropDownDrawOrder(warSlots, dlg);
            FixDropDownDrawOrder(wizSlots, dlg);
            FixDropDownDrawOrder(taoSlots, dlg);

            // Class headings sit 14 pixels above the slot dropdowns, inside the space left by the
            // previous row.
            new MirLabel { Parent = dlg, Location = new Point(164, inputY - 14), Size = new Size(90, 14), AutoSize = false, Text = "War", ForeColour = sub, NotControl = true };
            new MirLabel { Parent = dlg, Location = new Point(264, inputY - 14), Size = new Size(90, 14), AutoSize = false, Text = "Wiz", ForeColour = sub, NotControl = true };
            new MirLabel { Parent = dlg, Location = new Point(364, inputY - 14), Size = new Size(90, 14), AutoSize = false, Text = "Tao", ForeColour = sub, NotControl = true };

            int selWar = existing != null ? existing.WarriorSlots : 0;
            int selWiz = existing != null ? existing.WizardSlots : 0;
            int selTao = existing != null ? existing.TaoistSlots : 0;
            // Reverses MirDropDownSlotIndexToSlots: 255 selects row 1 ("0"), 0 selects row 0
            // ("Any"), and n selects row min(15, n) + 1; for example, 3 selects row 4, and 20 is
            // capped to row 16 ("15").
            warSlots.SelectedIndex = selWar == 255 ? 1 : (selWar == 0 ? 0 : Math.Min(15, selWar) + 1);
            wizSlots.SelectedIndex = selWiz == 255 ? 1 : (selWiz == 0 ? 0 : Math.Min(15, selWiz) + 1);
            taoSlots.SelectedIndex = selTao == 255 ? 1 : (selTao == 0 ? 0 : Math.Min(15, selTao) + 1);

            // Thirty pixels instead of 26 leave room for the headings above the slot row.
            inputY += 30;

            // Description multiline
            new MirLabel
            {
                Parent = dlg, Location = new Point(24, inputY + 4), Size = new Size(140, 18), AutoSize = false,
                Text = "Description", ForeColour = muted, NotControl = true
            };
            var descBox = new MirTextBox
            {
                Parent = dlg,
                Location = new Point(164, inputY),
                Size = new Size(320, 56),
                Border = true,
                MaxLength = 200
            };
            // The box is 56 pixels tall, which is why the cursor moves 64 pixels after it.
            descBox.MultiLine();
            if (existing != null)
                descBox.Text = existing.Description ?? "";
            inputY += 64;

            // Level range
            new MirLabel
            {
                Parent = dlg, Location = new Point(24, inputY + 4), Size = new Size(140, 18), AutoSize = false,
                Text = "Level range", ForeColour = muted, NotControl = true
            };
            // Level, member and duration boxes hold free text; parsing and fallbacks only happen
            // when the form is submitted.
            var minBox = new MirTextBox
            {
                Parent = dlg, Location = new Point(164, inputY), Size = new Size(64, 20), Border = true,
                Text = existing != null ? existing.MinLevel.ToString() : "1"
            };
            new MirLabel
            {
                Parent = dlg, Location = new Point(236, inputY + 4), Size = new Size(20, 18), AutoSize = false,
                Text = "-", ForeColour = muted, NotControl = true
            };
            var maxBox = new MirTextBox
            {
                Parent = dlg, Location = new Point(256, inputY), Size = new Size(64, 20), Border = true,
                Text = existing != null ? existing.MaxLevel.ToString() : "999"
            };
            inputY += 26;

            // Max members
            new MirLabel
            {
                Parent = dlg, Location = new Point(24, inputY + 4), Size = new Size(140, 18), AutoSize = false,
                Text = "Max members", ForeColour = muted, NotControl = true
            };
            var maxMemBox = new MirTextBox
            {
                Parent = dlg,
                Location = new Point(164, inputY),
                Size = new Size(64, 20),
                Border = true,
                Text = existing != null ? existing.MaxMembers.ToString() : "8"
            };
            inputY += 26;

            // Duration
            new MirLabel
            {
                Parent = dlg, Location = new Point(24, inputY + 4), Size = new Size(140, 18), AutoSize = false,
                Text = "Duration (min)", ForeColour = muted, NotControl = true
            };
            var durBox = new MirTextBox
            {
                Parent = dlg, Location = new Point(164, inputY), Size = new Size(64, 20), Border = true,
                Text = existing != null ? existing.DurationMinutes.ToString() : "0"
            };
            new MirLabel
            {
                Parent = dlg, Location = new Point(236, inputY + 4), Size = new Size(220, 18), AutoSize = false,
                Text = "(0 = no limit)", ForeColour = sub, NotControl = true
            };
            inputY += 26;

            // Password
            new MirLabel
            {
                Parent = dlg, Location = new Point(24, inputY + 4), Size = new Size(140, 18), AutoSize = false,
                Text = "Password (optional)", ForeColour = muted, NotControl = true
            };
            pwdBox = new MirTextBox
            {
                Parent = dlg, Location = new Point(164, inputY), Size = new Size(180, 20), Border = true
            };
            // When editing, an empty password box is meant to keep the current password. The clear
            // button puts the marker that removes it.
            pwdBox.Hint = isEdit ? "Enter a NEW password to change it. Leave blank to keep it. (Use Clear below to remove it)" : "Optional group password";
            var pwdClearBtn = new MirButton
            {
                Index = 955, HoverIndex = 956, PressedIndex = 957,
                Library = Libraries.Title, Parent = dlg, Location = new Point(352, inputY - 1),
                Size = new Size(64, 22), Sound = SoundList.ButtonA, Hint = "Clear password"
            };
            // The marker text is sent unchanged as PasswordHash on submit; typing over it replaces
            // it like any other password.
            pwdClearBtn.Click += (o, e) =>
            {
                if (pwdBox != null)
                    pwdBox.Text = "__CLEAR__";
            };
            inputY += 32;

            // Meeting point visibility
            new MirLabel
            {
                Parent = dlg, Location = new Point(24, inputY + 4), Size = new Size(140, 18), AutoSize = false,
                Text = "Share meeting point", ForeColour = muted, NotControl = true
            };
            var meetingVisDropDown = new MirDropDownBox
            {
                Parent = dlg, Location = new Point(164, inputY), Size = new Size(220, 20), Enabled = true,
            };
            meetingVisDropDown.Items = new List<string> { "Hidden", "Group only", "Everyone on selected map" };
            // A new listing defaults to "Group only", and a stored value above 2 is clamped to 2.
            meetingVisDropDown.SelectedIndex = existing != null ? Math.Max(0, Math.Min(2, (int)existing.MeetingPointVisibility)) : 1;
            FixDropDownDrawOrder(meetingVisDropDown, dlg);
            inputY += 26;

            // Meeting map
            new MirLabel
            {
                Parent = dlg, Location = new Point(24, inputY + 4), Size = new Size(140, 18), AutoSize = false,
                Text = "Meeting point", ForeColour = muted, NotControl = true
            };
            meetingMapDropDown = new MirDropDownBox
            {
                Parent = dlg,
                Location = new Point(164, inputY),
                Size = new Size(220, 20),
                Enabled = true
            };
            FixDropDownDrawOrder(meetingMapDropDown, dlg);
            // The refresh button only sends the request; the dropdown is rebuilt only when the
            // stored reload delegate runs.
            var meetingMapRefreshBtn = new MirButton
            {
                Index = 663, HoverIndex = 664, PressedIndex = 665,
                Library = Libraries.Prguse,
                Parent = dlg,
                Location = new Point(488, inputY - 1),
                Sound = SoundList.ButtonA,
                Hint = "Refresh meeting maps list",
            };
            meetingMapRefreshBtn.Click += (o, e) => Network.Enqueue(new ClientPackets.RequestLFMMapList());
            // The "use current location" button's Enabled state and hint are switched by
            // UpdateMeetingCoordsFromMapSelection whenever the selected map changes.
            var createMeetingUseCurrentBtn = new MirButton
            {
                Index = 964, HoverIndex = 965, PressedIndex = 966,
                Library = Libraries.Title,
                Parent = dlg,
                Location = new Point(394, inputY - 1),
                Size = new Size(90, 22),
                Sound = SoundList.ButtonA,
                Hint = "Use your current map + location",
            };
            inputY += 26;

            new MirLabel
            {
                Parent = dlg, Location = new Point(24, inputY + 4), Size = new Size(140, 18), AutoSize = false,
                Text = "Coordinates", ForeColour = muted, NotControl = true
            };
            // Coordinates start at the listing's stored point, otherwise at the player's position,
            // or "0" when there is no user.
            meetingXBox = new MirTextBox
            {
                Parent = dlg,
                Location = new Point(164, inputY),
                Size = new Size(64, 20),
                Border = true,
                Text = existing != null ? existing.MeetingX.ToString() : (GameScene.User != null ? GameScene.User.CurrentLocation.X.ToString() : "0")
            };
            meetingYBox = new MirTextBox
            {
                Parent = dlg,
                Location = new Point(238, inputY),
                Size = new Size(64, 20),
                Border = true,
                Text = existing != null ? existing.MeetingY.ToString() : (GameScene.User != null ? GameScene.User.CurrentLocation.Y.ToString() : "0")
            };
            inputY += 26;

            meetingMapNames = new List<string>();
            meetingMapIndices = new List<int>();
            // Map to select when MapMeetingPointsMapIndex doesn't match a row: the listing's map,
            // else the current map, else 0. It is also the fallback map index on submit.
            desiredMapId = existing != null ? existing.MeetingMapIndex : (GameScene.Scene?.MapControl != null ? GameScene.Scene.MapControl.MapIndex : 0);
            // This handler stays attached for the form's whole life; the reload adds its own
            // handler next to it.
            meetingMapDropDown.ValueChanged += (o, e) => UpdateMeetingCoordsFromMapSelection();

            // Rebuilds the rows from LFMMapListCache, each labelled "Title (Map #n)" or "Map #n
            // (Map #n)" when the title is blank. It then picks a row by priority. Example: cache
            // maps [1, 5, 9] with savedIdx -1 and desiredMapId 5 selects row 1. If neither id is
            // present and the previous row was 7, the choice is clamped to row 2. An empty cache
            // gives -1.
            void ReloadCreateMeetingMapList()
            {
                int savedIdx = MapMeetingPointsMapIndex;
                int prevSel = meetingMapDropDown.SelectedIndex;
                // The handler is detached while Items and SelectedIndex change, and the coordinate
                // update is called once by hand; the finally block attaches it again even if the
                // rebuild throws.
                meetingMapDropDown.ValueChanged -= OnCreateMeetingMapValueChanged;
                try
                {
                    meetingMapNames.Clear();
                    meetingMapIndices.Clear();
                    foreach (var mapEntry in LFMMapListCache)
                    {
                        string name = mapEntry.Title ?? "";
                        if (string.IsNullOrWhiteSpace(name))
                            name = $"Map #{mapEntry.MapIndex}";
                        meetingMapNames.Add($"{name} (Map #{mapEntry.MapIndex})");
                        meetingMapIndices.Add(mapEntry.MapIndex);
                    }
                    // Items is given the same list object that is cleared and refilled on every
                    // reload.
                    meetingMapDropDown.Items = meetingMapNames;
                    int pick = savedIdx >= 0 ? meetingMapIndices.FindIndex(id => id == savedIdx) : -1;
                    if (pick < 0) pick = desiredMapId >= 0 ? meetingMapIndices.FindIndex(id => id == desiredMapId) : -1;
                    if (pick < 0)
                        pick = meetingMapIndices.Count == 0 ? -1 : Math.Max(0, Math.Min(prevSel, meetingMapIndices.Count - 1));
                    meetingMapDropDown.SelectedIndex = pick;
                    UpdateMeetingCoordsFromMapSelection();
                }
                finally
                {
                    meetingMapDropDown.ValueChanged -= OnCreateMeetingMapValueChanged;
                    meetingMapDropDown.ValueChanged += OnCreateMeetingMapValueChanged;
                }
                // A disposed dropdown skips the scroll bar layout below.
                if (meetingMapDropDown.IsDisposed)
                    return;
                // Scroll bar layout is recomputed for the new row count: the track is the panel
                // height minus both arrow buttons, the down arrow sits 8 pixels above the panel
                // bottom, and both the scroll value and the scroll index return to the top.
                meetingMapDropDown.ItemPanel.ShowVerticalScrollBar = meetingMapDropDown.ItemPanel.CheckScrollBar();
                if (meetingMapDropDown.ItemPanel.VerticalScrollBar.Visible)
                {
                    meetingMapDropDown.ItemPanel.VerticalScrollBar.Length =
                        meetingMapDropDown.ItemPanel.Size.Height - meetingMapDropDown.ItemPanel.VerticalScrollBar.UpButton.Size.Height * 2;
                    meetingMapDropDown.ItemPanel.VerticalScrollBar.DownButton.Location = new Point(
                        meetingMapDropDown.ItemPanel.VerticalScrollBar.DownButton.Location.X, meetingMapDropDown.ItemPanel.Size.Height - 8);
                    meetingMapDropDown.ItemPanel.VerticalScrollBar.Value = 0;
                }
                meetingMapDropDown.ItemPanel.ScrollBarIndex = 0;
                return;

                void OnCreateMeetingMapValueChanged(object sender, EventArgs args) => UpdateMeetingCoordsFromMapSelection();
            }

            // Coordinates and the current-location button are enabled only when the selected map
            // is the map the player is on. When nothing valid is selected or there is no map
            // control, their state is left unchanged.
            void UpdateMeetingCoordsFromMapSelection()
            {
                int sel = meetingMapDropDown.SelectedIndex;
                if (sel < 0 || sel >= meetingMapIndices.Count) return;
                int mapId = meetingMapIndices[sel];
                if (createMeetingUseCurrentBtn == null || GameScene.Scene?.MapControl == null) return;
                if (mapId != GameScene.Scene.MapControl.MapIndex)
                {
                    createMeetingUseCurrentBtn.Enabled = false;
                    createMeetingUseCurrentBtn.Hint = "Move to this map, then click to set your location";
                    meetingXBox.Enabled = false;
                    meetingYBox.Enabled = false;
                }
                else
                {
                    createMeetingUseCurrentBtn.Enabled = true;
                    createMeetingUseCurrentBtn.Hint = "Set to your current location";
                    meetingXBox.Enabled = true;
                    meetingYBox.Enabled = true;
                }
            }

            // The first fill uses whatever the cache holds now, because the reply to the request
            // above may not have arrived yet.
            ReloadCreateMeetingMapList();
            meetingReloadHandler = ReloadCreateMeetingMapList;
            // Stored so other code can rebuild this form's map list while it is open; the
            // Disposing handler clears it.
            _refreshCreateGroupMeetingMaps = meetingReloadHandler;

            // Copies the player's tile into the coordinate boxes, but refuses with a message when
            // the player isn't on the selected map.
            createMeetingUseCurrentBtn.Click += (o, e) =>
            {
                MapControl map = GameScene.Scene?.MapControl;
                if (map == null) return;
                int idx = meetingMapDropDown.SelectedIndex;
                if (idx < 0 || idx >= meetingMapIndices.Count) return;
                if (meetingMapIndices[idx] != map.MapIndex)
                {
                    new MirMessageBox("You must be on the selected map to use your location.", "OK", MirMessageBoxButtons.OK).Show();
                    return;
                }
                meetingXBox.Text = GameScene.User?.CurrentLocation.X.ToString() ?? "0";
                meetingYBox.Text = GameScene.User?.CurrentLocation.Y.ToString() ?? "0";
            };

            // --- Action buttons (Y = btnY) ---
            int btnY = 516;
            // Create and update use different image sets for the action button.
            var actionId = isEdit ? 973 : 961;
            var actionId2 = isEdit ? 974 : 962;
            var actionId3 = isEdit ? 975 : 963;
            var actionBtn = new MirButton
            {
                Index = actionId, HoverIndex = actionId2, PressedIndex = actionId3,
                Library = Libraries.Title,
                Parent = dlg,
                Location = new Point(84, btnY - 2),
                Size = new Size(120, 24),
                Sound = SoundList.ButtonA
            };

            var cancelBtn = new MirButton
            {
                Index = 1000, HoverIndex = 1001, PressedIndex = 1002,
                Library = Libraries.Title,
                Parent = dlg,
                Location = new Point(264, btnY - 2),
                Size = new Size(120, 24),
                Sound = SoundList.ButtonA
            };
            cancelBtn.Click += (o, e) => dlg.Dispose();

            // On submit, the name is required and the numbers are parsed with fallbacks. The
            // meeting point is checked only when it is shared. The matching packet is then sent,
            // the listing list is refreshed and the form closes.
            actionBtn.Click += (o, e) =>
            {
                string name = nameBox.Text.Trim();
                if (string.IsNullOrWhiteSpace(name))
                {
                    new MirMessageBox("Please enter a group name.", "OK", MirMessageBoxButtons.OK).Show();
                    return;
                }
                short minLvl = 1;
                short maxLvl = 999;
                short maxMem = 8;
                int dur = 0;
                // An entry that won't parse as a short, or is below its minimum, falls back: min
                // level 1, max level 999, members 8 (minimum 2), duration 0. For example, "abc" to
                // "50" gives 1-50, while "60" to "50" is rejected below.
                if (!short.TryParse(minBox.Text.Trim(), out minLvl) || minLvl < 1) minLvl = 1;
                if (!short.TryParse(maxBox.Text.Trim(), out maxLvl) || maxLvl < 1) maxLvl = 999;
                if (!short.TryParse(maxMemBox.Text.Trim(), out maxMem) || maxMem < 2) maxMem = 8;
                if (!int.TryParse(durBox.Text.Trim(), out dur) || dur < 0) dur = 0;
                if (minLvl > maxLvl)
                {
                    new MirMessageBox("Min level must be at most max level.", "OK", MirMessageBoxButtons.OK).Show();
                    return;
                }

                // Dropdown rows are clamped into each enum's range, so -1 becomes 0. MaxMembers is
                // capped at 255, for example 300 becomes 255, and duration is capped at
                // ushort.MaxValue.
                var cmd = new ClientPackets.CreateLFMListing
                {
                    Activity = (byte)Math.Max(0, Math.Min(4, activityDropDown.SelectedIndex)),
                    LootMode = (byte)Math.Max(0, Math.Min(2, lootDropDown.SelectedIndex)),
                    GoldLootMode = (byte)Math.Max(0, Math.Min(1, goldDropDown.SelectedIndex)),
                    WarriorSlots = MirDropDownSlotIndexToSlots(warSlots.SelectedIndex),
                    WizardSlots = MirDropDownSlotIndexToSlots(wizSlots.SelectedIndex),
                    TaoistSlots = MirDropDownSlotIndexToSlots(taoSlots.SelectedIndex),
                    Description = descBox.Text.Trim(),
                    MinLevel = (ushort)minLvl,
                    MaxLevel = (ushort)maxLvl,
                    MaxMembers = (byte)Math.Min(255, (int)maxMem),
                    DurationMinutes = (ushort)Math.Min(ushort.MaxValue, dur),
                    PasswordHash = pwdBox.Text.Trim(),
                    MeetingPointVisibility = (byte)Math.Max(0, Math.Min(2, meetingVisDropDown.SelectedIndex)),
                    Name = name
                };

                // For a shared point, the map comes from the selected row or falls back to
                // desiredMapId. Both coordinates must parse as shorts. The map index is
                // range-checked only when both coordinates are non-negative, so -1,-1 passes with
                // any map; for example, X=10, Y=20 with map -1 is rejected.
                if (cmd.MeetingPointVisibility != 0)
                {
                    int mapSel = meetingMapDropDown.SelectedIndex;
                    cmd.MeetingMapIndex = mapSel >= 0 && mapSel < meetingMapIndices.Count ? meetingMapIndices[mapSel] : desiredMapId;
                    const int maxMapId = 2000;
                    if (!short.TryParse(meetingXBox.Text.Trim(), out short mx))
                    {
                        new MirMessageBox("Meeting X must be a number (-1 = unset).", "OK", MirMessageBoxButtons.OK).Show();
                        return;
                    }
                    if (!short.TryParse(meetingYBox.Text.Trim(), out short my))
                    {
                        new MirMessageBox("Meeting Y must be a number (-1 = unset).", "OK", MirMessageBoxButtons.OK).Show();
                        return;
                    }
                    cmd.MeetingX = mx;
                    cmd.MeetingY = my;
                    if (cmd.MeetingX >= 0 && cmd.MeetingY >= 0 && (cmd.MeetingMapIndex < 0 || cmd.MeetingMapIndex > maxMapId))
                    {
                        new MirMessageBox("Pick a meeting map with a valid coordinate pair (or use -1,-1 for unset point).", "OK", MirMessageBoxButtons.OK).Show();
                        return;
                    }
                }
                else
                {
                    // A hidden point is sent as map -1 at -1,-1, whatever the map and coordinate
                    // fields hold.
                    cmd.MeetingMapIndex = -1;
                    cmd.MeetingX = -1;
                    cmd.MeetingY = -1;
                }

                // The update packet copies every field of cmd, and a create sends cmd itself.
                Network.Enqueue(!isEdit ? cmd : new ClientPackets.UpdateLFMListing
                {
                    Name = cmd.Name, Description = cmd.Description, Activity = cmd.Activity, LootMode = cmd.LootMode,
                    GoldLootMode = cmd.GoldLootMode, WarriorSlots = cmd.WarriorSlots, WizardSlots = cmd.WizardSlots,
                    TaoistSlots = cmd.TaoistSlots, MinLevel = cmd.MinLevel, MaxLevel = cmd.MaxLevel, MaxMembers = cmd.MaxMembers,
                    DurationMinutes = cmd.DurationMinutes, PasswordHash = cmd.PasswordHash, MeetingMapIndex = cmd.MeetingMapIndex,
                    MeetingX = cmd.MeetingX, MeetingY = cmd.MeetingY, MeetingPointVisibility = cmd.MeetingPointVisibility
                });
                // The list is requested again so the new or changed listing shows up; disposing
                // the form then brings the tab panels back.
                RequestLFMListWithFilters();
                dlg.Dispose();
            };
        }

        /// <summary>
        /// Does nothing if already visible. Otherwise it centres the dialog and opens the current
        /// tab. It moves the friend list in and asks for a friends refresh, refreshes the applicant
        /// queue, then resets _nextLiveRollRankingsRequest to 0 alongside an immediate rankings
        /// request.
        /// </summary>
        public void Show()
        {
            if (Visible) return;
            Location = Center;
            Visible = true;
            SwitchTab(_currentTab);
            AttachFriendsDialog();
            Network.Enqueue(new ClientPackets.RefreshFriends());
            BringToFront();
            GameScene.Scene?.LfmApplicantDialog?.RefreshQueue();
            _nextLiveRollRankingsRequest = 0;
            Network.Enqueue(new ClientPackets.RequestLiveGroupRollRankings());
        }
        /// <summary>
        /// When hidden, the tab is stored first so Show opens it through SwitchTab(_currentTab).
        /// </summary>
        public void Show(int tab)
        {
            if (Visible) SwitchTab(tab);
            else { _currentTab = tab; Show(); }
        }

        // Slot dropdown rows: 0 is "Any" (0), 1 is "0" (255), row n is n - 1 slots.
        private static byte MirDropDownSlotIndexToSlots(int selectedIndex)
        {
            // Any negative index also maps to 0 ("Any"), and the last row, 16, maps to 15.
            return (byte)(selectedIndex <= 0 ? 0 : selectedIndex == 1 ? 255 : selectedIndex - 1);
        }

        /// <summary>
        /// The group run detail dialog is closed before hiding, and the friend dialog is handed
        /// back to its own layout afterwards.
        /// </summary>
        public void Hide()
        {
            if (!Visible) return;
            HideGroupRunDetailDialog();
            Visible = false;
            DetachFriendsDialog();
        }

        /// <summary>
        /// Moves the shared FriendDialog into FriendsContainer and hides its own image, border,
        /// close button and labels. It then applies the embedded layout and redraws. Both tab hit
        /// areas are brought to the front so they stay above the moved dialog. It does nothing if
        /// the container or the friend dialog is missing.
        /// </summary>
        private void AttachFriendsDialog()
        {
            if (FriendsContainer == null) return;
            if (GameScene.Scene?.FriendDialog == null) return;
            var friendDlg = GameScene.Scene.FriendDialog;
            FriendsContainer.Movable = false;
            friendDlg.Parent = FriendsContainer;
            friendDlg.Visible = true;
            friendDlg.DrawImage = false;
            friendDlg.Border = false;
            if (friendDlg.CloseButton != null) friendDlg.CloseButton.Visible = false;
            if (friendDlg.TitleLabel != null) friendDlg.TitleLabel.Visible = false;
            if (friendDlg.FriendLabel != null) friendDlg.FriendLabel.Visible = false;
            if (friendDlg.BlacklistLabel != null) friendDlg.BlacklistLabel.Visible = false;
            friendDlg.EmbeddedInSocialLayout = true;
            friendDlg.ApplyEmbeddedSocialLayout();
            friendDlg.Update(false);
            UpdateFriendTabOverlay();
            _friendTabHit?.BringToFront();
            _blacklistTabHit?.BringToFront();
        }

        /// <summary>
        /// Undoes the embedding: the friend dialog is hidden and gets its image and standalone
        /// layout back, while FriendsContainer stays not movable.
        /// </summary>
        private void DetachFriendsDialog()
        {
            if (GameScene.Scene?.FriendDialog == null) return;
            var friendDlg = GameScene.Scene.FriendDialog;
            friendDlg.Visible = false;
            friendDlg.DrawImage = true;
            friendDlg.EmbeddedInSocialLayout = false;
            friendDlg.RestoreStandaloneLayout();
            friendDlg.Update(false);
            if (FriendsContainer != null) FriendsContainer.Movable = false;
        }
    }
}
