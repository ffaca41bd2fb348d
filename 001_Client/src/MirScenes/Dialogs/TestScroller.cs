/*
 * Overlay panel that shows a MirScrollControl, filled with fixed numbered lines, inside a
 * translucent black panel with a close button. Everything is built in the constructor, and the
 * panel attaches itself to GameScene.Scene, so the scene must exist before the panel is created.
 */
using Client.MirControls;
using Client.MirGraphics;
using Client.MirSounds;
using System;

namespace Client.MirScenes.Dialogs
{
    public class TestScroller : MirImageControl
    {
        private MirButton _closeButton;
        private MirScrollControl _scrollControl;

        public TestScroller()
        {
            NotControl = false;
            // The panel is half the screen in each dimension and placed a quarter of the way in,
            // so it is centred: on 1024×768 it is 512×384 at (256, 192).
            Size = new System.Drawing.Size(Settings.ScreenWidth / 2, Settings.ScreenHeight / 2);
            Location = new System.Drawing.Point(Size.Width / 2, Size.Height / 2);
            BackColour = System.Drawing.Color.FromArgb(125, System.Drawing.Color.Black);
            Parent = GameScene.Scene;

            _closeButton = new MirButton()
            {
                Parent = this,
                HoverIndex = 361,
                Index = 360,
                Library = Libraries.Prguse2,
                PressedIndex = 362,
                Sound = SoundList.ButtonA,
            };

            // Uses the button's own width, so it has to follow the initializer that sets the
            // button's image. The button sits flush with the top-right corner.
            _closeButton.Location = new System.Drawing.Point(Size.Width - _closeButton.Size.Width, 0);
            // Closing only hides the panel; it stays parented to the scene.
            _closeButton.Click += (_, __) => { Hide(); };

            // The scroll area is half the panel's size and is centred in it by the Location set
            // below.
            _scrollControl = new MirScrollControl(new System.Drawing.Size(Size.Width / 2, Size.Height / 2))
            {
                Parent = this,
                Border = true,
                BorderColour = System.Drawing.Color.Lime,
                LineCount = 25,
            };
            _scrollControl.Location = new System.Drawing.Point((Size.Width / 2) - (_scrollControl.Size.Width / 2), (Size.Height / 2) - (_scrollControl.Size.Height / 2));

            // The text holds 36 newline-separated lines, more than the LineCount of 25.
            _scrollControl.SetText($"Line1{System.Environment.NewLine}Line2{System.Environment.NewLine}Line3{System.Environment.NewLine}Line4{System.Environment.NewLine}Line5{System.Environment.NewLine}Line6{System.Environment.NewLine}Line7{System.Environment.NewLine}Line8{System.Environment.NewLine}Line9{System.Environment.NewLine}Line10{System.Environment.NewLine}Line11{System.Environment.NewLine}Line12{System.Environment.NewLine}Line13{System.Environment.NewLine}Line14{System.Environment.NewLine}Line15{System.Environment.NewLine}Line16{System.Environment.NewLine}Line17{System.Environment.NewLine}Line18{System.Environment.NewLine}Line19{System.Environment.NewLine}Line21{System.Environment.NewLine}Line22{System.Environment.NewLine}Line23{System.Environment.NewLine}Line24{System.Environment.NewLine}Line25{System.Environment.NewLine}Line26{System.Environment.NewLine}Line27{System.Environment.NewLine}Line28{System.Environment.NewLine}Line29{System.Environment.NewLine}Line30{System.Environment.NewLine}Line31{System.Environment.NewLine}Line32{System.Environment.NewLine}Line33{System.Environment.NewLine}Line34{System.Environment.NewLine}Line35{System.Environment.NewLine}Line36{System.Environment.NewLine}" +
                "Line37");
        }
    }
}
