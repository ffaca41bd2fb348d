/*
 * Shows the player's bingo state in a movable window and turns button clicks into requests sent to
 * the server. UpdateData takes a full BingoDialogData snapshot and keeps it in _currentData. It
 * then rebuilds the status and prize labels, the ticket controls, the 90-cell called-number grid
 * and the history list. UpdateDrawnNumbers later patches only the drawn numbers of that same
 * snapshot, so it does nothing until UpdateData has run once. The buttons enqueue packets and
 * change local state directly only for auto mark and dabber style. A one-second WinForms timer
 * rewrites the status label with a countdown while a start time is held, and each branch that
 * writes any other status stops that timer first.
 */
using Client.MirControls;
using Client.MirGraphics;
using Client.MirNetwork;
using Client.MirSounds;
using ClientPackets;
using ServerPackets;
using System;
using System.Collections.Generic;
using System.Drawing;
using System.Linq;
using System.Windows.Forms;
using Font = System.Drawing.Font;

namespace Client.MirScenes.Dialogs
{
    /// <summary>
    /// Tickets are shown four at a time in a two-by-two grid and history seven rows at a time. Both
    /// lists scroll by one item per click, using buttons that are shown only when there is
    /// somewhere to scroll to.
    /// </summary>
    public sealed class BingoDialog : MirImageControl
    {
        #region Fields

        /// <summary>
        /// Holds one BingoTicketControl per ticket in _currentData.Tickets, newest GameDate first.
        /// The list is disposed and rebuilt on every UpdateTicketsList, so index i matches the
        /// sorted order that the scroll offset counts in.
        /// </summary>
        private List<BingoTicketControl> _ticketControls = new List<BingoTicketControl>();
        /// <summary>
        /// Holds the history rows in display order, newest first. It may instead hold a single
        /// placeholder label, which lets the next rebuild dispose everything it finds here.
        /// </summary>
        private List<MirLabel> _gameHistoryLabels = new List<MirLabel>();
        /// <summary>
        /// Holds the 90 number-cell labels of the called-number grid, created fresh on each
        /// UpdateNumberGridDisplay and disposed on the next.
        /// </summary>
        private List<MirLabel> _drawnNumberLabels = new List<MirLabel>();
        /// <summary>
        /// Placeholder shown inside TicketsScroll when there are no tickets. It is kept in its own
        /// field because it is not in _ticketControls and must still be disposed on the next
        /// rebuild.
        /// </summary>
        private MirLabel _noTicketsLabel;
        /// <summary>
        /// Last snapshot from UpdateData. UpdateDrawnNumbers writes CurrentDrawnNumbers and
        /// GameInProgress into it, so later reads such as UpdateBuyTicketButton see the patched
        /// values. It is null until the first UpdateData, and again whenever UpdateData is given
        /// null.
        /// </summary>
        private BingoDialogData _currentData;
        /// <summary>
        /// Index of the first visible ticket in _ticketControls. UpdateTicketsDisplay keeps it
        /// between 0 and Count - 4, or at 0 when there are four or fewer tickets.
        /// </summary>
        private int _ticketsScrollOffset = 0;
        /// <summary>
        /// Index of the first visible history label, clamped in UpdateGameHistoryDisplay to the
        /// number of labels that do not fit.
        /// </summary>
        private int _historyScrollOffset = 0;
        /// <summary>
        /// Start time the countdown counts toward. Null means the timer is not driving the status
        /// label.
        /// </summary>
        private DateTime? _gameStartTime = null;
        /// <summary>
        /// A WinForms timer raises Tick on the UI thread, so UpdateCountdown can write labels
        /// directly.
        /// </summary>
        private System.Windows.Forms.Timer _countdownTimer;
        /// <summary>
        /// Size of the drawn-number list seen by the previous UpdateDrawnNumbers call, used to tell
        /// whether a new call brought more numbers.
        /// </summary>
        private int _lastDrawnNumberCount = 0;
        /// <summary>
        /// When true, UpdateDrawnNumbers rewrites each ticket's MarkedNumbers from the drawn
        /// numbers on every call.
        /// </summary>
        private bool _autoMark = true; // Auto mark is true by default

        // Scroll buttons
        private MirButton _ticketsUpButton;
        /// <summary>
        /// The ticket scroll buttons use the same Prguse2 image indexes as the history buttons. All
        /// four start hidden, and only UpdateTicketsDisplay and UpdateGameHistoryDisplay change
        /// their visibility.
        /// </summary>
        private MirButton _ticketsDownButton;
        private MirButton _historyUpButton;
        private MirButton _historyDownButton;

        #endregion

        #region Controls

        /// <summary>
        /// Each button's Click is wired in the constructor to one of the private handlers below.
        /// ClaimPrizes, Refresh and AutoMarkToggle are set enabled again on every Show.
        /// </summary>
        public MirButton CloseButton;
        public MirButton BuyTicketsButton;
        public MirButton ClaimPrizesButton;
        public MirButton RefreshButton;
        public MirButton AutoMarkToggleButton;
        public MirButton DabberStyleButton;
        public MirButton ClearClaimedButton;
        public MirButton ClearLostButton;

        /// <summary>
        /// UpdateData rewrites these labels. GameStatusLabel is also written by UpdateDrawnNumbers
        /// and by the countdown tick, so whichever runs last decides its text.
        /// </summary>
        public MirLabel TitleLabel;
        public MirLabel GameStatusLabel;
        public MirLabel UnclaimedPrizesLabel;
        public MirLabel TicketPriceLabel;
        public MirLabel PrizeInfoLabel;
        public MirLabel TicketsLabel;
        public MirLabel GameHistoryLabel;

        /// <summary>
        /// Tickets and history are laid out by their Update...Display methods, while the number
        /// grid is filled cell by cell.
        /// </summary>
        public MirControl TicketsScroll;
        public MirControl GameHistoryScroll;
        public MirControl NumberGridScroll;

        #endregion

        #region Constructor

        /// <summary>
        /// Builds every child control at a fixed pixel position inside an 818x569 window and wires
        /// their events. No data is shown until UpdateData supplies a snapshot, and the countdown
        /// timer is created here but not started.
        /// </summary>
        public BingoDialog()
        {
            Index = 108; // AchievementUI.ZomAch_background
            Library = Libraries.AchievementUI;
            Movable = true;
            Sort = true;
            Size = new Size(818, 569);
            Location = TopLeft;
            Visible = false;
            NotControl = false;
            Enabled = true;

            // Created but left hidden, so it is not drawn unless Visible is set to true elsewhere.
            TitleLabel = new MirLabel
            {
                AutoSize = false,
                Location = new Point(10, 10),
                Size = new Size(Size.Width - 40, 25),
                DrawFormat = TextFormatFlags.HorizontalCenter | TextFormatFlags.VerticalCenter,
                Parent = this,
                NotControl = true,
                ForeColour = Color.Gold,
                Font = new Font(Settings.FontName, 12F, FontStyle.Bold),
                Text = "🎯 Bingo",
                Visible = false // Hide the title text
            };

            // Placed 24 px from the right edge of the 818-wide window, at x = 794.
            CloseButton = new MirButton
            {
                HoverIndex = 361,
                Index = 360,
                Location = new Point(Size.Width - 24, 6),
                Library = Libraries.Prguse2,
                Parent = this,
                PressedIndex = 362,
                Sound = SoundList.ButtonA,
            };
            // Closing goes through Hide so the countdown timer is stopped as well.
            CloseButton.Click += (o, e) => Hide();

            // Game Status - adjusted to fit new layout
            GameStatusLabel = new MirLabel
            {
                AutoSize = false,
                Location = new Point(20, 50),
                Size = new Size(380, 20),
                DrawFormat = TextFormatFlags.VerticalCenter,
                Parent = this,
                NotControl = true,
                ForeColour = Color.LightGreen,
                Font = new Font(Settings.FontName, 9F, FontStyle.Bold),
                Text = "Game Status: Waiting for players...",
            };

            UnclaimedPrizesLabel = new MirLabel
            {
                AutoSize = false,
                Location = new Point(20, 75),
                Size = new Size(380, 20),
                DrawFormat = TextFormatFlags.VerticalCenter,
                Parent = this,
                NotControl = true,
                ForeColour = Color.Orange,
                Font = new Font(Settings.FontName, 8F),
                Text = "Unclaimed Prizes: 0 gold",
            };

            TicketPriceLabel = new MirLabel
            {
                AutoSize = false,
                Location = new Point(20, 100),
                Size = new Size(380, 20),
                DrawFormat = TextFormatFlags.VerticalCenter,
                Parent = this,
                NotControl = true,
                ForeColour = Color.White,
                Font = new Font(Settings.FontName, 8F),
                Text = "Ticket Price: 0 gold",
            };

            // Two lines tall with word wrap, because the joined prize text from UpdateData can be
            // longer than one 380-px line.
            PrizeInfoLabel = new MirLabel
            {
                AutoSize = false,
                Location = new Point(20, 120),
                Size = new Size(380, 40),
                DrawFormat = TextFormatFlags.Top | TextFormatFlags.WordBreak,
                Parent = this,
                NotControl = true,
                ForeColour = Color.LightYellow,
                Font = new Font(Settings.FontName, 7F),
                Text = "",
            };

            // My Tickets section - moved down to accommodate all labels
            TicketsLabel = new MirLabel
            {
                AutoSize = false,
                Location = new Point(20, 160),
                Size = new Size(380, 20),
                DrawFormat = TextFormatFlags.VerticalCenter,
                Parent = this,
                NotControl = true,
                ForeColour = Color.White,
                Font = new Font(Settings.FontName, 9F, FontStyle.Bold),
                Text = "My Tickets:",
            };

            // Tickets scroll area - nearly square, maximum width
            TicketsScroll = new MirControl
            {
                Parent = this,
                Location = new Point(20, 180),
                Size = new Size(740, 200), // Nearly square, maximum width
                Border = false,
                NotControl = true, // Allow mouse events to pass through
                Enabled = true,
                Visible = true,
                DrawControlTexture = false,
                BackColour = Color.Transparent,
                Sort = true,
            };

            // Tickets up/down buttons
            _ticketsUpButton = new MirButton
            {
                HoverIndex = 198,
                Index = 197,
                PressedIndex = 199,
                Library = Libraries.Prguse2,
                Parent = this,
                Location = new Point(744, 180), // Right side of tickets area
                Size = new Size(16, 24),
                Sound = SoundList.ButtonA,
                NotControl = false,
                Enabled = true,
                Visible = false,
            };
            // Scrolling up stops at offset 0. A click at the top changes nothing and does not
            // redraw.
            _ticketsUpButton.Click += (o, e) =>
            {
                if (_ticketsScrollOffset > 0)
                {
                    _ticketsScrollOffset--;
                    UpdateTicketsDisplay();
                }
            };

            _ticketsDownButton = new MirButton
            {
                HoverIndex = 208,
                Index = 207,
                PressedIndex = 209,
                Library = Libraries.Prguse2,
                Parent = this,
                Location = new Point(744, 366), // Right side of tickets area bottom
                Size = new Size(16, 14),
                Sound = SoundList.ButtonA,
                NotControl = false,
                Enabled = true,
                Visible = false,
            };
            _ticketsDownButton.Click += (o, e) =>
            {
                // Uses the same bound as UpdateTicketsDisplay. With 7 tickets the last start
                // offset is 3, which shows tickets 3 to 6.
                int maxScroll = Math.Max(0, _ticketControls.Count - 4);
                if (_ticketsScrollOffset < maxScroll)
                {
                    _ticketsScrollOffset++;
                    UpdateTicketsDisplay();
                }
            };

            // Called Numbers section - at the bottom
            MirLabel numberGridLabel = new MirLabel
            {
                AutoSize = false,
                Location = new Point(20, 370),
                Size = new Size(460, 20),
                DrawFormat = TextFormatFlags.VerticalCenter,
                Parent = this,
                NotControl = true,
                ForeColour = Color.White,
                Font = new Font(Settings.FontName, 9F, FontStyle.Bold),
                Text = "Called Numbers (1-90):",
            };

            // Number grid area - at the bottom left
            NumberGridScroll = new MirControl
            {
                Parent = this,
                Location = new Point(20, 390),
                Size = new Size(460, 160),
                Border = true,
                BorderColour = Color.Gray,
                NotControl = true,
                Enabled = true,
                Visible = true,
                DrawControlTexture = false,
                BackColour = Color.Transparent,
                Sort = true,
            };

            // Game History section - at the bottom right
            GameHistoryLabel = new MirLabel
            {
                AutoSize = false,
                Location = new Point(490, 370),
                Size = new Size(320, 20),
                DrawFormat = TextFormatFlags.VerticalCenter,
                Parent = this,
                NotControl = true,
                ForeColour = Color.White,
                Font = new Font(Settings.FontName, 9F, FontStyle.Bold),
                Text = "Game History:",
            };

            // History scroll area - at the bottom right
            GameHistoryScroll = new MirControl
            {
                Parent = this,
                Location = new Point(490, 390),
                Size = new Size(320, 160),
                Border = false,
                NotControl = true, // Allow mouse events to pass through
                Enabled = true,
                Visible = true,
                DrawControlTexture = false,
                BackColour = Color.Transparent,
                Sort = true,
            };

            // History up/down buttons
            _historyUpButton = new MirButton
            {
                HoverIndex = 198,
                Index = 197,
                PressedIndex = 199,
                Library = Libraries.Prguse2,
                Parent = this,
                Location = new Point(794, 410), // Right side of history area
                Size = new Size(16, 24),
                Sound = SoundList.ButtonA,
                NotControl = false,
                Enabled = true,
                Visible = false,
            };
            // Scrolling up stops at the first history label.
            _historyUpButton.Click += (o, e) =>
            {
                if (_historyScrollOffset > 0)
                {
                    _historyScrollOffset--;
                    UpdateGameHistoryDisplay();
                }
            };

            _historyDownButton = new MirButton
            {
                HoverIndex = 208,
                Index = 207,
                PressedIndex = 209,
                Library = Libraries.Prguse2,
                Parent = this,
                Location = new Point(794, 556), // Right side of history area bottom
                Size = new Size(16, 14),
                Sound = SoundList.ButtonA,
                NotControl = false,
                Enabled = true,
                Visible = false,
            };
            _historyDownButton.Click += (o, e) =>
            {
                // Recomputes the visible row count the same way UpdateGameHistoryDisplay does:
                // (160 - 10) / 20 = 7 rows. With 10 labels the offset can therefore go up to 3.
                int maxScroll = Math.Max(0, _gameHistoryLabels.Count - Math.Max(1, (GameHistoryScroll.Size.Height - 10) / 20));
                if (_historyScrollOffset < maxScroll)
                {
                    _historyScrollOffset++;
                    UpdateGameHistoryDisplay();
                }
            };

            // Buy Tickets button - aligned on top
            BuyTicketsButton = new MirButton
            {
                Parent = this,
                Location = new Point(420, 60),
                Size = new Size(120, 25),
                Text = "Buy Ticket",
                Sound = SoundList.ButtonA,
                NotControl = false, // Allow button to receive mouse events
                Enabled = true,
                Border = true,
                BorderColour = Color.LightGray,
                BackColour = Color.FromArgb(200, 80, 80, 80),
                CenterText = true,
            };
            // Each click asks for exactly one ticket. BuyTickets first checks the cap and whether
            // a game is running.
            BuyTicketsButton.Click += (o, e) => BuyTickets();

            // Clear Claimed button
            ClearClaimedButton = new MirButton
            {
                Parent = this,
                Location = new Point(420, 90),
                Size = new Size(90, 22),
                Text = "Clear Claimed",
                Sound = SoundList.ButtonA,
                NotControl = false, // Allow button to receive mouse events
                Enabled = true,
                Border = true,
                BorderColour = Color.LightGray,
                BackColour = Color.FromArgb(200, 80, 80, 80),
                CenterText = true,
            };
            // Both clear buttons send the same packet type and differ only in the ClearType string
            // they set.
            ClearClaimedButton.Click += (o, e) => ClearClaimedTickets();

            // Clear Lost button
            ClearLostButton = new MirButton
            {
                Parent = this,
                Location = new Point(520, 90),
                Size = new Size(90, 22),
                Text = "Clear Lost",
                Sound = SoundList.ButtonA,
                NotControl = false, // Allow button to receive mouse events
                Enabled = true,
                Border = true,
                BorderColour = Color.LightGray,
                BackColour = Color.FromArgb(200, 80, 80, 80),
                CenterText = true,
            };
            ClearLostButton.Click += (o, e) => ClearLostTickets();

            // Claim Prizes button
            ClaimPrizesButton = new MirButton
            {
                Parent = this,
                Location = new Point(620, 90),
                Size = new Size(90, 22),
                Text = "Claim Prizes",
                Sound = SoundList.ButtonA,
                NotControl = false, // Allow button to receive mouse events
                Enabled = true,
                Border = true,
                BorderColour = Color.LightGray,
                BackColour = Color.FromArgb(200, 80, 80, 80),
                CenterText = true,
            };
            ClaimPrizesButton.Click += (o, e) => ClaimPrizes();

            // Refresh button
            RefreshButton = new MirButton
            {
                Parent = this,
                Location = new Point(720, 90),
                Size = new Size(70, 22),
                Text = "Refresh",
                Sound = SoundList.ButtonA,
                NotControl = false, // Allow button to receive mouse events
                Enabled = true,
                Border = true,
                BorderColour = Color.LightGray,
                BackColour = Color.FromArgb(200, 80, 80, 80),
                CenterText = true,
            };
            // Sends a request for fresh dialog data instead of redrawing from the local snapshot.
            RefreshButton.Click += (o, e) => Refresh();

            // Auto Mark Toggle button
            AutoMarkToggleButton = new MirButton
            {
                Parent = this,
                Location = new Point(420, 118),
                Size = new Size(150, 22),
                Text = "Auto Mark: ON",
                Sound = SoundList.ButtonA,
                NotControl = false, // Allow button to receive mouse events
                Enabled = true,
                ForeColour = Color.Green,
                Border = true,
                BorderColour = Color.LightGray,
                BackColour = Color.FromArgb(200, 80, 80, 80),
                CenterText = true,
            };
            AutoMarkToggleButton.Click += (o, e) => ToggleAutoMark();

            // Dabber Style button
            DabberStyleButton = new MirButton
            {
                Parent = this,
                Location = new Point(580, 118),
                Size = new Size(150, 22),
                Text = GetDabberStyleText(),
                Sound = SoundList.ButtonA,
                NotControl = false,
                Enabled = true,
                ForeColour = Color.Orange,
                Border = true,
                BorderColour = Color.LightGray,
                BackColour = Color.FromArgb(200, 80, 80, 80),
                CenterText = true,
            };
            // Cycles through five dabber styles stored in client settings. The button's starting
            // text was read from the same setting above.
            DabberStyleButton.Click += (o, e) => CycleDabberStyle();

            // Initialize countdown timer
            _countdownTimer = new System.Windows.Forms.Timer();
            _countdownTimer.Interval = 1000; // Update every second
            // Each tick recomputes the remaining time from the clock, so a late tick still shows
            // the right value.
            _countdownTimer.Tick += (o, e) => UpdateCountdown();
        }

        /// <summary>
        /// Applies a new drawn-number list to the current snapshot without rebuilding the ticket
        /// list. A null list is treated as empty, which marks the game as not in progress. Example:
        /// if the last call had 5 numbers, a list of 7 sets newNumbersAdded. A list of 3 is taken
        /// as a new game, resets the count to 0, and so also counts as added.
        /// </summary>
        public void UpdateDrawnNumbers(List<int> drawnNumbers)
        {
            // Ignored until UpdateData has supplied a snapshot, because the status, grid and
            // ticket updates all read from it.
            if (_currentData != null)
            {
                // Update the number grid with new numbers
                var newDrawnNumbers = drawnNumbers ?? new List<int>();

                // A shorter list than last time belongs to a new game.
                if (newDrawnNumbers.Count < _lastDrawnNumberCount)
                    _lastDrawnNumberCount = 0;

                // Check if new numbers were added
                bool newNumbersAdded = newDrawnNumbers.Count > _lastDrawnNumberCount;
                // Stored before any display update, so a repeated call with the same list reports
                // no new numbers.
                _lastDrawnNumberCount = newDrawnNumbers.Count;

                // Replaces the list inside the shared snapshot. UpdateNumberGridDisplay and
                // UpdateBuyTicketButton read it from there.
                _currentData.CurrentDrawnNumbers = newDrawnNumbers;

                // Update game status if game is in progress
                _currentData.GameInProgress = newDrawnNumbers != null && newDrawnNumbers.Count > 0;

                // When the list is empty the status label is left as it was, so a countdown or
                // waiting text written by UpdateData stays.
                if (GameStatusLabel != null && _currentData.GameInProgress)
                {
                    GameStatusLabel.Text = $"Game Status: IN PROGRESS - {newDrawnNumbers.Count} numbers drawn";
                    GameStatusLabel.ForeColour = Color.LightGreen;
                    // Stop countdown when game is in progress, or its tick overwrites this status
                    _gameStartTime = null;
                    _countdownTimer.Stop();
                }

                // The grid and button states are refreshed on every call, including calls that add
                // no numbers.
                UpdateNumberGridDisplay();
                UpdateClearLostButton();
                UpdateBuyTicketButton();
                // Ticket controls receive the in-progress flag before any marks are redrawn below.
                foreach (var control in _ticketControls)
                    control.GameInProgress = _currentData.GameInProgress;

                // If auto mark is enabled or new numbers were added, update auto marks and fade effects
                if (_autoMark || newNumbersAdded)
                {
                    // Runs whenever auto mark is on, so marks are recomputed after every call even
                    // with no new numbers. With auto mark off it runs only when numbers were
                    // added, to clear the win popups.
                    foreach (var control in _ticketControls)
                    {
                        // Clear popup for ALL tickets that should fade when new numbers are added
                        // This is essential because the server's GameInProgress might not be set yet
                        if (newNumbersAdded)
                        {
                            control.ClearWinPopup();
                        }

                        // With auto mark off, the server's marks stay.
                        if (_autoMark && control.TicketData != null && newDrawnNumbers != null)
                        {
                            // Marks become every drawn number that also appears on the ticket
                            // grid, in draw order. For example, drawn 4, 17, 60 against a grid
                            // holding 17 and 60 gives marks 17, 60. This replaces whatever marks
                            // the ticket data held before.
                            control.TicketData.MarkedNumbers = newDrawnNumbers.Where(n => control.TicketData.Grid.Contains(n)).ToList();
                        }

                        // Update the display to show all changes (auto marks, fade effects, etc.)
                        control.UpdateDisplay();
                    }
                }
            }
        }

        /// <summary>
        /// Applies a full server snapshot in this order: status text and countdown, price and prize
        /// labels, button states, then rebuilt tickets, number grid and history. Any exception is
        /// swallowed, so a failure partway leaves the earlier sections updated and the later ones
        /// unchanged.
        /// </summary>
        public void UpdateData(BingoDialogData data)
        {
            try
            {
                // Stored before the null check, so a null snapshot also clears _currentData and
                // makes the later handlers return early.
                _currentData = data;

                // For a null snapshot nothing else is touched, so every label keeps its last text.
                if (data == null) return;

                if (GameStatusLabel != null)
                {
                    // An in-progress game takes priority over any start time the snapshot carries.
                    if (data.GameInProgress)
                    {
                        GameStatusLabel.Text = $"Game Status: IN PROGRESS - {data.CurrentDrawnNumbers.Count} numbers drawn";
                        GameStatusLabel.ForeColour = Color.LightGreen;
                        // Stop countdown when game is in progress
                        _gameStartTime = null;
                        _countdownTimer.Stop();
                    }
                    else
                    {
                        int currentPlayerCount = data.CurrentPlayerCount;
                        int minPlayers = data.MinimumPlayers;

                        // Counts down only when the player minimum is met and a start time exists.
                        // Example: 6 players with a minimum of 4 and a start 90 s away shows
                        // "Starting in 90 seconds..." and ticks down from there.
                        if (currentPlayerCount >= minPlayers && data.GameStartTime.HasValue)
                        {
                            // Enough players and start time is set - show countdown
                            _gameStartTime = data.GameStartTime.Value;
                            _countdownTimer.Start();
                            // Without this call the label would keep its old text for up to one
                            // second, until the first tick.
                            UpdateCountdown(); // Update immediately
                        }
                        else if (data.GameStartTime.HasValue)
                        {
                            // Minimum not met but start time is set - show when it will start regardless
                            DateTime startTime = data.GameStartTime.Value;
                            // DayOfWeek gives the day name and HH:mm a 24-hour time, producing
                            // text such as "Next game: Saturday at 20:00". The timer stays stopped
                            // because the minimum player count is not met.
                            string dayName = startTime.DayOfWeek.ToString();
                            string timeStr = startTime.ToString("HH:mm");
                            GameStatusLabel.Text = $"Next game: {dayName} at {timeStr}";
                            GameStatusLabel.ForeColour = Color.LightBlue;
                            _gameStartTime = null; // Don't countdown if minimum not met
                            _countdownTimer.Stop();
                        }
                        else
                        {
                            // No active game and no next game scheduled
                            GameStatusLabel.Text = $"Game Status: Waiting for {minPlayers - currentPlayerCount} more player(s) ({currentPlayerCount}/{minPlayers})";
                            // Example: 3 of 5 players shows "Waiting for 2 more player(s) (3/5)"
                            // in red. The colour is green only when the count already meets the
                            // minimum, which reaches this branch only when no start time was sent.
                            GameStatusLabel.ForeColour = currentPlayerCount >= minPlayers ? Color.Green : Color.Red;
                            _gameStartTime = null;
                            _countdownTimer.Stop();
                        }
                    }
                }

                if (UnclaimedPrizesLabel != null)
                {
                    // N0 formats with group separators and no decimals, for example 1500000 as
                    // 1,500,000 under an English culture.
                    UnclaimedPrizesLabel.Text = $"Unclaimed Prizes: {data.UnclaimedPrizes:N0} gold";
                }

                if (TicketPriceLabel != null)
                {
                    TicketPriceLabel.Text = $"Ticket Price: {data.TicketPrice:N0} gold (Max {data.MaxTicketsPerPlayer} per player)";
                }

                // The prize line is left unchanged when PrizeSettings is null.
                if (PrizeInfoLabel != null && data.PrizeSettings != null)
                {
                    var prizeTexts = new List<string>();
                    // Each enabled tier adds one entry, either as a percentage with one decimal or
                    // as a fixed gold amount, chosen by the shared UsePercentagePrizes flag. For
                    // example, single line at 10% and full house at 50% give "Prizes: Single Line:
                    // 10.0% of revenue | Full House: 50.0% of revenue".
                    if (data.PrizeSettings.EnableSingleLine)
                    {
                        if (data.PrizeSettings.UsePercentagePrizes)
                            prizeTexts.Add($"Single Line: {data.PrizeSettings.SingleLinePercentage:F1}% of revenue");
                        else
                            prizeTexts.Add($"Single Line: {data.PrizeSettings.SingleLinePrize:N0} gold");
                    }
                    if (data.PrizeSettings.EnableTwoLines)
                    {
                        if (data.PrizeSettings.UsePercentagePrizes)
                            prizeTexts.Add($"Two Lines: {data.PrizeSettings.TwoLinesPercentage:F1}% of revenue");
                        else
                            prizeTexts.Add($"Two Lines: {data.PrizeSettings.TwoLinesPrize:N0} gold");
                    }
                    if (data.PrizeSettings.EnableFullHouse)
                    {
                        if (data.PrizeSettings.UsePercentagePrizes)
                            prizeTexts.Add($"Full House: {data.PrizeSettings.FullHousePercentage:F1}% of revenue");
                        else
                            prizeTexts.Add($"Full House: {data.PrizeSettings.FullHousePrize:N0} gold");
                    }
                    if (prizeTexts.Count > 0)
                    {
                        PrizeInfoLabel.Text = $"Prizes: {string.Join(" | ", prizeTexts)}";
                    }
                    else
                    {
                        // Shown when PrizeSettings exists but every tier is disabled.
                        PrizeInfoLabel.Text = "No prizes available";
                    }
                }

                // Update button states
                UpdateBuyTicketButton();
                // The button states read only the snapshot's tickets and in-progress flag, not the
                // ticket controls, so they can be set before those controls are rebuilt.
                UpdateClearLostButton();

                // Update lists
                UpdateTicketsList();
                UpdateNumberGridDisplay();
                UpdateGameHistory();

                // Force redraw to ensure visibility
                this.Redraw();
            }
            catch (Exception)
            {
                // Silently handle error
            }
        }

        /// <summary>
        /// Disposes the existing ticket controls and placeholder, then creates one
        /// BingoTicketControl per ticket sorted newest GameDate first. Each control starts with the
        /// current auto-mark and in-progress flags. The positions set here are provisional, because
        /// UpdateTicketsDisplay places and hides the controls straight after.
        /// </summary>
        private void UpdateTicketsList()
        {
            // Clear existing ticket controls
            foreach (var ctrl in _ticketControls)
            {
                ctrl.Dispose();
            }
            _ticketControls.Clear();

            // Null-conditional because the placeholder exists only after an empty rebuild.
            _noTicketsLabel?.Dispose();
            _noTicketsLabel = null;

            // Missing or empty tickets show the placeholder instead. With no snapshot at all the
            // panel is left empty.
            if (_currentData?.Tickets == null || _currentData.Tickets.Count == 0 || TicketsScroll == null)
            {
                // Show a message if no tickets
                if (TicketsScroll != null && _currentData != null)
                {
                    _noTicketsLabel = new MirLabel
                    {
                        Parent = TicketsScroll,
                        Location = new Point(5, 5),
                        Size = new Size(355, 18),
                        Text = "No tickets purchased yet.",
                        ForeColour = Color.Gray,
                        NotControl = true,
                        BackColour = Color.Transparent,
                        AutoSize = false,
                        Enabled = true,
                        Visible = true,
                        Font = new Font(Settings.FontName, 8F),
                    };
                }
                return;
            }

            // Create ticket controls
            int yPos = 5;
            // ToList fixes the order, so _ticketControls indexes match the on-screen order that
            // scrolling uses.
            var sortedTickets = _currentData.Tickets.OrderByDescending(t => t.GameDate).ToList();

            foreach (var ticket in sortedTickets)
            {
                var ticketControl = new BingoTicketControl
                {
                    Parent = TicketsScroll,
                    Location = new Point(5, yPos),
                    Size = new Size(355, 120),
                    TicketData = ticket,
                    AutoMark = _autoMark,
                    GameInProgress = _currentData.GameInProgress,
                };

                _ticketControls.Add(ticketControl);
                // This vertical stacking is overwritten by UpdateTicketsDisplay right after the
                // loop.
                yPos += 125;
            }

            // Always set scroll offset to 0 to show from the beginning
            _ticketsScrollOffset = 0;

            UpdateTicketsDisplay();
        }

        /// <summary>
        /// Shows the four tickets starting at _ticketsScrollOffset in a two-column grid and hides
        /// the rest. It then shows each scroll button only if that direction can move.
        /// </summary>
        private void UpdateTicketsDisplay()
        {
            if (_ticketControls.Count == 0)
            {
                return;
            }

            if (TicketsScroll == null)
            {
                return;
            }

            // Calculate visible ticket count (grid layout: 2 columns, 2 rows = 4 tickets)
            int visibleCount = 4; // 2x2 grid
            // Clamps the offset because the list may have shrunk since the last scroll. With 3
            // tickets maxScroll is 0, so the offset returns to 0.
            int maxScroll = Math.Max(0, _ticketControls.Count - visibleCount);
            _ticketsScrollOffset = Math.Min(_ticketsScrollOffset, maxScroll);

            // Show/hide ticket controls with grid layout
            for (int i = 0; i < _ticketControls.Count; i++)
            {
                var ticketControl = _ticketControls[i];
                // Only indexes in [offset, offset + 4) are shown; for example, offset 1 shows
                // tickets 1 to 4.
                if (i >= _ticketsScrollOffset && i < _ticketsScrollOffset + visibleCount)
                {
                    // Calculate grid position (2 columns, 2 rows)
                    int localIndex = i - _ticketsScrollOffset;
                    // Example: offset 2 and i = 5 give localIndex 3, column 1 and row 1, so that
                    // ticket is placed at (370, 95).
                    int column = localIndex % 2; // 0 or 1
                    int row = localIndex / 2;    // 0 or 1

                    // Columns are 365 px apart for 355-px-wide tickets, and rows are 90 px apart.
                    int x = 5 + (column * 365);
                    int y = 5 + (row * 90);
                    ticketControl.Location = new Point(x, y);
                    ticketControl.Visible = true;
                    ticketControl.Enabled = true;
                }
                else
                {
                    // Hidden tickets keep their last position; only Visible changes.
                    ticketControl.Visible = false;
                }
            }

            // Update scroll buttons
            if (_ticketsUpButton != null)
            {
                // With 4 or fewer tickets both buttons stay hidden, whatever the offset.
                _ticketsUpButton.Visible = _ticketControls.Count > visibleCount && _ticketsScrollOffset > 0;
            }
            if (_ticketsDownButton != null)
            {
                _ticketsDownButton.Visible = _ticketControls.Count > visibleCount && _ticketsScrollOffset < maxScroll;
            }

            // Force redraw
            TicketsScroll.Redraw();
        }

        /// <summary>
        /// Rebuilds all 90 cells on each call. Drawn numbers get a dark green background with white
        /// text, and the rest are white with dark gray text. The old cells are disposed even when
        /// the method then returns early for lack of a snapshot.
        /// </summary>
        private void UpdateNumberGridDisplay()
        {
            // Clear existing number controls
            foreach (var ctrl in _drawnNumberLabels)
            {
                ctrl.Dispose();
            }
            _drawnNumberLabels.Clear();

            if (NumberGridScroll == null || _currentData == null)
            {
                return;
            }

            // A HashSet keeps each of the 90 lookups cheap. A null drawn list gives a grid with
            // nothing highlighted.
            var drawnNumbers = new HashSet<int>(_currentData.CurrentDrawnNumbers ?? new List<int>());

            // 9 numbers per row for better fit
            int labelWidth = 50;
            int labelHeight = 15;
            int spacingX = 5;
            int spacingY = 5;
            // 9 columns of 50 px and 10 rows of 15 px, plus the 5-px margin, take 455 x 155 px,
            // which fits inside the 460 x 160 panel.
            int numbersPerRow = 9;

            // Create labels for all 90 numbers (1-90)
            for (int number = 1; number <= 90; number++)
            {
                // Example: number 37 gives row 36 / 9 = 4 and column 36 % 9 = 0, so its cell sits
                // at (5, 65).
                int row = (number - 1) / numbersPerRow;
                int col = (number - 1) % numbersPerRow;

                bool isDrawn = drawnNumbers.Contains(number);

                // Each cell is 2 px smaller than its slot in both directions, which leaves a gap
                // between neighbouring borders.
                var label = new MirLabel
                {
                    Parent = NumberGridScroll,
                    Location = new Point(spacingX + (col * labelWidth), spacingY + (row * labelHeight)),
                    Size = new Size(labelWidth - 2, labelHeight - 2),
                    Text = number.ToString(),
                    ForeColour = isDrawn ? Color.White : Color.DarkGray, // White text on colored background when drawn, dark text when not
                    BackColour = isDrawn ? Color.DarkGreen : Color.White, // Dark green when drawn, white otherwise
                    Border = true, // Make sure border is enabled so cells are clearly defined
                    BorderColour = Color.LightGray,
                    DrawFormat = TextFormatFlags.HorizontalCenter | TextFormatFlags.VerticalCenter,
                    Font = new Font(Settings.FontName, 8F), // Smaller font to fit better
                    NotControl = true,
                };

                _drawnNumberLabels.Add(label);
            }
        }

        /// <summary>
        /// Maps a number to a colour by tens: 1-9 white, then one colour per decade from 10-19 to
        /// 70-79, and 80-90 red. Any number outside 1-90 gets gray.
        /// </summary>
        private Color GetBingoBallColor(int number)
        {
            if (number >= 1 && number <= 9) return Color.White;
            if (number >= 10 && number <= 19) return Color.Blue;
            if (number >= 20 && number <= 29) return Color.Pink;
            if (number >= 30 && number <= 39) return Color.Green;
            if (number >= 40 && number <= 49) return Color.Yellow;
            if (number >= 50 && number <= 59) return Color.Orange;
            if (number >= 60 && number <= 69) return Color.Purple;
            if (number >= 70 && number <= 79) return Color.Cyan;
            if (number >= 80 && number <= 90) return Color.Red;
            return Color.Gray;
        }

        /// <summary>
        /// Disposes the previous history labels, then creates one label per entry, newest GameTime
        /// first, or a single placeholder when there is no history. It resets scrolling to the top
        /// and lays the labels out.
        /// </summary>
        private void UpdateGameHistory()
        {
            // Clear existing history controls
            foreach (var ctrl in _gameHistoryLabels)
            {
                ctrl.Dispose();
            }
            _gameHistoryLabels.Clear();

            // A null history list with a snapshot present gets the placeholder. With no snapshot
            // the panel is left empty.
            if (_currentData?.GameHistory == null || GameHistoryScroll == null)
            {
                // Show a message if no history
                if (GameHistoryScroll != null && _currentData != null)
                {
                    MirLabel noHistoryLabel = new MirLabel
                    {
                        Parent = GameHistoryScroll,
                        Location = new Point(5, 5),
                        Size = new Size(355, 18),
                        Text = "No game history yet.",
                        ForeColour = Color.Gray,
                        NotControl = true,
                        BackColour = Color.Transparent,
                        AutoSize = false,
                        Enabled = true,
                        Visible = true,
                        Font = new Font(Settings.FontName, 8F),
                    };
                    // The placeholder goes into the label list so the next rebuild disposes it.
                    _gameHistoryLabels.Add(noHistoryLabel);
                }
                return;
            }

            // Create history labels
            foreach (var history in _currentData.GameHistory.OrderByDescending(h => h.GameTime))
            {
                var drawnNumbersStr = string.Join(", ", history.DrawnNumbers);

                // Make the history text fit in one line with abbreviated format
                string historyText = $"{history.GameTime:MM/dd HH:mm} - {history.TotalPlayers} players, {history.Winners.Count} winners";

                // The text is MM/dd HH:mm followed by the player and winner counts. The Location
                // is provisional, because UpdateGameHistoryDisplay sets each label's real row.
                var historyLabel = new MirLabel
                {
                    Parent = GameHistoryScroll,
                    Location = new Point(5, 0),
                    Size = new Size(355, 18),
                    Text = historyText,
                    ForeColour = Color.White,
                    NotControl = true,
                    BackColour = Color.Transparent,
                    AutoSize = false,
                    Enabled = true,
                    Visible = true,
                    Font = new Font(Settings.FontName, 8F),
                };

                _gameHistoryLabels.Add(historyLabel);
            }

            // Ensure we always have at least one label visible
            if (_gameHistoryLabels.Count == 0)
            {
                // Covers a history list that is empty but not null, which skips the earlier
                // placeholder branch.
                var noHistoryLabel = new MirLabel
                {
                    Parent = GameHistoryScroll,
                    Location = new Point(5, 5),
                    Size = new Size(355, 18),
                    Text = "No game history yet.",
                    ForeColour = Color.Gray,
                    NotControl = true,
                    BackColour = Color.Transparent,
                    AutoSize = false,
                    Enabled = true,
                    Visible = true,
                    Font = new Font(Settings.FontName, 8F),
                };
                _gameHistoryLabels.Add(noHistoryLabel);
            }

            // Reset scroll offset to show newest entries first
            _historyScrollOffset = 0;

            UpdateGameHistoryDisplay();
        }

        /// <summary>
        /// Shows the visible window of history labels, one per 20-px row starting 5 px from the
        /// top, hides the others and sets both scroll buttons.
        /// </summary>
        private void UpdateGameHistoryDisplay()
        {
            if (_gameHistoryLabels.Count == 0)
            {
                return;
            }

            if (GameHistoryScroll == null)
            {
                return;
            }

            // Calculate visible height (history scroll area height minus padding)
            int labelHeight = 20; // Fixed height per entry
            int visibleHeight = GameHistoryScroll.Size.Height - 10; // 5px padding top and bottom
            // Max(1, ...) keeps at least one row visible even if the panel were shorter than 30
            // px.
            int visibleCount = Math.Max(1, visibleHeight / labelHeight);
            int maxScroll = Math.Max(0, _gameHistoryLabels.Count - visibleCount);
            // Example: 10 labels and 7 visible rows give maxScroll 3, so an offset of 5 left over
            // from a longer list becomes 3.
            _historyScrollOffset = Math.Min(_historyScrollOffset, maxScroll);

            // Show/hide history labels
            int yPos = 5; // Starting position with minimal padding
            for (int i = 0; i < _gameHistoryLabels.Count; i++)
            {
                var label = _gameHistoryLabels[i];
                if (label != null)
                {
                    if (i >= _historyScrollOffset && i < _historyScrollOffset + visibleCount)
                    {
                        // Position labels from top with calculated spacing
                        int localIndex = i - _historyScrollOffset;
                        // Example: offset 2 and i = 4 give localIndex 2, so that label is drawn at
                        // y = 5 + 40 = 45.
                        label.Location = new Point(5, yPos + (localIndex * labelHeight));
                        label.Visible = true;
                        label.Enabled = true;
                    }
                    else
                    {
                        label.Visible = false;
                    }
                }
            }

            // Update scroll buttons
            if (_historyUpButton != null)
            {
                // With the 160-px panel, the buttons appear only when more than seven labels
                // exist.
                _historyUpButton.Visible = _gameHistoryLabels.Count > visibleCount && _historyScrollOffset > 0;
            }
            if (_historyDownButton != null)
            {
                _historyDownButton.Visible = _gameHistoryLabels.Count > visibleCount && _historyScrollOffset < maxScroll;
            }

            // Force redraw
            GameHistoryScroll.Redraw();
        }

        /// <summary>
        /// The local checks only block the request and print a chat hint. The ticket list changes
        /// only when a later snapshot reaches UpdateData.
        /// </summary>
        private void BuyTickets()
        {
            if (_currentData == null) return;

            // A null ticket list counts as zero tickets.
            int currentTicketCount = _currentData.Tickets?.Count ?? 0;
            // Example: with 3 tickets and a maximum of 3, no request is sent. Every ticket in the
            // snapshot counts toward the cap, including claimed or lost ones, until a clear
            // request and a new snapshot remove them.
            if (currentTicketCount >= _currentData.MaxTicketsPerPlayer)
            {
                // Show message in chat
                GameScene.Scene.ChatDialog.ReceiveChat($"You have reached the maximum of {_currentData.MaxTicketsPerPlayer} tickets!", ChatType.Hint);
                return;
            }

            if (_currentData.GameInProgress)
            {
                GameScene.Scene.ChatDialog.ReceiveChat("A game is currently in progress. Please wait for it to finish!", ChatType.Hint);
                return;
            }

            var packet = new BuyBingoTickets { TicketCount = 1 };
            Network.Enqueue(packet);
        }

        /// <summary>
        /// Sends the request with no client-side check. The unclaimed total shown here changes only
        /// with the next UpdateData.
        /// </summary>
        private void ClaimPrizes()
        {
            var packet = new ClaimBingoPrize();
            Network.Enqueue(packet);
        }

        /// <summary>
        /// Requests a fresh snapshot by sending the same packet type used to open the dialog. The
        /// display changes only once UpdateData receives new data.
        /// </summary>
        private void Refresh()
        {
            var packet = new OpenBingoDialog();
            Network.Enqueue(packet);
        }

        private void ClearClaimedTickets()
        {
            // ClearType is sent as a plain string. "Claimed" and "Lost" are the two values this
            // dialog uses.
            var packet = new ClearBingoTickets { ClearType = "Claimed" };
            Network.Enqueue(packet);
        }

        private void ClearLostTickets()
        {
            var packet = new ClearBingoTickets { ClearType = "Lost" };
            Network.Enqueue(packet);
        }

        /// <summary>
        /// Timer tick handler that writes the whole seconds left until _gameStartTime, truncated,
        /// so 12.8 s shows 12. At or past the start it shows "Starting now..." and stops the timer,
        /// and that text stays until the next UpdateData or UpdateDrawnNumbers.
        /// </summary>
        private void UpdateCountdown()
        {
            // Does nothing when no start time is held, so a tick that arrives after a status
            // change leaves the label alone.
            if (_gameStartTime.HasValue && GameStatusLabel != null)
            {
                // Uses local DateTime.Now, so a start time measured on a different clock shifts
                // the countdown by the difference between the clocks.
                TimeSpan timeRemaining = _gameStartTime.Value - DateTime.Now;
                if (timeRemaining.TotalSeconds > 0)
                {
                    int secondsRemaining = (int)timeRemaining.TotalSeconds;
                    GameStatusLabel.Text = $"Game Status: Starting in {secondsRemaining} seconds...";
                    GameStatusLabel.ForeColour = Color.LightGreen;
                }
                else
                {
                    GameStatusLabel.Text = "Game Status: Starting now...";
                    GameStatusLabel.ForeColour = Color.LightGreen;
                    _countdownTimer.Stop();
                }
            }
        }

        /// <summary>
        /// Flips the dialog-wide auto-mark flag, updates the button, pushes the new value to every
        /// ticket control that has data, and informs the server. Marks are not recomputed here;
        /// UpdateDrawnNumbers does that on its next call while the flag is on.
        /// </summary>
        private void ToggleAutoMark()
        {
            bool prevAutoMark = _autoMark;
            _autoMark = !_autoMark;
            AutoMarkToggleButton.Text = _autoMark ? "Auto Mark: ON" : "Auto Mark: OFF";
            AutoMarkToggleButton.ForeColour = _autoMark ? Color.Green : Color.Red;

            // Update all ticket controls
            foreach (var ticketControl in _ticketControls)
            {
                if (ticketControl.TicketData != null)
                {
                    if (_autoMark && !prevAutoMark)
                    {
                        // Turning ON from OFF - clear the auto-mark disabled flag
                        ticketControl.AutoMark = _autoMark; // Use setter which handles flag clearing
                    }
                    else if (!_autoMark && prevAutoMark)
                    {
                        // Turning OFF - mark as user preference
                        ticketControl.AutoMark = _autoMark; // Use setter which handles flag setting
                    }
                    else
                    {
                        ticketControl.AutoMark = _autoMark;
                    }

                    // The in-progress flag is re-sent alongside the new auto-mark value, taken
                    // from the shared snapshot.
                    ticketControl.GameInProgress = _currentData.GameInProgress;
                }
            }

            // Send packet to server to update auto mark setting
            var packet = new ToggleBingoAutoMark { AutoMark = _autoMark };
            // Sent after the local change, so the button already shows the new value before any
            // server reply.
            Network.Enqueue(packet);
        }

        /// <summary>
        /// Returns the label for Settings.BingoDabberStyle, clamped into 0-4 so that an
        /// out-of-range saved value shows the nearest style instead of throwing. For example, 7
        /// shows "Dabber: Purple ●" and -1 shows "Dabber: Green".
        /// </summary>
        private string GetDabberStyleText()
        {
            string[] dabberStyles = { "Dabber: Green", "Dabber: Red X", "Dabber: Blue ⭕", "Dabber: Yellow ⭐", "Dabber: Purple ●" };
            int index = Math.Max(0, Math.Min(Settings.BingoDabberStyle, dabberStyles.Length - 1));
            return dabberStyles[index];
        }

        private void CycleDabberStyle()
        {
            // Wraps 4 back to 0, and saves the settings straight away so the choice is written
            // out.
            Settings.BingoDabberStyle = (Settings.BingoDabberStyle + 1) % 5;
            Settings.Save();
            DabberStyleButton.Text = GetDabberStyleText();

            // Update all ticket controls
            foreach (var ticketControl in _ticketControls)
            {
                // Redraws each ticket so the change shows without waiting for server data.
                ticketControl.UpdateDisplay();
            }
        }
        #endregion

        #region Methods

        /// <summary>
        /// Makes the panels and window visible and brings the window to the front. It refreshes the
        /// buy button from the last snapshot, enables three buttons and requests fresh data. A call
        /// while already open does nothing, so it sends no extra request.
        /// </summary>
        public override void Show()
        {
            if (Visible) return;

            // Ensure scroll areas are visible and enabled
            if (TicketsScroll != null)
            {
                // The panels are set visible and enabled before the window itself.
                TicketsScroll.Visible = true;
                TicketsScroll.Enabled = true;
            }
            if (GameHistoryScroll != null)
            {
                GameHistoryScroll.Visible = true;
                GameHistoryScroll.Enabled = true;
            }

            Visible = true;
            NotControl = false;
            Enabled = true;
            BringToFront();

            // Update button states after making dialog visible
            UpdateBuyTicketButton();

            // Ensure buttons are enabled (in case they got disabled)
            if (ClaimPrizesButton != null) ClaimPrizesButton.Enabled = true;
            if (RefreshButton != null) RefreshButton.Enabled = true;
            if (AutoMarkToggleButton != null) AutoMarkToggleButton.Enabled = true;

            // Until the reply arrives, the dialog shows the snapshot it held before it was hidden.
            Refresh();
        }

        /// <summary>
        /// Stops the timer so it does not tick while hidden. _gameStartTime is kept, but the timer
        /// restarts only when UpdateData next takes the countdown branch.
        /// </summary>
        public override void Hide()
        {
            if (!Visible) return;

            Visible = false;

            // Stop countdown timer
            _countdownTimer?.Stop();
        }

        /// <summary>
        /// Example: 2 of 3 tickets shows "Buy Ticket (2/3)", enabled unless a game is running. 3 of
        /// 3 shows "Max Tickets (3/3)" and is disabled either way.
        /// </summary>
        private void UpdateBuyTicketButton()
        {
            if (_currentData == null || BuyTicketsButton == null) return;

            int currentTicketCount = _currentData.Tickets?.Count ?? 0;
            int maxTickets = _currentData.MaxTicketsPerPlayer;

            if (currentTicketCount >= maxTickets)
            {
                BuyTicketsButton.Text = $"Max Tickets ({maxTickets}/{maxTickets})";
                BuyTicketsButton.Enabled = false;
            }
            else
            {
                BuyTicketsButton.Text = $"Buy Ticket ({currentTicketCount}/{maxTickets})";
                BuyTicketsButton.Enabled = !_currentData.GameInProgress;
            }
        }

        /// <summary>
        /// Enables Clear Lost when at least one ticket is unclaimed and has no WinType, whether or
        /// not a game is running. Otherwise it disables the button, including when there are no
        /// tickets.
        /// </summary>
        private void UpdateClearLostButton()
        {
            if (_currentData == null || ClearLostButton == null) return;

            // Check if there are any lost tickets to clear
            // Lost tickets are those that are not claimed and have no win
            bool hasLostTickets = false;
            if (_currentData.Tickets != null)
            {
                foreach (var ticket in _currentData.Tickets)
                {
                    // Example: an unclaimed ticket whose WinType is null or empty counts as lost.
                    // A ticket with a WinType set, or one already claimed, does not.
                    bool isLocallyMarkedAsLost = !ticket.Claimed && string.IsNullOrEmpty(ticket.WinType);
                    bool isServerMarkedAsLost = isLocallyMarkedAsLost && _currentData.GameInProgress;

                    if (isLocallyMarkedAsLost || isServerMarkedAsLost)
                    {
                        hasLostTickets = true;
                        break;
                    }
                }
            }

            ClearLostButton.Enabled = hasLostTickets;
        }
        #endregion

        #region IDisposable

        /// <summary>
        /// The timer is stopped and disposed first, so no tick can reach the dialog during
        /// disposal; base disposal runs after that.
        /// </summary>
        protected override void Dispose(bool disposing)
        {
            if (disposing)
            {
                _countdownTimer?.Stop();
                _countdownTimer?.Dispose();
            }
            base.Dispose(disposing);
        }

        #endregion
    }
}
