/*
 * Builds a one-label overlay listing group members from GroupDialog's static roster, member-map
 * dictionary and the summary settings. It puts one line per member who is not hidden by name.
 * Update rebuilds the whole text and the visibility on each call. It therefore has to run after
 * GroupList and GroupMembersMap are refreshed, as GameScene does when a member list arrives.
 */
using System.Drawing;
using System.Linq;
using Client.MirControls;

namespace Client.MirScenes.Dialogs
{
    /// <summary>
    /// The overlay that lists the group's members with the details chosen in the social window.
    /// </summary>
    public sealed class GroupSummaryDialog : MirControl
    {
        /// <summary>
        /// A single label the size of the overlay holds every member line, and Update replaces its
        /// text whole.
        /// </summary>
        public readonly MirLabel SummaryLabel;

        public GroupSummaryDialog()
        {
            Location = new Point(10, 120);
            Size = new Size(260, 240);
            NotControl = true;
            // The overlay starts hidden; Update makes it visible once the roster has at least one
            // member.
            Visible = false;
            SummaryLabel = new MirLabel { Parent = this, Size = Size, AutoSize = false, ForeColour = Color.White, NotControl = true };
        }

        public void Update()
        {
            // Members keep the roster's order and each becomes one line. For example, with level
            // and HP on, a level 40 member at 85% health gives "<name> Lv 40 HP 85%".
            SummaryLabel.Text = string.Join("\n", GroupDialog.GroupList
                .Where(m => !Settings.HiddenGroupSummaryPlayers.Contains(m.PlayerName))
                .Select(m =>
                {
                    string line = m.PlayerName;
                    if (Settings.ShowGroupSummaryLevel) line += $" Lv {m.Level}";
                    if (Settings.ShowGroupSummaryClass) line += $" {(MirClass)m.Class}";
                    // The location part is added only when the map dictionary has an entry for
                    // this name, so a member without one simply gets no map text.
                    if (Settings.ShowGroupSummaryLocation && GroupDialog.GroupMembersMap.TryGetValue(m.PlayerName, out string map)) line += $" {map}";
                    if (Settings.ShowGroupSummaryHP) line += $" HP {m.PercentHealth}%";
                    if (Settings.ShowGroupSummaryMP) line += $" MP {m.PercentMagic}%";
                    return line;
                }));
            // Visibility depends only on the setting and the roster count. If every member is
            // hidden by name, the overlay is still shown, with empty text.
            Visible = !Settings.HideGroupSummaryDialog && GroupDialog.GroupList.Count > 0;
        }
    }
}
