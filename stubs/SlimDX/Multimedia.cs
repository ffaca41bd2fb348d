// Stand-in for SlimDX (the renderer/sound device): it draws and plays nothing.
using System;
using System.IO;
using System.Text;

namespace SlimDX.Multimedia
{
    public class WaveFormat
    {
        public short FormatTag { get; set; }
        public short Channels { get; set; }
        public int SamplesPerSecond { get; set; }
        public int AverageBytesPerSecond { get; set; }
        public short BlockAlignment { get; set; }
        public short BitsPerSample { get; set; }
    }

    /// <summary>
    /// The format and sample data of a RIFF WAV file, read whole when opened.
    /// </summary>
    public class WaveStream : IDisposable
    {
        private readonly byte[] _data;
        private int _position;

        public WaveFormat Format { get; }
        public long Length => _data.Length;

        public WaveStream(string fileName)
        {
            using (BinaryReader reader = new BinaryReader(File.OpenRead(fileName)))
            {
                if (ReadId(reader) != "RIFF") throw new InvalidDataException("Not a RIFF file: " + fileName);
                reader.ReadInt32();
                if (ReadId(reader) != "WAVE") throw new InvalidDataException("Not a WAVE file: " + fileName);

                // Chunks are walked until both "fmt " and "data" are seen; others are skipped. Chunk sizes are padded to even.
                while (Format == null || _data == null)
                {
                    string id = ReadId(reader);
                    int size = reader.ReadInt32();
                    long next = reader.BaseStream.Position + size + (size & 1);

                    if (id == "fmt ")
                    {
                        Format = new WaveFormat
                        {
                            FormatTag = reader.ReadInt16(),
                            Channels = reader.ReadInt16(),
                            SamplesPerSecond = reader.ReadInt32(),
                            AverageBytesPerSecond = reader.ReadInt32(),
                            BlockAlignment = reader.ReadInt16(),
                            BitsPerSample = reader.ReadInt16()
                        };
                    }
                    else if (id == "data")
                    {
                        _data = reader.ReadBytes(size);
                    }

                    reader.BaseStream.Position = next;
                }
            }
        }

        private static string ReadId(BinaryReader reader)
        {
            byte[] id = reader.ReadBytes(4);
            if (id.Length < 4) throw new EndOfStreamException();
            return Encoding.ASCII.GetString(id);
        }

        public int Read(byte[] buffer, int offset, int count)
        {
            count = Math.Min(count, _data.Length - _position);
            Buffer.BlockCopy(_data, _position, buffer, offset, count);
            _position += count;
            return count;
        }

        public void Dispose()
        {
        }
    }
}
