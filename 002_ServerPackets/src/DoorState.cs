/// <summary>
/// Byte-backed door states 0 to 3: Closed, Opening, Open, Closing.
/// </summary>
public enum DoorState : byte
{
    Closed,
    Opening,
    Open,
    Closing
}
