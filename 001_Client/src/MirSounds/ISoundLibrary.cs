namespace Client.MirSounds
{
    /// <summary>
    /// One sound that SoundManager keeps by its SoundList index.
    /// </summary>
    public interface ISoundLibrary
    {
        int Index { get; set; }
        long ExpireTime { get; set; }

        bool IsPlaying();
        void Play();
        void Stop();
        void SetVolume(int vol);
    }
}
