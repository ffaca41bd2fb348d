using System.Collections.Generic;
using System.Drawing;
using System.Windows.Forms;
using Client.MirControls;
using Client.MirNetwork;
using C = ClientPackets;

namespace Client.MirScenes.Dialogs
{
    /// <summary>
    /// The chat log at the bottom of the screen and the box the player types into. Enter in the box
    /// sends the line, '@' commands included, to the server.
    /// </summary>
    public sealed class ChatDialog : MirControl
    {
        public const int LineCount = 8, LineHeight = 14;

        public readonly List<KeyValuePair<string, ChatType>> History = new List<KeyValuePair<string, ChatType>>();
        public MirTextBox ChatTextBox;
        private readonly MirLabel[] _lines = new MirLabel[LineCount];

        public ChatDialog()
        {
            Size = new Size(Settings.ScreenWidth / 2, (LineCount + 1) * LineHeight + 4);
            Location = new Point(0, Settings.ScreenHeight - Size.Height);
            BackColour = Color.FromArgb(100, Color.Black);
            DrawControlTexture = true;

            for (int i = 0; i < _lines.Length; i++)
            {
                _lines[i] = new MirLabel
                {
                    Parent = this,
                    Location = new Point(2, i * LineHeight),
                    Size = new Size(Size.Width - 4, LineHeight),
                    Font = new Font(Settings.FontName, Settings.FontSize),
                    NotControl = true
                };
            }

            ChatTextBox = new MirTextBox
            {
                Parent = this,
                Location = new Point(2, LineCount * LineHeight + 2),
                Size = new Size(Size.Width - 4, LineHeight),
                MaxLength = 200
            };
            ChatTextBox.TextBox.KeyPress += ChatTextBox_KeyPress;
        }

        private void ChatTextBox_KeyPress(object sender, KeyPressEventArgs e)
        {
            if (e.KeyChar != (char)Keys.Enter) return;
            e.Handled = true;

            string text = ChatTextBox.Text.Trim();
            ChatTextBox.Text = string.Empty;
            if (text.Length > 0)
                Network.Enqueue(new C.Chat { Message = text });

            // Hands the keys back to the game window; Mono moves the focus off a box only while it is hidden.
            if (Program.Form != null)
            {
                ChatTextBox.TextBox.Visible = false;
                Program.Form.ActiveControl = null;
                Program.Form.Focus();
                ChatTextBox.TextBox.Visible = true;
            }
        }

        public void ReceiveChat(string text, ChatType type)
        {
            History.Add(new KeyValuePair<string, ChatType>(text, type));
            Update();
        }

        /// <summary>
        /// Shows the newest lines in the colours the settings give each chat type.
        /// </summary>
        public void Update()
        {
            int first = History.Count - _lines.Length;
            for (int i = 0; i < _lines.Length; i++)
            {
                MirLabel label = _lines[i];
                if (first + i < 0)
                {
                    label.Text = string.Empty;
                    continue;
                }

                KeyValuePair<string, ChatType> line = History[first + i];
                label.Text = line.Key;
                switch (line.Value)
                {
                    case ChatType.Hint:
                        label.ForeColour = Settings.HintForeColor;
                        label.BackColour = Settings.HintBackColor;
                        break;
                    case ChatType.System:
                        label.ForeColour = Color.Red;
                        label.BackColour = Settings.MainBackColor;
                        break;
                    default:
                        label.ForeColour = Settings.MainForeColor;
                        label.BackColour = Settings.MainBackColor;
                        break;
                }
            }
        }
    }
}
