/// <summary>
/// A player statistic. Contiguous from 0: the value indexes the statistics arrays and the ranking lists.
/// </summary>
public enum StatisticsType : byte
{
    TimePlayed
}
