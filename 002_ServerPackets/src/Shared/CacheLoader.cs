/*
 * Writes a list of objects to a binary file and reads it back, keeping only the properties marked
 * with CacheablePropertyAttribute. SaveCache writes an int32 count, then each object's marked
 * properties in turn through the Writes table. LoadCache builds each object with new T() and fills
 * the same properties through the Reads table. The file holds no names or type tags, so both
 * tables must use matching widths per type and both sides must see the properties in the same
 * order.
 */
using System.Reflection;

namespace Shared;

public static class CacheLoader
{

    public static void SaveCache<T>(string path, List<T> objs)
    {
        var firstObject = objs.FirstOrDefault();
        var type = firstObject?.GetType();

        // The property list comes from the first element's runtime type, so an empty list returns
        // here without creating or truncating the file.
        if (type == null)
            return;

        var properties = type.GetProperties().Where(a => a.GetCustomAttribute<CacheablePropertyAttribute>() != null).ToList();

        using var stream = File.Create(path);
        using var writer = new BinaryWriter(stream);

        // The count prefix tells LoadCache how many records to read, since records have no
        // delimiters.
        writer.Write(objs.Count);

        foreach (var obj in objs)
            foreach (var property in properties)
            {
                var value = property.GetValue(obj);

                // A property type with no entry in Writes throws KeyNotFoundException from this
                // lookup.
                Writes[property.PropertyType](writer, value);
            }

    }

    /// <summary>
    /// Each entry fixes the stored width of a type, such as Monster as 2 bytes and ItemType as 1.
    /// Changing one without the matching Reads entry shifts every later field. A null string is
    /// written as empty, so it loads back as "".
    /// </summary>
    private static readonly Dictionary<Type, Action<BinaryWriter, object>> Writes = new Dictionary<Type, Action<BinaryWriter, object>>
    {
        {typeof(string), (writer, o) => writer.Write((string)o ?? string.Empty)},
        {typeof(Guid), (writer, o) => writer.Write(((Guid)o).ToString())},
        {typeof(Monster), (writer, o) => writer.Write((ushort)o)},
        {typeof(ItemType), (writer, o) => writer.Write((byte)o)},
        {typeof(ItemGrade), (writer, o) => writer.Write((byte)o)},
        {typeof(RequiredType), (writer, o) => writer.Write((byte)o)},
        {typeof(RequiredClass), (writer, o) => writer.Write((byte)o)},
        {typeof(RequiredGender), (writer, o) => writer.Write((byte)o)},
        {typeof(ItemSet), (writer, o) => writer.Write((byte)o)},
        {typeof(BindMode), (writer, o) => writer.Write((short)o)},
        {typeof(SpecialItemMode), (writer, o) => writer.Write((short)o)},
        {typeof(DateTime), (writer, o) => writer.Write(((DateTime)o).ToBinary())},
        {typeof(bool), (writer, o) => writer.Write((bool)o)},
        {typeof(sbyte), (writer, o) => writer.Write((sbyte)o)},
        {typeof(byte), (writer, o) => writer.Write((byte)o)},
        {typeof(int), (writer, o) => writer.Write((int)o)},
        {typeof(int[]), (writer, o) =>
            {
                // The element count goes first so the reader can size the array. For example, {5,
                // 7} takes 12 bytes: a length of 2, then two int32 values.
                writer.Write(((int[])o).Length);
                foreach (var i in (int[]) o)
                {
                    writer.Write(i);
                }
            }
        },
        {typeof(uint), (writer, o) => writer.Write((uint)o)},
        {typeof(short), (writer, o) => writer.Write((short)o)},
        {typeof(ushort), (writer, o) => writer.Write((ushort)o)},
        {typeof(long), (writer, o) => writer.Write((long)o)},
        {typeof(ulong), (writer, o) => writer.Write((ulong)o)}
    };

    public static List<T> LoadCache<T>(string path) where T : new()
    {

        // Properties come from the declared T here, while SaveCache used the first object's
        // runtime type. The two lists line up when these are the same type.
        var properties = typeof(T).GetProperties().Where(a => a.GetCustomAttribute<CacheablePropertyAttribute>() != null).ToList();

        var objs = new List<T>();
        try
        {
            using var stream = File.OpenRead(path);
            using var reader = new BinaryReader(stream);

            var count = reader.ReadInt32();

            for (var i = 0; i < count; i++)
            {
                var obj = new T();
                foreach (var property in properties)
                {
                    var value = Reads[property.PropertyType](reader);

                    property.SetValue(obj, value);
                }

                objs.Add(obj);
            }
        }
        catch (EndOfStreamException)
        {
            // A file that ends partway through a record lands here. It is rethrown with a message
            // pointing at a stale cache file.
            throw new EndOfStreamException("End of stream.\nPossible out-dated Cache file, please update your client.");
        }
        catch (Exception ex)
        {
            // Any other failure is printed to the console and rethrown unchanged.
            Console.WriteLine(ex);
            throw;
        }

        return objs;
    }

    /// <summary>
    /// This table mirrors Writes entry for entry, reading the same byte width and casting back to
    /// the property type.
    /// </summary>
    private static readonly Dictionary<Type, Func<BinaryReader, object>> Reads = new Dictionary<Type, Func<BinaryReader, object>>
    {
            {typeof(string), reader => reader.ReadString()},
            {typeof(Guid), reader => Guid.Parse(reader.ReadString())},
            {typeof(Monster), reader => (Monster)reader.ReadUInt16()},
            {typeof(ItemType), reader => (ItemType)reader.ReadByte()},
            {typeof(ItemGrade), reader => (ItemGrade)reader.ReadByte()},
            {typeof(RequiredType), reader => (RequiredType)reader.ReadByte()},
            {typeof(RequiredClass), reader => (RequiredClass)reader.ReadByte()},
            {typeof(RequiredGender), reader => (RequiredGender)reader.ReadByte()},
            {typeof(ItemSet), reader => (ItemSet)reader.ReadByte()},
            {typeof(BindMode), reader => (BindMode)reader.ReadInt16()},
            {typeof(SpecialItemMode), reader => (SpecialItemMode)reader.ReadInt16()},
            {typeof(DateTime), reader => DateTime.FromBinary(reader.ReadInt64())},
            {typeof(bool), reader => reader.ReadBoolean()},
            {typeof(sbyte), reader => reader.ReadSByte()},
            {typeof(byte), reader => reader.ReadByte()},
            {typeof(int), reader => reader.ReadInt32()},
            {typeof(int[]), reader =>
                {
                    // This reads the length prefix written by Writes, then that many int32 values.
                    var array = new int[reader.ReadInt32()];
                    for (int i = 0; i < array.Length; i++)
                        array[i] = reader.ReadInt32();

                    return array;
                }
            },
            {typeof(uint), reader => reader.ReadUInt32()},
            {typeof(short), reader => reader.ReadInt16()},
            {typeof(ushort), reader => reader.ReadUInt16()},
            {typeof(long), reader => reader.ReadInt64()},
            {typeof(ulong), reader => reader.ReadUInt64()}
        };
}
