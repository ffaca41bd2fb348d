// Placeholder until issue 10's branch lands; the merge deletes this file.
namespace Client.MirScenes.Dialogs.MainDialog
{
    public sealed class InspectDialog
    {
        public static uint InspectID;
    }
}
