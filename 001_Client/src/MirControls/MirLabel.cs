/*
 * Renders a string into the control's texture with System.Drawing, optionally outlined. Every
 * layout setter funnels into TextChanged, which re-measures the text when AutoSize is on and then
 * asks for a redraw. Measuring and PaintTexture both build their StringFormat from
 * GetStringFormat, so size and drawing follow the same alignment and wrapping rules.
 */
using System.Drawing;
using System.Drawing.Text;
using System.Windows.Forms;

namespace Client.MirControls
{
    /// <summary>
    /// Text drawn into the control texture, over the back colour, with an optional outline.
    /// </summary>
    public class MirLabel : MirControl
    {
        /// <summary>
        /// One shared 1 by 1 bitmap surface lets every label measure text without a drawing target
        /// of its own.
        /// </summary>
        private static readonly Graphics MeasureGraphics = Graphics.FromImage(new Bitmap(1, 1));

        private string _text = string.Empty;
        public string Text
        {
            get { return _text; }
            set
            {
                // Null is stored as an empty string, so _text is never null for the length checks
                // below.
                value = value ?? string.Empty;
                if (_text == value) return;
                _text = value;
                TextChanged();
            }
        }

        private Font _font = new Font(Settings.FontName, Settings.FontSize);
        public Font Font
        {
            get { return _font; }
            set
            {
                if (_font == value) return;
                _font = value;
                TextChanged();
            }
        }

        private bool _autoSize;
        public bool AutoSize
        {
            get { return _autoSize; }
            set
            {
                if (_autoSize == value) return;
                _autoSize = value;
                TextChanged();
            }
        }

        private TextFormatFlags _drawFormat;
        public TextFormatFlags DrawFormat
        {
            get { return _drawFormat; }
            set
            {
                if (_drawFormat == value) return;
                _drawFormat = value;
                TextChanged();
            }
        }

        private bool _outLine = true;
        private Color _outLineColour = Color.Black;
        /// <summary>
        /// These setters only redraw, so an auto-sized label keeps its old size until Text, Font,
        /// AutoSize or DrawFormat next changes.
        /// </summary>
        public bool OutLine { get { return _outLine; } set { if (_outLine == value) return; _outLine = value; Redraw(); } }
        public Color OutLineColour { get { return _outLineColour; } set { if (_outLineColour == value) return; _outLineColour = value; Redraw(); } }

        public MirLabel()
        {
            ForeColour = Color.White;
            DrawControlTexture = true;
        }

        private void TextChanged()
        {
            if (AutoSize)
            {
                SizeF size = SizeF.Empty;
                if (_text.Length > 0)
                    using (StringFormat format = GetStringFormat())
                        size = MeasureGraphics.MeasureString(_text, Font, PointF.Empty, format);
                // The size rounds up and adds 2 pixels for the outline: text measured at 30.2 by
                // 13.6 gives 33 by 16. Empty text gives 0 by 0, or 2 by 2 with an outline.
                Size = new Size((int)System.Math.Ceiling(size.Width) + (OutLine ? 2 : 0), (int)System.Math.Ceiling(size.Height) + (OutLine ? 2 : 0));
            }
            Redraw();
        }

        // The string layout that matches DrawFormat.
        private StringFormat GetStringFormat()
        {
            StringFormat format = new StringFormat();
            // HorizontalCenter is tested first, so it wins when Right is also set; VerticalCenter
            // wins over Bottom the same way.
            if ((DrawFormat & TextFormatFlags.HorizontalCenter) != 0) format.Alignment = StringAlignment.Center;
            else if ((DrawFormat & TextFormatFlags.Right) != 0) format.Alignment = StringAlignment.Far;
            if ((DrawFormat & TextFormatFlags.VerticalCenter) != 0) format.LineAlignment = StringAlignment.Center;
            else if ((DrawFormat & TextFormatFlags.Bottom) != 0) format.LineAlignment = StringAlignment.Far;
            // A fixed-size label without WordBreak keeps each line whole and clips it. Auto-sized
            // text is measured with no width limit, so it spreads as wide as its lines.
            if ((DrawFormat & TextFormatFlags.SingleLine) != 0 || (!AutoSize && (DrawFormat & TextFormatFlags.WordBreak) == 0))
                format.FormatFlags |= StringFormatFlags.NoWrap;
            return format;
        }

        protected override void PaintTexture(Graphics graphics)
        {
            graphics.Clear(BackColour);
            graphics.TextRenderingHint = TextRenderingHint.AntiAliasGridFit;

            if (_text.Length > 0)
            {
                using (StringFormat format = GetStringFormat())
                {
                    // The text area is inset by 1 pixel on each side when outlined, leaving room
                    // for the offset copies.
                    RectangleF area = new RectangleF(OutLine ? 1 : 0, OutLine ? 1 : 0, Size.Width - (OutLine ? 2 : 0), Size.Height - (OutLine ? 2 : 0));

                    if (OutLine)
                    {
                        // Draws the text in the outline colour at all eight 1-pixel neighbour
                        // offsets, then in the fore colour on top, which leaves a 1-pixel ring
                        // around each glyph.
                        using (Brush brush = new SolidBrush(OutLineColour))
                            for (int x = -1; x <= 1; x++)
                                for (int y = -1; y <= 1; y++)
                                    if (x != 0 || y != 0)
                                        graphics.DrawString(_text, Font, brush, new RectangleF(area.X + x, area.Y + y, area.Width, area.Height), format);
                    }

                    using (Brush brush = new SolidBrush(ForeColour))
                        graphics.DrawString(_text, Font, brush, area, format);
                }
            }

            PaintBorder(graphics);
        }
    }
}
