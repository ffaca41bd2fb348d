// Placeholder until issue 11's branch lands; the merge deletes this file.
namespace Client.MirScenes.Dialogs
{
    public class NPCDialog
    {
        public static string CurrentTtsVoice;
    }
}
