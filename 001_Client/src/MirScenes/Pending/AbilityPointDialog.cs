// Placeholder until issue 12's branch lands; the merge deletes this file.
using Client.MirControls;

namespace Client.MirScenes.Dialogs
{
    public sealed class AbilityPointDialog : MirImageControl
    {
        public new void Show()
        {
            Visible = true;
        }
    }
}
