// Placeholder until issue 10's branch lands; the merge deletes this file.
using Client.MirControls;

namespace Client.MirScenes.Dialogs.MainDialog
{
    public sealed class CharacterDialog : MirImageControl
    {
    }
}
