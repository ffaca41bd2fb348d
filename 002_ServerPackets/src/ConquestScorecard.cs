/*
 * Carries one guild and character's conquest tally: two length-prefixed strings followed by three
 * 32-bit counts. The constructor reads them and Save writes them in the same order, so a record
 * round-trips.
 */
using ClientPackets;
using ServerPackets;
using System.IO;

public class ConquestScorecard
{
    public string GuildName, CharacterName;
    public int KillCount, DeathCount, TotalPoints;

    public ConquestScorecard() { }

    //Client
    public ConquestScorecard(BinaryReader reader)
    {
        GuildName = reader.ReadString();
        CharacterName = reader.ReadString();
        KillCount = reader.ReadInt32();
        DeathCount = reader.ReadInt32();
        TotalPoints = reader.ReadInt32();
    }

    public void Save(BinaryWriter writer)
    {
        writer.Write(GuildName);
        writer.Write(CharacterName);
        writer.Write(KillCount);
        writer.Write(DeathCount);
        writer.Write(TotalPoints);
    }
}
