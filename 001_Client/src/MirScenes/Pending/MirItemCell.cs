// Placeholder until issue 11's branch lands; the merge deletes this file.
using Client.MirControls;
using Client.MirScenes.Dialogs.MainDialog;

namespace Client.MirControls
{
    public class MirItemCell : MirImageControl
    {
        public int ItemSlot;
        public MirGridType GridType;

        public UserItem Item => GridType == MirGridType.Inspect ? InspectDialog.Items[ItemSlot] : Client.MirScenes.GameScene.User?.Equipment[ItemSlot];
    }
}
