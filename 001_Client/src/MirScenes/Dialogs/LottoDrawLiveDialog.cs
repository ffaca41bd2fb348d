/*
 * Shows a lottery draw as a strip across the top of the screen and reveals up to six numbers one
 * at a time. StartDraw takes the numbers, resets the balls and shows the strip. Process must then
 * be called repeatedly: it reads CMain.Time to reveal the next ball every RevealDelay, then hides
 * the strip DisplayDurationAfterComplete after the last one. Each reveal writes a value and a
 * range-based colour into a LottoBallLabel, which paints itself as a shaded circle. The reveal
 * index, last reveal time and completion time are the state that StartDraw, Process and
 * RevealNextNumber share.
 */
using System;
using System.Collections.Generic;
using System.Drawing;
using System.Linq;
using System.Windows.Forms;
using Client.MirControls;
using Client.MirGraphics;
using Client.MirSounds;

namespace Client.MirScenes.Dialogs
{
    /// <summary>
    /// Nothing advances unless Process is called, so without regular calls the strip stays frozen
    /// part way through a draw.
    /// </summary>
    public sealed class LottoDrawLiveDialog : MirImageControl
    {
        public LottoBallLabel[] NumberLabels = new LottoBallLabel[6];
        public MirLabel TitleLabel, StatusLabel;
        public MirButton CloseButton;
        
        /// <summary>
        /// StartDraw sets this to a sorted, trimmed copy; Process treats an empty list as nothing
        /// to reveal.
        /// </summary>
        private List<int> _winningNumbers = new List<int>();
        /// <summary>
        /// Counts revealed balls and is also the index of the next label to fill.
        /// </summary>
        private int _currentRevealIndex = 0;
        /// <summary>
        /// Holds the StartDraw time until the first reveal, so the first ball appears one
        /// RevealDelay after the draw starts.
        /// </summary>
        private long _lastRevealTime = 0;
        private const long RevealDelay = 1000; // 1 second between each number
        private const long DisplayDurationAfterComplete = 3000; // Stay visible for 3 seconds after all revealed
        /// <summary>
        /// Zero means Process has not yet seen the last ball; otherwise it is when the hide
        /// countdown began.
        /// </summary>
        private long _completeTime = 0;
        private const int BallSize = 60; // Size of each ball
        private const int BallSpacing = 80; // Spacing between balls
        private const int TopBarHeight = 100; // Height of the ticker bar
        
        public LottoDrawLiveDialog()
        {
            Index = -1;
            Library = null;
            Movable = false;
            Sort = true;
            Size = new Size(Settings.ScreenWidth, TopBarHeight); // Full width, fixed height
            Location = new Point(0, 0); // Top of screen
            Visible = false;
            DrawControlTexture = true;
            BackColour = Color.FromArgb(200, 0, 0, 0); // Semi-transparent black background
            NotControl = true; // Non-blocking overlay
            
            // Title on the left
            TitleLabel = new MirLabel
            {
                AutoSize = false,
                Location = new Point(10, 5),
                Size = new Size(200, 25),
                DrawFormat = TextFormatFlags.VerticalCenter,
                Parent = this,
                NotControl = true,
                ForeColour = Color.Gold,
                Font = new Font(Settings.FontName, 14, FontStyle.Bold),
                Text = "🎰 Lotto Draw Live"
            };
            
            // Create ball labels in the center-top (horizontally arranged)
            int totalWidth = BallSpacing * 6; // Total width of all balls
            // Worked: at a width of 1024, totalWidth is 480 and startX is (1024 - 480) / 2 = 272,
            // so balls sit at x 272, 352, 432, 512, 592 and 672, each 60 wide with 20-pixel gaps.
            int startX = (Size.Width - totalWidth) / 2; // Center horizontally
            // A 60-pixel ball at y 20 ends at 80, inside the 100-pixel bar.
            int ballY = 20; // Fixed Y position for balls
            
            for (int i = 0; i < 6; i++)
            {
                int ballX = startX + (i * BallSpacing);
                // Each ball starts as "?" with BallNumber -1, the same state StartDraw restores.
                NumberLabels[i] = new LottoBallLabel
                {
                    AutoSize = false,
                    Location = new Point(ballX, ballY),
                    Size = new Size(BallSize, BallSize),
                    DrawFormat = TextFormatFlags.HorizontalCenter | TextFormatFlags.VerticalCenter,
                    Parent = this,
                    NotControl = true,
                    ForeColour = Color.Black,
                    Font = new Font(Settings.FontName, 24, FontStyle.Bold),
                    Text = "?",
                    BallNumber = -1
                };
            }
            
            // Status label
            StatusLabel = new MirLabel
            {
                AutoSize = false,
                Location = new Point(220, 5),
                Size = new Size(Size.Width - 230, 25),
                DrawFormat = TextFormatFlags.VerticalCenter,
                Parent = this,
                NotControl = true,
                ForeColour = Color.LightGreen,
                Font = new Font(Settings.FontName, 12, FontStyle.Regular),
                Text = "Drawing numbers..."
            };
            
            // Close button on the right
            CloseButton = new MirButton
            {
                HoverIndex = 361,
                Index = 360,
                Location = new Point(Size.Width - 30, 5),
                Library = Libraries.Prguse2,
                Parent = this,
                PressedIndex = 362,
                Visible = false
            };
            // StartDraw hides this button and RevealNextNumber shows it after the last ball.
            CloseButton.Click += (o, e) => Hide();
        }
        
        /// <summary>
        /// Ranges are inclusive and checked in order: 27 gives Pink, while 0, negatives and 60 or
        /// more fall through to Gray, the colour of an unrevealed ball.
        /// </summary>
        private Color GetBallColor(int number)
        {
            // Lotto ball colors:
            // 1-9: White
            // 10-19: Blue
            // 20-29: Pink
            // 30-39: Green
            // 40-49: Yellow
            // 50-59: Orange
            
            if (number >= 1 && number <= 9) return Color.White;
            if (number >= 10 && number <= 19) return Color.Blue;
            if (number >= 20 && number <= 29) return Color.Pink;
            if (number >= 30 && number <= 39) return Color.Green;
            if (number >= 40 && number <= 49) return Color.Yellow;
            if (number >= 50 && number <= 59) return Color.Orange;
            
            return Color.Gray; // Fallback
        }
        
        public void StartDraw(List<int> winningNumbers, string drawType)
        {
            // Sorts a copy, so the caller's list is never reordered and balls always appear in
            // ascending order; only as many as there are balls are kept, so the draw always ends.
            // A null list becomes an empty one, and Process then does nothing for it.
            _winningNumbers = winningNumbers?.OrderBy(n => n).Take(NumberLabels.Length).ToList() ?? new List<int>();
            // Resetting these restarts the timing, so calling StartDraw mid-draw drops progress
            // and begins again at the first ball.
            _currentRevealIndex = 0;
            _lastRevealTime = CMain.Time;
            _completeTime = 0;
            
            // Reset all labels
            for (int i = 0; i < NumberLabels.Length; i++)
            {
                // Every label is cleared, not just those this draw will use, so balls left from a
                // longer earlier draw go back to "?".
                NumberLabels[i].Text = "?";
                NumberLabels[i].ForeColour = Color.Black;
                NumberLabels[i].BallNumber = -1;
                NumberLabels[i].BallColor = Color.Gray;
                NumberLabels[i].Redraw();
            }
            
            StatusLabel.Text = $"🎰 {drawType} Draw - Drawing numbers...";
            CloseButton.Visible = false; // Hide close button during animation
            // Show returns early when already visible, so restarting a draw that is still on
            // screen does not bring it to the front again.
            Show();
        }
        
        public void Process()
        {
            // Once hidden, by the button or the auto-hide, all timing stops until the next
            // StartDraw.
            if (!Visible) return;
            if (_winningNumbers == null || _winningNumbers.Count == 0) return;
            
            // Check if complete
            if (_currentRevealIndex >= _winningNumbers.Count)
            {
                // The first call after the last reveal only records the time, so the countdown
                // starts when Process notices completion.
                if (_completeTime == 0)
                {
                    _completeTime = CMain.Time;
                    return;
                }
                
                // Auto-hide after display duration
                if (CMain.Time - _completeTime >= DisplayDurationAfterComplete)
                {
                    Hide();
                }
                return;
            }
            
            // Check if enough time has passed to reveal next number
            if (CMain.Time - _lastRevealTime >= RevealDelay)
            {
                // Worked: StartDraw at time 0 with six numbers and Process called every frame
                // gives balls near 1000, 2000 … 6000, completion recorded just after, and the
                // strip hidden near 9000.
                RevealNextNumber();
                // Using the current time instead of adding RevealDelay means a late frame pushes
                // every later reveal back rather than catching up.
                _lastRevealTime = CMain.Time;
            }
        }
        
        private void RevealNextNumber()
        {
            // Checks both lists, so neither the numbers nor the labels can be indexed past their
            // end.
            if (_currentRevealIndex >= _winningNumbers.Count || _currentRevealIndex >= NumberLabels.Length)
                return;
            
            // The list was sorted ascending, so balls fill left to right in increasing order.
            int number = _winningNumbers[_currentRevealIndex];
            Color ballColor = GetBallColor(number);
            
            NumberLabels[_currentRevealIndex].Text = number.ToString();
            NumberLabels[_currentRevealIndex].ForeColour = Color.Black; // Always black text, background is the ball color
            NumberLabels[_currentRevealIndex].BallNumber = number;
            NumberLabels[_currentRevealIndex].BallColor = ballColor;
            NumberLabels[_currentRevealIndex].Redraw();
            
            _currentRevealIndex++;
            
            // The status text is cleared in both branches, so "Drawing numbers..." disappears with
            // the first reveal.
            if (_currentRevealIndex >= _winningNumbers.Count)
            {
                StatusLabel.Text = "";
                CloseButton.Visible = true;
            }
            else
            {
                StatusLabel.Text = "";
            }
        }
        
        public override void Show()
        {
            // Guards against a second BringToFront when already shown.
            if (Visible) return;
            Visible = true;
            BringToFront();
        }
        
        public override void Hide()
        {
            if (!Visible) return;
            Visible = false;
        }
    }
    
    /// <summary>
    /// Paints itself as a shaded ball in its own texture; drawing reads Text, ForeColour, Font and
    /// BallColor, while BallNumber is only stored.
    /// </summary>
    public sealed class LottoBallLabel : MirLabel
    {
        public int BallNumber = -1;
        public Color BallColor = Color.Gray;
        
        public LottoBallLabel()
        {
            DrawControlTexture = true;
        }
        
        protected override void CreateTexture()
        {
            // With no area there is nothing to draw, so no texture is made.
            if (Size == Size.Empty || Size.Width == 0 || Size.Height == 0) return;
            // A size change drops the old texture so the next step creates one that matches.
            if (Size != TextureSize) DisposeTexture();
            if (ControlTexture == null || ControlTexture.Disposed)
            {
                DXManager.ControlList.Add(this);
                // One mip level in 32-bit ARGB, matching the Bitmap format used below.
                ControlTexture = new SlimDX.Direct3D9.Texture(DXManager.Device, Size.Width, Size.Height, 1, SlimDX.Direct3D9.Usage.None, SlimDX.Direct3D9.Format.A8R8G8B8, SlimDX.Direct3D9.Pool.Managed);
                TextureSize = Size;
            }
            
            // Discard is used because the whole image is repainted below.
            var bits = ControlTexture.LockRectangle(0, SlimDX.Direct3D9.LockFlags.Discard);
            // The Bitmap wraps the locked texture memory directly, with a stride of Width * 4
            // bytes, so GDI+ drawing lands in the texture without a copy.
            using (var image = new Bitmap(Size.Width, Size.Height, Size.Width * 4, System.Drawing.Imaging.PixelFormat.Format32bppArgb, bits.Data.DataPointer))
            using (var graphics = Graphics.FromImage(image))
            {
                graphics.SmoothingMode = System.Drawing.Drawing2D.SmoothingMode.AntiAlias;
                graphics.PixelOffsetMode = System.Drawing.Drawing2D.PixelOffsetMode.HighQuality;
                graphics.InterpolationMode = System.Drawing.Drawing2D.InterpolationMode.HighQualityBicubic;
                // Transparent corners outside the circle let the dark bar show through.
                graphics.Clear(Color.Transparent);
                
                // Draw ball background with gradient for 3D effect
                using (var path = new System.Drawing.Drawing2D.GraphicsPath())
                {
                    // Insetting by 1 and shrinking by 3 keeps the circle and its 2-pixel border
                    // inside the control: a 60-pixel ball spans (1,1) to (58,58).
                    path.AddEllipse(1, 1, Size.Width - 3, Size.Height - 3);
                    using (var brush = new System.Drawing.Drawing2D.PathGradientBrush(path))
                    {
                        // Create gradient from lighter center to darker edge
                        Color lightColor = System.Drawing.Color.FromArgb(
                            System.Math.Min(255, BallColor.R + 60),
                            System.Math.Min(255, BallColor.G + 60),
                            System.Math.Min(255, BallColor.B + 60)
                        );
                        // Example: Blue (0,0,255) gives a centre of (60,60,255) and an edge of
                        // (0,0,215); Min and Max clamp channels, so Pink's blue of 203 lightens to
                        // 255, not 263.
                        Color darkColor = System.Drawing.Color.FromArgb(
                            System.Math.Max(0, BallColor.R - 40),
                            System.Math.Max(0, BallColor.G - 40),
                            System.Math.Max(0, BallColor.B - 40)
                        );
                        
                        brush.CenterColor = lightColor;
                        brush.SurroundColors = new System.Drawing.Color[] { darkColor };
                        graphics.FillPath(brush, path);
                    }
                    
                    // Draw border (dark border for visibility)
                    using (var pen = new System.Drawing.Pen(System.Drawing.Color.FromArgb(255, System.Drawing.Color.Black), 2.0f))
                    {
                        // The border is drawn after the fill so it sits on top of the gradient
                        // edge.
                        graphics.DrawEllipse(pen, 1, 1, Size.Width - 3, Size.Height - 3);
                    }
                }
                
                // Draw text centered
                if (!string.IsNullOrEmpty(Text) && Text != "?")
                {
                    // Revealed text uses ForeColour; empty text leaves a bare ball.
                    using (var format = new StringFormat())
                    {
                        format.Alignment = StringAlignment.Center;
                        format.LineAlignment = StringAlignment.Center;
                        using (var brush = new SolidBrush(ForeColour))
                        {
                            RectangleF rect = new RectangleF(0, 0, Size.Width, Size.Height);
                            graphics.DrawString(Text, Font, brush, rect, format);
                        }
                    }
                }
                else if (Text == "?")
                {
                    // Draw question mark for unrevealed balls
                    using (var format = new StringFormat())
                    {
                        format.Alignment = StringAlignment.Center;
                        format.LineAlignment = StringAlignment.Center;
                        // The question mark is always gray, whatever ForeColour is set.
                        using (var brush = new SolidBrush(Color.Gray))
                        {
                            RectangleF rect = new RectangleF(0, 0, Size.Width, Size.Height);
                            graphics.DrawString("?", Font, brush, rect, format);
                        }
                    }
                }
            }
            
            // Unlocked only after the Bitmap and Graphics are disposed, since they point into the
            // locked memory.
            ControlTexture.UnlockRectangle(0);
            TextureValid = true;
        }
    }
}
