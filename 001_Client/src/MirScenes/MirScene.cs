using System.Drawing;
using System.Windows.Forms;
using Client.MirControls;

namespace Client.MirScenes
{
    /// <summary>
    /// Root of a control tree that fills the screen. CMain hands the active scene the mouse and the
    /// keys; the scene passes the mouse on to the topmost control under it (or, while a Modal
    /// control is shown, only to controls inside that one).
    /// </summary>
    public abstract class MirScene : MirControl
    {
        public static MirScene ActiveScene;

        private readonly MirLabel _hintLabel = new MirLabel
        {
            AutoSize = true,
            BackColour = Color.FromArgb(220, 16, 16, 16),
            Border = true,
            BorderColour = Color.Gray,
            NotControl = true
        };

        protected MirScene()
        {
            Size = new Size(Settings.ScreenWidth, Settings.ScreenHeight);
        }

        public virtual void Process()
        {
        }

        public override void Draw()
        {
            base.Draw();

            MirControl control = MouseControl;
            if (control == null || control.IsDisposed || string.IsNullOrEmpty(control.Hint) || !control.IsShown()) return;

            _hintLabel.Text = control.Hint;
            _hintLabel.Opacity = control.HintOpacity;
            _hintLabel.Location = new Point(
                System.Math.Min(CMain.MPoint.X, Size.Width - _hintLabel.Size.Width),
                System.Math.Min(CMain.MPoint.Y + 20, Size.Height - _hintLabel.Size.Height));
            _hintLabel.Draw();
        }

        // While a Modal control is shown, keys go only to it.
        public override void OnKeyDown(KeyEventArgs e)
        {
            MirControl modal = FindModal();
            if (modal != null && modal != this) modal.OnKeyDown(e);
            else base.OnKeyDown(e);
        }

        private MirControl FindTarget(Point p)
        {
            return (FindModal() ?? this).FindControl(p);
        }

        public override void OnMouseMove(MouseEventArgs e)
        {
            MirControl hit = FindTarget(e.Location);
            if (hit != MouseControl)
            {
                MirControl old = MouseControl;
                MouseControl = hit;
                old?.OnMouseLeave();
                hit?.OnMouseEnter();
            }

            // While a button is held, the control it was pressed on keeps the mouse (drags).
            MirControl target = ActiveControl != null && e.Button != MouseButtons.None ? ActiveControl : hit;
            if (target == this) base.OnMouseMove(e);
            else target?.OnMouseMove(e);
        }

        public override void OnMouseDown(MouseEventArgs e)
        {
            MirControl hit = FindTarget(e.Location);
            if (e.Button == MouseButtons.Left) ActiveControl = hit;

            if (hit == this) base.OnMouseDown(e);
            else hit?.OnMouseDown(e);
        }

        public override void OnMouseUp(MouseEventArgs e)
        {
            MirControl target = ActiveControl ?? FindTarget(e.Location);
            ActiveControl = null;

            if (target == this) base.OnMouseUp(e);
            else target?.OnMouseUp(e);
        }

        // A click goes to the control under the mouse if the press began on it (or no press is known).
        public override void OnMouseClick(MouseEventArgs e)
        {
            MirControl hit = FindTarget(e.Location);
            if (ActiveControl != null && ActiveControl != hit) return;

            if (hit == this) base.OnMouseClick(e);
            else hit?.OnMouseClick(e);
        }

        public override void OnMouseDoubleClick(MouseEventArgs e)
        {
            MirControl hit = FindTarget(e.Location);
            if (hit == this) base.OnMouseDoubleClick(e);
            else hit?.OnMouseDoubleClick(e);
        }

        public override void OnMouseWheel(MouseEventArgs e)
        {
            MirControl hit = FindTarget(e.Location);
            if (hit == this) base.OnMouseWheel(e);
            else hit?.OnMouseWheel(e);
        }
    }
}
