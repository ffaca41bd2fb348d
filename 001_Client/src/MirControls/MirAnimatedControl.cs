namespace Client.MirControls
{
    /// <summary>
    /// Plays the images Index .. Index + AnimationCount - 1, one every AnimationDelay ms of
    /// CMain.Time, once (stopping on the last) or in a loop.
    /// </summary>
    public class MirAnimatedControl : MirImageControl
    {
        public int AnimationCount { get; set; }
        public long AnimationDelay { get; set; }
        public bool Loop { get; set; }

        private bool _animated;
        private int _frame;
        private long _nextFrameTime;

        public bool Animated
        {
            get { return _animated; }
            set
            {
                if (_animated == value) return;
                _animated = value;
                _frame = 0;
                _nextFrameTime = CMain.Time + AnimationDelay;
            }
        }

        protected override int DrawIndex => Index < 0 ? Index : Index + _frame;

        public override void Draw()
        {
            if (Animated && AnimationCount > 0 && CMain.Time >= _nextFrameTime)
            {
                // Frames missed since the last draw are skipped, so the animation keeps time.
                long frames = AnimationDelay <= 0 ? 1 : 1 + (CMain.Time - _nextFrameTime) / AnimationDelay;
                _nextFrameTime += frames * System.Math.Max(1, AnimationDelay);
                long frame = _frame + frames;

                if (frame < AnimationCount) _frame = (int)frame;
                else if (Loop) _frame = (int)(frame % AnimationCount);
                else
                {
                    _frame = AnimationCount - 1;
                    _animated = false;
                }
            }

            base.Draw();
        }
    }
}
