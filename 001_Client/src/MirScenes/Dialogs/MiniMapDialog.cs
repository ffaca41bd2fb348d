using System.Drawing;
using Client.MirControls;

namespace Client.MirScenes.Dialogs
{
    /// <summary>
    /// The minimap frame in the top right corner of the screen.
    /// </summary>
    public sealed class MiniMapDialog : MirImageControl
    {
        public MiniMapDialog()
        {
            Size = new Size(120, 108);
            Location = new Point(Settings.ScreenWidth - Size.Width, 0);
            NotControl = true;
        }
    }
}
