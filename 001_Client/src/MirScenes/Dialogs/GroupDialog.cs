using System.Collections.Generic;

namespace Client.MirScenes.Dialogs
{
    /// <summary>
    /// The player's group as the server last sent it: the roster (leader first), each member's map
    /// and whether the player accepts invites. The social window shows it.
    /// </summary>
    public static class GroupDialog
    {
        public static List<GroupMember> GroupList = new List<GroupMember>();
        public static Dictionary<string, string> GroupMembersMap = new Dictionary<string, string>();
        public static bool AllowGroup;
    }
}
