using System.Drawing;
using System.Windows.Forms;

namespace Client.MirControls
{
    /// <summary>
    /// A WinForms TextBox laid over the game window (Program.Form) at the control's place; it is
    /// shown while the control and all its ancestors are.
    /// </summary>
    public class MirTextBox : MirControl
    {
        public TextBox TextBox { get; }
        public int MinValue { get; set; }
        public int MaxValue { get; set; }

        public string Text { get { return TextBox.Text; } set { TextBox.Text = value; } }
        public int MaxLength { get { return TextBox.MaxLength; } set { TextBox.MaxLength = value; } }
        public Font Font { get { return TextBox.Font; } set { TextBox.Font = value; } }

        public override bool Enabled
        {
            get { return base.Enabled; }
            set
            {
                base.Enabled = value;
                UpdateHost();
            }
        }

        public override Color ForeColour
        {
            get { return base.ForeColour; }
            set
            {
                base.ForeColour = value;
                TextBox.ForeColor = value;
            }
        }

        public MirTextBox()
        {
            TextBox = new TextBox
            {
                BorderStyle = BorderStyle.None,
                TabStop = false,
                BackColor = Color.Black,
                Font = new Font(Settings.FontName, Settings.FontSize),
                Visible = false
            };
            ForeColour = Color.White;
        }

        public void MultiLine()
        {
            TextBox.Multiline = true;
            TextBox.WordWrap = true;
            UpdateHost();
        }

        public void SetFocus()
        {
            TextBox.Focus();
        }

        // The box covers the control, inside its border.
        private Rectangle HostBounds
        {
            get
            {
                Rectangle bounds = DisplayRectangle;
                if (Border) bounds.Inflate(-1, -1);
                return bounds;
            }
        }

        internal override void UpdateHost()
        {
            if (TextBox.IsDisposed) return;

            if (TextBox.Parent == null && Program.Form != null)
                TextBox.Parent = Program.Form;

            bool hadKeys = TextBox.Focused;
            TextBox.Bounds = HostBounds;
            TextBox.Enabled = Enabled;
            TextBox.Visible = IsShown();
            // A box hidden or disabled while it has the keys gives them back to the game window.
            if (hadKeys && !(TextBox.Visible && TextBox.Enabled)) ReleaseKeys();
            base.UpdateHost();
        }

        // Hands the keys to the game window; Mono moves the focus off a box only while it is hidden.
        public void ReleaseKeys()
        {
            if (Program.Form == null) return;

            bool visible = TextBox.Visible;
            TextBox.Visible = false;
            Program.Form.ActiveControl = null;
            Program.Form.Focus();
            TextBox.Visible = visible;
        }

        public override void Draw()
        {
            // Catches moves of ancestors made before this box joined the tree.
            if (TextBox.Location != HostBounds.Location || !TextBox.Visible) UpdateHost();
            base.Draw();
        }

        protected override void Dispose(bool disposing)
        {
            base.Dispose(disposing);
            if (disposing) TextBox.Dispose();
        }
    }
}
