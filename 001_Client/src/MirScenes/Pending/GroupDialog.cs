// Placeholder until issue 9's branch lands; the merge deletes this file.
using System.Collections.Generic;
using Client.MirControls;

namespace Client.MirScenes.Dialogs
{
    public sealed class GroupDialog : MirImageControl
    {
        public static List<GroupMember> GroupList = new List<GroupMember>();
    }
}
