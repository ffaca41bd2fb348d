/*
 * A letter window for one recipient. ComposeMail fills the recipient label and message box, shows
 * the window and focuses the message box. Send enqueues a SendMail packet built from the label and
 * box text as they stand at the click, then hides the window at once without waiting for any
 * reply.
 */
using System.Drawing;
using Client.MirControls;
using Client.MirGraphics;
using Client.MirNetwork;
using Client.MirSounds;
using C = ClientPackets;

namespace Client.MirScenes.Dialogs
{
    /// <summary>
    /// A letter to another player: the recipient, the message box and Send (SendMail).
    /// </summary>
    public sealed class MailComposeLetterDialog : MirImageControl
    {
        /// <summary>
        /// The recipient is a label rather than a text box, so it can only change through
        /// ComposeMail.
        /// </summary>
        public MirLabel RecipientLabel;
        public MirTextBox MessageTextBox;
        public MirButton SendButton, CloseButton;

        public MailComposeLetterDialog()
        {
            Size = new Size(260, 200);
            Location = Center;
            Movable = true;
            Sort = true;
            DrawControlTexture = true;
            BackColour = Color.FromArgb(255, 30, 25, 20);
            Border = true;
            BorderColour = Color.Gray;

            RecipientLabel = new MirLabel { Parent = this, Location = new Point(10, 8), Size = new Size(200, 18), NotControl = true };
            MessageTextBox = new MirTextBox { Parent = this, Location = new Point(10, 30), Size = new Size(240, 130), Border = true, BorderColour = Color.Gray };
            // The message box is switched to multi-line after it is created and parented.
            MessageTextBox.MultiLine();

            SendButton = new MirButton { Parent = this, Location = new Point(10, 168), Size = new Size(60, 22), Text = "Send", CenterText = true, DrawControlTexture = true, BackColour = Color.DimGray, Sound = SoundList.ButtonA };
            SendButton.Click += (o, e) =>
            {
                // The packet takes the label and box text exactly as they are at the click, and
                // the window hides straight after enqueueing.
                Network.Enqueue(new C.SendMail { Name = RecipientLabel.Text, Message = MessageTextBox.Text });
                Hide();
            };

            // Close hides without sending; the typed text stays in the box until the next
            // ComposeMail overwrites it.
            CloseButton = new MirButton { Parent = this, Index = 360, HoverIndex = 361, PressedIndex = 362, Library = Libraries.Prguse2, Location = new Point(Size.Width - 24, 4), Sound = SoundList.ButtonA };
            CloseButton.Click += (o, e) => Hide();
        }

        /// <summary>
        /// Text is set before Show so the window opens already filled, and focus is given last so
        /// typing goes into the message.
        /// </summary>
        public void ComposeMail(string name, string message)
        {
            RecipientLabel.Text = name;
            MessageTextBox.Text = message;
            Show();
            MessageTextBox.SetFocus();
        }
    }
}
