/*
 * An image control whose picture follows Checked. Because the toggle happens before the base click
 * handling, which plays the sound and raises Click, handlers already see the new state.
 */
using System.Drawing;
using System.Windows.Forms;

namespace Client.MirControls
{
    /// <summary>
    /// A tick box: a click flips Checked before the Click handlers run. It draws TickedIndex or
    /// UnTickedIndex, with LabelText to its right.
    /// </summary>
    public class MirCheckBox : MirImageControl
    {
        /// <summary>
        /// -1 is the default for both images, and it stays in use until an index is assigned.
        /// </summary>
        public int TickedIndex { get; set; } = -1;
        public int UnTickedIndex { get; set; } = -1;

        public bool Checked { get; set; }

        private MirLabel _label;
        public string LabelText
        {
            get { return _label?.Text ?? string.Empty; }
            set
            {
                if (_label == null)
                    _label = new MirLabel { Parent = this, AutoSize = true, NotControl = true };
                _label.Text = value;
                PlaceLabel();
            }
        }

        private void PlaceLabel()
        {
            if (_label != null)
                _label.Location = new Point(Size.Width + 2, (Size.Height - _label.Size.Height) / 2);
        }

        protected override void OnSizeChanged()
        {
            base.OnSizeChanged();
            PlaceLabel();
        }

        protected override int DrawIndex => Checked ? TickedIndex : UnTickedIndex;

        public override void OnMouseClick(MouseEventArgs e)
        {
            // A disabled box neither toggles nor raises Click.
            if (!Enabled) return;
            Checked = !Checked;
            base.OnMouseClick(e);
        }
    }
}
