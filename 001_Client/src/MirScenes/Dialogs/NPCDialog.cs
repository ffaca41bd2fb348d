using System.Collections.Generic;
using System.Drawing;
using System.Windows.Forms;
using Client.MirControls;
using Client.MirGraphics;
using Client.MirSounds;

namespace Client.MirScenes.Dialogs
{
    /// <summary>
    /// The page of the NPC the player talks to. While it is shown the NPC's shop may be open beside it.
    /// </summary>
    public sealed class NPCDialog : MirImageControl
    {
        // The speech voice NPC lines are read with (null: the default voice).
        public static string CurrentTtsVoice;

        public MirLabel NameLabel, TextLabel;
        public MirButton CloseButton;

        public NPCDialog()
        {
            Size = new Size(360, 220);
            Location = new Point(10, 60);
            Movable = true;
            Sort = true;

            NameLabel = new MirLabel { Parent = this, AutoSize = true, Location = new Point(10, 8), ForeColour = Color.Gold, NotControl = true };
            TextLabel = new MirLabel
            {
                Parent = this,
                Location = new Point(10, 30),
                Size = new Size(Size.Width - 20, Size.Height - 40),
                DrawFormat = TextFormatFlags.WordBreak,
                NotControl = true,
            };
            CloseButton = new MirButton
            {
                Parent = this,
                Index = 360, HoverIndex = 361, PressedIndex = 362,
                Library = Libraries.Prguse2,
                Location = new Point(Size.Width - 26, 4),
                Sound = SoundList.ButtonA,
            };
            CloseButton.Click += (o, e) =>
            {
                Hide();
                TextToSpeechManager.StopIfAllowed();
            };
        }

        public void NewText(string name, List<string> page)
        {
            NameLabel.Text = name;
            TextLabel.Text = string.Join("\n", page);
            Show();
        }
    }
}
