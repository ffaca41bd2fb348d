/*
 * Controls form a tree through Parent, and each control's screen position is the sum of the
 * Locations up its chain of parents. Draw paints the control's own cached texture and then its
 * children in list order, so the last child ends up on top. Hit testing and key routing walk the
 * children from last to first, so the control drawn on top gets input first. The texture is
 * rebuilt only after Redraw marks it invalid. The static MouseControl and ActiveControl are shared
 * by all controls and are cleared when the control they hold is disposed.
 */
using System;
using System.Collections.Generic;
using System.Drawing;
using System.Drawing.Imaging;
using System.Linq;
using System.Windows.Forms;
using Client.MirGraphics;
using Client.MirScenes;
using Client.MirSounds;
using SlimDX.Direct3D9;

namespace Client.MirControls
{
    /// <summary>
    /// Base of every control the game draws itself: a tree of children placed relative to their
    /// parent, drawn through DXManager and fed the mouse and keys by the active scene.
    /// </summary>
    public class MirControl : IDisposable
    {
        // The control under the mouse, and the control the left button was pressed on.
        public static MirControl MouseControl, ActiveControl;

        /// <summary>
        /// List order is the stacking order: the last item is drawn last and tested first by
        /// FindControl.
        /// </summary>
        public List<MirControl> Controls { get; } = new List<MirControl>();
        public bool IsDisposed { get; private set; }
        public int Tag { get; set; }
        public string Hint { get; set; }
        public float HintOpacity { get; set; } = 1F;
        public int Sound { get; set; } = SoundList.None;
        /// <summary>
        /// A NotControl control is never returned by FindControl, but its children can still be.
        /// </summary>
        public bool NotControl { get; set; }
        public bool Movable { get; set; }
        /// <summary>
        /// Sort controls are brought to the front when pressed or shown, through TrySort.
        /// </summary>
        public bool Sort { get; set; }
        /// <summary>
        /// Read only by FindModal.
        /// </summary>
        public bool Modal { get; set; }
        public virtual bool Enabled { get; set; } = true;
        public float Opacity { get; set; } = 1F;

        public event EventHandler Click, DoubleClick, BeforeDraw, AfterDraw, VisibleChanged, LocationChanged, Disposing;
        public event EventHandler MouseEnter, MouseLeave;
        public event MouseEventHandler MouseDown, MouseUp, MouseMove, MouseWheel, OnMoving;
        public event KeyEventHandler KeyDown, KeyUp;
        public event KeyPressEventHandler KeyPress;

        private MirControl _parent;
        public MirControl Parent
        {
            get { return _parent; }
            set
            {
                // Moving to a new parent appends the control to the end of the parent's list, so a
                // newly attached control is the topmost of its siblings.
                if (_parent == value) return;
                _parent?.Controls.Remove(this);
                _parent = value;
                _parent?.Controls.Add(this);
                UpdateHost();
            }
        }

        private Point _location;
        public Point Location
        {
            get { return _location; }
            set
            {
                // Assigning the same point raises no LocationChanged and does not walk the
                // subtree.
                if (_location == value) return;
                _location = value;
                LocationChanged?.Invoke(this, EventArgs.Empty);
                UpdateHost();
            }
        }

        private Size _size;
        public virtual Size Size
        {
            get { return _size; }
            set
            {
                if (_size == value) return;
                _size = value;
                OnSizeChanged();
            }
        }

        public virtual Size TrueSize => Size;

        /// <summary>
        /// Recomputed up the whole chain on every call; for example, a parent at (100, 50) and a
        /// child at (10, 5) give (110, 55).
        /// </summary>
        public Point DisplayLocation => Parent == null ? Location : new Point(Parent.DisplayLocation.X + Location.X, Parent.DisplayLocation.Y + Location.Y);
        public Rectangle DisplayRectangle => new Rectangle(DisplayLocation, Size);

        // Positions that centre the control on the screen, or put it in the top left corner.
        public Point Center => new Point((Settings.ScreenWidth - Size.Width) / 2, (Settings.ScreenHeight - Size.Height) / 2);
        public Point TopLeft => Point.Empty;

        private bool _visible = true;
        public bool Visible
        {
            get { return _visible; }
            set
            {
                if (_visible == value) return;
                _visible = value;
                OnVisibleChanged();
            }
        }

        private Color _backColour, _borderColour, _foreColour;
        private bool _border, _drawControlTexture;
        /// <summary>
        /// Each setter only marks the texture invalid, and only when the value changes; the texture
        /// is repainted at the next DrawControl.
        /// </summary>
        public Color BackColour { get { return _backColour; } set { if (_backColour == value) return; _backColour = value; Redraw(); } }
        public Color BorderColour { get { return _borderColour; } set { if (_borderColour == value) return; _borderColour = value; Redraw(); } }
        public virtual Color ForeColour { get { return _foreColour; } set { if (_foreColour == value) return; _foreColour = value; Redraw(); } }
        public bool Border { get { return _border; } set { if (_border == value) return; _border = value; Redraw(); } }
        public bool DrawControlTexture { get { return _drawControlTexture; } set { if (_drawControlTexture == value) return; _drawControlTexture = value; Redraw(); } }

        public Texture ControlTexture { get; set; }
        public Size TextureSize { get; set; }
        /// <summary>
        /// Cleared by Redraw and DisposeTexture, and set only after CreateTexture has painted the
        /// texture.
        /// </summary>
        public bool TextureValid { get; set; }

        // Offset of the press point from Location while a Movable control is dragged.
        private Point _movePoint;
        /// <summary>
        /// Set by a left press on a Movable control and cleared by any mouse up.
        /// </summary>
        private bool _moving;

        protected virtual void OnSizeChanged()
        {
            // The cached texture is the size of the control, so a resize has to repaint it;
            // CreateTexture then replaces it because TextureSize no longer matches.
            Redraw();
            UpdateHost();
        }

        protected virtual void OnVisibleChanged()
        {
            // A Sort window that is shown comes to the front, as a press brings it.
            if (Visible && Sort) TrySort();
            VisibleChanged?.Invoke(this, EventArgs.Empty);
            UpdateHost();
        }

        // Lets controls hosting a WinForms control follow position and visibility changes of the tree.
        internal virtual void UpdateHost()
        {
            // Recurses through every descendant; subclasses that override it can act at their own
            // level.
            for (int i = 0; i < Controls.Count; i++)
                Controls[i].UpdateHost();
        }

        // True when this control and every ancestor are visible and the root is a scene.
        internal bool IsShown()
        {
            MirControl control = this;
            // The loop ends at the root without testing it, so the root's visibility is checked
            // separately below.
            for (; control.Parent != null; control = control.Parent)
                if (!control.Visible) return false;
            return control.Visible && control is MirScene;
        }

        public virtual void Show()
        {
            Visible = true;
        }

        public virtual void Hide()
        {
            Visible = false;
        }

        public void BringToFront()
        {
            if (Parent == null) return;
            // Removing and re-adding puts the control at the end of the list, so it is drawn last
            // and hit first. A control with no parent stays where it is.
            Parent.Controls.Remove(this);
            Parent.Controls.Add(this);
        }

        // Brings this control and every Sort ancestor to the front of their parents.
        public void TrySort()
        {
            // Ancestors are handled first, so a whole chain of Sort windows comes forward
            // together, outermost first.
            Parent?.TrySort();
            if (Sort) BringToFront();
        }

        public void Redraw()
        {
            TextureValid = false;
        }

        public virtual bool IsMouseOver(Point p)
        {
            return Visible && DisplayRectangle.Contains(p);
        }

        /// <summary>
        /// The topmost visible, enabled control under the point, children first. A child is tested
        /// on its own rectangle, whatever the size of its parent.
        /// </summary>
        public MirControl FindControl(Point p)
        {
            // A hidden or disabled control hides its whole subtree from hit testing.
            if (!Visible || !Enabled || IsDisposed) return null;

            for (int i = Controls.Count - 1; i >= 0; i--)
            {
                MirControl hit = Controls[i].FindControl(p);
                if (hit != null) return hit;
            }

            // IsMouseOver is virtual, so subclasses can change the area that counts as a hit.
            return !NotControl && IsMouseOver(p) ? this : null;
        }

        // The topmost visible Modal control in the tree, if any.
        internal MirControl FindModal()
        {
            // Unlike FindControl, Enabled is not checked, so a disabled modal control still
            // counts.
            if (!Visible || IsDisposed) return null;

            for (int i = Controls.Count - 1; i >= 0; i--)
            {
                MirControl modal = Controls[i].FindModal();
                if (modal != null) return modal;
            }

            return Modal ? this : null;
        }

        #region Drawing
        public virtual void Draw()
        {
            if (IsDisposed || !Visible) return;

            BeforeDraw?.Invoke(this, EventArgs.Empty);
            DrawControl();
            // Iterates over a copy, so handlers that add or remove children while drawing do not
            // break the loop.
            foreach (MirControl control in Controls.ToArray())
                control.Draw();
            AfterDraw?.Invoke(this, EventArgs.Empty);
        }

        protected internal virtual void DrawControl()
        {
            // A control with neither a back colour nor a border draws nothing of its own, and no
            // texture is ever created for it.
            if (!DrawControlTexture && !Border) return;
            if (!TextureValid) CreateTexture();
            if (ControlTexture == null || ControlTexture.Disposed) return;

            // The previous opacity is restored, so this control's Opacity does not carry over to
            // the controls drawn after it.
            float oldOpacity = DXManager.Opacity;
            DXManager.SetOpacity(Opacity);
            DXManager.Draw(ControlTexture, new Rectangle(Point.Empty, TextureSize), DisplayLocation, Color.White);
            DXManager.SetOpacity(oldOpacity);
        }

        protected virtual void CreateTexture()
        {
            // With an empty size nothing is created and TextureValid stays false, so the attempt
            // repeats every draw until the size is positive.
            if (Size.Width <= 0 || Size.Height <= 0) return;

            if (Size != TextureSize) DisposeTexture();

            if (ControlTexture == null || ControlTexture.Disposed)
            {
                // The control is registered in DXManager.ControlList while it owns a texture, and
                // DisposeTexture removes it again.
                DXManager.ControlList.Add(this);
                ControlTexture = new Texture(DXManager.Device, Size.Width, Size.Height, 1, Usage.None, Format.A8R8G8B8, Pool.Managed);
                TextureSize = Size;
            }

            var stream = ControlTexture.LockRectangle(0, LockFlags.Discard);
            // The Bitmap wraps the locked texture memory directly with a stride of width × 4 bytes
            // (one A8R8G8B8 pixel is four bytes), so the GDI+ painting lands in the texture. The
            // Bitmap and Graphics are disposed before the unlock.
            using (Bitmap image = new Bitmap(Size.Width, Size.Height, Size.Width * 4, PixelFormat.Format32bppArgb, stream.Data.DataPointer))
            using (Graphics graphics = Graphics.FromImage(image))
                PaintTexture(graphics);
            ControlTexture.UnlockRectangle(0);

            TextureValid = true;
        }

        // What CreateTexture paints: the back colour (when DrawControlTexture) and the border.
        protected virtual void PaintTexture(Graphics graphics)
        {
            // Without DrawControlTexture the texture is cleared to transparent, so only the border
            // shows.
            graphics.Clear(DrawControlTexture ? BackColour : Color.Transparent);
            PaintBorder(graphics);
        }

        protected void PaintBorder(Graphics graphics)
        {
            if (!Border) return;
            using (Pen pen = new Pen(BorderColour))
                graphics.DrawRectangle(pen, 0, 0, Size.Width - 1, Size.Height - 1);
        }

        public void DisposeTexture()
        {
            if (ControlTexture != null && !ControlTexture.Disposed)
                ControlTexture.Dispose();
            ControlTexture = null;
            TextureSize = Size.Empty;
            TextureValid = false;
            DXManager.ControlList.Remove(this);
        }
        #endregion

        #region Mouse
        public virtual void OnMouseEnter()
        {
            MouseEnter?.Invoke(this, EventArgs.Empty);
        }

        public virtual void OnMouseLeave()
        {
            MouseLeave?.Invoke(this, EventArgs.Empty);
        }

        public virtual void OnMouseMove(MouseEventArgs e)
        {
            // The press offset is kept constant: with Location (100, 100) and a press at (110,
            // 105), _movePoint is (10, 5), and moving the mouse to (150, 120) gives Location (140,
            // 115). While dragging, MouseMove is not raised.
            if (_moving && e.Button == MouseButtons.Left)
            {
                Location = new Point(e.X - _movePoint.X, e.Y - _movePoint.Y);
                OnMoving?.Invoke(this, e);
                return;
            }

            MouseMove?.Invoke(this, e);
        }

        public virtual void OnMouseDown(MouseEventArgs e)
        {
            // A disabled control does not come to the front, does not start a drag and raises no
            // MouseDown.
            if (!Enabled) return;

            TrySort();
            if (Movable && e.Button == MouseButtons.Left)
            {
                _moving = true;
                _movePoint = new Point(e.X - Location.X, e.Y - Location.Y);
            }

            MouseDown?.Invoke(this, e);
        }

        public virtual void OnMouseUp(MouseEventArgs e)
        {
            // Cleared for any button, and even on a disabled control, so a drag cannot outlast the
            // release.
            _moving = false;
            MouseUp?.Invoke(this, e);
        }

        public virtual void OnMouseClick(MouseEventArgs e)
        {
            if (!Enabled) return;

            // The click sound plays only for an enabled control, before the Click handlers run.
            if (Sound != SoundList.None)
                SoundManager.PlaySound(Sound);
            Click?.Invoke(this, e);
        }

        public virtual void OnMouseDoubleClick(MouseEventArgs e)
        {
            if (!Enabled) return;
            DoubleClick?.Invoke(this, e);
        }

        // The wheel goes to the nearest control, this one or an ancestor, that listens for it.
        public virtual void OnMouseWheel(MouseEventArgs e)
        {
            for (MirControl control = this; control != null; control = control.Parent)
            {
                // The first control with a handler receives the event and the walk ends, so outer
                // controls do not also scroll.
                if (control.MouseWheel == null) continue;
                control.MouseWheel(control, e);
                return;
            }
        }
        #endregion

        #region Keys
        // Keys go to this control first, then to its visible children from the top down, until handled.
        public virtual void OnKeyDown(KeyEventArgs e)
        {
            // The control's own handlers run before its children, and a handler that sets Handled
            // keeps the event from reaching any child.
            KeyDown?.Invoke(this, e);
            foreach (MirControl control in Controls.ToArray().Reverse())
            {
                if (e.Handled) return;
                if (control.Visible && !control.IsDisposed) control.OnKeyDown(e);
            }
        }

        public virtual void OnKeyUp(KeyEventArgs e)
        {
            KeyUp?.Invoke(this, e);
            foreach (MirControl control in Controls.ToArray().Reverse())
            {
                if (e.Handled) return;
                if (control.Visible && !control.IsDisposed) control.OnKeyUp(e);
            }
        }

        public virtual void OnKeyPress(KeyPressEventArgs e)
        {
            KeyPress?.Invoke(this, e);
            foreach (MirControl control in Controls.ToArray().Reverse())
            {
                if (e.Handled) return;
                if (control.Visible && !control.IsDisposed) control.OnKeyPress(e);
            }
        }
        #endregion

        public void Dispose()
        {
            Dispose(true);
        }

        protected virtual void Dispose(bool disposing)
        {
            // A second Dispose does nothing.
            if (IsDisposed || !disposing) return;
            IsDisposed = true;

            // Raised before the children are disposed, so handlers still see the tree intact.
            Disposing?.Invoke(this, EventArgs.Empty);
            // Iterates over a copy because each child's Dispose clears its Parent, which removes
            // it from this list.
            foreach (MirControl control in Controls.ToArray())
                control.Dispose();
            Controls.Clear();
            Parent = null;
            DisposeTexture();

            // The shared static references are cleared so they never point to a disposed control.
            if (MouseControl == this) MouseControl = null;
            if (ActiveControl == this) ActiveControl = null;
        }
    }
}
