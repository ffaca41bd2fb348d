/*
 * Shows the live bingo draw as a full-width semi-transparent bar at the top of the screen, driven
 * entirely by server packets passed to UpdateDraw. Each packet replaces the drawn-number list. It
 * then either hides the bar when no game is running, or shows it with a status line, any winner
 * messages and an optional resume countdown. The last six drawn numbers go into six BingoBallLabel
 * slots, with the newest at the right. Two WinForms timers run alongside this: a one-second timer
 * recomputes the countdown text from a fixed end time, and a 500 ms timer toggles the border of
 * the newest ball. Each BingoBallLabel paints its own Direct3D texture through GDI+: a gradient
 * circle coloured by number range, plus a border that turns gold and thicker while flashing.
 */
using System;
using System.Collections.Generic;
using System.Drawing;
using System.Drawing.Drawing2D;
using System.Drawing.Imaging;
using System.Linq;
using System.Windows.Forms;
using Client.MirControls;
using Client.MirGraphics;

namespace Client.MirScenes.Dialogs
{
    public sealed class BingoDrawLiveDialog : MirImageControl
    {
        #region Properties

        /// <summary>
        /// Slot 5 always holds the most recent number and lower indices hold older ones; when fewer
        /// than six numbers are drawn, the empty slots sit on the left.
        /// </summary>
        public BingoBallLabel[] NumberLabels = new BingoBallLabel[6];
        public MirLabel TitleLabel, StatusLabel, WinnerMessageLabel, CountdownLabel;
        public MirButton CloseButton;

        /// <summary>
        /// Replaced wholesale on every UpdateDraw from the packet, never appended to, so the
        /// server's list is the only source of truth.
        /// </summary>
        private List<int> _drawnNumbers = new List<int>();
        private MirControl _winnerOverlay;
        private bool _gameStarted;
        // Countdown tracking
        private int _countdownSeconds = 0;
        /// <summary>
        /// Absolute end time rather than a decrementing counter, so late or skipped timer ticks
        /// cannot make the displayed seconds drift; null means no countdown is active.
        /// </summary>
        private DateTime? _countdownEndTime = null;
        private Timer _countdownTimer;

        // UI Constants
        private const int BallSize = 60;
        private const int BallSpacing = 80;
        private const int TopBarHeight = 120; // Height for top display area

        // Flash state for last drawn number
        private bool _flashState = false;
        private Timer _flashTimer;
        /// <summary>
        /// -1 means no ball is tracked; UpdateFlashEffect ignores any index outside 0..5.
        /// </summary>
        private int _lastDrawnNumberIndex = -1; // Track which ball index is the last drawn

        #endregion

        public BingoDrawLiveDialog()
        {
            Index = -1;
            Library = null;
            Movable = false;
            Sort = true;

            // The bar spans the whole screen width, and the ball row is laid out from this width
            // below.
            Size = new Size(Settings.ScreenWidth, TopBarHeight);
            Location = new Point(0, 0);
            Visible = false;
            DrawControlTexture = true;
            BackColour = Color.FromArgb(200, 0, 0, 0); // Semi-transparent background
            NotControl = true;

            // Title
            TitleLabel = new MirLabel
            {
                AutoSize = false,
                Location = new Point(10, 5),
                Size = new Size(200, 25),
                DrawFormat = TextFormatFlags.VerticalCenter | TextFormatFlags.Left,
                Parent = this,
                NotControl = true,
                ForeColour = Color.Gold,
                Font = new Font(Settings.FontName, 14F, FontStyle.Bold),
                Text = "🎯 Bingo Draw Live"
            };

            // Create 6 number balls in a row - centered horizontally
            int totalBallsWidth = (6 * BallSpacing);
            // Example: with a 1024-pixel screen, totalBallsWidth is 6 * 80 = 480 and startX is
            // (1024 - 480) / 2 = 272, so the balls start at x = 272, 352, … 672, each 60 wide with
            // a 20-pixel gap.
            int startX = (Size.Width - totalBallsWidth) / 2;
            // Balls occupy y 20 to 80, inside the 120-pixel bar height.
            int ballY = 20;

            for (int i = 0; i < 6; i++)
            {
                int xPos = startX + (i * BallSpacing);
                // BallNumber -1 makes BingoBallLabel.CreateTexture draw nothing but transparency,
                // so unused slots are invisible until a number arrives.
                NumberLabels[i] = new BingoBallLabel
                {
                    AutoSize = false,
                    Location = new Point(xPos, ballY),
                    Size = new Size(BallSize, BallSize),
                    DrawFormat = TextFormatFlags.VerticalCenter | TextFormatFlags.HorizontalCenter,
                    Parent = this,
                    NotControl = true,
                    ForeColour = Color.Black,
                    Font = new Font(Settings.FontName, 24F, FontStyle.Bold),
                    Text = "",
                    BallNumber = -1
                };
            }

            // Status label
            StatusLabel = new MirLabel
            {
                AutoSize = false,
                Location = new Point(10, 35),
                Size = new Size(300, 25),
                DrawFormat = TextFormatFlags.VerticalCenter | TextFormatFlags.Left,
                Parent = this,
                NotControl = true,
                ForeColour = Color.LightGreen,
                Font = new Font(Settings.FontName, 12F),
                Text = "Waiting for game to start..."
            };

            // Winner message label (centered, appears when someone wins)
            WinnerMessageLabel = new MirLabel
            {
                AutoSize = false,
                Location = new Point(10, (Settings.ScreenHeight / 2) - 40),
                Size = new Size(Settings.ScreenWidth - 20, 25),
                DrawFormat = TextFormatFlags.VerticalCenter | TextFormatFlags.HorizontalCenter,
                Parent = this,
                NotControl = true,
                ForeColour = Color.Gold,
                Font = new Font(Settings.FontName, 11F, FontStyle.Bold),
                Text = "",
                Visible = false
            };

            // Countdown label (centered, appears between games)
            CountdownLabel = new MirLabel
            {
                AutoSize = false,
                Location = new Point(10, (Settings.ScreenHeight / 2) - 15),
                Size = new Size(Settings.ScreenWidth - 20, 25),
                DrawFormat = TextFormatFlags.VerticalCenter | TextFormatFlags.HorizontalCenter,
                Parent = this,
                NotControl = true,
                ForeColour = Color.LightCyan,
                Font = new Font(Settings.FontName, 10F),
                Text = "",
                Visible = false
            };

            // Countdown timer (triggers every 1 second to update the countdown text)
            _countdownTimer = new Timer
            {
                Interval = 1000
            };
            // UpdateCountdown stops this timer itself once the end time passes or the countdown
            // label is hidden.
            _countdownTimer.Tick += (o, e) =>
            {
                UpdateCountdown();
            };


            // Flash timer for last drawn number
            _flashTimer = new Timer
            {
                Interval = 500 // Flash every 500ms
            };
            // Each tick flips the tracked ball's border, so one full gold-then-black cycle takes
            // one second.
            _flashTimer.Tick += (o, e) =>
            {
                UpdateFlashEffect();
            };


            // Close button in top right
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
            // Hide also stops the flash timer.
            CloseButton.Click += (o, e) => Hide();
        }

        #region Methods

        /// <summary>
        /// Maps a number to a colour by tens: 47 gives Yellow, 85 gives Red. The last band covers
        /// 80 to 90. Anything outside 1 to 90, including the -1 padding and 0, falls through to
        /// Gray.
        /// </summary>
        private Color GetBallColor(int number)
        {
            // Ball colors by number ranges
            if (number >= 1 && number <= 9) return Color.White;      // 1-9: White
            if (number >= 10 && number <= 19) return Color.Blue;     // 10-19: Blue
            if (number >= 20 && number <= 29) return Color.Pink;     // 20-29: Pink
            if (number >= 30 && number <= 39) return Color.Green;    // 30-39: Green
            if (number >= 40 && number <= 49) return Color.Yellow;   // 40-49: Yellow
            if (number >= 50 && number <= 59) return Color.Orange;   // 50-59: Orange
            if (number >= 60 && number <= 69) return Color.Purple;   // 60-69: Purple
            if (number >= 70 && number <= 79) return Color.Cyan;     // 70-79: Light Blue
            if (number >= 80 && number <= 90) return Color.Red;    // 80-90: Red
            return Color.Gray;
        }

        /// <summary>
        /// Applies one full server snapshot in a fixed order: the drawn list, then visibility, the
        /// status text, winners and countdown, and finally the six ball slots.
        /// </summary>
        public void UpdateDraw(ServerPackets.BingoDrawLive packet)
        {
            // A null list becomes an empty one, so the Count reads and Skip below are always
            // valid.
            _drawnNumbers = packet.DrawnNumbers?.ToList() ?? new List<int>();
            _gameStarted = packet.GameStarted;

            // When no game is running, all transient UI is reset and the method returns before the
            // ball loop, so the balls keep their last contents until the next started packet.
            if (!_gameStarted)
            {
                // Game ended or not started - hide everything
                StatusLabel.Text = "Game ended or not started.";
                WinnerMessageLabel.Visible = false;
                CountdownLabel.Visible = false;
                _countdownTimer.Stop();
                _flashTimer?.Stop();
                _lastDrawnNumberIndex = -1; // Reset last drawn tracking
                Hide();
                return;
            }

            // Ensure visible if game started
            if (!Visible)
            {
                // Show is a no-op when already visible, so repeated packets do not keep
                // re-ordering the control.
                Show();
            }

            // Update status
            StatusLabel.Text = $"🎯 Bingo Game - {_drawnNumbers.Count} numbers drawn";

            // Handle winners
            if (packet.Winners != null && packet.Winners.Count > 0)
            {
                // Ensure the overlay is attached to the scene before showing it
                if (_winnerOverlay != null && _winnerOverlay.Parent == null)
                {
                    _winnerOverlay.Parent = GameScene.Scene;
                }

                if (_winnerOverlay != null)
                {
                    _winnerOverlay.Visible = true;
                    _winnerOverlay.BringToFront();
                }

                // Build winner message(s)
                List<string> winnerMessages = new List<string>();
                // Each winner produces one message; several winners end up on a single line.
                foreach (var winner in packet.Winners)
                {
                    string winType;
                    switch (winner.WinType)
                    {
                        case "SingleLine":
                            winType = "Single Line";
                            break;
                        case "TwoLines":
                            winType = "Two Lines";
                            break;
                        case "FullHouse":
                            winType = "Full House";
                            break;
                        default:
                            // Unrecognised win types are shown exactly as the server sent them.
                            winType = winner.WinType;
                            break;
                    }
                    // N0 formats the prize with the current culture's group separators and no
                    // decimals, e.g. 15000 becomes "15,000" in English cultures.
                    winnerMessages.Add($"{winner.CharacterName} won {winner.PrizeAmount:N0} gold ({winType})");
                }

                // Display winner(s)
                if (winnerMessages.Count > 0)
                {
                    WinnerMessageLabel.Text = string.Join(" | ", winnerMessages);
                    WinnerMessageLabel.Visible = true;

                    // Handle countdown
                    if (!packet.IsGameEnd && packet.CountdownSeconds > 0)
                    {
                        _countdownSeconds = packet.CountdownSeconds;
                        // Each qualifying packet resets the end time to now plus the given
                        // seconds, so a repeated winner packet restarts the countdown.
                        _countdownEndTime = DateTime.Now.AddSeconds(packet.CountdownSeconds);
                        CountdownLabel.Visible = true;
                        _countdownTimer.Start();
                        // Called at once so the text is filled in immediately rather than after
                        // the first one-second tick.
                        UpdateCountdown();
                    }
                    else
                    {
                        // Game ended - hide countdown
                        CountdownLabel.Visible = false;
                        _countdownTimer.Stop();
                    }
                }
            }
            else
            {
                // A packet without winners clears the winner line and cancels any countdown still
                // running.
                WinnerMessageLabel.Visible = false;
                CountdownLabel.Visible = false;
                _countdownTimer.Stop();
                if (_winnerOverlay != null)
                {
                    _winnerOverlay.Visible = false;
                }
            }

            // Get last 6 numbers (or all if less than 6)
            List<int> last6Numbers = new List<int>();
            if (_drawnNumbers.Count > 0)
            {
                // Example: with 8 numbers drawn, startIndex is 2 and indices 2 to 7 are taken.
                // With 3 drawn, startIndex is 0 and all three are taken, then padded below.
                int startIndex = Math.Max(0, _drawnNumbers.Count - 6);
                last6Numbers = _drawnNumbers.Skip(startIndex).Take(6).ToList();
            }

            // Pad with -1 if we have fewer than 6 numbers
            while (last6Numbers.Count < 6)
            {
                // Padding is inserted at the front so real numbers stay right-aligned, e.g. three
                // draws a, b, c become [-1, -1, -1, a, b, c] with the newest, c, in slot 5.
                last6Numbers.Insert(0, -1);
            }

            // Update number labels (show last 6 drawn numbers)
            for (int i = 0; i < 6; i++)
            {
                int num = last6Numbers[i];
                // Only slot 5 can flash, and only if it holds a positive number.
                bool isLastDrawn = (i == 5 && num > 0); // Last position is most recent

                if (num > 0)
                {
                    Color ballColor = GetBallColor(num);
                    NumberLabels[i].Text = num.ToString();
                    NumberLabels[i].ForeColour = Color.Black; // Black text for contrast on colored ball
                    NumberLabels[i].BallNumber = num;
                    NumberLabels[i].BallColor = ballColor;
                    // Every other slot is set to not flash, so a ball stops flashing when it
                    // shifts left as a newer number arrives.
                    NumberLabels[i].IsFlashing = isLastDrawn;

                    // Track and start flashing for the last drawn number (last position = most recent)
                    if (isLastDrawn)
                    {
                        _lastDrawnNumberIndex = i; // Set index BEFORE starting flash
                        // An already running timer is left alone, so successive draws keep the
                        // same 500 ms rhythm.
                        if (!_flashTimer.Enabled)
                        {
                            _flashTimer.Start();
                        }
                    }
                }
                else
                {
                    NumberLabels[i].Text = "?";
                    NumberLabels[i].ForeColour = Color.Gray;
                    NumberLabels[i].BallNumber = -1;
                    NumberLabels[i].BallColor = Color.Gray;
                    NumberLabels[i].IsFlashing = false; // Stop flashing if invalid
                }
                // Redraw is needed because the ball texture is painted from BallColor, BallNumber
                // and IsFlashing, not from the label text.
                NumberLabels[i].Redraw(); // Force redraw with new colours
            }
        }

        #region Countdown

        private void UpdateCountdown()
        {
            // A hidden countdown label ends the countdown, which is how UpdateDraw's hiding of the
            // label stops this timer on its next tick.
            if (!_countdownEndTime.HasValue || !CountdownLabel.Visible)
            {
                _countdownTimer.Stop();
                return;
            }

            // The cast truncates, so 4.7 s remaining shows 4, and anything under one second counts
            // as finished.
            var secondsRemaining = (int)(_countdownEndTime.Value - DateTime.Now).TotalSeconds;

            if (secondsRemaining > 0)
            {
                CountdownLabel.Text = $"Game will resume in {secondsRemaining} second(s)...";
            }
            else
            {
                // The winner line and countdown disappear together when time runs out.
                CountdownLabel.Visible = false;
                WinnerMessageLabel.Visible = false;
                _countdownTimer.Stop();
                _countdownEndTime = null;
            }
        }

        #endregion

        public override void Show()
        {
            // Guarded so repeated calls do not re-run BringToFront.
            if (Visible) return;
            Visible = true;
            BringToFront();
        }

        public override void Hide()
        {
            if (!Visible) return;
            Visible = false;
            _flashTimer?.Stop();
        }

        /// <summary>
        /// Toggles one shared flash flag and pushes it onto the tracked ball. If slot 5 is
        /// currently empty, that ball's IsFlashing is false, so the toggling has no visible effect.
        /// </summary>
        private void UpdateFlashEffect()
        {
            // Only flash the ball that was most recently drawn
            if (_lastDrawnNumberIndex >= 0 && _lastDrawnNumberIndex < NumberLabels.Length)
            {
                _flashState = !_flashState;

                // Update flash state on the tracked ball
                var ball = NumberLabels[_lastDrawnNumberIndex];
                ball.FlashState = _flashState;
                // Clearing TextureValid makes CreateTexture repaint with the new border state.
                ball.TextureValid = false; // Force texture recreation
                ball.Redraw(); // Force visual update with flashing border
            }
        }

        #endregion
    }

    /// <summary>
    /// Custom label for a drawn number ball
    /// </summary>
    public sealed class BingoBallLabel : MirLabel
    {
        /// <summary>
        /// Only when this is true does FlashState change the border; otherwise the border stays
        /// black and 2 pixels wide.
        /// </summary>
        public bool IsFlashing = false;
        public bool FlashState = false;
        /// <summary>
        /// Zero or below means an empty slot, drawn fully transparent.
        /// </summary>
        public int BallNumber = -1;
        public Color BallColor = Color.Gray;

        public BingoBallLabel()
        {
            // Enables the texture path so the CreateTexture override below does the painting.
            DrawControlTexture = true;
        }

        #region Methods

        /// <summary>
        /// Paints the ball straight into a Direct3D texture by wrapping its locked memory in a GDI+
        /// bitmap.
        /// </summary>
        protected override void CreateTexture()
        {
            if (Size == Size.Empty || Size.Width == 0 || Size.Height == 0) return;

            // A size change discards the old texture so a new one of the right dimensions is
            // created below.
            if (Size != TextureSize)
                DisposeTexture();

            if (ControlTexture == null || ControlTexture.Disposed)
            {
                DXManager.ControlList.Add(this);
                ControlTexture = new SlimDX.Direct3D9.Texture(DXManager.Device, Size.Width, Size.Height, 1, SlimDX.Direct3D9.Usage.None, SlimDX.Direct3D9.Format.A8R8G8B8, SlimDX.Direct3D9.Pool.Managed);
                TextureSize = Size;
            }

            var stream = ControlTexture.LockRectangle(0, SlimDX.Direct3D9.LockFlags.Discard);

            // Stride Width * 4 matches the four-byte A8R8G8B8 texture format and Format32bppArgb,
            // so GDI+ writes directly into the texture. The bitmap and graphics are disposed
            // before the rectangle is unlocked.
            using (var b = new Bitmap(Size.Width, Size.Height, Size.Width * 4, PixelFormat.Format32bppArgb, stream.Data.DataPointer))
            using (var g = Graphics.FromImage(b))
            {
                g.SmoothingMode = SmoothingMode.AntiAlias;
                g.PixelOffsetMode = PixelOffsetMode.HighQuality;
                g.InterpolationMode = InterpolationMode.HighQualityBicubic;
                // Transparent clear lets the bar show through around the circle.
                g.Clear(Color.Transparent);

                // Only draw ball if we have a valid number
                if (BallNumber > 0)
                {
                    // Circular ball with number, color represents number range
                    using (var path = new GraphicsPath())
                    {
                        // Inset by 1 pixel with width and height reduced by 3, so a 60-pixel
                        // control gets a circle spanning x = 1 to 58, which keeps the border pen
                        // inside the texture.
                        path.AddEllipse(1, 1, Size.Width - 3, Size.Height - 3);

                        // Draw ball with gradient for 3D effect
                        using (var brush = new PathGradientBrush(path))
                        {
                            // Lighter centre and darker edge, clamped to 0..255, e.g. Blue (0, 0,
                            // 255) gives centre (60, 60, 255) and edge (0, 0, 215). The
                            // three-argument FromArgb makes both colours opaque.
                            Color innerColor = Color.FromArgb(
                                Math.Min(255, BallColor.R + 60),
                                Math.Min(255, BallColor.G + 60),
                                Math.Min(255, BallColor.B + 60)
                            );
                            Color outerColor = Color.FromArgb(
                                Math.Max(0, BallColor.R - 40),
                                Math.Max(0, BallColor.G - 40),
                                Math.Max(0, BallColor.B - 40)
                            );
                            brush.CenterColor = innerColor;
                            brush.SurroundColors = new[] { outerColor };
                            g.FillPath(brush, path);
                        }

                        // Draw border - special highlight for flashing
                        Color borderColor = Color.Black;
                        int borderWidth = 2;
                        if (IsFlashing)
                        {
                            // In the on phase the border is gold and 4 pixels wide; in the off
                            // phase it is the normal black, 2 pixels wide.
                            borderColor = FlashState ? Color.Gold : Color.Black;
                            borderWidth = FlashState ? 4 : 2;
                        }

                        using (var pen = new Pen(borderColor, borderWidth))
                        {
                            g.DrawEllipse(pen, 1, 1, Size.Width - 3, Size.Height - 3);
                        }
                    }

                    // Draw number
                    if (!string.IsNullOrEmpty(Text))
                    {
                        using (var format = new StringFormat())
                        {
                            format.Alignment = StringAlignment.Center;
                            format.LineAlignment = StringAlignment.Center;

                            using (var brush = new SolidBrush(ForeColour))
                            {
                                RectangleF rect = new RectangleF(0, 0, Size.Width, Size.Height);
                                g.DrawString(Text, Font, brush, rect, format);
                            }
                        }
                    }
                }
                // If no valid number, just draw empty transparent space (no ball)
            }

            // Unlocking must come after the using blocks end, once GDI+ has finished writing to
            // the locked memory.
            ControlTexture.UnlockRectangle(0);

            TextureValid = true;
        }

        #endregion
    }
}
