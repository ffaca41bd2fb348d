// Placeholder until issue 11's branch lands; the merge deletes this file.
using Client.MirControls;

namespace Client.MirScenes.Dialogs
{
    public sealed class WardrobeDialog : MirImageControl
    {
        public void RefreshItems()
        {
        }

        public void UpdateTickIcons()
        {
        }
    }
}
