/// <summary>
/// Byte-backed conquest game modes, CapturePalace 0 through CaptureFlag 5.
/// </summary>
public enum ConquestGame : byte
{
    CapturePalace,
    KingOfHill,
    Random,
    Classic,
    ControlPoints,
    CaptureFlag
}
