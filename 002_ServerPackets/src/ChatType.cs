public enum ChatType : byte
{
    Normal,
    System,
    Hint
}
