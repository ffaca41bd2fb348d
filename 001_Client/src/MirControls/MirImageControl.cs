using System.Drawing;
using Client.MirGraphics;

namespace Client.MirControls
{
    /// <summary>
    /// A control that draws one image of a library. Setting Index or Library sizes it to the image,
    /// unless Index is below 0 (no image), where an explicit Size stays.
    /// </summary>
    public class MirImageControl : MirControl
    {
        private int _index = -1;
        public int Index
        {
            get { return _index; }
            set
            {
                if (_index == value) return;
                _index = value;
                SizeToImage();
            }
        }

        private MLibrary _library;
        public MLibrary Library
        {
            get { return _library; }
            set
            {
                if (_library == value) return;
                _library = value;
                SizeToImage();
            }
        }

        public bool DrawImage { get; set; } = true;
        public bool UseOffSet { get; set; }
        public bool GrayScale { get; set; }
        public bool Blending { get; set; }
        public float BlendingRate { get; set; } = 1F;

        // The image index drawn now (buttons and animations pick another one).
        protected virtual int DrawIndex => Index;

        public override Size TrueSize => Library != null && Index >= 0 ? Library.GetTrueSize(Index) : Size;

        // Library offsets are applied when drawing, so the control's own position is the same.
        public Point DisplayLocationWithoutOffSet => DisplayLocation;

        public MirImageControl()
        {
            ForeColour = Color.White;
        }

        // Writes the base size directly, so a subclass that overrides Size keeps its own.
        private void SizeToImage()
        {
            if (Library != null && Index >= 0)
                base.Size = Library.GetTrueSize(Index);
        }

        protected internal override void DrawControl()
        {
            base.DrawControl();

            int index = DrawIndex;
            if (!DrawImage || Library == null || index < 0) return;

            bool oldGrayScale = DXManager.GrayScale;
            if (GrayScale) DXManager.SetGrayscale(true);

            if (Blending)
                Library.DrawBlend(index, DisplayLocation, ForeColour, UseOffSet, BlendingRate);
            else
                Library.Draw(index, DisplayLocation, ForeColour, UseOffSet, Opacity);

            if (GrayScale) DXManager.SetGrayscale(oldGrayScale);
        }
    }
}
