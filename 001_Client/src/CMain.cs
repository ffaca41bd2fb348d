/*
 * Runs the game inside a fixed-size WinForms window. On load it creates the graphics and sound
 * managers, makes a GameScene the active scene, connects to the network and starts a timer whose
 * ticks call Frame. Each frame fixes Time, processes the network and the scene, then renders the
 * scene's Draw through DXManager. Every mouse and key event of the form goes to
 * MirScene.ActiveScene when one is set, after MPoint or the modifier flags are updated so the
 * scene's handlers can read them. Closing stops the timer before disconnecting and saving the
 * settings.
 */
using System;
using System.Diagnostics;
using System.Drawing;
using System.Windows.Forms;
using Client.MirGraphics;
using Client.MirNetwork;
using Client.MirScenes;
using Client.MirSounds;

namespace Client
{
    /// <summary>
    /// The game window: it owns the clock and the frame loop, and hands mouse and keys to the active scene.
    /// </summary>
    public class CMain : Form
    {
        /// <summary>
        /// Read once per frame into Time, so all code running in one frame sees the same
        /// millisecond count; a Stopwatch keeps counting forward even when the wall clock is
        /// changed.
        /// </summary>
        private static readonly Stopwatch Timer = Stopwatch.StartNew();
        private static readonly DateTime StartTime = DateTime.Now;

        public static long Time;
        /// <summary>
        /// Derived from Time rather than read from the system clock, so it moves only when Frame
        /// runs; for example, Time = 1500 gives StartTime plus 1.5 seconds.
        /// </summary>
        public static DateTime Now => StartTime.AddMilliseconds(Time);
        public static Point MPoint;
        public static bool Shift, Alt, Ctrl;

        /// <summary>
        /// A WinForms timer raises Tick on the UI thread, so Frame never runs at the same time as
        /// the input handlers; 16 ms allows at most about 60 frames a second.
        /// </summary>
        private readonly System.Windows.Forms.Timer _frameTimer = new System.Windows.Forms.Timer { Interval = 16 };

        public CMain()
        {
            Text = "Client";
            ClientSize = new Size(Settings.ScreenWidth, Settings.ScreenHeight);
            FormBorderStyle = FormBorderStyle.FixedSingle;
            MaximizeBox = false;
            KeyPreview = true;
            // The form paints everything itself and skips erasing the background, which would
            // otherwise be drawn under each frame.
            SetStyle(ControlStyles.AllPaintingInWmPaint | ControlStyles.UserPaint | ControlStyles.Opaque, true);

            MouseMove += (o, e) => { MPoint = e.Location; MirScene.ActiveScene?.OnMouseMove(e); };
            MouseDown += (o, e) => MirScene.ActiveScene?.OnMouseDown(e);
            MouseUp += (o, e) => MirScene.ActiveScene?.OnMouseUp(e);
            MouseClick += (o, e) => MirScene.ActiveScene?.OnMouseClick(e);
            MouseDoubleClick += (o, e) => MirScene.ActiveScene?.OnMouseDoubleClick(e);
            MouseWheel += (o, e) => MirScene.ActiveScene?.OnMouseWheel(e);
            // The modifier flags are refreshed before the scene handles the key, so its handlers
            // see the current Shift, Alt and Ctrl state.
            KeyDown += (o, e) => { UpdateKeys(e); MirScene.ActiveScene?.OnKeyDown(e); };
            KeyUp += (o, e) => { UpdateKeys(e); MirScene.ActiveScene?.OnKeyUp(e); };
            KeyPress += (o, e) => MirScene.ActiveScene?.OnKeyPress(e);
            _frameTimer.Tick += (o, e) => Frame();
        }

        protected override void OnLoad(EventArgs e)
        {
            base.OnLoad(e);

            // The managers are created before the scene is set and the timer starts, so the first
            // Frame finds them in place.
            DXManager.Create();
            SoundManager.Create();
            MirScene.ActiveScene = new GameScene();
            Network.Connect();
            _frameTimer.Start();
        }

        protected override void OnFormClosed(FormClosedEventArgs e)
        {
            // Stopped first so that no Frame tick runs during disconnecting and saving.
            _frameTimer.Stop();
            Network.Disconnect();
            Settings.Save();
            base.OnFormClosed(e);
        }

        // The arrows are game keys: they reach the scene instead of moving the focus between boxes.
        protected override bool IsInputKey(Keys keyData)
        {
            // Masking with KeyCode drops the modifier bits, so Shift+Left or Ctrl+Up also count as
            // input keys.
            switch (keyData & Keys.KeyCode)
            {
                case Keys.Left:
                case Keys.Right:
                case Keys.Up:
                case Keys.Down:
                    return true;
            }
            return base.IsInputKey(keyData);
        }

        private static void UpdateKeys(KeyEventArgs e)
        {
            Shift = e.Shift;
            Alt = e.Alt;
            Ctrl = e.Control;
        }

        /// <summary>
        /// One pass of the loop: clock, network, the scene's logic, then drawing.
        /// </summary>
        public static void Frame()
        {
            Time = Timer.ElapsedMilliseconds;
            Network.Process();
            MirScene.ActiveScene?.Process();
            DXManager.Render(() => MirScene.ActiveScene?.Draw());
        }
    }
}
