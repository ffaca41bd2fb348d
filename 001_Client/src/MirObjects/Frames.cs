using System.Collections.Generic;
using Library;

namespace Client.MirObjects
{
    /// <summary>
    /// The frames of one action: Count images from Start for the first direction, each further
    /// direction OffSet images on; Interval is the time per frame in ms.
    /// </summary>
    public class Frame
    {
        public int Start, Count, OffSet, Interval;

        public Frame(int start, int count, int skip, int interval)
        {
            Start = start;
            Count = count;
            OffSet = count + skip;
            Interval = interval;
        }
    }

    public class FrameSet : Dictionary<MirAction, Frame>
    {
        // A monster body library: four standing frames, ten images per direction.
        public static readonly FrameSet Monster = new FrameSet { { MirAction.Standing, new Frame(0, 4, 6, 500) } };
    }
}
