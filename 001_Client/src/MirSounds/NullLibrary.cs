/*
 * Implements the sound library contract without any audio. The constructor keeps only the index
 * and ignores the file name and loop flag. Play, Stop, SetVolume and Dispose do nothing, and
 * IsPlaying always returns false.
 */
using System;

namespace Client.MirSounds
{
    /// <summary>
    /// Sound library that plays nothing.
    /// </summary>
    public class NullLibrary : ISoundLibrary, IDisposable
    {
        public int Index { get; set; }
        public long ExpireTime { get; set; }

        public NullLibrary(int index, string fileName, bool loop)
        {
            Index = index;
        }

        public void Dispose()
        {
        }

        public bool IsPlaying()
        {
            return false;
        }

        public void Play()
        {
        }

        public void SetVolume(int vol)
        {
        }

        public void Stop()
        {
        }
    }
}
