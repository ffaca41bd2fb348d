namespace Library
{
    /// <summary>
    /// What a body is doing, which picks its frames from a frame set.
    /// </summary>
    public enum MirAction : byte
    {
        Standing
    }
}
