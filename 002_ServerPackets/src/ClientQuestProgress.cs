using System.IO;

/// <summary>
/// A quest as one player sees it: the quest, whether it is taken, and the progress line of each task.
/// </summary>
public class ClientQuestProgress
{
    public ClientQuestInfo QuestInfo = new ClientQuestInfo();
    public bool Taken;
    public List<string> TaskList = new List<string>();

    public ClientQuestProgress() { }

    public ClientQuestProgress(BinaryReader reader)
    {
        QuestInfo = new ClientQuestInfo(reader);
        Taken = reader.ReadBoolean();
        TaskList = ClientQuestInfo.ReadLines(reader);
    }

    public void Save(BinaryWriter writer)
    {
        (QuestInfo ?? new ClientQuestInfo()).Save(writer);
        writer.Write(Taken);
        ClientQuestInfo.WriteLines(writer, TaskList);
    }
}
