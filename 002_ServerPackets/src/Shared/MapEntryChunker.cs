using System.IO;

namespace Shared;
// Contains a chunking Kernel for transferring arbitrary Data between the Client & Server.
public sealed class MapStatsPart
{
    public int MapIndex;
    public int PartIndex;
    public int TotalParts;
    public byte[] Payload = Array.Empty<byte>();
}
// Used by Server: Send Client map data.
public static class MapStatsEntrySerializer
{
    /// <summary>
    /// Layout: the MapStats.Save output, an Int32 kill count, that many (string, Int32) pairs, then
    /// Int32, Int64, Int64, Int32 and Int64 session values. Deserialize reads them in exactly this
    /// order.
    /// </summary>
    public static byte[] Serialize(MapStats m)
    {
        using var ms = new MemoryStream();
        using var w = new BinaryWriter(ms);
        m.Save(w);
        // Session-Monster-Kills serialisieren
        int count = m.SessionMonsterKills?.Count ?? 0;
        w.Write(count);
        if (count > 0)
        {
            foreach (var kvp in m.SessionMonsterKills)
            {
                w.Write(kvp.Key);
                w.Write(kvp.Value);
            }
        }
        // Session-Erweiterungen serialisieren
        w.Write(m.SessionCriticalHits);
        w.Write(m.SessionItemValue);
        w.Write(m.SessionRepairCosts);
        w.Write(m.SessionLongestSurvivalStreak);
        w.Write(m.SessionAFKTimeSeconds);
        
        w.Flush();
        return ms.ToArray();
    }
  

    /// <summary>
    /// Deserialisiert einen Payload zurück in ein MapStats-Objekt.
    /// Verwendet den gleichen Konstruktor wie beim Laden aus einer Datei.
    /// </summary>
    public static MapStats Deserialize(byte[] payload)
    {
        // MapStats(r) must consume exactly what Save wrote, because the session data follows
        // directly after it.
        using var ms = new MemoryStream(payload);
        using var r = new BinaryReader(ms);
        // Der gleiche Konstruktor wie beim Laden aus einer Datei
        var obj = new MapStats(r);
        // Session-Monster-Kills deserialisieren
        try
        {
            // A payload that ends right after the MapStats data loads with empty kills and all
            // session values at zero.
            int count = r.ReadInt32();
            obj.SessionMonsterKills = new Dictionary<string, int>();
            for (int i = 0; i < count; i++)
            {
                string key = r.ReadString();
                int value = r.ReadInt32();
                obj.SessionMonsterKills[key] = value;
            }
        }
        catch (EndOfStreamException)
        {
            // Fallback für ältere Serializations ohne Session-Daten
            obj.SessionMonsterKills = new Dictionary<string, int>();
        }
        
        // Session-Erweiterungen deserialisieren
        try
        {
            // If the stream ends partway through this block, the values already read are reset to
            // zero as well.
            obj.SessionCriticalHits = r.ReadInt32();
            obj.SessionItemValue = r.ReadInt64();
            obj.SessionRepairCosts = r.ReadInt64();
            obj.SessionLongestSurvivalStreak = r.ReadInt32();
            obj.SessionAFKTimeSeconds = r.ReadInt64();
        }
        catch (EndOfStreamException)
        {
            // Fallback für ältere Serializations ohne Session-Erweiterungen
            obj.SessionCriticalHits = 0;
            obj.SessionItemValue = 0;
            obj.SessionRepairCosts = 0;
            obj.SessionLongestSurvivalStreak = 0;
            obj.SessionAFKTimeSeconds = 0;
        }
        
        return obj;
    }
}
