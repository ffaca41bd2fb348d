using System.Drawing;
using System.Windows.Forms;

namespace Client.MirControls
{
    /// <summary>
    /// An image button that shows HoverIndex under the mouse and PressedIndex while pressed, with
    /// optional text drawn over it.
    /// </summary>
    public class MirButton : MirImageControl
    {
        public int HoverIndex { get; set; } = -1;
        public int PressedIndex { get; set; } = -1;

        // The text is a child label, made when the text or its look is first set.
        private MirLabel _label;
        private MirLabel Label => _label ?? (_label = new MirLabel { Parent = this, Size = Size, NotControl = true, DrawFormat = TextFormat });

        public string Text { get { return _label?.Text ?? string.Empty; } set { Label.Text = value; } }
        public Font Font { get { return Label.Font; } set { Label.Font = value; } }
        public Color FontColour { get { return Label.ForeColour; } set { Label.ForeColour = value; } }

        private bool _centerText;
        public bool CenterText
        {
            get { return _centerText; }
            set
            {
                _centerText = value;
                if (_label != null) _label.DrawFormat = TextFormat;
            }
        }

        private TextFormatFlags TextFormat => CenterText ? TextFormatFlags.HorizontalCenter | TextFormatFlags.VerticalCenter : TextFormatFlags.VerticalCenter;

        protected override int DrawIndex
        {
            get
            {
                if (!Enabled || MouseControl != this) return Index;
                if (ActiveControl == this && PressedIndex >= 0) return PressedIndex;
                return HoverIndex >= 0 ? HoverIndex : Index;
            }
        }

        protected override void OnSizeChanged()
        {
            base.OnSizeChanged();
            if (_label != null) _label.Size = Size;
        }
    }
}
