/*
 * Shows a spell's cooldown as a small icon left of the minimap, with a partly transparent animated
 * overlay, and disposes itself when the cooldown ends. The constructor sets the icon and the
 * expiry through SetImage. Process must then be called repeatedly; at most once a second it
 * replaces the overlay with one that starts at the frame matching the remaining time.
 */
using Client.MirControls;
using Client.MirGraphics;
using Client.MirScenes.Dialogs;
using System;
using System.Drawing;

namespace Client.MirScenes.Dialogs
{
    public sealed class MirMagicCoolDown : MirImageControl
    {
        readonly ClientMagic _magic;
        readonly MirImageControl _image;
        private MirAnimatedControl _imageOverlay;
        private long _expireTime;
        private DateTime _nextProc;

        public MirImageControl Image { get { return _image; } }
        /// <summary>
        /// The CMain.Time at which the cooldown ends.
        /// </summary>
        public long ExpireTime { get { return _expireTime; } }

        public void SetImage()
        {
            _image.Index = _magic.Icon * 2;
            SetExpire();
        }

        public void SetExpire()
        {
            // The cooldown in milliseconds falls by 5 per level: level 3 gives 51,000 - 15 =
            // 50,985 ms.
            long cooldown = 51000 - _magic.Level * 5;
            _expireTime = CMain.Time + cooldown;
        }
        public MirMagicCoolDown(ClientMagic magic)
        {
            Size = new Size(24, 23);

            _image = new MirImageControl
            {
                Library = Libraries.MagIcon,
                Parent = this,
                Location = new Point(0, 0), // Offset image so that the overlay covers it perfectly
                Index = -1,
            };

            _magic = magic;
            SetImage();

            UpdateLocation();
        }

        private void UpdateLocation()
        {
            // The position is read from the minimap once, in the constructor, and is not updated
            // if the minimap moves.
            int x = GameScene.Scene.MiniMapDialog.Location.X - 30; // Distance to the left of the minimap
            int y = GameScene.Scene.MiniMapDialog.Location.Y + (GameScene.Scene.MiniMapDialog.Size.Height / 2); // Vertically centred on the minimap
            Location = new Point(x, y);
        }

        public void Process()
        {
            const int framesInAnim = 22;

            if (CMain.Time >= ExpireTime)
            {
                Dispose();
                return;
            }

            // The overlay refresh is throttled on the UTC clock, while expiry is checked against
            // CMain.Time on every call.
            if (DateTime.UtcNow < _nextProc) return;
            _nextProc = DateTime.UtcNow + TimeSpan.FromSeconds(1);

            var remainingCooldown = ExpireTime - CMain.Time;

            if (remainingCooldown < 100 || _image == null)
            {
                if (remainingCooldown > 0)
                {
                    Dispose();
                    return;
                }
            }

            // At level 0 the delay is 50,000 / 22 = 2,272 ms; with 25,000 ms left, 25,000 / 2,272
            // = 11, so the overlay starts at frame 11 (index 1271) and plays the remaining 11
            // frames.
            int delayBetweenFrames = (50000 - (_magic.Level * 5)) / framesInAnim;
            int currentFrame = framesInAnim - (int)(remainingCooldown / delayBetweenFrames);

            _imageOverlay?.Dispose();
            _imageOverlay = new MirAnimatedControl
            {
                Index = 1260 + currentFrame,
                AnimationCount = framesInAnim - currentFrame,
                AnimationDelay = delayBetweenFrames,
                Library = Libraries.Prguse2,
                Parent = this,
                Location = new Point(0, 0),
                NotControl = true,
                UseOffSet = true,
                Loop = false,
                Animated = true,
                Opacity = .6f,
            };
        }
        protected override void Dispose(bool disposing)
        {
            // Disposes both child controls, then clears the expiry and the throttle time before
            // the base disposal.
            _imageOverlay?.Dispose();
            _image?.Dispose();
            _expireTime = 0;

            _nextProc = DateTime.MinValue;

            base.Dispose(disposing);
        }
    }
}
