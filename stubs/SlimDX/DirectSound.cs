// Stand-in for SlimDX (the renderer/sound device): it draws and plays nothing.
using System;
using SlimDX.Multimedia;

namespace SlimDX.DirectSound
{
    public enum CooperativeLevel
    {
        Normal,
        Priority
    }

    [Flags]
    public enum BufferFlags
    {
        None = 0,
        ControlPan = 0x40,
        ControlVolume = 0x80,
        GlobalFocus = 0x8000
    }

    public enum LockFlags
    {
        None
    }

    [Flags]
    public enum PlayFlags
    {
        None = 0,
        Looping = 1
    }

    [Flags]
    public enum BufferStatus
    {
        None = 0,
        Playing = 1
    }

    /// <summary>
    /// The sound device; it has no output.
    /// </summary>
    public class DirectSound : IDisposable
    {
        public bool Disposed { get; private set; }

        public void SetCooperativeLevel(IntPtr windowHandle, CooperativeLevel level)
        {
        }

        public void Dispose()
        {
            Disposed = true;
        }
    }

    public class SoundBufferDescription
    {
        public int SizeInBytes { get; set; }
        public BufferFlags Flags { get; set; }
        public WaveFormat Format { get; set; }
    }

    /// <summary>
    /// A buffer that keeps its data and play state but sounds nothing. A one-shot play counts as playing
    /// for as long as the data would take at the format's byte rate; a looped play until disposed.
    /// </summary>
    public class SecondarySoundBuffer : IDisposable
    {
        private readonly int _bytesPerSecond;
        private bool _looping;
        private DateTime _playEnd;

        public byte[] Data { get; }
        public int Volume { get; set; }
        public int Pan { get; set; }
        public bool Disposed { get; private set; }

        public BufferStatus Status
        {
            get
            {
                if (Disposed) return BufferStatus.None;
                if (_looping) return BufferStatus.Playing;
                return DateTime.UtcNow < _playEnd ? BufferStatus.Playing : BufferStatus.None;
            }
        }

        public SecondarySoundBuffer(DirectSound device, SoundBufferDescription description)
        {
            Data = new byte[description.SizeInBytes];
            _bytesPerSecond = Math.Max(1, description.Format?.AverageBytesPerSecond ?? 1);
        }

        public void Write(byte[] data, int bufferOffset, LockFlags flags)
        {
            Buffer.BlockCopy(data, 0, Data, bufferOffset, Math.Min(data.Length, Data.Length - bufferOffset));
        }

        public void Play(int priority, PlayFlags flags)
        {
            _looping = (flags & PlayFlags.Looping) != 0;
            _playEnd = DateTime.UtcNow.AddSeconds(Data.Length / (double)_bytesPerSecond);
        }

        public void Dispose()
        {
            _looping = false;
            Disposed = true;
        }
    }
}
