public class ClientQuestInfo
{
}
