namespace Client.MirSounds
{
    /// <summary>
    /// Sound ids that controls and dialogs play, and the file under Sound\ behind each.
    /// </summary>
    public static class SoundList
    {
        public const int None = -1;
        public const int ButtonA = 0;
        public const int ButtonC = 1;
        public const int Gold = 2;

        public static string GetFileName(int index)
        {
            switch (index)
            {
                case ButtonA: return "ButtonA.wav";
                case ButtonC: return "ButtonC.wav";
                case Gold: return "Gold.wav";
                default: return null;
            }
        }
    }
}
