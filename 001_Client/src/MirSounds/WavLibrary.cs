/*
 * Plays one .wav file through DirectSound, from a full copy of its bytes held in memory. The
 * constructor reads the whole stream into _data and starts playback at once. After that, Play
 * either keeps a single looping buffer in slot 0 or reuses an idle buffer, adding new ones up to
 * Settings.SoundOverLap so the sound can overlap itself. Every Play pushes ExpireTime forward.
 * SetVolume, Stop and Dispose act on the buffers in the list, and new buffers take their device
 * and volume from SoundManager.
 */
using System;
using System.Collections.Generic;
using System.IO;
using SlimDX;
using SlimDX.DirectSound;
using SlimDX.Multimedia;

namespace Client.MirSounds
{
    public class WavLibrary : ISoundLibrary, IDisposable
    {
        public int Index { get; set; }
        public long ExpireTime { get; set; }

        private List<SecondarySoundBuffer> _bufferList;
        private WaveStream _stream;

        private bool _loop;

        /// <summary>
        /// Sized to the whole stream. The flags allow later volume and pan changes, and GlobalFocus
        /// keeps the sound audible while the window is not focused.
        /// </summary>
        private readonly SoundBufferDescription _desc;
        private readonly byte[] _data;

        public static WavLibrary TryCreate(int index, string fileName, bool loop)
        {
            // Only the bare file name is kept and given a .wav extension, so "abc.mp3" resolves to
            // .\Sound\abc.wav. Returns null when that file is missing.
            string path = Path.Combine(@".\Sound\", Path.GetFileNameWithoutExtension(fileName) + ".wav");
            if (File.Exists(path))
            {
                return new WavLibrary(index, path, loop);
            }
            return null;
        }

        public WavLibrary(int index, string fileName, bool loop)
        {
            Index = index;

            _stream = new WaveStream(fileName);
            _desc = new SoundBufferDescription
            {
                SizeInBytes = (int)_stream.Length,
                Flags = BufferFlags.ControlVolume | BufferFlags.ControlPan | BufferFlags.GlobalFocus,
                Format = _stream.Format
            };

            _data = new byte[_desc.SizeInBytes];
            _stream.Read(_data, 0, (int) _stream.Length);
            _loop = loop;

            _bufferList = new List<SecondarySoundBuffer>();
            // Constructing a library plays the sound immediately.
            Play();
        }

        public bool IsPlaying()
        {
            if (_bufferList == null || _bufferList.Count == 0)
                return false;

            // Reports the status of the first live buffer only; later buffers are not checked.
            for (int i = 0; i < _bufferList.Count; i++)
            {
                if (_bufferList[i] != null && !_bufferList[i].Disposed)
                    return _bufferList[i].Status == BufferStatus.Playing;
            }

            return false;
        }

        public void Play()
        {
            if (_stream == null) return;

            // Each play extends the lifetime. For example, 5 clean minutes gives CMain.Time +
            // 300000 ms.
            ExpireTime = CMain.Time + Settings.SoundCleanMinutes * 60 * 1000;

            if (_loop)
            {
                // Looping sounds use a single buffer in slot 0, created on first use or rebuilt
                // after Stop has disposed it.
                if (_bufferList.Count == 0)
                {
                    var buffer = new SecondarySoundBuffer(SoundManager.Device, _desc) { Volume = SoundManager.Vol }; //No radar so no Pan

                    buffer.Write(_data, 0, LockFlags.None);

                    _bufferList.Add(buffer);
                }
                else if (_bufferList[0] == null || _bufferList[0].Disposed)
                {
                    var buffer = new SecondarySoundBuffer(SoundManager.Device, _desc) { Volume = SoundManager.Vol }; //No radar so no Pan

                    buffer.Write(_data, 0, LockFlags.None);

                    _bufferList[0] = buffer;

                }

                // Calling Play again while the loop is running does not restart it.
                if (_bufferList[0].Status != BufferStatus.Playing)
                    _bufferList[0].Play(0, PlayFlags.Looping);

                return;
            }

            // Walks backwards so RemoveAt does not shift entries not yet visited. The first idle
            // buffer found from the end is restarted at volume SoundManager.Vol.
            for (int i = _bufferList.Count - 1; i >= 0; i--)
            {
                if (_bufferList[i] == null || _bufferList[i].Disposed)
                {
                    _bufferList.RemoveAt(i);
                    continue;
                }

                if (_bufferList[i].Status != BufferStatus.Playing)
                {
                    _bufferList[i].Volume = SoundManager.Vol;
                    _bufferList[i].Play(0, PlayFlags.None);
                    return;
                }
            }

            // With every buffer busy and the list at Settings.SoundOverLap entries (for example
            // 3), this play request is dropped.
            if (_bufferList.Count >= Settings.SoundOverLap) return;
            

            var newBuffer = new SecondarySoundBuffer(SoundManager.Device, _desc) { Volume = SoundManager.Vol, Pan = 0 };

            newBuffer.Write(_data, 0, LockFlags.None);

            newBuffer.Play(0, PlayFlags.None);

            _bufferList.Add(newBuffer);
        }

        public void Stop()
        {
            if (_bufferList == null || _bufferList.Count == 0) return;

            if (_loop)
            {
                // The looping buffer is disposed but left in slot 0; the next Play sees it as
                // Disposed and builds a replacement.
                _bufferList[0].Dispose();
                return;
            }

            for (int i = 0; i < _bufferList.Count; i++)
                _bufferList[i].Dispose();
            _bufferList.Clear();
        }

        public void Dispose()
        {
            if (_stream != null)
                _stream.Dispose();

            // With _stream null, later Play calls return early. With _bufferList null, Stop,
            // IsPlaying and SetVolume also return early.
            _stream = null;

            if (_bufferList != null)
            {
                for (int i = 0; i < _bufferList.Count; i++)
                    _bufferList[i].Dispose();
            }

            _bufferList = null;
            _loop = false;
        }

        public void SetVolume(int vol)
        {
            if (_bufferList == null) return;

            // DirectSound volume is in hundredths of a decibel, 0 being full and -10000 silent.
            // Anything at or below -3000 is forced to silence, so -3500 becomes -10000 while -2000
            // is kept.
            if (vol <= -3000)
            {
                vol = -10000;
            }

            for (int i = 0; i < _bufferList.Count; i++)
            {
                if (_bufferList[i] != null && !_bufferList[i].Disposed)
                    _bufferList[i].Volume = vol;
            }
        }
    }
}
