using System.Drawing;
using Client.MirControls;
using Client.MirGraphics;
using Client.MirObjects;

namespace Client.MirScenes.Dialogs
{
    /// <summary>
    /// A row of twelve spell cells for the keys F1-F12 (bar 0) or Ctrl+F1-F12 (bar 1): each shows the
    /// spell bound to its key. Update reads the bindings again.
    /// </summary>
    public sealed class SkillBarDialog : MirImageControl
    {
        public readonly int BarIndex;
        public readonly MirImageControl[] Cells = new MirImageControl[12];

        public SkillBarDialog(int barIndex)
        {
            BarIndex = barIndex;
            Size = new Size(Cells.Length * 36, 36);
            Location = new Point(Settings.ScreenWidth - Size.Width, Settings.ScreenHeight - 40 - barIndex * 38);

            for (int i = 0; i < Cells.Length; i++)
                Cells[i] = new MirImageControl { Parent = this, Library = Libraries.MagIcon, Location = new Point(i * 36, 0), Size = new Size(34, 34), Border = true, BorderColour = Color.Gray };
        }

        public void Update()
        {
            for (int i = 0; i < Cells.Length; i++)
            {
                int key = BarIndex * Cells.Length + i + 1;
                ClientMagic magic = MapObject.User?.Magics.Find(x => x.Key == key);
                Cells[i].Index = magic == null ? -1 : magic.Icon * 2;
                Cells[i].Hint = magic?.Name;
            }
        }
    }
}
