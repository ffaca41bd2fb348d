// Stand-in for SlimDX (the renderer/sound device): it draws and plays nothing.
using System;

namespace SlimDX
{
    /// <summary>
    /// Memory handed out by a lock; the owner keeps and frees it.
    /// </summary>
    public class DataStream
    {
        public IntPtr DataPointer { get; }

        public DataStream(IntPtr dataPointer)
        {
            DataPointer = dataPointer;
        }
    }

    public class DataRectangle
    {
        public DataStream Data { get; }

        public DataRectangle(DataStream data)
        {
            Data = data;
        }
    }
}
