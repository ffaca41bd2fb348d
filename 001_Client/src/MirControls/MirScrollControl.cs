/*
 * Keeps text as an array of lines and shows a window of LineCount of them, starting at _topLine,
 * in one child label. SetText, the mouse wheel and LineCount all rebuild that label's text.
 */
using System;
using System.Drawing;
using System.Linq;
using System.Windows.Forms;

namespace Client.MirControls
{
    /// <summary>
    /// Multi-line text in a fixed view: LineCount lines show at a time, and the mouse wheel scrolls
    /// through the rest.
    /// </summary>
    public class MirScrollControl : MirControl
    {
        private readonly MirLabel _label;
        private string[] _lines = new string[0];
        private int _topLine;

        private int _lineCount = 1;
        public int LineCount
        {
            get { return _lineCount; }
            set
            {
                _lineCount = Math.Max(1, value);
                UpdateText();
            }
        }

        public MirScrollControl(Size viewSize)
        {
            Size = viewSize;
            _label = new MirLabel { Parent = this, Location = new Point(2, 2), Size = new Size(viewSize.Width - 4, viewSize.Height - 4), NotControl = true };
        }

        public void SetText(string text)
        {
            // Windows line ends are turned into single newlines first so each line splits once,
            // and new text always starts at the top.
            _lines = (text ?? string.Empty).Replace("\r\n", "\n").Split('\n');
            _topLine = 0;
            UpdateText();
        }

        public override void OnMouseWheel(MouseEventArgs e)
        {
            // Each wheel notch moves one line, clamped so the window stays full. With 10 lines and
            // LineCount 4 the top ranges from 0 to 6, and text shorter than the window stays at 0.
            _topLine = Math.Max(0, Math.Min(_topLine + (e.Delta > 0 ? -1 : 1), _lines.Length - LineCount));
            UpdateText();
        }

        private void UpdateText()
        {
            if (_label == null) return;
            _label.Text = string.Join(Environment.NewLine, _lines.Skip(_topLine).Take(LineCount));
        }
    }
}
