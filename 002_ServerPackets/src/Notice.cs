/*
 * Holds a notice's title and message and reads or writes them as two strings in the same order;
 * LastUpdate is not stored.
 */
using System;
using System.IO;

public class Notice
{
    public DateTime LastUpdate;
    public string Title = string.Empty;
    public string Message = string.Empty;

    public Notice() { }

    public Notice(BinaryReader reader)
    {
        Title = reader.ReadString();
        Message = reader.ReadString();
    }

    public void Save(BinaryWriter writer)
    {
        writer.Write(Title);
        writer.Write(Message);
    }
}
