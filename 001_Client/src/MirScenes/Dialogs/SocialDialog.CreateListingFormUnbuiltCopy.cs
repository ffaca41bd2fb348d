/*
 * Event handlers for the dialog that creates or edits a group listing. They run inside a scope
 * object that holds the dialog, its input controls and a reference to the owning SocialDialog. The
 * meeting-map dropdown is backed by two parallel lists, meetingMapIndices and meetingMapNames, and
 * desiredMapId carries the chosen map index across rebuilds of those lists. ReloadMeetingMaps and
 * the use-current-location button rebuild the lists. Submit reads and clamps every field, then
 * enqueues an UpdateLFMListing or a CreateLFMListing packet depending on isEdit. Disposal
 * unregisters the dialog from its owner and restores the tab panels.
 */
using Client.MirControls;
using Client.MirGraphics;
using Client.MirNetwork;
using Client.MirSounds;
using ClientPackets;
using System;
using System.Collections.Generic;
using System.Linq;
using System.Windows.Forms;
using C = ClientPackets;

namespace Client.MirScenes.Dialogs
{
    public sealed partial class SocialDialog : MirImageControl
    {
        private sealed partial class CreateGroupDialogScope
        {
            /// <summary>
            /// Each owner reference is cleared only while it still points at this dialog or its
            /// reload handler, so a newer dialog that has already registered itself keeps its
            /// entries. Panel visibility then follows _currentTab: 0 shows friends and group, 1
            /// shows find groups, and 3 shows peer notes.
            /// </summary>
            internal void OnCreateGroupDialogDisposed(object o, EventArgs e) { if (ReferenceEquals(owner._activeCreateGroupDialog, dlg)) { owner._activeCreateGroupDialog = null; } if (meetingReloadHandler != null && ReferenceEquals(owner._refreshCreateGroupMeetingMaps, meetingReloadHandler)) { owner._refreshCreateGroupMeetingMaps = null; } if (owner.FindGroupsPanel != null && !owner.FindGroupsPanel.IsDisposed) { owner.FindGroupsPanel.Visible = owner._currentTab == 1; } if (owner.FriendsAndGroupPanel != null && !owner.FriendsAndGroupPanel.IsDisposed) { owner.FriendsAndGroupPanel.Visible = owner._currentTab == 0; } if (owner.PeerNotesPanel != null && !owner.PeerNotesPanel.IsDisposed) { owner.PeerNotesPanel.Visible = owner._currentTab == 3; } }
            internal void OnCloseClicked(object o, EventArgs e) { dlg.Dispose(); }
            /// <summary>
            /// Puts a fixed marker text into the password box instead of emptying it. Submit passes
            /// the box text through unchanged as PasswordHash.
            /// </summary>
            internal void OnClearPasswordClicked(object o, EventArgs e) { pwdBox.Text = "__CLEAR__"; }
            /// <summary>
            /// An out-of-range selection, including -1 for no selection, leaves desiredMapId
            /// unchanged.
            /// </summary>
            internal void OnMeetingMapChanged(object o, EventArgs e) { if (meetingMapDropDown.SelectedIndex >= 0 && meetingMapDropDown.SelectedIndex < meetingMapIndices.Count) { desiredMapId = meetingMapIndices[meetingMapDropDown.SelectedIndex]; } }
            /// <summary>
            /// Rebuilds the dropdown from LFMMapListCache, keeps a wanted map listed even when the
            /// cache lacks it, and reselects that map. It ends by copying the selected entry's
            /// index back into desiredMapId.
            /// </summary>
            internal void ReloadMeetingMaps()
            {
                // Both lists are cleared and filled together, so position i in one matches
                // position i in the other.
                meetingMapIndices.Clear();
                meetingMapNames.Clear();
                if (LFMMapListCache != null && LFMMapListCache.Count > 0)
                {
                    foreach (var e in LFMMapListCache)
                    {
                        meetingMapIndices.Add(e.MapIndex);
                        // A cache entry with no title is shown as "Map " plus its index, e.g. "Map
                        // 12".
                        meetingMapNames.Add(string.IsNullOrEmpty(e.Title) ? "Map " + e.MapIndex : e.Title);
                    }
                }
                else
                {
                    // With nothing cached, the list holds a single entry for the map the player is
                    // on, or index 0 when no map control exists.
                    int cur = GameScene.Scene?.MapControl?.MapIndex ?? 0;
                    meetingMapIndices.Add(cur);
                    meetingMapNames.Add("Current map (enable maps in Editor: Show in Find Groups)");
                }
                int preferred = desiredMapId;
                // A negative desiredMapId means no preference and is not inserted. A non-negative
                // one missing from the list goes to the front, labelled with the loaded map's
                // Title or FileName only when that map is the wanted one, else "Map N".
                if (!meetingMapIndices.Contains(preferred) && preferred >= 0)
                {
                    var ctrl = GameScene.Scene?.MapControl;
                    string name = ctrl != null && ctrl.MapIndex == preferred
                        ? (!string.IsNullOrEmpty(ctrl.Title) ? ctrl.Title : (!string.IsNullOrEmpty(ctrl.FileName) ? ctrl.FileName : "Map " + preferred))
                        : "Map " + preferred;
                    meetingMapIndices.Insert(0, preferred);
                    meetingMapNames.Insert(0, name);
                }
                meetingMapDropDown.Items = new List<string>(meetingMapNames);
                // Falls back to the first entry when the preferred index is not listed, e.g.
                // preferred -1; the check below then adopts that entry's index as desiredMapId.
                int sel = 0;
                for (int i = 0; i < meetingMapIndices.Count; i++)
                {
                    if (meetingMapIndices[i] == preferred) { sel = i; break; }
                }
                meetingMapDropDown.SelectedIndex = sel;
                if (meetingMapDropDown.SelectedIndex >= 0 && meetingMapDropDown.SelectedIndex < meetingMapIndices.Count)
                {
                    desiredMapId = meetingMapIndices[meetingMapDropDown.SelectedIndex];
                }
            }
            /// <summary>
            /// Copies the player's current X and Y into the meeting fields and makes the current
            /// map the desired one. MapIndex is used when it is non-negative, else Index; if both
            /// are negative, nothing changes.
            /// </summary>
            internal void OnUseCurrentLocationClicked(object o, EventArgs e)
            {
                var ctrl = GameScene.Scene?.MapControl;
                if (ctrl == null || GameScene.User == null)
                    return;
                int mapIdx = ctrl.MapIndex >= 0 ? ctrl.MapIndex : ctrl.Index;
                if (mapIdx < 0)
                    return;
                meetingXBox.Text = GameScene.User.CurrentLocation.X.ToString();
                meetingYBox.Text = GameScene.User.CurrentLocation.Y.ToString();
                desiredMapId = mapIdx;
                string mapName = !string.IsNullOrEmpty(ctrl.Title) ? ctrl.Title
                    : (!string.IsNullOrEmpty(ctrl.FileName) ? System.IO.Path.GetFileNameWithoutExtension(ctrl.FileName) : "Map " + mapIdx);
                // Runs after desiredMapId is set, so the rebuild inserts and selects the current
                // map when the cache does not contain it.
                ReloadMeetingMaps();
                int listIdx = -1;
                for (int i = 0; i < meetingMapIndices.Count; i++)
                {
                    if (meetingMapIndices[i] == mapIdx) { listIdx = i; break; }
                }
                if (listIdx < 0)
                {
                    meetingMapIndices.Insert(0, mapIdx);
                    meetingMapNames.Insert(0, mapName);
                    meetingMapDropDown.Items = new List<string>(meetingMapNames);
                    listIdx = 0;
                }
                meetingMapDropDown.SelectedIndex = listIdx;
                desiredMapId = mapIdx;
            }
            internal void OnCancelClicked(object o, EventArgs e) { dlg.Dispose(); }
            /// <summary>
            /// An empty or whitespace name stops here with a chat hint and leaves the dialog open.
            /// Otherwise the packet is queued, the listing search is refreshed and the dialog
            /// closes.
            /// </summary>
            internal void OnSubmitClicked(object o, EventArgs e)
            {
                if (string.IsNullOrWhiteSpace(nameBox.Text))
                {
                    GameScene.Scene.ChatDialog.ReceiveChat("Enter a group name.", ChatType.Hint);
                    return;
                }

                ushort minL = 1, maxL = 999;
                ushort.TryParse(minBox.Text, out minL);
                // An unparsable max level becomes 999. A failed TryParse sets its out value to 0,
                // so an unparsable min level is sent as 0.
                if (!ushort.TryParse(maxBox.Text, out maxL)) maxL = 999;
                byte maxMem = 8;
                // A failed parse or an entry of 0 ends as 1 after the clamp. Values above 255 do
                // not parse as a byte, so they also end as 1.
                byte.TryParse(maxMemBox.Text, out maxMem);
                if (maxMem < 1) maxMem = 1;
                ushort dur = 0;
                // Duration is 0 when the box is empty or not a number.
                ushort.TryParse(durBox.Text, out dur);

                // Map priority: a non-negative dropdown entry first, then desiredMapId, then the
                // current map's MapIndex or Index, and 0 as the last resort.
                int mapIndex = desiredMapId >= 0 ? desiredMapId : -1;
                if (meetingMapDropDown.SelectedIndex >= 0 && meetingMapDropDown.SelectedIndex < meetingMapIndices.Count)
                {
                    int tagVal = meetingMapIndices[meetingMapDropDown.SelectedIndex];
                    if (tagVal >= 0)
                        mapIndex = tagVal;
                }
                if (mapIndex < 0)
                {
                    var mapCtrl = GameScene.Scene?.MapControl;
                    mapIndex = mapCtrl == null ? 0 : (mapCtrl.MapIndex >= 0 ? mapCtrl.MapIndex : mapCtrl.Index);
                    if (mapIndex < 0) mapIndex = 0;
                }

                int meetX = 0, meetY = 0;
                // Coordinates that do not parse are sent as 0.
                int.TryParse(meetingXBox.Text, out meetX);
                int.TryParse(meetingYBox.Text, out meetY);

                byte activity = activityDropDown.SelectedIndex >= 0 ? (byte)activityDropDown.SelectedIndex : (byte)0;
                // Loot accepts dropdown positions 0 to 2 and falls back to 0. Gold accepts 0 or 1
                // and falls back to 1.
                byte loot = (byte)(lootDropDown.SelectedIndex >= 0 && lootDropDown.SelectedIndex <= 2 ? lootDropDown.SelectedIndex : 0);
                byte gold = (byte)(goldDropDown.SelectedIndex >= 0 && goldDropDown.SelectedIndex <= 1 ? goldDropDown.SelectedIndex : 1);
                // Class slot mapping: position 0 sends 0, position 1 sends 255, and any later
                // position p sends p - 1, so position 3 sends 2.
                byte warR = (byte)(warSlots.SelectedIndex > 0 ? (warSlots.SelectedIndex == 1 ? 255 : warSlots.SelectedIndex - 1) : 0);
                byte wizR = (byte)(wizSlots.SelectedIndex > 0 ? (wizSlots.SelectedIndex == 1 ? 255 : wizSlots.SelectedIndex - 1) : 0);
                byte taoR = (byte)(taoSlots.SelectedIndex > 0 ? (taoSlots.SelectedIndex == 1 ? 255 : taoSlots.SelectedIndex - 1) : 0);

                string pwd = pwdBox.Text ?? "";
                if (isEdit && string.IsNullOrEmpty(pwd))
                    pwd = "";

                // Difficulty is always sent as 0. Meeting visibility falls back to 1 when nothing
                // is selected.
                byte diff = 0;
                byte visMode = (byte)(meetingVisDropDown.SelectedIndex >= 0 ? meetingVisDropDown.SelectedIndex : 1);

                // Both packets carry the same fields with the same values; only the packet type
                // differs between an edit and a new listing.
                if (isEdit)
                {
                    Network.Enqueue(new UpdateLFMListing
                    {
                        Name = nameBox.Text,
                        Description = descBox.Text,
                        Activity = activity,
                        LootMode = loot,
                        Difficulty = diff,
                        GoldLootMode = gold,
                        WarriorSlots = warR,
                        WizardSlots = wizR,
                        TaoistSlots = taoR,
                        MinLevel = minL,
                        MaxLevel = maxL,
                        MaxMembers = maxMem,
                        DurationMinutes = dur,
                        PasswordHash = pwd,
                        MeetingMapIndex = mapIndex,
                        MeetingX = meetX,
                        MeetingY = meetY,
                        MeetingPointVisibility = visMode
                    });
                }
                else
                {
                    Network.Enqueue(new CreateLFMListing
                    {
                        Name = nameBox.Text,
                        Description = descBox.Text,
                        Activity = activity,
                        LootMode = loot,
                        Difficulty = diff,
                        GoldLootMode = gold,
                        WarriorSlots = warR,
                        WizardSlots = wizR,
                        TaoistSlots = taoR,
                        MinLevel = minL,
                        MaxLevel = maxL,
                        MaxMembers = maxMem,
                        DurationMinutes = dur,
                        PasswordHash = pwd,
                        MeetingMapIndex = mapIndex,
                        MeetingX = meetX,
                        MeetingY = meetY,
                        MeetingPointVisibility = visMode
                    });
                }
                // The list refresh is queued after the listing packet, and the dialog is disposed
                // only after every field has been read into the packet.
                owner.RequestLFMListWithFilters();
                dlg.Dispose();
            }
        }
        private enum PeerSortMode { RatedTime, Name, Honesty, Friendly, Sharing, Useful }
    }
}
