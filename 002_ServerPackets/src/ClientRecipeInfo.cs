/*
 * Describes a crafting recipe for the client. The fixed part is gold, chance, the output item,
 * tools and ingredients. After that comes a version byte and optional trailing fields, so a reader
 * can stop early on shorter streams.
 */
using System;
using System.Collections.Generic;
using System.IO;

public class ClientRecipeInfo
{
    /// <summary>
    /// Written after the ingredient list. Readers compare it against thresholds to decide which
    /// trailing fields are present.
    /// </summary>
    public const byte PacketVersion = 4;

    public uint Gold;
    public byte Chance;
    public UserItem Item;
    public List<UserItem> Tools = new List<UserItem>();
    public List<UserItem> Ingredients = new List<UserItem>();
    public uint DurationSeconds;
    public string Category = string.Empty;
    public uint Wood;
    public uint Minerals;
    public uint Herbs;
    public uint Meat;
    /// <summary>
    /// Stays true when the stream carries no unlock data.
    /// </summary>
    public bool IsUnlocked = true;
    public bool AllowBoost;
    public ItemGrade OutputGrade;
    public bool RequiresUnlock;
    public int UnlockFlag;
    [Obsolete("Use global CraftBooster items with AllowBoost on the recipe.")]
    public List<ClientRecipeBoostInfo> Boosts = new();

    public ClientRecipeInfo() { }

    public ClientRecipeInfo(BinaryReader reader)
    {
        Gold = reader.ReadUInt32();
        Chance = reader.ReadByte();
        Item = new UserItem(reader);

        int count = reader.ReadInt32();
        for (var i = 0; i < count; i++)
            Tools.Add(new UserItem(reader));

        count = reader.ReadInt32();
        for (var i = 0; i < count; i++)
            Ingredients.Add(new UserItem(reader));

        // A stream that ends after the ingredients leaves every later field at its default. This
        // check needs a stream that supports Length and Position.
        if (reader.BaseStream.Position >= reader.BaseStream.Length)
            return;

        byte packetVersion = reader.ReadByte();
        // A version byte below 4 stops reading here. Category, duration, the resource costs and
        // the unlock fields then keep their defaults.
        if (packetVersion < 4)
            return;

        Category = reader.ReadString();
        DurationSeconds = reader.ReadUInt32();
        Wood = reader.ReadUInt32();
        Minerals = reader.ReadUInt32();
        Herbs = reader.ReadUInt32();
        Meat = reader.ReadUInt32();
        if (packetVersion >= 2)
        {
            AllowBoost = reader.ReadBoolean();
        }
        else
        {
            count = reader.ReadInt32();
            for (var i = 0; i < count; i++)
                Boosts.Add(new ClientRecipeBoostInfo(reader));

            AllowBoost = Boosts.Count > 0;
        }

        // Each position check lets a stream that ends early leave OutputGrade, and then the unlock
        // fields, at their defaults instead of throwing.
        if (packetVersion >= 3 && reader.BaseStream.Position < reader.BaseStream.Length)
            OutputGrade = (ItemGrade)reader.ReadByte();

        if (packetVersion >= 4 && reader.BaseStream.Position < reader.BaseStream.Length)
        {
            RequiresUnlock = reader.ReadBoolean();
            UnlockFlag = reader.ReadInt32();
            IsUnlocked = reader.ReadBoolean();
        }
    }

    /// <summary>
    /// Always writes the full version-4 layout, including every trailing field, so readers of this
    /// output never take the early returns.
    /// </summary>
    public void Save(BinaryWriter writer)
    {
        writer.Write(Gold);
        writer.Write(Chance);
        Item.Save(writer);

        writer.Write(Tools.Count);
        foreach (UserItem item in Tools)
            item.Save(writer);

        writer.Write(Ingredients.Count);
        foreach (UserItem item in Ingredients)
            item.Save(writer);

        writer.Write(PacketVersion);
        // A null Category is sent as an empty string, because BinaryWriter cannot write null.
        writer.Write(Category ?? string.Empty);
        writer.Write(DurationSeconds);
        writer.Write(Wood);
        writer.Write(Minerals);
        writer.Write(Herbs);
        writer.Write(Meat);
        writer.Write(AllowBoost);
        writer.Write((byte)OutputGrade);
        writer.Write(RequiresUnlock);
        writer.Write(UnlockFlag);
        writer.Write(IsUnlocked);
    }
}
