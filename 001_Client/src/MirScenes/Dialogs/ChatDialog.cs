/*
 * Chat box at the bottom left of the screen. The constructor lays out LineCount label rows above a
 * text box and a small bubble control. ReceiveChat appends each incoming line to History, and
 * Update refills the rows from the newest end, coloured by chat type. Enter in the text box trims
 * the text and queues it as a Chat packet. The bubble shows the chosen colour and avatar and
 * toggles the chat options dialog when clicked.
 */
using System.Collections.Generic;
using System.Drawing;
using System.Windows.Forms;
using Client.MirControls;
using Client.MirGraphics;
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
        /// <summary>
        /// Eight rows of 14 pixels; with the text box row and 4 pixels of padding, the dialog is (8
        /// + 1) * 14 + 4 = 130 pixels tall.
        /// </summary>
        public const int LineCount = 8, LineHeight = 14;

        public readonly List<KeyValuePair<string, ChatType>> History = new List<KeyValuePair<string, ChatType>>();
        public MirTextBox ChatTextBox;
        public MirControl OwnBubble;
        private int _ownAvatar;
        private readonly MirLabel[] _lines = new MirLabel[LineCount];

        public ChatDialog()
        {
            // On a 1024 by 768 screen this is 512 by 130, with its top at 638.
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

            // Fills the bottom row except for a LineHeight square on the right, which the bubble
            // takes.
            ChatTextBox = new MirTextBox
            {
                Parent = this,
                Location = new Point(2, LineCount * LineHeight + 2),
                Size = new Size(Size.Width - 6 - LineHeight, LineHeight),
                MaxLength = 200
            };
            ChatTextBox.TextBox.KeyPress += ChatTextBox_KeyPress;

            // The player's own bubble look: its colour with the avatar on it. A click opens the chat options.
            OwnBubble = new MirControl
            {
                Parent = this,
                Location = new Point(Size.Width - 2 - LineHeight, LineCount * LineHeight + 2),
                Size = new Size(LineHeight, LineHeight),
                DrawControlTexture = true,
                Hint = "Chat options"
            };
            // Draws the avatar scaled to the bubble's 14 by 14 size over its background colour,
            // but only if Globals accepts the index.
            OwnBubble.AfterDraw += (o, e) =>
            {
                if (Globals.IsValidChatBubbleAvatar(_ownAvatar))
                    Libraries.Prguse.Draw(_ownAvatar, OwnBubble.DisplayLocation, OwnBubble.Size, Color.White);
            };
            // Null-conditional, so a click with no game scene or options dialog does nothing.
            OwnBubble.Click += (o, e) => GameScene.Scene?.ChatOptionDialog?.Toggle();
            UpdateOwnAppearance(Settings.ChatBubbleColour, Settings.ChatBubbleAvatar);
        }

        private void ChatTextBox_KeyPress(object sender, KeyPressEventArgs e)
        {
            // Only Enter acts. Marking it handled keeps the Enter character out of the text.
            if (e.KeyChar != (char)Keys.Enter) return;
            e.Handled = true;

            // The box is cleared even when the text is blank; blank text sends nothing.
            string text = ChatTextBox.Text.Trim();
            ChatTextBox.Text = string.Empty;
            if (text.Length > 0)
                Network.Enqueue(new C.Chat { Message = text });

            ChatTextBox.ReleaseKeys();
        }

        public void ReceiveChat(string text, ChatType type)
        {
            History.Add(new KeyValuePair<string, ChatType>(text, type));
            Update();
        }

        public void UpdateOwnAppearance(Color colour, int avatarIndex)
        {
            OwnBubble.BackColour = colour;
            _ownAvatar = avatarIndex;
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
                    case ChatType.Group:
                        label.ForeColour = Settings.GroupForeColor;
                        label.BackColour = Settings.GroupBackColor;
                        break;
                    case ChatType.WhisperIn:
                        label.ForeColour = Settings.WhisperInForeColor;
                        label.BackColour = Settings.WhisperInBackColor;
                        break;
                    case ChatType.WhisperOut:
                        label.ForeColour = Settings.WhisperOutForeColor;
                        label.BackColour = Settings.WhisperOutBackColor;
                        break;
                    case ChatType.Guild:
                        label.ForeColour = Settings.GuildForeColor;
                        label.BackColour = Settings.GuildBackColor;
                        break;
                    case ChatType.Relationship:
                        label.ForeColour = Settings.RelationshipForeColor;
                        label.BackColour = Settings.RelationshipBackColor;
                        break;
                    case ChatType.Mentor:
                        label.ForeColour = Settings.MentorForeColor;
                        label.BackColour = Settings.MentorBackColor;
                        break;
                    // System lines always use red text, not a setting.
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
