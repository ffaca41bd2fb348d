/*
 * Bundles a flag and a list of map icons. The wire form is a boolean, a 32-bit icon count, then
 * each icon's own record in list order.
 */
using ClientPackets;
using ServerPackets;
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;

public class WorldMapSetup
{
    public bool Enabled = false;
    public List<WorldMapIcon> Icons = new List<WorldMapIcon>();

    public WorldMapSetup() { }

    //Client
    public WorldMapSetup(BinaryReader reader)
    {
        Enabled = reader.ReadBoolean();
        // The count is read once when the loop starts, and icons are appended to the list, which
        // starts empty.
        for (int i = 0, count = reader.ReadInt32(); i < count; i++)
        {
            Icons.Add(new WorldMapIcon(reader));
        }

    }

    public void Save(BinaryWriter writer)
    {
        writer.Write(Enabled);
        writer.Write(Icons.Count);
        for (int i = 0; i < Icons.Count; i++)
        {
            Icons[i].Save(writer);
        }
    }
}
