namespace Library
{
    /// <summary>
    /// The eight directions a body faces; an image library holds each action's frames once per
    /// direction, in this order.
    /// </summary>
    public enum MirDirection : byte
    {
        Up,
        UpRight,
        Right,
        DownRight,
        Down,
        DownLeft,
        Left,
        UpLeft
    }
}
