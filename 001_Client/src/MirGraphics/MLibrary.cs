/*
 * Loads images from a library file on demand and draws them through DXManager as Direct3D
 * textures. Initialize runs once, on the first GetImage or GetCount call, and records only where
 * each image starts by reading its width and height and skipping the rest. GetImage later reopens
 * the file, seeks to that position and caches the decoded MImage. MImage builds its texture on the
 * first draw and again if it was disposed. The draw methods that change DXManager opacity or
 * blending put the old state back after their one draw.
 */
using System;
using System.Drawing;
using System.IO;
using System.Runtime.InteropServices;
using SlimDX;
using SlimDX.Direct3D9;

namespace Client.MirGraphics
{
    /// <summary>
    /// An image library file. Format (little-endian): Int32 image count, then per image Int16 width,
    /// Int16 height, Int16 x offset, Int16 y offset and width * height * 4 bytes of A8R8G8B8 pixels
    /// (bytes B, G, R, A; rows top to bottom). The image positions are read on first use and each
    /// image when first asked for. Where the file is absent, every index from 0 up serves one blank
    /// placeholder of PlaceholderSize, and GetCount is 0.
    /// </summary>
    public sealed class MLibrary
    {
        /// <summary>
        /// The placeholder has no pixel data and so never yields a texture, but it still reports
        /// this size and full true bounds.
        /// </summary>
        public static readonly Size PlaceholderSize = new Size(32, 32);

        private readonly string _fileName;
        private bool _initialized;
        /// <summary>
        /// _positions[i] is the stream offset of image i's width field. _images[i] stays null until
        /// GetImage decodes that image.
        /// </summary>
        private long[] _positions;
        private MImage[] _images;
        private MImage _placeholder;

        public MLibrary(string fileName)
        {
            _fileName = fileName;
        }

        private void Initialize()
        {
            // Set before reading, so Initialize runs at most once per library.
            _initialized = true;

            if (!File.Exists(_fileName))
            {
                _placeholder = new MImage((short)PlaceholderSize.Width, (short)PlaceholderSize.Height, 0, 0, null);
                return;
            }

            using (BinaryReader reader = new BinaryReader(File.OpenRead(_fileName)))
            {
                int count = reader.ReadInt32();
                _positions = new long[count];
                _images = new MImage[count];

                for (int i = 0; i < count; i++)
                {
                    _positions[i] = reader.BaseStream.Position;
                    int width = reader.ReadInt16();
                    int height = reader.ReadInt16();
                    // Width and height took 4 bytes; this skips the x and y offsets (4 more) and
                    // the pixels. A 10 by 20 image skips 4 + 800 = 804 bytes to reach the next
                    // header.
                    reader.BaseStream.Seek(4 + width * height * 4, SeekOrigin.Current);
                }
            }
        }

        private MImage GetImage(int index)
        {
            if (!_initialized) Initialize();
            // The order of the checks matters. A negative index gives null even with no file. With
            // the placeholder, any other index returns it, so a missing file never fails on range.
            // Otherwise an index past the end gives null, which callers turn into no draw,
            // Size.Empty or Rectangle.Empty.
            if (index < 0) return null;
            if (_placeholder != null) return _placeholder;
            if (index >= _images.Length) return null;

            if (_images[index] == null)
            {
                // The file is opened again for the first access to each image; after that the
                // decoded image stays cached in _images.
                using (BinaryReader reader = new BinaryReader(File.OpenRead(_fileName)))
                {
                    reader.BaseStream.Position = _positions[index];
                    short width = reader.ReadInt16(), height = reader.ReadInt16();
                    short x = reader.ReadInt16(), y = reader.ReadInt16();
                    _images[index] = new MImage(width, height, x, y, reader.ReadBytes(width * height * 4));
                }
            }

            return _images[index];
        }

        public void Draw(int index, Point point, Color colour, bool offSet = false, float opacity = 1F)
        {
            MImage image = GetImage(index);
            Texture texture = image?.GetTexture();
            if (texture == null) return;

            // The stored offsets shift the draw point: point (100, 50) with offsets (-8, -20)
            // draws at (92, 30).
            if (offSet) point.Offset(image.X, image.Y);

            float oldOpacity = DXManager.Opacity;
            DXManager.SetOpacity(opacity);
            DXManager.Draw(texture, null, point, colour);
            DXManager.SetOpacity(oldOpacity);
        }

        public void Draw(int index, Rectangle section, Point point, Color colour, bool offSet)
        {
            MImage image = GetImage(index);
            Texture texture = image?.GetTexture();
            if (texture == null) return;

            // Clips the section to the image. A section wholly outside it, such as (40, 0, 10, 10)
            // on a 32-wide image, becomes empty and nothing is drawn.
            section.Intersect(new Rectangle(0, 0, image.Width, image.Height));
            if (section.Width <= 0 || section.Height <= 0) return;

            if (offSet) point.Offset(image.X, image.Y);

            DXManager.Draw(texture, section, point, colour);
        }

        // Draws the whole image scaled to size.
        public void Draw(int index, Point point, Size size, Color colour)
        {
            Texture texture = GetImage(index)?.GetTexture();
            if (texture == null) return;

            DXManager.Draw(texture, null, new Rectangle(point, size), colour);
        }

        public void DrawBlend(int index, Point point, Color? colour = null, bool offSet = false, float rate = 1F)
        {
            MImage image = GetImage(index);
            Texture texture = image?.GetTexture();
            if (texture == null) return;

            if (offSet) point.Offset(image.X, image.Y);

            bool oldBlend = DXManager.Blending;
            float oldRate = DXManager.BlendingRate;
            DXManager.SetBlend(true, rate);
            DXManager.Draw(texture, null, point, colour ?? Color.White);
            DXManager.SetBlend(oldBlend, oldRate);
        }

        public Size GetSize(int index)
        {
            MImage image = GetImage(index);
            return image == null ? Size.Empty : new Size(image.Width, image.Height);
        }

        // From the image's top-left corner to the far edges of its visible pixels.
        public Size GetTrueSize(int index)
        {
            Rectangle bounds = GetTrueBounds(index);
            // Visible pixels spanning x 4 to 27 and y 2 to 29 give bounds (4, 2, 24, 28) and a
            // true size of (28, 30).
            return new Size(bounds.Right, bounds.Bottom);
        }

        // Box of the visible (non-zero alpha) pixels, relative to the image's top-left corner.
        public Rectangle GetTrueBounds(int index)
        {
            return GetImage(index)?.TrueBounds ?? Rectangle.Empty;
        }

        public int GetCount()
        {
            if (!_initialized) Initialize();
            return _images?.Length ?? 0;
        }

        private sealed class MImage
        {
            public readonly short Width, Height, X, Y;
            public readonly byte[] Data;
            public readonly Rectangle TrueBounds;
            private Texture _texture;

            // data is null for the placeholder, which is blank and counts as visible everywhere.
            public MImage(short width, short height, short x, short y, byte[] data)
            {
                Width = width;
                Height = height;
                X = x;
                Y = y;
                Data = data;
                TrueBounds = data == null ? new Rectangle(0, 0, width, height) : FindBounds();
            }

            private Rectangle FindBounds()
            {
                // Starts as an inverted box, so the first visible pixel sets all four edges.
                int left = Width, top = Height, right = 0, bottom = 0;

                for (int y = 0; y < Height; y++)
                    for (int x = 0; x < Width; x++)
                    {
                        // Byte 3 of each 4-byte pixel (B, G, R, A) is alpha; only fully
                        // transparent pixels are skipped.
                        if (Data[(y * Width + x) * 4 + 3] == 0) continue;

                        left = Math.Min(left, x);
                        top = Math.Min(top, y);
                        right = Math.Max(right, x + 1);
                        bottom = Math.Max(bottom, y + 1);
                    }

                // right stays 0 only when no pixel is visible. Otherwise right and bottom are
                // exclusive edges.
                return right == 0 ? Rectangle.Empty : Rectangle.FromLTRB(left, top, right, bottom);
            }

            public Texture GetTexture()
            {
                // The placeholder and zero-size images get no texture, so every draw method
                // returns early for them.
                if (Data == null || Width <= 0 || Height <= 0) return null;

                if (_texture == null || _texture.Disposed)
                {
                    _texture = new Texture(DXManager.Device, Width, Height, 1, Usage.None, Format.A8R8G8B8, Pool.Managed);
                    // Copies the B, G, R, A bytes into the texture's single level, which matches
                    // A8R8G8B8.
                    DataRectangle rect = _texture.LockRectangle(0, LockFlags.Discard);
                    Marshal.Copy(Data, 0, rect.Data.DataPointer, Data.Length);
                    _texture.UnlockRectangle(0);
                }

                return _texture;
            }
        }
    }
}
