/// <summary>
/// Chat line kinds sent as one byte; member order fixes each value.
/// </summary>
public enum ChatType : byte
{
    Normal,
    System,
    Hint,
    Group,
    WhisperIn,
    WhisperOut,
    Guild,
    Relationship,
    Mentor
}
