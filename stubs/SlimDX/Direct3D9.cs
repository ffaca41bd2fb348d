// Stand-in for SlimDX (the renderer/sound device): it draws and plays nothing.
using System;
using System.Drawing;
using System.Runtime.InteropServices;

namespace SlimDX.Direct3D9
{
    public enum Usage
    {
        None
    }

    public enum Format
    {
        A8R8G8B8
    }

    public enum Pool
    {
        Managed
    }

    public enum LockFlags
    {
        Discard
    }

    /// <summary>
    /// Device over a window; clearing, scenes and presenting do nothing.
    /// </summary>
    public class Device
    {
        public Device(IntPtr windowHandle, int width, int height)
        {
        }

        public void Clear(Color colour)
        {
        }

        public void BeginScene()
        {
        }

        public void EndScene()
        {
        }

        public void Present()
        {
        }
    }

    /// <summary>
    /// A texture holding a real A8R8G8B8 pixel buffer (Width * Height * 4 bytes, pitch Width * 4) in unmanaged memory.
    /// Only level 0 exists.
    /// </summary>
    public class Texture : IDisposable
    {
        private IntPtr _bits;

        public int Width { get; }
        public int Height { get; }
        public bool Disposed { get; private set; }

        public Texture(Device device, int width, int height, int levelCount, Usage usage, Format format, Pool pool)
        {
            Width = width;
            Height = height;

            int length = width * height * 4;
            _bits = Marshal.AllocHGlobal(Math.Max(1, length));
            Marshal.Copy(new byte[length], 0, _bits, length);
        }

        public DataRectangle LockRectangle(int level, LockFlags flags)
        {
            if (Disposed) throw new ObjectDisposedException(nameof(Texture));

            return new DataRectangle(new DataStream(_bits));
        }

        public void UnlockRectangle(int level)
        {
        }

        public void Dispose()
        {
            if (Disposed) return;

            Marshal.FreeHGlobal(_bits);
            _bits = IntPtr.Zero;
            Disposed = true;
        }
    }

    /// <summary>
    /// Sprite batch of a device; drawing does nothing.
    /// </summary>
    public class Sprite
    {
        public Sprite(Device device)
        {
        }

        public void Begin()
        {
        }

        public void Draw(Texture texture, Rectangle? sourceRect, Rectangle destination, Color colour)
        {
        }

        public void End()
        {
        }
    }
}
