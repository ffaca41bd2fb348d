// Placeholder until issue 11's branch lands; the merge deletes this file.
public enum MirGridType
{
    Equipment,
    Inspect
}
