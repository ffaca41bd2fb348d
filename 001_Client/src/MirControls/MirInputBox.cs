/*
 * Builds a modal, movable prompt with a word-wrapped message, one text box and OK and Cancel
 * buttons, and shows it over the active scene with typing sent to the text box.
 */
using System.Drawing;
using System.Windows.Forms;
using Client.MirScenes;
using Client.MirSounds;

namespace Client.MirControls
{
    /// <summary>
    /// A modal prompt with a text box. The caller hooks OKButton Click, reads InputTextBox.Text and
    /// disposes the box; CancelButton disposes it.
    /// </summary>
    public class MirInputBox : MirImageControl
    {
        public MirButton OKButton, CancelButton;
        public MirTextBox InputTextBox;

        public MirInputBox(string prompt)
        {
            Modal = true;
            Sort = true;
            Movable = true;
            Size = new Size(360, 130);
            Location = Center;
            BackColour = Color.FromArgb(240, 24, 24, 24);
            DrawControlTexture = true;
            Border = true;
            BorderColour = Color.Gray;

            new MirLabel { Parent = this, Location = new Point(10, 10), Size = new Size(340, 40), Text = prompt, DrawFormat = TextFormatFlags.WordBreak, NotControl = true };
            InputTextBox = new MirTextBox { Parent = this, Location = new Point(10, 60), Size = new Size(340, 18), Border = true, BorderColour = Color.Gray };

            OKButton = MirMessageBox.CreateButton(this, "OK", new Point(90, 96));
            CancelButton = MirMessageBox.CreateButton(this, "Cancel", new Point(190, 96));
            // Only Cancel closes the box itself; OK gets no Dispose hook here.
            CancelButton.Click += (o, e) => Dispose();
        }

        public override void Show()
        {
            // A box that already has a parent keeps it. BringToFront puts it above the other
            // controls, and SetFocus sends typing straight to the text box.
            if (Parent == null) Parent = MirScene.ActiveScene;
            Visible = true;
            BringToFront();
            InputTextBox.SetFocus();
        }
    }
}
