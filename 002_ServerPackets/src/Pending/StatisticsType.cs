// Placeholder until issue 10's branch lands; the merge deletes this file.
public enum StatisticsType : byte
{
    TimePlayed
}
