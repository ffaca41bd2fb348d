/*
 * Builds a modal, movable dialog with an optional gold caption and a centred, word-wrapped
 * message. It has either one OK button or Yes and No buttons, and each of them disposes the dialog
 * when clicked. The public constructors and the static Show all feed one private constructor. Show
 * attaches the dialog to the active scene, and OnKeyDown maps Enter and Escape onto the buttons by
 * simulating a left click.
 */
using System.Drawing;
using System.Windows.Forms;
using Client.MirScenes;
using Client.MirSounds;

namespace Client.MirControls
{
    public enum MirMessageBoxButtons
    {
        OK,
        YesNo
    }

    /// <summary>
    /// A modal question in the middle of the screen. Any of its buttons closes it; callers hook
    /// YesButton (or OKButton) Click for the answer. With allowKeys, Enter answers Yes/OK and Escape
    /// answers No/OK.
    /// </summary>
    public class MirMessageBox : MirImageControl
    {
        public MirButton OKButton, YesButton, NoButton;
        private readonly bool _allowKeys;

        public MirMessageBox(string message, MirMessageBoxButtons buttons = MirMessageBoxButtons.OK, bool allowKeys = true)
            : this(message, null, buttons, allowKeys)
        {
        }

        /// <summary>
        /// The caption overload always allows Enter and Escape.
        /// </summary>
        public MirMessageBox(string message, string caption, MirMessageBoxButtons buttons)
            : this(message, caption, buttons, true)
        {
        }

        private MirMessageBox(string message, string caption, MirMessageBoxButtons buttons, bool allowKeys)
        {
            _allowKeys = allowKeys;
            Modal = true;
            Sort = true;
            Movable = true;
            Size = new Size(360, 150);
            Location = Center;
            BackColour = Color.FromArgb(240, 24, 24, 24);
            DrawControlTexture = true;
            Border = true;
            BorderColour = Color.Gray;

            int top = 10;
            if (!string.IsNullOrEmpty(caption))
            {
                new MirLabel { Parent = this, Location = new Point(10, 6), Size = new Size(340, 18), Text = caption, ForeColour = Color.Gold, NotControl = true };
                // A caption pushes the message down, so the message label is 100 pixels high
                // without a caption and 84 with one.
                top = 26;
            }

            new MirLabel
            {
                Parent = this,
                Location = new Point(10, top),
                Size = new Size(340, 110 - top),
                Text = message,
                DrawFormat = TextFormatFlags.HorizontalCenter | TextFormatFlags.VerticalCenter | TextFormatFlags.WordBreak,
                NotControl = true
            };

            // With YesNo the buttons sit at 90 and 190. Otherwise a lone OK at 140 is centred,
            // since 140 plus half its 80-pixel width is half of 360.
            if (buttons == MirMessageBoxButtons.YesNo)
            {
                YesButton = CreateButton("Yes", new Point(90, 116));
                NoButton = CreateButton("No", new Point(190, 116));
            }
            else
                OKButton = CreateButton("OK", new Point(140, 116));
        }

        private MirButton CreateButton(string text, Point location)
        {
            MirButton button = CreateButton(this, text, location);
            button.Click += (o, e) => Dispose();
            return button;
        }

        // The plain text button of the message and input boxes.
        internal static MirButton CreateButton(MirControl parent, string text, Point location)
        {
            // Shared with MirInputBox; unlike the private overload above, it attaches no Dispose
            // hook.
            return new MirButton
            {
                Parent = parent,
                Location = location,
                Size = new Size(80, 24),
                Text = text,
                CenterText = true,
                DrawControlTexture = true,
                BackColour = Color.FromArgb(255, 48, 40, 32),
                Border = true,
                BorderColour = Color.FromArgb(255, 160, 120, 75),
                Sound = SoundList.ButtonA
            };
        }

        public static void Show(string message, bool allowKeys = true)
        {
            new MirMessageBox(message, MirMessageBoxButtons.OK, allowKeys).Show();
        }

        public override void Show()
        {
            // A box that already has a parent keeps it; otherwise it joins the active scene.
            if (Parent == null) Parent = MirScene.ActiveScene;
            Visible = true;
            BringToFront();
        }

        public override void OnKeyDown(KeyEventArgs e)
        {
            base.OnKeyDown(e);
            // The base handler runs first, and a key it has already handled is left alone.
            if (e.Handled || !_allowKeys) return;

            // Enter picks Yes, or OK when there is no Yes, and Escape picks No, or OK. In an OK
            // box both keys close it.
            MirButton button = e.KeyCode == Keys.Enter ? YesButton ?? OKButton : e.KeyCode == Keys.Escape ? NoButton ?? OKButton : null;
            if (button == null) return;

            e.Handled = true;
            // A synthetic left click runs the button's own click path, including its Dispose hook
            // and any caller handlers.
            button.OnMouseClick(new MouseEventArgs(MouseButtons.Left, 1, 0, 0, 0));
        }
    }
}
