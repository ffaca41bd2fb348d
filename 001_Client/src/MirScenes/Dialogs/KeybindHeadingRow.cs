/*
 * Builds one heading row for a named group: a small image at (10,10), a bold label showing the
 * group name one point above the configured font size, and a 3-by-464 image running down the row's
 * left edge.
 */
using System.Drawing;
using Client.MirControls;
using Client.MirGraphics;


namespace Client.MirScenes.Dialogs
{
    public sealed class KeybindHeadingRow : MirControl
    {
        public MirImageControl BulletImage;
        public MirLabel BulletLabel;
        public MirImageControl SpacerImage;

        public KeybindHeadingRow(string groupName)
        {
            BulletImage = new MirImageControl
            {
                Parent = this,
                Index = 201,
                Library = Libraries.Prguse2,
                Size = new Size(8,6),
                Location = new Point(10,10),
                Visible = true
            };

            BulletLabel = new MirLabel
            {
                Parent = this,
                Text = groupName,
                Size = new Size(100, 20),
                Location = new Point(20, 5),
                Font = new Font(Settings.FontName, Settings.FontSize + 1f, FontStyle.Bold),
                Visible = true
            };

            // Starts at y=25, where the 20-pixel-high label that begins at y=5 ends, so the strip
            // runs below the heading text.
            SpacerImage = new MirImageControl
            {
                Parent = this,
                Index = 202,
                Library = Libraries.Prguse2,
                Size = new Size(3,464),
                Location = new Point(0, 25),
                Visible = true
            };
        }
    }
}
