using System.Drawing;
using Client.MirControls;
using Client.MirGraphics;

namespace Client.MirScenes.Dialogs
{
    /// <summary>
    /// One spell of the spell book: icon, name, level and bound key. A key released while the mouse
    /// is over it goes to CharacterDialog.OnKeyUp with this button as sender, which binds the key.
    /// </summary>
    public sealed class MagicButton : MirControl
    {
        public ClientMagic Magic;
        public MirImageControl Icon, CoolDown;
        public MirLabel NameLabel, LevelLabel, KeyLabel, AutoCastLabel;

        public MagicButton()
        {
            Size = new Size(240, 36);

            Icon = new MirImageControl { Parent = this, Library = Libraries.MagIcon, NotControl = true };
            CoolDown = new MirImageControl { Parent = this, NotControl = true };
            NameLabel = new MirLabel { Parent = this, Location = new Point(40, 0), AutoSize = true, NotControl = true };
            LevelLabel = new MirLabel { Parent = this, Location = new Point(40, 17), AutoSize = true, NotControl = true };
            KeyLabel = new MirLabel { Parent = this, Location = new Point(190, 0), AutoSize = true, NotControl = true };
            AutoCastLabel = new MirLabel { Parent = this, Location = new Point(190, 17), AutoSize = true, NotControl = true, Text = "Auto", Visible = false };

            KeyUp += (o, e) =>
            {
                if (Magic != null && IsMouseOver(CMain.MPoint))
                    GameScene.Scene.CharacterDialog.OnKeyUp(this, e);
            };
        }

        public void Update(ClientMagic magic)
        {
            // The autocast marker belongs to the spell, not to the slot.
            AutoCastLabel.Visible = GameScene.AutoCastSpells.Contains(magic.Spell);
            Magic = magic;
            if (CoolDown.IsDisposed) CoolDown = new MirImageControl { Parent = this, NotControl = true };

            Icon.Index = magic.Icon * 2;
            NameLabel.Text = magic.Name;
            LevelLabel.Text = "Level " + magic.Level;
            KeyLabel.Text = magic.Key == 0 ? string.Empty : (magic.Key > 12 ? "Ctrl+F" + (magic.Key - 12) : "F" + magic.Key);
        }

        // The ultimate slot before it is unlocked: no spell, nothing to bind.
        public void UpdateLocked()
        {
            Magic = null;
            Icon.Index = -1;
            NameLabel.Text = "Locked";
            LevelLabel.Text = KeyLabel.Text = string.Empty;
            AutoCastLabel.Visible = false;
        }

        public void ToggleAutoCast(bool toggle)
        {
            AutoCastLabel.Visible = toggle;
        }
    }
}
