/*
 * Shows the lotto window: a server snapshot passed to UpdateData fills the jackpot, draw and prize
 * labels, the draw and ticket-type drop-downs, the player's ticket list, the draw history and the
 * pool of numbers that can be picked. The player picks a draw, which narrows the ticket types on
 * offer, then a ticket type, which sets how many numbers may be picked and whether a custom price
 * box appears. Picks are held in _selectedNumbers, and every change rebuilds the available and
 * selected number labels and the price text from _currentData. Buy, claim, refresh and clear only
 * enqueue client packets, and the rest of the dialog changes only when the next snapshot reaches
 * UpdateData. Each of the four lists keeps its own label list and scroll offset, and its Display
 * method shows a seven-row window over that list.
 */
using System;
using System.Collections.Generic;
using System.Drawing;
using System.Linq;
using System.Windows.Forms;
using Client.MirControls;
using Client.MirGraphics;
using Client.MirNetwork;
using Client.MirSounds;
using Client.MirUtils;
using ClientPackets;
using ServerPackets;
using Font = System.Drawing.Font;
using Keys = System.Windows.Forms.Keys;

namespace Client.MirScenes.Dialogs
{
    /// <summary>
    /// Every child control is created once in the constructor and lasts as long as the dialog. Only
    /// the row labels inside the four lists are disposed and rebuilt on each refresh. Hiding keeps
    /// every field, so the last snapshot stays in _currentData until UpdateData replaces it.
    /// </summary>
    public sealed class LottoDialog : MirImageControl
    {
        #region UI Controls

        public MirButton CloseButton, BuyTicketButton, ClaimPrizesButton, RefreshButton;
        public MirButton AddNumberButton, RemoveNumberButton, QuickPickButton, ClearLostTicketsButton, ClearWonTicketsButton;
        public MirLabel TitleLabel, JackpotLabel, NextDrawLabel, UnclaimedPrizesLabel;
        public MirLabel LastDrawLabel, TicketTypeLabel, DrawTypeLabel, NumbersLabel, SelectedNumbersLabel;
        public MirLabel AvailableNumbersLabel, PriceLabel, TicketsLabel, CustomPriceLabel, DrawHistoryLabel;
        public MirDropDownBox TicketTypeCombo;
        public MirDropDownBox DrawTypeCombo;
        public MirTextBox CustomPriceInput;
        public MirControl TicketsScroll;
        public MirControl AvailableNumbersScroll;
        public MirControl SelectedNumbersScroll;
        public MirControl DrawHistoryScroll;
        /// <summary>
        /// Row labels of the ticket list, newest draw first. When there are no tickets it holds the
        /// single placeholder row, which the scroll arithmetic counts like any other row.
        /// </summary>
        private readonly List<MirLabel> _ticketLabels = new List<MirLabel>();
        private MirButton _availableNumbersUpButton, _availableNumbersDownButton;
        private MirButton _selectedNumbersUpButton, _selectedNumbersDownButton;
        /// <summary>
        /// One label per number in the range that is not picked yet, in ascending order.
        /// AddSelectedNumber parses the number back out of a label's text, so that text must stay
        /// the plain integer.
        /// </summary>
        private readonly List<MirLabel> _availableNumberLabels = new List<MirLabel>();
        /// <summary>
        /// Labels for the picked numbers, sorted ascending. RemoveSelectedNumber parses the label
        /// text back into the number, so the text must stay the plain integer.
        /// </summary>
        private readonly List<MirLabel> _selectedNumberLabels = new List<MirLabel>();
        /// <summary>
        /// Three labels per past draw (header, numbers, winners), newest draw first, or the single
        /// placeholder row. UpdateDrawHistoryDisplay relies on this grouping of three for its
        /// spacing.
        /// </summary>
        private readonly List<MirLabel> _drawHistoryLabels = new List<MirLabel>();
        /// <summary>
        /// Last snapshot given to UpdateData; may be null. Every list, price and purchase step
        /// reads from it rather than from the labels.
        /// </summary>
        private LottoDialogData _currentData;
        /// <summary>
        /// Picks in click order. SelectAvailableNumber refuses duplicates and stops at the required
        /// count, and BuyTicket filters the list again before sending.
        /// </summary>
        private List<int> _selectedNumbers = new List<int>();
        /// <summary>
        /// Index into _currentData.TicketTypes, not a combo position, or -1 when the chosen draw
        /// offers no type. Any value out of range makes GetRequiredNumbers return 0 and UpdatePrice
        /// show a zero price.
        /// </summary>
        private int _selectedTicketType = 0;
        // TicketTypes index of each ticket-type combo position.
        private List<int> _ticketTypeIndices = new List<int>();
        /// <summary>
        /// Chosen draw's date as year-month-day text, set by OnDrawTypeChanged and sent as
        /// DrawType. While it is empty BuyTicket sends nothing.
        /// </summary>
        private string _selectedDrawType = "";
        /// <summary>
        /// Starts at midnight of the day the dialog is built and is replaced by the chosen draw's
        /// full DateTime, which BuyTicket sends as DrawDate.
        /// </summary>
        private DateTime _selectedDrawDate = DateTime.Now.Date;
        /// <summary>
        /// Parsed custom price; 0 means none entered or unparsable. UpdatePrice and BuyTicket use
        /// it only when the selected type has AllowCustomPrice.
        /// </summary>
        private ulong _customPrice = 0;
        /// <summary>
        /// Each scroll offset is the index of the first visible row in its label list. Each list
        /// rebuild resets it to 0, and the Display methods clamp it to that list's maxScroll.
        /// </summary>
        private int _availableNumbersScrollOffset = 0;
        private int _selectedNumbersScrollOffset = 0;
        private int _ticketsScrollOffset = 0;
        private int _drawHistoryScrollOffset = 0;
        private MirButton _ticketsUpButton, _ticketsDownButton;
        private MirButton _drawHistoryUpButton, _drawHistoryDownButton;

        #endregion

        /// <summary>
        /// Lays out a fixed 818 by 569 window. The left side holds the ticket list and the draw
        /// history, each with arrow buttons. The right side holds the draw and ticket-type
        /// drop-downs, the two number lists, the price text and the action buttons. All positions
        /// are absolute pixels inside the dialog, so moving a box means moving its arrow buttons
        /// and labels by hand too.
        /// </summary>
        public LottoDialog()
        {
            Index = 109;
            Library = Libraries.AchievementUI;
            Movable = true;
            Sort = true;
            Size = new Size(818, 569);
            Location = TopLeft;
            Visible = false;

            // Ensure control is enabled for rendering
            NotControl = false;
            Enabled = true;

            // The title is built but kept hidden.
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
                Text = "🎰 Lotto",
                Visible = false
            };

            CloseButton = new MirButton
            {
                HoverIndex = 361,
                Index = 360,
                Location = new Point(Size.Width - 24, 6),
                Library = Libraries.Prguse2,
                Parent = this,
                PressedIndex = 362,
                Sound = SoundList.ButtonA
            };
            // Closing goes through Hide, which only clears Visible, so picks and the custom price
            // are still there when the dialog opens again.
            CloseButton.Click += (o, e) => Hide();

            // My Tickets Section - Left Column (below jackpot/next draw)
            JackpotLabel = new MirLabel
            {
                AutoSize = false,
                Location = new Point(20, 50),
                Size = new Size(380, 20),
                DrawFormat = TextFormatFlags.VerticalCenter,
                Parent = this,
                NotControl = true,
                ForeColour = Color.Yellow,
                Font = new Font(Settings.FontName, 9F, FontStyle.Bold),
                Text = "Jackpot: 0"
            };

            NextDrawLabel = new MirLabel
            {
                AutoSize = false,
                Location = new Point(20, 75),
                Size = new Size(380, 20),
                DrawFormat = TextFormatFlags.VerticalCenter,
                Parent = this,
                NotControl = true,
                ForeColour = Color.LightGreen,
                Font = new Font(Settings.FontName, 8F),
                Text = "Next Draw: -"
            };

            UnclaimedPrizesLabel = new MirLabel
            {
                AutoSize = false,
                Location = new Point(20, 100),
                Size = new Size(380, 20),
                DrawFormat = TextFormatFlags.VerticalCenter,
                Parent = this,
                NotControl = true,
                ForeColour = Color.Orange,
                Font = new Font(Settings.FontName, 8F),
                Text = TranslationManager.TranslateIfEnabled("Unclaimed Prizes: 0", Settings.TranslateLotto)
            };

            LastDrawLabel = new MirLabel
            {
                AutoSize = false,
                Location = new Point(20, 125),
                Size = new Size(380, 20),
                DrawFormat = TextFormatFlags.VerticalCenter,
                Parent = this,
                NotControl = true,
                ForeColour = Color.LightBlue,
                Font = new Font(Settings.FontName, 8F),
                Text = TranslationManager.TranslateIfEnabled("Last Draw: -", Settings.TranslateLotto)
            };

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
                Text = TranslationManager.TranslateIfEnabled("My Tickets:", Settings.TranslateLotto)
            };

            // A plain bordered container, not a scrolling control: its rows are child labels that
            // UpdateTicketsDisplay moves and hides to fake scrolling.
            TicketsScroll = new MirControl
            {
                Parent = this,
                Location = new Point(20, 180),
                Size = new Size(380, 150),
                Border = true,
                BorderColour = Color.Gray,
                NotControl = true,
                Enabled = true,
                Visible = true,
                DrawControlTexture = false,  // Don't use control texture to avoid greyish tint
                BackColour = Color.Transparent,  // Transparent background
                Sort = true
            };

            // Scroll buttons for TicketsScroll (positioned above and below the scroll box)
            _ticketsUpButton = new MirButton
            {
                HoverIndex = 198,
                Index = 197,
                PressedIndex = 199,
                Library = Libraries.Prguse2,
                Parent = this,
                Location = new Point(384, 180),
                Size = new Size(16, 24),
                Sound = SoundList.ButtonA,
                NotControl = false,
                Enabled = true,
                Visible = false
            };
            // The arrows start hidden, and UpdateTicketsDisplay shows them only when there are
            // more rows than fit. Stepping up stops at offset 0.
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
                Location = new Point(384, 316),
                Size = new Size(16, 14),
                Sound = SoundList.ButtonA,
                NotControl = false,
                Enabled = true,
                Visible = false
            };
            _ticketsDownButton.Click += (o, e) =>
            {
                // Full height over 20 gives 150 / 20 = 7, the same as UpdateTicketsDisplay's (150
                // - 10) / 20 = 7, so both agree on the last offset. For example, 10 ticket rows
                // give maxScroll 3, so offsets run 0 to 3.
                int maxScroll = Math.Max(0, _ticketLabels.Count - (TicketsScroll.Size.Height / 20));
                if (_ticketsScrollOffset < maxScroll)
                {
                    _ticketsScrollOffset++;
                    UpdateTicketsDisplay();
                }
            };

            // Draw History Section
            DrawHistoryLabel = new MirLabel
            {
                AutoSize = false,
                Location = new Point(20, 380),
                Size = new Size(380, 20),
                DrawFormat = TextFormatFlags.VerticalCenter,
                Parent = this,
                NotControl = true,
                ForeColour = Color.White,
                Font = new Font(Settings.FontName, 9F, FontStyle.Bold),
                Text = TranslationManager.TranslateIfEnabled("Draw History:", Settings.TranslateLotto)
            };

            // Same fake-scrolling container as the ticket list, filled by UpdateDrawHistory with
            // three rows per draw.
            DrawHistoryScroll = new MirControl
            {
                Parent = this,
                Location = new Point(20, 400),
                Size = new Size(380, 150),
                Border = true,
                BorderColour = Color.Gray,
                NotControl = true,
                Enabled = true,
                Visible = true,
                DrawControlTexture = false,  // Don't use control texture to avoid greyish tint
                BackColour = Color.Transparent,  // Transparent background
                Sort = true
            };

            // Scroll buttons for DrawHistoryScroll (positioned above and below the scroll box)
            _drawHistoryUpButton = new MirButton
            {
                HoverIndex = 198,
                Index = 197,
                PressedIndex = 199,
                Library = Libraries.Prguse2,
                Parent = this,
                Location = new Point(384, 400),
                Size = new Size(16, 24),
                Sound = SoundList.ButtonA,
                NotControl = false,
                Enabled = true,
                Visible = false
            };
            _drawHistoryUpButton.Click += (o, e) =>
            {
                if (_drawHistoryScrollOffset > 0)
                {
                    _drawHistoryScrollOffset--;
                    UpdateDrawHistoryDisplay();
                }
            };

            _drawHistoryDownButton = new MirButton
            {
                HoverIndex = 208,
                Index = 207,
                PressedIndex = 209,
                Library = Libraries.Prguse2,
                Parent = this,
                Location = new Point(384, 536),
                Size = new Size(16, 14),
                Sound = SoundList.ButtonA,
                NotControl = false,
                Enabled = true,
                Visible = false
            };
            _drawHistoryDownButton.Click += (o, e) =>
            {
                // With 4 past draws there are 12 rows, so maxScroll is 12 - 7 = 5. The last page
                // then shows rows 5 to 11, which is the final draw's header through its winners
                // line.
                int maxScroll = Math.Max(0, _drawHistoryLabels.Count - (DrawHistoryScroll.Size.Height / 20));
                if (_drawHistoryScrollOffset < maxScroll)
                {
                    _drawHistoryScrollOffset++;
                    UpdateDrawHistoryDisplay();
                }
            };

            // Right side - Ticket Purchase

            TicketTypeLabel = new MirLabel
            {
                Parent = this,
                Location = new Point(420, 60),
                Size = new Size(100, 20),
                Text = TranslationManager.TranslateIfEnabled("Ticket Type:", Settings.TranslateLotto),
                ForeColour = Color.White
            };

            TicketTypeCombo = new MirDropDownBox
            {
                Parent = this,
                Location = new Point(420, 80),
                Size = new Size(380, 20),
                NotControl = false,
                Enabled = true
            };
            // SelectedIndex is copied from _WantedIndex first because OnTicketTypeChanged reads
            // SelectedIndex to decide which type was chosen.
            TicketTypeCombo.ValueChanged += (o, e) =>
            {
                // Ensure the UI shows the correct item matching _WantedIndex
                if (TicketTypeCombo._WantedIndex >= 0 && TicketTypeCombo._WantedIndex < TicketTypeCombo.Items.Count)
                {
                    TicketTypeCombo.SelectedIndex = TicketTypeCombo._WantedIndex;
                }
                OnTicketTypeChanged();
            };
            TicketTypeCombo.BeforeDraw += (o, e) =>
            {
                // Ensure dropdown is on top when opened
                if (TicketTypeCombo.Size.Height > 20)
                {
                    TicketTypeCombo.BringToFront();
                    BringToFront();
                }
            };

            DrawTypeLabel = new MirLabel
            {
                Parent = this,
                Location = new Point(420, 110),
                Size = new Size(100, 20),
                Text = TranslationManager.TranslateIfEnabled("Draw Type:", Settings.TranslateLotto),
                ForeColour = Color.White
            };

            DrawTypeCombo = new MirDropDownBox
            {
                Parent = this,
                Location = new Point(420, 130),
                Size = new Size(380, 20),
                NotControl = false,
                Enabled = true
            };
            // No snapshot exists yet, so this installs an empty item list. The index 0 set next is
            // what UpdateDrawDateOptions later tries to keep when real draws arrive.
            UpdateDrawDateOptions();
            DrawTypeCombo.SelectedIndex = 0;
            // Choosing a draw runs OnDrawTypeChanged, which rebuilds the ticket-type list for that
            // draw and, through OnTicketTypeChanged, clears the current picks.
            DrawTypeCombo.ValueChanged += (o, e) =>
            {
                // Ensure the UI shows the correct item matching _WantedIndex
                if (DrawTypeCombo._WantedIndex >= 0 && DrawTypeCombo._WantedIndex < DrawTypeCombo.Items.Count)
                {
                    DrawTypeCombo.SelectedIndex = DrawTypeCombo._WantedIndex;
                }
                OnDrawTypeChanged();
            };
            // Same open-list check as the ticket-type combo.
            DrawTypeCombo.BeforeDraw += (o, e) =>
            {
                // Ensure dropdown is on top when opened
                if (DrawTypeCombo.Size.Height > 20)
                {
                    DrawTypeCombo.BringToFront();
                    BringToFront();
                }
            };

            // Number Selection Section - Split Panel
            AvailableNumbersLabel = new MirLabel
            {
                Parent = this,
                Location = new Point(420, 160),
                Size = new Size(180, 20),
                Text = TranslationManager.TranslateIfEnabled("Available Numbers:", Settings.TranslateLotto),
                ForeColour = Color.White
            };

            // NotControl is false so the box receives mouse input; its MouseWheel handler depends
            // on that. The selected-numbers box below is set the same way but only scrolls with
            // its arrows.
            AvailableNumbersScroll = new MirControl
            {
                Parent = this,
                Location = new Point(420, 180),
                Size = new Size(180, 150),
                Border = true,
                BorderColour = Color.Gray,
                NotControl = false,
                Enabled = true,
                DrawControlTexture = true,
                BackColour = Color.Transparent  // Transparent background - no grey fill
            };
            AvailableNumbersScroll.MouseWheel += (o, e) =>
            {
                // One wheel notch gives a Delta of plus or minus MouseWheelScrollDelta, so delta
                // is 1 or -1. Scrolling up adds 1 and lowers the offset. The result is clamped to
                // 0 through count - 7; with 45 labels at offset 38, scrolling down stays at 38.
                int delta = e.Delta / SystemInformation.MouseWheelScrollDelta;
                _availableNumbersScrollOffset = Math.Max(0, Math.Min(_availableNumbersScrollOffset - delta,
                    Math.Max(0, _availableNumberLabels.Count - (AvailableNumbersScroll.Size.Height / 20))));
                UpdateAvailableNumbersDisplay();
            };

            // These arrows have no initial Visible setting, so they start shown.
            // UpdateAvailableNumbersDisplay sets their visibility once the list has labels.
            _availableNumbersUpButton = new MirButton
            {
                HoverIndex = 198,
                Index = 197,
                PressedIndex = 199,
                Library = Libraries.Prguse2,
                Parent = this,
                Location = new Point(584, 180), // Moved to align with list start
                Size = new Size(16, 24),
                Sound = SoundList.ButtonA,
                NotControl = false,
                Enabled = true
            };
            _availableNumbersUpButton.Click += (o, e) =>
            {
                if (_availableNumbersScrollOffset > 0)
                {
                    _availableNumbersScrollOffset--;
                    UpdateAvailableNumbersDisplay();
                }
            };

            _availableNumbersDownButton = new MirButton
            {
                HoverIndex = 208,
                Index = 207,
                PressedIndex = 209,
                Library = Libraries.Prguse2,
                Parent = this,
                Location = new Point(584, 316), // Moved to align with list end
                Size = new Size(16, 14),
                Sound = SoundList.ButtonA,
                NotControl = false,
                Enabled = true
            };
            _availableNumbersDownButton.Click += (o, e) =>
            {
                // Uses the same 7-row page as the display code. A range of 1 to 45 with nothing
                // picked gives 45 labels and a maxScroll of 38.
                int maxScroll = Math.Max(0, _availableNumberLabels.Count - (AvailableNumbersScroll.Size.Height / 20));
                if (_availableNumbersScrollOffset < maxScroll)
                {
                    _availableNumbersScrollOffset++;
                    UpdateAvailableNumbersDisplay();
                }
            };

            SelectedNumbersLabel = new MirLabel
            {
                Parent = this,
                Location = new Point(620, 160),
                Size = new Size(180, 20),
                Text = TranslationManager.TranslateIfEnabled("Selected Numbers:", Settings.TranslateLotto),
                ForeColour = Color.White
            };

            SelectedNumbersScroll = new MirControl
            {
                Parent = this,
                Location = new Point(620, 180),
                Size = new Size(180, 150),
                Border = true,
                BorderColour = Color.Gray,
                NotControl = false,
                Enabled = true,
                DrawControlTexture = true,
                BackColour = Color.Transparent  // Transparent background - no grey fill
            };

            _selectedNumbersUpButton = new MirButton
            {
                HoverIndex = 198,
                Index = 197,
                PressedIndex = 199,
                Library = Libraries.Prguse2,
                Parent = this,
                Location = new Point(784, 180), // Moved to align with list start
                Size = new Size(16, 24),
                Sound = SoundList.ButtonA,
                NotControl = false,
                Enabled = true
            };
            _selectedNumbersUpButton.Click += (o, e) =>
            {
                if (_selectedNumbersScrollOffset > 0)
                {
                    _selectedNumbersScrollOffset--;
                    UpdateSelectedNumbersDisplay();
                }
            };

            _selectedNumbersDownButton = new MirButton
            {
                HoverIndex = 208,
                Index = 207,
                PressedIndex = 209,
                Library = Libraries.Prguse2,
                Parent = this,
                Location = new Point(784, 316), // Moved to align with list end
                Size = new Size(16, 14),
                Sound = SoundList.ButtonA,
                NotControl = false,
                Enabled = true
            };
            _selectedNumbersDownButton.Click += (o, e) =>
            {
                // With 6 picks there are only 6 labels, so maxScroll is 0 and the down arrow never
                // moves the list. The arrows matter only when a type needs more than 7 numbers.
                int maxScroll = Math.Max(0, _selectedNumberLabels.Count - (SelectedNumbersScroll.Size.Height / 20));
                if (_selectedNumbersScrollOffset < maxScroll)
                {
                    _selectedNumbersScrollOffset++;
                    UpdateSelectedNumbersDisplay();
                }
            };

            // Numbers Controls
            AddNumberButton = new MirButton
            {
                Parent = this,
                Location = new Point(420, 340),
                Size = new Size(90, 25),
                Text = TranslationManager.TranslateIfEnabled("Add →", Settings.TranslateLotto),
                Sound = SoundList.ButtonA,
                NotControl = false,
                Enabled = true,
                Border = true,
                BorderColour = Color.LightGray,
                BackColour = Color.FromArgb(200, 80, 80, 80),
                CenterText = true
            };
            // Adds the number shown in the top row of the available list, not a highlighted one;
            // the list has no selection state.
            AddNumberButton.Click += (o, e) => AddSelectedNumber();

            QuickPickButton = new MirButton
            {
                Parent = this,
                Location = new Point(520, 340),
                Size = new Size(100, 25),
                Text = TranslationManager.TranslateIfEnabled("Quick Pick", Settings.TranslateLotto),
                Sound = SoundList.ButtonA,
                NotControl = false,
                Enabled = true,
                Border = true,
                BorderColour = Color.LightGray,
                BackColour = Color.FromArgb(200, 80, 80, 80),
                CenterText = true
            };
            // Replaces any picks with a random set of the required size.
            QuickPickButton.Click += (o, e) => QuickPick();

            RemoveNumberButton = new MirButton
            {
                Parent = this,
                Location = new Point(630, 340),
                Size = new Size(90, 25),
                Text = TranslationManager.TranslateIfEnabled("← Remove", Settings.TranslateLotto),
                Sound = SoundList.ButtonA,
                NotControl = false,
                Enabled = true,
                Border = true,
                BorderColour = Color.LightGray,
                BackColour = Color.FromArgb(200, 80, 80, 80),
                CenterText = true
            };
            // Removes the number shown in the top row of the selected list.
            RemoveNumberButton.Click += (o, e) => RemoveSelectedNumber();

            // Price Display
            PriceLabel = new MirLabel
            {
                Parent = this,
                Location = new Point(420, 400),
                Size = new Size(380, 200),
                Text = "Price: 0 gold",
                ForeColour = Color.Gold,
                Font = new Font(Settings.FontName, 9F, FontStyle.Bold),
                AutoSize = false,
                DrawFormat = TextFormatFlags.WordBreak
            };

            // Custom Price Input
            CustomPriceLabel = new MirLabel
            {
                Parent = this,
                Location = new Point(420, 445),
                Size = new Size(100, 20),
                Text = TranslationManager.TranslateIfEnabled("Custom Price:", Settings.TranslateLotto),
                ForeColour = Color.White,
                Visible = false
            };

            // Hidden until a ticket type with AllowCustomPrice is chosen. MaxLength 15 caps input
            // at 999,999,999,999,999, which is below ulong's maximum, so any all-digit entry
            // parses without overflow.
            CustomPriceInput = new MirTextBox
            {
                Parent = this,
                Location = new Point(530, 445),
                Size = new Size(270, 20),
                Visible = false,
                Border = true,
                BorderColour = Color.Gray,
                MaxLength = 15,
                NotControl = false,
                Enabled = true
            };
            // Hooked to the inner text box, so each edit parses the text again and refreshes the
            // price text at once.
            CustomPriceInput.TextBox.TextChanged += (o, e) => OnCustomPriceChanged();

            // Action Buttons
            BuyTicketButton = new MirButton
            {
                Parent = this,
                Location = new Point(420, 510),
                Size = new Size(120, 30),
                Text = TranslationManager.TranslateIfEnabled("Buy Ticket", Settings.TranslateLotto),
                Sound = SoundList.ButtonA,
                NotControl = false,
                Enabled = true,
                Border = true,
                BorderColour = Color.LightGray,
                BackColour = Color.FromArgb(200, 80, 80, 80),
                CenterText = true
            };
            // Sends the purchase at once, with no confirmation step, once BuyTicket's local checks
            // pass.
            BuyTicketButton.Click += (o, e) =>
            {
                BuyTicket();
            };
            // Ensure buy button is on top and clickable
            BuyTicketButton.BringToFront();

            ClaimPrizesButton = new MirButton
            {
                Parent = this,
                Location = new Point(680, 510),
                Size = new Size(120, 30),
                Text = TranslationManager.TranslateIfEnabled("Claim Prizes", Settings.TranslateLotto),
                Sound = SoundList.ButtonA,
                NotControl = false,
                Enabled = true,
                Border = true,
                BorderColour = Color.LightGray,
                BackColour = Color.FromArgb(200, 80, 80, 80),
                CenterText = true
            };
            // Only sends a claim packet; the unclaimed total and ticket states change on the next
            // snapshot.
            ClaimPrizesButton.Click += (o, e) => ClaimPrizes();

            RefreshButton = new MirButton
            {
                Parent = this,
                Location = new Point(550, 510),
                Size = new Size(120, 30),
                Text = TranslationManager.TranslateIfEnabled("Refresh", Settings.TranslateLotto),
                Sound = SoundList.ButtonA,
                NotControl = false,
                Enabled = true,
                Border = true,
                BorderColour = Color.LightGray,
                BackColour = Color.FromArgb(200, 80, 80, 80),
                CenterText = true
            };
            // Sends the same request packet that Show sends when the dialog opens.
            RefreshButton.Click += (o, e) => Refresh();

            // Clear Lost Tickets button
            ClearLostTicketsButton = new MirButton
            {
                Parent = this,
                Location = new Point(20, 340),
                Size = new Size(180, 25),
                Text = TranslationManager.TranslateIfEnabled("Clear Lost Tickets", Settings.TranslateLotto),
                Sound = SoundList.ButtonA,
                NotControl = false,
                Enabled = true,
                ForeColour = Color.Orange,
                Border = true,
                BorderColour = Color.LightGray,
                BackColour = Color.FromArgb(200, 80, 80, 80),
                CenterText = true
            };
            // The clear buttons only send a request tagged "Lost" or "Won"; the ticket list
            // changes with the next snapshot.
            ClearLostTicketsButton.Click += (o, e) => ClearLostTickets();

            // Clear Won Tickets button
            ClearWonTicketsButton = new MirButton
            {
                Parent = this,
                Location = new Point(220, 340),
                Size = new Size(180, 25),
                Text = TranslationManager.TranslateIfEnabled("Clear Won Tickets", Settings.TranslateLotto),
                Sound = SoundList.ButtonA,
                NotControl = false,
                Enabled = true,
                ForeColour = Color.Green,
                Border = true,
                BorderColour = Color.LightGray,
                BackColour = Color.FromArgb(200, 80, 80, 80),
                CenterText = true
            };
            ClearWonTicketsButton.Click += (o, e) => ClearWonTickets();
        }

        /// <summary>
        /// Child controls get the key first. Escape closes the dialog only if nothing consumed the
        /// key and the dialog is showing.
        /// </summary>
        public override void OnKeyDown(KeyEventArgs e)
        {
            base.OnKeyDown(e);

            // Check if Handled property was set, which indicates a control consumed the event
            if (e.Handled)
            {
                return;
            }

            if (e.KeyCode == Keys.Escape && Visible)
            {
                e.Handled = true;
                Hide();
            }
        }

        /// <summary>
        /// Applies a server snapshot. The header labels are filled first, then the draw list, whose
        /// change handler rebuilds the ticket types and clears the picks. Picks and the custom
        /// price are then put back if the same ticket type ended up selected. Last, the history,
        /// ticket and available-number lists are rebuilt. Any exception ends the update silently,
        /// leaving whatever was already drawn.
        /// </summary>
        public void UpdateData(LottoDialogData data)
        {
            try
            {
                // Stored before the null check, so a null snapshot still takes effect. Later picks
                // then do nothing, because GetRequiredNumbers returns 0, and BuyTicket returns
                // without sending.
                _currentData = data;

                if (data == null)
                {
                    return;
                }

                // Picks in progress and the custom price survive a refresh that keeps the ticket type.
                var picks = new List<int>(_selectedNumbers);
                string customPriceText = CustomPriceInput.Text;
                // The type held before the rebuild, compared at the end to decide whether the
                // saved picks still apply.
                int pickedType = _selectedTicketType;

                // Update jackpot
                if (JackpotLabel != null)
                {
                    // N0 adds group separators and drops decimals, so 1234567 shows as 1,234,567
                    // with the current culture's separator.
                    var jackpotText = $"Jackpot: {data.CurrentJackpot:N0} gold";
                    JackpotLabel.Text = TranslationManager.TranslateIfEnabled(jackpotText, Settings.TranslateLotto);
                }

                // Update next draw
                if (NextDrawLabel != null)
                {
                    var nextDrawText = $"Next Draw: {data.NextDrawTime:g}";
                    NextDrawLabel.Text = TranslationManager.TranslateIfEnabled(nextDrawText, Settings.TranslateLotto);
                }

                // Update unclaimed prizes
                if (UnclaimedPrizesLabel != null)
                {
                    var unclaimedText = $"Unclaimed Prizes: {data.UnclaimedPrizes:N0} gold";
                    UnclaimedPrizesLabel.Text = TranslationManager.TranslateIfEnabled(unclaimedText, Settings.TranslateLotto);
                }

                // Update last draw
                if (LastDrawLabel != null)
                {
                    // The last draw is shown only when there is a draw time and at least one
                    // winning number; otherwise the "no draws" text is shown.
                    if (data.LastDrawTime.HasValue && data.LastWinningNumbers != null && data.LastWinningNumbers.Count > 0)
                    {
                        var lastDrawText = $"Last Draw ({data.LastDrawTime.Value:g}): {string.Join(", ", data.LastWinningNumbers)}";
                        LastDrawLabel.Text = TranslationManager.TranslateIfEnabled(lastDrawText, Settings.TranslateLotto);
                    }
                    else
                    {
                        var noDrawText = "Last Draw: No draws yet";
                        LastDrawLabel.Text = TranslationManager.TranslateIfEnabled(noDrawText, Settings.TranslateLotto);
                    }
                }

                // Update available draw dates - this will auto-select first draw type
                if (DrawTypeCombo != null)
                {
                    // Rebuilds the draw items and keeps the chosen position while it is still in
                    // range, so a refresh normally stays on the same draw.
                    UpdateDrawDateOptions();
                    // If we have items and a selection, trigger the change handler
                    if (DrawTypeCombo.Items.Count > 0 && DrawTypeCombo.SelectedIndex >= 0)
                    {
                        // This runs OnDrawTypeChanged, UpdateTicketTypeCombo and then
                        // OnTicketTypeChanged, which empties _selectedNumbers and the custom price
                        // box. That is why both were copied at the start of this method.
                        OnDrawTypeChanged();
                    }
                    else if (string.IsNullOrEmpty(_selectedDrawType) && DrawTypeCombo.Items.Count > 0)
                    {
                        // Auto-select first draw if none selected
                        DrawTypeCombo.SelectedIndex = 0;
                        OnDrawTypeChanged();
                    }
                }

                // Update ticket types (only if no draw type is selected yet, otherwise OnDrawTypeChanged will handle it)
                if (TicketTypeCombo != null)
                {
                    // Only populate all ticket types if no draw date is selected
                    if (DrawTypeCombo == null || DrawTypeCombo.SelectedIndex < 0)
                    {
                        // Fallback for when no draw position is chosen: every ticket type is
                        // listed in order. _ticketTypeIndices is emptied, so OnTicketTypeChanged
                        // uses the combo position itself as the TicketTypes index, which matches
                        // because nothing is filtered out.
                        TicketTypeCombo.Items.Clear();
                        _ticketTypeIndices.Clear();
                        if (data.TicketTypes != null)
                        {
                            foreach (var type in data.TicketTypes)
                            {
                                // "Custom Price" is shown only for a type that allows custom
                                // prices and has no fixed price. A type priced 500 that also
                                // allows custom shows "500 gold".
                                var priceText = type.AllowCustomPrice && type.Price == 0
                                    ? TranslationManager.TranslateIfEnabled("Custom Price", Settings.TranslateLotto)
                                    : $"{type.Price:N0} {TranslationManager.TranslateIfEnabled("gold", Settings.TranslateLotto)}";
                                var typeName = TranslationManager.TranslateIfEnabled(type.Name, Settings.TranslateLotto);
                                var text = $"{typeName} ({type.NumbersRequired} {TranslationManager.TranslateIfEnabled("numbers", Settings.TranslateLotto)}) - {priceText}";
                                TicketTypeCombo.Items.Add(TranslationManager.TranslateIfEnabled(text, Settings.TranslateLotto));
                            }
                        }

                        if (TicketTypeCombo.Items.Count > 0)
                        {
                            TicketTypeCombo.SelectedIndex = 0;
                            OnTicketTypeChanged();
                        }
                    }
                }

                // Example: three numbers picked on type 1 and a refresh that leaves type 1
                // selected brings all three back. If the draw no longer offers type 1, a different
                // type is selected and the picks stay cleared.
                if (_selectedTicketType == pickedType)
                {
                    _selectedNumbers = picks;
                    UpdateSelectedNumbers();
                    CustomPriceInput.Text = customPriceText;
                }

                // Update draw history first (always do this)
                try
                {
                    // Each rebuild has its own catch, so a failure in one list does not stop the
                    // others from refreshing.
                    UpdateDrawHistory();
                }
                catch { }

                // Update tickets and numbers - always do these updates
                try
                {
                    UpdateTicketsList();
                }
                catch { }

                try
                {
                    // Runs after the picks are restored, so restored numbers are left out of the
                    // available pool.
                    UpdateAvailableNumbers();
                }
                catch { }

                // Ensure scroll controls are visible and enabled
                if (TicketsScroll != null)
                {
                    // The list containers are raised, and the row labels are raised by their own
                    // rebuilds; otherwise the containers could be drawn over the rows.
                    TicketsScroll.Visible = true;
                    TicketsScroll.Enabled = true;
                    TicketsScroll.BringToFront();
                    TicketsScroll.Redraw();
                }

                if (DrawHistoryScroll != null)
                {
                    DrawHistoryScroll.Visible = true;
                    DrawHistoryScroll.Enabled = true;
                    DrawHistoryScroll.BringToFront();
                    DrawHistoryScroll.Redraw();
                }

                // Final redraw to ensure everything is visible
                Redraw();
            }
            catch (Exception)
            {
            }
        }

        /// <summary>
        /// Rebuilds the available pool from NumberRange, Min through Max inclusive, skipping picked
        /// numbers. A range of 1 to 45 with 6 picks gives 39 labels. Nothing changes when there is
        /// no snapshot or range.
        /// </summary>
        private void UpdateAvailableNumbers()
        {
            if (_currentData?.NumberRange == null) return;

            // Clear existing labels
            foreach (var label in _availableNumberLabels)
                label.Dispose();
            _availableNumberLabels.Clear();

            // Create labels for all available numbers
            for (int i = _currentData.NumberRange.Min; i <= _currentData.NumberRange.Max; i++)
            {
                if (!_selectedNumbers.Contains(i))
                {
                    var label = new MirLabel
                    {
                        Parent = AvailableNumbersScroll,
                        Location = new Point(5, 0),
                        Size = new Size(150, 18),
                        Text = i.ToString(),
                        ForeColour = Color.White,
                        Border = true,
                        BorderColour = Color.DarkGray,
                        NotControl = false,
                        Enabled = true
                    };
                    // The for-loop variable is shared across iterations, so the handler captures
                    // this copy. Without it every label would select Max + 1.
                    int number = i;
                    label.MouseDown += (o, e) =>
                    {
                        if (e.Button == MouseButtons.Left)
                        {
                            SelectAvailableNumber(number);
                        }
                    };
                    _availableNumberLabels.Add(label);
                }
            }
            // Every rebuild, including one after each single pick, returns the pool to its top
            // page.
            _availableNumbersScrollOffset = 0;
            UpdateAvailableNumbersDisplay();
        }

        /// <summary>
        /// Positions a seven-row window over the pool. (150 - 10) / 20 = 7 rows, starting 5 pixels
        /// down, 20 pixels apart. At offset 3, labels 3 to 9 are shown at y 5, 25, up to 125, and
        /// every other label is hidden.
        /// </summary>
        private void UpdateAvailableNumbersDisplay()
        {
            if (_availableNumberLabels.Count == 0) return;

            int startY = 5;
            int labelHeight = 20;
            int visibleCount = Math.Max(1, (AvailableNumbersScroll.Size.Height - 10) / labelHeight);
            int maxScroll = Math.Max(0, _availableNumberLabels.Count - visibleCount);

            // Ensure scroll offset is within bounds
            _availableNumbersScrollOffset = Math.Min(_availableNumbersScrollOffset, maxScroll);

            // Position visible labels
            for (int i = 0; i < _availableNumberLabels.Count; i++)
            {
                var label = _availableNumberLabels[i];
                // Rows in the window are moved to their slot; all others are only hidden, not
                // removed, so the arrows and AddSelectedNumber can still index them.
                if (i >= _availableNumbersScrollOffset && i < _availableNumbersScrollOffset + visibleCount)
                {
                    label.Location = new Point(5, startY + (i - _availableNumbersScrollOffset) * labelHeight);
                    label.Visible = true;
                }
                else
                {
                    label.Visible = false;
                }
            }

            // Show/hide scroll buttons
            if (_availableNumbersUpButton != null)
                _availableNumbersUpButton.Visible = _availableNumberLabels.Count > visibleCount && _availableNumbersScrollOffset > 0;
            if (_availableNumbersDownButton != null)
                _availableNumbersDownButton.Visible = _availableNumberLabels.Count > visibleCount && _availableNumbersScrollOffset < maxScroll;
        }

        /// <summary>
        /// Adds one number to the picks. Nothing happens once the required count is reached or if
        /// the number is already picked. Example: on a type that needs 6, a seventh click is
        /// ignored.
        /// </summary>
        private void SelectAvailableNumber(int number)
        {
            if (_selectedNumbers == null)
                _selectedNumbers = new List<int>();

            // When no valid type is selected the limit is 0, so every click is ignored.
            if (_selectedNumbers.Count >= GetRequiredNumbers())
                return;

            if (_selectedNumbers.Contains(number))
                return;

            // The selected list, the pool and the price text are all rebuilt after a pick, because
            // the pool hides picked numbers.
            _selectedNumbers.Add(number);
            UpdateSelectedNumbers();
            UpdateAvailableNumbers();
            UpdatePrice();
        }

        /// <summary>
        /// Rebuilds the picked-number labels in ascending order, whatever order they were picked
        /// in. Left-clicking a label removes that number.
        /// </summary>
        private void UpdateSelectedNumbers()
        {
            // Clear existing labels
            foreach (var label in _selectedNumberLabels)
                label.Dispose();
            _selectedNumberLabels.Clear();

            // Create labels for selected numbers (sorted)
            var sortedNumbers = _selectedNumbers.OrderBy(n => n);
            foreach (var number in sortedNumbers)
            {
                var label = new MirLabel
                {
                    Parent = SelectedNumbersScroll,
                    Location = new Point(5, 0),
                    Size = new Size(170, 18),
                    Text = number.ToString(),
                    ForeColour = Color.LightGreen,
                    Border = true,
                    BorderColour = Color.Green,
                    NotControl = false,
                    Enabled = true
                };
                int num = number;
                label.MouseDown += (o, e) =>
                {
                    if (e.Button == MouseButtons.Left)
                    {
                        RemoveNumber(num);
                    }
                };
                _selectedNumberLabels.Add(label);
            }
            // Like the pool, the picked list returns to its first page after every change.
            _selectedNumbersScrollOffset = 0;
            UpdateSelectedNumbersDisplay();
        }

        /// <summary>
        /// Same seven-row window as the pool. It only moves once more than 7 numbers are picked.
        /// </summary>
        private void UpdateSelectedNumbersDisplay()
        {
            if (_selectedNumberLabels.Count == 0) return;

            int startY = 5;
            int labelHeight = 20;
            int visibleCount = Math.Max(1, (SelectedNumbersScroll.Size.Height - 10) / labelHeight);
            int maxScroll = Math.Max(0, _selectedNumberLabels.Count - visibleCount);

            // Ensure scroll offset is within bounds
            _selectedNumbersScrollOffset = Math.Min(_selectedNumbersScrollOffset, maxScroll);

            // Position visible labels
            for (int i = 0; i < _selectedNumberLabels.Count; i++)
            {
                var label = _selectedNumberLabels[i];
                if (i >= _selectedNumbersScrollOffset && i < _selectedNumbersScrollOffset + visibleCount)
                {
                    label.Location = new Point(5, startY + (i - _selectedNumbersScrollOffset) * labelHeight);
                    label.Visible = true;
                }
                else
                {
                    label.Visible = false;
                }
            }

            // Show/hide scroll buttons
            if (_selectedNumbersUpButton != null)
                _selectedNumbersUpButton.Visible = _selectedNumberLabels.Count > visibleCount && _selectedNumbersScrollOffset > 0;
            if (_selectedNumbersDownButton != null)
                _selectedNumbersDownButton.Visible = _selectedNumberLabels.Count > visibleCount && _selectedNumbersScrollOffset < maxScroll;
        }

        /// <summary>
        /// Removes the first matching pick, or does nothing if the number is not picked, then
        /// rebuilds both lists and the price so the number returns to the pool.
        /// </summary>
        private void RemoveNumber(int number)
        {
            _selectedNumbers.Remove(number);
            UpdateSelectedNumbers();
            UpdateAvailableNumbers();
            UpdatePrice();
        }

        /// <summary>
        /// Rebuilds the ticket rows from _currentData.Tickets. When there is a snapshot but no
        /// ticket list, or the ticket list is empty, one gray placeholder row is added instead.
        /// With no snapshot the list is simply emptied.
        /// </summary>
        private void UpdateTicketsList()
        {
            foreach (var label in _ticketLabels)
                label.Dispose();
            _ticketLabels.Clear();

            // Old rows are disposed before this check, so even the no-snapshot case clears the
            // list.
            if (_currentData?.Tickets == null || TicketsScroll == null)
            {
                // Show "No tickets" label even if no data
                if (TicketsScroll != null && _currentData != null)
                {
                    MirLabel noTicketsLabel = new MirLabel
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
                        Font = new Font(Settings.FontName, 8F)
                    };
                    _ticketLabels.Add(noTicketsLabel);
                }
                return;
            }

            // Newest draw date first, so the first page shows the most recent tickets.
            foreach (var ticket in _currentData.Tickets.OrderByDescending(t => t.DrawDate))
            {
                string status;
                Color statusColor;
                // Status is checked in a fixed order: claimed, then lost, then won, then pending.
                // A claimed winning ticket therefore shows as claimed, and a ticket with no prize
                // and Matches other than -1 shows as pending.
                if (ticket.Claimed)
                {
                    status = TranslationManager.TranslateIfEnabled("✓ Claimed", Settings.TranslateLotto);
                    statusColor = Color.Gray;
                }
                else if (ticket.Matches == -1)
                {
                    // Only a Matches value of exactly -1 marks a ticket as lost.
                    status = TranslationManager.TranslateIfEnabled("❌ Lost", Settings.TranslateLotto);
                    statusColor = Color.Red;
                }
                else if (ticket.PrizeAmount > 0)
                {
                    var winText = $"{TranslationManager.TranslateIfEnabled("Won", Settings.TranslateLotto)} {ticket.PrizeAmount:N0}!";
                    status = TranslationManager.TranslateIfEnabled($"💰 {winText}", Settings.TranslateLotto);
                    statusColor = Color.Gold;
                }
                else
                {
                    status = TranslationManager.TranslateIfEnabled("Pending", Settings.TranslateLotto);
                    statusColor = Color.White;
                }

                // Numbers are shown ascending. In the date format the "/" is replaced by the
                // current culture's date separator.
                string numbersStr = string.Join(", ", ticket.Numbers.OrderBy(n => n));
                string dateStr = ticket.DrawDate.ToString("dd/MM/yyyy");
                string text = $"[{dateStr}] {numbersStr} - {status}";

                var label = new MirLabel
                {
                    Parent = TicketsScroll,
                    Location = new Point(5, 0), // Temporary position, will be set by UpdateTicketsDisplay
                    Size = new Size(355, 18),
                    Text = text,
                    ForeColour = statusColor,
                    Border = true,
                    BorderColour = Color.DarkGray,
                    NotControl = true,
                    BackColour = Color.Transparent,
                    AutoSize = false,
                    Enabled = true,
                    Visible = true,
                    Sort = true,
                    Font = new Font(Settings.FontName, 8F)
                };
                // Ensure label is on top of the scroll control
                label.BringToFront();
                _ticketLabels.Add(label);
            }

            // If no tickets, show a message
            if (_ticketLabels.Count == 0)
            {
                // Reached when Tickets exists but holds no entries.
                MirLabel noTicketsLabel = new MirLabel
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
                    Font = new Font(Settings.FontName, 8F)
                };
                _ticketLabels.Add(noTicketsLabel);
            }

            // A rebuild always returns the ticket list to its first page.
            _ticketsScrollOffset = 0;
            UpdateTicketsDisplay();

            // Ensure scroll control is visible
            if (TicketsScroll != null)
            {
                TicketsScroll.Visible = true;
                TicketsScroll.Enabled = true;
                TicketsScroll.Redraw();
            }
        }

        /// <summary>
        /// Positions a seven-row window over the ticket rows, the same way as the number lists.
        /// Each visible row is also re-enabled, reparented if needed and raised. The arrows are
        /// shown only when a move in their direction is possible. Example: 10 rows at offset 2 show
        /// rows 2 to 8, with both arrows visible.
        /// </summary>
        private void UpdateTicketsDisplay()
        {
            if (_ticketLabels.Count == 0) return;

            if (TicketsScroll == null) return;

            int startY = 5;
            int labelHeight = 20;
            // Calculate visible count based on scroll box height
            // Reserve space at top (5px) and bottom (5px) for proper padding
            int availableHeight = TicketsScroll.Size.Height - 10;
            int visibleCount = Math.Max(1, availableHeight / labelHeight);
            int maxScroll = Math.Max(0, _ticketLabels.Count - visibleCount);

            // Ensure scroll offset is within bounds
            _ticketsScrollOffset = Math.Min(_ticketsScrollOffset, maxScroll);

            // Position visible labels
            for (int i = 0; i < _ticketLabels.Count; i++)
            {
                var label = _ticketLabels[i];
                if (label != null)
                {
                    if (i >= _ticketsScrollOffset && i < _ticketsScrollOffset + visibleCount)
                    {
                        // Calculate Y position: start at top padding (5px) and add offset
                        int yPos = startY + ((i - _ticketsScrollOffset) * labelHeight);
                        label.Location = new Point(5, yPos);
                        label.Visible = true;
                        label.Enabled = true;
                        label.Sort = true;
                        // Ensure parent is correct
                        if (label.Parent != TicketsScroll)
                        {
                            // Puts a row back under the ticket container if its parent has
                            // changed, so its position is measured inside the box.
                            label.Parent = TicketsScroll;
                        }
                        // Ensure label is on top of the scroll control
                        label.BringToFront();
                        label.Redraw();
                    }
                    else
                    {
                        label.Visible = false;
                    }
                }
            }

            // Show/hide scroll buttons
            if (_ticketsUpButton != null)
                _ticketsUpButton.Visible = _ticketLabels.Count > visibleCount && _ticketsScrollOffset > 0;
            if (_ticketsDownButton != null)
                _ticketsDownButton.Visible = _ticketLabels.Count > visibleCount && _ticketsScrollOffset < maxScroll;

            TicketsScroll.Redraw();
        }

        /// <summary>
        /// Handles a new ticket-type position. It maps the position to a TicketTypes index, clears
        /// the picks, rebuilds both number lists, shows or hides the custom price box for that
        /// type, and refreshes the price. A position below 0 changes nothing.
        /// </summary>
        private void OnTicketTypeChanged()
        {
            if (TicketTypeCombo == null)
                return;

            // Read directly from SelectedIndex (which reflects _WantedIndex when changed by user)
            int selectedIndex = TicketTypeCombo.SelectedIndex;
            if (selectedIndex >= 0)
            {
                // The combo's position is mapped to its index in _currentData.TicketTypes.
                _selectedTicketType = selectedIndex < _ticketTypeIndices.Count ? _ticketTypeIndices[selectedIndex] : selectedIndex;
                // Clear selected numbers when ticket type changes
                if (_selectedNumbers == null)
                    _selectedNumbers = new List<int>();
                // Picks are always cleared here, even when the same type is chosen again.
                // UpdateData depends on this and restores them afterwards.
                _selectedNumbers.Clear();
                UpdateSelectedNumbers();
                UpdateAvailableNumbers();

                // Show/hide custom price input and update pricing info
                if (_currentData?.TicketTypes != null && _selectedTicketType >= 0 && _selectedTicketType < _currentData.TicketTypes.Count)
                {
                    var ticketType = _currentData.TicketTypes[_selectedTicketType];
                    bool allowCustom = ticketType.AllowCustomPrice;
                    if (CustomPriceLabel != null)
                        CustomPriceLabel.Visible = allowCustom;
                    if (CustomPriceInput != null)
                        CustomPriceInput.Visible = allowCustom;

                    if (allowCustom)
                    {
                        // Clear the input if switching ticket types
                        if (CustomPriceInput != null)
                        {
                            // The price box is cleared only when the new type accepts a custom
                            // price. Otherwise _customPrice may keep its old value, but
                            // UpdatePrice and BuyTicket ignore it because both check
                            // AllowCustomPrice.
                            CustomPriceInput.TextBox.Text = "";
                            _customPrice = 0;
                        }
                    }
                }
                else
                {
                    if (CustomPriceLabel != null)
                        CustomPriceLabel.Visible = false;
                    if (CustomPriceInput != null)
                        CustomPriceInput.Visible = false;
                }

                UpdatePrice();
            }
        }

        /// <summary>
        /// Any text that is not a plain non-negative whole number, including an empty box, sets the
        /// custom price to 0. For a type with no fixed price, UpdatePrice then asks for a custom
        /// price.
        /// </summary>
        private void OnCustomPriceChanged()
        {
            if (ulong.TryParse(CustomPriceInput.TextBox.Text, out ulong price))
            {
                _customPrice = price;
                UpdatePrice();
            }
            else
            {
                _customPrice = 0;
                UpdatePrice();
            }
        }

        /// <summary>
        /// Rebuilds the draw items from AvailableDrawDates, one item per entry and in the same
        /// order. OnDrawTypeChanged relies on this to use the combo position as the index into
        /// AvailableDrawDates. With no snapshot or no dates the list is emptied.
        /// </summary>
        private void UpdateDrawDateOptions()
        {
            if (DrawTypeCombo == null)
                return;

            var drawOptions = new List<string>();

            // Use available draw dates from server if available
            if (_currentData?.AvailableDrawDates != null && _currentData.AvailableDrawDates.Count > 0)
            {
                foreach (var drawDate in _currentData.AvailableDrawDates)
                {
                    // Use the display text from server which includes [LimitedTime] tags
                    if (!string.IsNullOrEmpty(drawDate.DisplayText))
                    {
                        // The server's display text is preferred. Without it the item is built
                        // from the draw's date, weekday and hour.
                        var translatedText = TranslationManager.TranslateIfEnabled(drawDate.DisplayText, Settings.TranslateLotto);
                        drawOptions.Add(translatedText);
                    }
                    else
                    {
                        // Fallback to formatted date
                        var displayText = $"{drawDate.DrawDateTime:dd/MM/yyyy} ({drawDate.DrawDateTime.DayOfWeek}) at {drawDate.DrawDateTime:HH:mm}";
                        displayText = TranslationManager.TranslateIfEnabled(displayText, Settings.TranslateLotto);
                        drawOptions.Add(displayText);
                    }
                }
            }

            // The old position is kept only while it is still below the new item count. Example:
            // position 2 survives a list of 3 draws but not a list of 2.
            int selected = DrawTypeCombo.SelectedIndex;
            DrawTypeCombo.Items = drawOptions;
            // A refresh keeps the chosen draw while it is still offered.
            if (selected < drawOptions.Count)
                DrawTypeCombo.SelectedIndex = selected;
        }

        /// <summary>
        /// Finds the chosen draw, records its date and the ticket types it allows, then rebuilds
        /// the ticket-type list. An out-of-range position falls back to the first draw. With no
        /// draws at all, the draw fields keep their old values and every ticket type is listed.
        /// </summary>
        private void OnDrawTypeChanged()
        {
            if (DrawTypeCombo == null)
                return;

            // Read directly from SelectedIndex (which reflects _WantedIndex when changed by user)
            int index = DrawTypeCombo.SelectedIndex;
            List<string> allowedTicketTypes = null;

            // Get selected draw date from available draw dates
            if (index >= 0 && index < DrawTypeCombo.Items.Count &&
                _currentData?.AvailableDrawDates != null && index < _currentData.AvailableDrawDates.Count)
            {
                var selectedDrawDate = _currentData.AvailableDrawDates[index];
                _selectedDrawDate = selectedDrawDate.DrawDateTime;
                // The draw's date in year-month-day form with the time dropped; BuyTicket sends it
                // as DrawType.
                _selectedDrawType = selectedDrawDate.DrawDateTime.ToString("yyyy-MM-dd");
                allowedTicketTypes = selectedDrawDate.AllowedTicketTypes;
            }
            else if (DrawTypeCombo.Items.Count > 0)
            {
                // Default to first option if none selected
                if (_currentData?.AvailableDrawDates != null && _currentData.AvailableDrawDates.Count > 0)
                {
                    // Used when the combo has items but its position does not match a draw.
                    var firstDrawDate = _currentData.AvailableDrawDates[0];
                    _selectedDrawDate = firstDrawDate.DrawDateTime;
                    _selectedDrawType = firstDrawDate.DrawDateTime.ToString("yyyy-MM-dd");
                    allowedTicketTypes = firstDrawDate.AllowedTicketTypes;
                }
            }

            // Update ticket types dropdown based on available options
            UpdateTicketTypeCombo(allowedTicketTypes);
        }

        /// <summary>
        /// Lists only the ticket types the draw allows; a null or empty allow-list means every
        /// type. Combo positions are mapped to TicketTypes indices in _ticketTypeIndices. The
        /// previous type is kept if it is still offered, otherwise the first offered type is
        /// selected. Then OnTicketTypeChanged runs.
        /// </summary>
        private void UpdateTicketTypeCombo(List<string> allowedTicketTypes)
        {
            if (TicketTypeCombo == null || _currentData?.TicketTypes == null)
                return;

            string previouslySelectedType = null;
            if (_selectedTicketType >= 0 && _selectedTicketType < _currentData.TicketTypes.Count)
            {
                // The previous type is remembered by name, because its combo position can shift
                // once the list is filtered.
                previouslySelectedType = _currentData.TicketTypes[_selectedTicketType].Name;
            }

            var ticketTypeItems = new List<string>();
            List<int> availableTypeIndices = new List<int>();

            for (int i = 0; i < _currentData.TicketTypes.Count; i++)
            {
                var type = _currentData.TicketTypes[i];

                // Check if this ticket type is allowed for the selected draw
                if (allowedTicketTypes == null || allowedTicketTypes.Count == 0 || allowedTicketTypes.Contains(type.Name))
                {
                    // Same caption format as the unfiltered list in UpdateData, so a type reads
                    // the same in both paths.
                    var priceText = type.AllowCustomPrice && type.Price == 0
                        ? TranslationManager.TranslateIfEnabled("Custom Price", Settings.TranslateLotto)
                        : $"{type.Price:N0} {TranslationManager.TranslateIfEnabled("gold", Settings.TranslateLotto)}";
                    var typeName = TranslationManager.TranslateIfEnabled(type.Name, Settings.TranslateLotto);
                    var text = $"{typeName} ({type.NumbersRequired} {TranslationManager.TranslateIfEnabled("numbers", Settings.TranslateLotto)}) - {priceText}";
                    text = TranslationManager.TranslateIfEnabled(text, Settings.TranslateLotto);
                    ticketTypeItems.Add(text);
                    availableTypeIndices.Add(i);
                }
            }

            // The items and the position map are replaced together, so a combo position always
            // indexes the matching map entry.
            TicketTypeCombo.Items = ticketTypeItems;
            _ticketTypeIndices = availableTypeIndices;

            // Try to preserve selection if the previously selected type is still available
            if (availableTypeIndices.Count > 0)
            {
                if (previouslySelectedType != null)
                {
                    for (int i = 0; i < availableTypeIndices.Count; i++)
                    {
                        int idx = availableTypeIndices[i];
                        // Example: types A, B, C with the draw allowing B and C give items [B, C]
                        // and map [1, 2]. If B was selected before, combo position 0 is chosen and
                        // _selectedTicketType becomes 1.
                        if (idx < _currentData.TicketTypes.Count && _currentData.TicketTypes[idx].Name == previouslySelectedType)
                        {
                            TicketTypeCombo.SelectedIndex = i;
                            _selectedTicketType = idx;
                            break;
                        }
                    }
                }

                // If the previous type was not matched and no position is selected, the first
                // offered type is chosen.
                if (TicketTypeCombo.SelectedIndex < 0)
                {
                    TicketTypeCombo.SelectedIndex = 0;
                    _selectedTicketType = availableTypeIndices[0];
                }
            }
            else
            {
                // The draw offers no type at all, so picking and buying are blocked until another
                // draw is chosen.
                TicketTypeCombo.SelectedIndex = -1;
                _selectedTicketType = -1;
            }

            // Trigger change event
            if (_selectedTicketType >= 0)
            {
                // Runs only when a type was found, so that picks and the price follow the new
                // type.
                OnTicketTypeChanged();
            }
        }

        /// <summary>
        /// How many numbers the selected type needs, or 0 when there is no snapshot or no valid
        /// type. The 0 blocks manual picks and makes QuickPick refuse.
        /// </summary>
        private int GetRequiredNumbers()
        {
            if (_currentData?.TicketTypes == null || _selectedTicketType < 0 || _selectedTicketType >= _currentData.TicketTypes.Count)
                return 0;
            return _currentData.TicketTypes[_selectedTicketType].NumbersRequired;
        }

        // The buttons move the number at the top of each list's visible page (set by its arrows or the wheel).
        private void AddSelectedNumber()
        {
            // Reads the number from the top row of the current page. An empty pool fails the
            // bounds check and nothing happens.
            if (_availableNumbersScrollOffset < _availableNumberLabels.Count)
                SelectAvailableNumber(int.Parse(_availableNumberLabels[_availableNumbersScrollOffset].Text));
        }

        private void RemoveSelectedNumber()
        {
            // Same as adding, but for the top row of the picked list.
            if (_selectedNumbersScrollOffset < _selectedNumberLabels.Count)
                RemoveNumber(int.Parse(_selectedNumberLabels[_selectedNumbersScrollOffset].Text));
        }

        /// <summary>
        /// Replaces the picks with the required count of distinct random numbers from the whole
        /// range. Manual picks are discarded first, even when the method then refuses because no
        /// type is selected.
        /// </summary>
        private void QuickPick()
        {
            // Clear existing selection
            if (_selectedNumbers == null)
                _selectedNumbers = new List<int>();
            _selectedNumbers.Clear();
            UpdateSelectedNumbers();

            int required = GetRequiredNumbers();
            // The selection was already cleared above, so a refusal here still leaves the player
            // with no picks.
            if (_currentData?.NumberRange == null || required == 0)
            {
                GameScene.Scene.ChatDialog.ReceiveChat("Please select a ticket type first!", ChatType.System);
                return;
            }

            // Create a list of all available numbers
            var availableNumbers = new List<int>();
            // The pool is the whole inclusive range, so every picked number is within range.
            for (int i = _currentData.NumberRange.Min; i <= _currentData.NumberRange.Max; i++)
            {
                availableNumbers.Add(i);
            }

            var random = new Random();
            _selectedNumbers.Clear();

            // Randomly select the required number of unique numbers
            for (int i = 0; i < required && availableNumbers.Count > 0; i++)
            {
                // Each chosen entry is removed from the pool, so picks never repeat. Example: for
                // a range of 1 to 10 and 3 numbers, the draws come from 10, then 9, then 8
                // remaining entries.
                int randomIndex = random.Next(availableNumbers.Count);
                int selectedNumber = availableNumbers[randomIndex];
                availableNumbers.RemoveAt(randomIndex);
                _selectedNumbers.Add(selectedNumber);
            }

            // Verify we got the right count
            if (_selectedNumbers.Count != required)
            {
                // The count can fall short only when the range holds fewer numbers than required.
                // The pool is then refilled and drawn from again in the same way.
                GameScene.Scene.ChatDialog.ReceiveChat(
                    $"Quick Pick error: Expected {required} numbers but got {_selectedNumbers.Count}. Trying again...",
                    ChatType.System);

                // Try again with fresh selection
                _selectedNumbers.Clear();
                availableNumbers.Clear();
                for (int i = _currentData.NumberRange.Min; i <= _currentData.NumberRange.Max; i++)
                {
                    availableNumbers.Add(i);
                }

                for (int i = 0; i < required && availableNumbers.Count > 0; i++)
                {
                    int randomIndex = random.Next(availableNumbers.Count);
                    int selectedNumber = availableNumbers[randomIndex];
                    availableNumbers.RemoveAt(randomIndex);
                    _selectedNumbers.Add(selectedNumber);
                }
            }

            // Both lists and the price text are rebuilt once, after the final set is drawn.
            UpdateSelectedNumbers();
            UpdateAvailableNumbers();
            UpdatePrice();
        }

        /// <summary>
        /// Writes the price, and any prize details, into PriceLabel from the selected type. A
        /// custom price applies only if the type allows it and it is above 0. Otherwise a fixed
        /// price above 0 is used. Otherwise the label asks for a custom price. For a priced type, a
        /// multiplier above 1 shows a single top prize, and without one the prize tiers are listed.
        /// </summary>
        private void UpdatePrice()
        {
            if (_currentData?.TicketTypes == null || _selectedTicketType < 0 || _selectedTicketType >= _currentData.TicketTypes.Count)
            {
                var priceText = "Price: 0 " + TranslationManager.TranslateIfEnabled("gold", Settings.TranslateLotto);
                PriceLabel.Text = TranslationManager.TranslateIfEnabled(priceText, Settings.TranslateLotto);
                return;
            }

            var type = _currentData.TicketTypes[_selectedTicketType];
            ulong price = 0;
            var priceInfo = new List<string>();

            // A positive custom price wins over the type's fixed price, which matches the amount
            // BuyTicket sends.
            if (type.AllowCustomPrice && _customPrice > 0)
            {
                price = _customPrice;

                // Show prize tiers or multiplier info
                // Check for multiplier first (multiplier takes priority)
                if (type.PrizeMultiplier > 1.0)
                {
                    // Top prize is price times multiplier, cut down to a whole number. Example: a
                    // custom price of 1,000 with multiplier 2.5 shows "Win: 2,500 gold".
                    var maxPrize = (ulong)(_customPrice * type.PrizeMultiplier);
                    var priceText = $"Price: {price:N0} {TranslationManager.TranslateIfEnabled("gold", Settings.TranslateLotto)}";
                    priceInfo.Add(TranslationManager.TranslateIfEnabled(priceText, Settings.TranslateLotto));
                    var winText = $"Win: {maxPrize:N0} {TranslationManager.TranslateIfEnabled("gold", Settings.TranslateLotto)} {TranslationManager.TranslateIfEnabled("if all match", Settings.TranslateLotto)}";
                    priceInfo.Add(TranslationManager.TranslateIfEnabled(winText, Settings.TranslateLotto));
                }
                else if (type.PrizeTiers != null && type.PrizeTiers.Count > 0)
                {
                    priceInfo.Add($"Price: {price:N0} gold");
                    // Tiers are listed from most matches to fewest. A tier of type "Jackpot" shows
                    // the live CurrentJackpot instead of a fixed amount.
                    foreach (var tier in type.PrizeTiers.OrderByDescending(pt => pt.Matches).ToList())
                    {
                        if (tier.PrizeType == "Jackpot" && _currentData != null)
                        {
                            var jackpotText = $"Match {tier.Matches} = {_currentData.CurrentJackpot:N0} {TranslationManager.TranslateIfEnabled("gold", Settings.TranslateLotto)} {TranslationManager.TranslateIfEnabled("Jackpot", Settings.TranslateLotto)}";
                            priceInfo.Add(TranslationManager.TranslateIfEnabled(jackpotText, Settings.TranslateLotto));
                        }
                        else if (tier.PrizeGold > 0)
                        {
                            // A non-jackpot tier is listed only if it pays more than 0 gold.
                            var prizeText = $"Match {tier.Matches} = {tier.PrizeGold:N0} {TranslationManager.TranslateIfEnabled("gold", Settings.TranslateLotto)}";
                            priceInfo.Add(TranslationManager.TranslateIfEnabled(prizeText, Settings.TranslateLotto));
                        }
                    }
                }
            }
            else if (type.Price > 0)
            {
                // Same multiplier and tier display as the custom branch, based on the fixed price.
                price = type.Price;

                // Show prize tiers or multiplier info
                // Check for multiplier first (multiplier takes priority)
                if (type.PrizeMultiplier > 1.0)
                {
                    var maxPrize = (ulong)(type.Price * type.PrizeMultiplier);
                    var priceText = $"Price: {price:N0} {TranslationManager.TranslateIfEnabled("gold", Settings.TranslateLotto)}";
                    priceInfo.Add(TranslationManager.TranslateIfEnabled(priceText, Settings.TranslateLotto));
                    var winText = $"Win: {maxPrize:N0} {TranslationManager.TranslateIfEnabled("gold", Settings.TranslateLotto)} {TranslationManager.TranslateIfEnabled("if all match", Settings.TranslateLotto)}";
                    priceInfo.Add(TranslationManager.TranslateIfEnabled(winText, Settings.TranslateLotto));
                }
                else if (type.PrizeTiers != null && type.PrizeTiers.Count > 0)
                {
                    priceInfo.Add($"Price: {price:N0} gold");
                    foreach (var tier in type.PrizeTiers.OrderByDescending(pt => pt.Matches).ToList())
                    {
                        if (tier.PrizeType == "Jackpot" && _currentData != null)
                        {
                            var jackpotText = $"Match {tier.Matches} = {_currentData.CurrentJackpot:N0} {TranslationManager.TranslateIfEnabled("gold", Settings.TranslateLotto)} {TranslationManager.TranslateIfEnabled("Jackpot", Settings.TranslateLotto)}";
                            priceInfo.Add(TranslationManager.TranslateIfEnabled(jackpotText, Settings.TranslateLotto));
                        }
                        else if (tier.PrizeGold > 0)
                        {
                            var prizeText = $"Match {tier.Matches} = {tier.PrizeGold:N0} {TranslationManager.TranslateIfEnabled("gold", Settings.TranslateLotto)}";
                            priceInfo.Add(TranslationManager.TranslateIfEnabled(prizeText, Settings.TranslateLotto));
                        }
                    }
                }
            }
            else
            {
                // Reached when there is no positive custom price and no fixed price, so a
                // custom-only type shows this until a number is typed.
                var priceText = "Price: " + TranslationManager.TranslateIfEnabled("Enter custom price", Settings.TranslateLotto);
                PriceLabel.Text = TranslationManager.TranslateIfEnabled(priceText, Settings.TranslateLotto);
                return;
            }

            // The detail list is empty only when the type has neither a multiplier above 1 nor any
            // tiers; then a single price line is shown.
            if (priceInfo.Count == 0)
            {
                var priceText = $"Price: {price:N0} {TranslationManager.TranslateIfEnabled("gold", Settings.TranslateLotto)}";
                PriceLabel.Text = TranslationManager.TranslateIfEnabled(priceText, Settings.TranslateLotto);
            }
            else
            {
                PriceLabel.Text = string.Join("\n", priceInfo);
            }
        }

        /// <summary>
        /// Checks the purchase locally and, if it passes, enqueues BuyLottoTicket. It needs a
        /// snapshot, a valid type, a chosen draw and exactly the required count of in-range
        /// distinct numbers. A custom-only type also needs a custom price. Failures post a chat
        /// message or just return, and the picks are kept.
        /// </summary>
        private void BuyTicket()
        {
            // Basic validation - server will do the rest
            if (_currentData == null)
            {
                return;
            }

            if (_selectedTicketType < 0 || _selectedTicketType >= _currentData.TicketTypes.Count)
            {
                return;
            }

            // Ensure draw type is set
            if (string.IsNullOrEmpty(_selectedDrawType))
            {
                return;
            }

            var ticketType = _currentData.TicketTypes[_selectedTicketType];

            // Ensure selected numbers exist and are unique
            if (_selectedNumbers == null)
                _selectedNumbers = new List<int>();

            // Remove duplicates and validate range before sending
            if (_currentData?.NumberRange != null)
            {
                // Out-of-range numbers and repeats are dropped. Example: picks 3, 3, 60 in a range
                // of 1 to 45 shrink to just 3, which then fails the count check.
                _selectedNumbers = _selectedNumbers
                    .Where(n => n >= _currentData.NumberRange.Min && n <= _currentData.NumberRange.Max)
                    .Distinct()
                    .ToList();
            }
            else
            {
                _selectedNumbers = _selectedNumbers.Distinct().ToList();
            }

            // Final validation - must have exact count
            if (_selectedNumbers.Count != ticketType.NumbersRequired)
            {
                // The picked list is rebuilt so it shows the cleaned-up picks.
                GameScene.Scene.ChatDialog.ReceiveChat($"You must select exactly {ticketType.NumbersRequired} numbers! (Currently: {_selectedNumbers.Count} after cleanup)", ChatType.System);
                // Force refresh to show current state
                UpdateSelectedNumbers();
                return;
            }

            // Double-check for duplicates
            if (_selectedNumbers.Count != _selectedNumbers.Distinct().Count())
            {
                GameScene.Scene.ChatDialog.ReceiveChat("Error: Duplicate numbers detected!", ChatType.System);
                // Remove duplicates and refresh
                _selectedNumbers = _selectedNumbers.Distinct().ToList();
                UpdateSelectedNumbers();
                return;
            }

            var drawDateTime = _selectedDrawDate;

            // Determine custom price
            ulong finalPrice = 0;
            // The custom price is sent only for types that allow it and only when above 0. A
            // custom-only type with no price entered is stopped here. Any other type sends 0.
            // Example: a type priced 500 that allows custom, with an empty box, sends 0.
            if (ticketType.AllowCustomPrice)
            {
                if (_customPrice > 0)
                {
                    finalPrice = _customPrice;
                }
                else if (ticketType.Price == 0)
                {
                    GameScene.Scene.ChatDialog.ReceiveChat("Please enter a custom price!", ChatType.System);
                    return;
                }
            }

            // Create a new list copy of the selected numbers
            var numbersToSend = new List<int>(_selectedNumbers);

            // No confirmation - just purchase immediately
            Network.Enqueue(new ClientPackets.BuyLottoTicket
            {
                NumbersRequired = ticketType.NumbersRequired,
                Numbers = numbersToSend,
                DrawDate = drawDateTime,
                DrawType = _selectedDrawType,
                CustomPrice = finalPrice
            });

            // The packet holds its own copy of the numbers, so clearing the picks here cannot
            // empty the list being sent. The price box and picks are reset for the next ticket.
            _selectedNumbers.Clear();
            _customPrice = 0;
            if (CustomPriceInput != null)
                CustomPriceInput.TextBox.Text = "";
            UpdateSelectedNumbers();
            UpdateAvailableNumbers();
        }

        /// <summary>
        /// Rebuilds the history rows from _currentData.DrawHistory, newest draw first, three rows
        /// per draw: date and type, winning numbers, then winners. A missing or empty history gives
        /// one gray placeholder row. With no snapshot the list is simply emptied.
        /// </summary>
        private void UpdateDrawHistory()
        {
            foreach (var label in _drawHistoryLabels)
                label.Dispose();
            _drawHistoryLabels.Clear();

            if (_currentData?.DrawHistory == null || DrawHistoryScroll == null)
            {
                // Show "No history" label even if no data
                if (DrawHistoryScroll != null && _currentData != null)
                {
                    MirLabel noHistoryLabel = new MirLabel
                    {
                        Parent = DrawHistoryScroll,
                        Location = new Point(5, 5),
                        Size = new Size(355, 18),
                        Text = "No draw history yet.",
                        ForeColour = Color.Gray,
                        NotControl = true,
                        BackColour = Color.Transparent,
                        AutoSize = false,
                        Enabled = true,
                        Visible = true,
                        Font = new Font(Settings.FontName, 8F)
                    };
                    _drawHistoryLabels.Add(noHistoryLabel);
                }
                return;
            }

            // Sorted by draw time, newest first. The draw's own winning-number order is kept, not
            // sorted.
            foreach (var history in _currentData.DrawHistory.OrderByDescending(h => h.DrawTime))
            {
                var numbersStr1 = string.Join(", ", history.WinningNumbers);
                // A draw with a jackpot winner is tagged and its header is drawn in gold.
                var jackpotStr1 = history.HadJackpotWinner ? " [JACKPOT!]" : "";

                var labelText1 = $"{history.DrawTime:MM/dd HH:mm} - {history.DrawType}{jackpotStr1}";
                var label1 = new MirLabel
                {
                    Parent = DrawHistoryScroll,
                    Location = new Point(5, 0), // Temporary position
                    Size = new Size(355, 18),
                    Text = TranslationManager.TranslateIfEnabled(labelText1, Settings.TranslateLotto),
                    ForeColour = history.HadJackpotWinner ? Color.Gold : Color.LightBlue,
                    NotControl = true,
                    BackColour = Color.Transparent,
                    AutoSize = false,
                    Enabled = true,
                    Visible = true,
                    Sort = true,
                    Font = new Font(Settings.FontName, 8F)
                };
                label1.BringToFront();
                _drawHistoryLabels.Add(label1);

                var labelText2 = "  " + TranslationManager.TranslateIfEnabled("Numbers", Settings.TranslateLotto) + ": " + numbersStr1;
                labelText2 = TranslationManager.TranslateIfEnabled(labelText2, Settings.TranslateLotto);
                var label2 = new MirLabel
                {
                    Parent = DrawHistoryScroll,
                    Location = new Point(5, 0), // Temporary position
                    Size = new Size(355, 18),
                    Text = labelText2,
                    ForeColour = Color.White,
                    NotControl = true,
                    BackColour = Color.Transparent,
                    AutoSize = false,
                    Enabled = true,
                    Visible = true,
                    Sort = true,
                    Font = new Font(Settings.FontName, 8F)
                };
                label2.BringToFront();
                _drawHistoryLabels.Add(label2);

                string winnerText;
                // A zero winner count shows "No winners". A winners list is grouped by match
                // count, largest first. Example: winners with 4, 3 and 3 matches read "1 player
                // got 4 numbers, 2 player got 3 numbers". Otherwise only the count is shown.
                if (history.WinnerCount == 0)
                {
                    winnerText = "  " + TranslationManager.TranslateIfEnabled("No winners", Settings.TranslateLotto);
                }
                else if (history.Winners != null && history.Winners.Count > 0)
                {
                    // Group winners by matches
                    var groupedWinners = history.Winners.GroupBy(w => w.Matches).OrderByDescending(g => g.Key).ToList();
                    var winnerDetails = new List<string>();
                    foreach (var group in groupedWinners)
                    {
                        int count = group.Count();
                        int matches = group.Key;
                        var numberText = matches == 1 ? TranslationManager.TranslateIfEnabled("number", Settings.TranslateLotto) : TranslationManager.TranslateIfEnabled("numbers", Settings.TranslateLotto);
                        var detailText = $"{count} {TranslationManager.TranslateIfEnabled("player", Settings.TranslateLotto)} {TranslationManager.TranslateIfEnabled("got", Settings.TranslateLotto)} {matches} {numberText}";
                        winnerDetails.Add(TranslationManager.TranslateIfEnabled(detailText, Settings.TranslateLotto));
                    }
                    winnerText = "  " + string.Join(", ", winnerDetails);
                }
                else
                {
                    var winnerText2 = $"{history.WinnerCount} {TranslationManager.TranslateIfEnabled("winner(s)", Settings.TranslateLotto)}";
                    winnerText = "  " + TranslationManager.TranslateIfEnabled(winnerText2, Settings.TranslateLotto);
                }
                var label3 = new MirLabel
                {
                    Parent = DrawHistoryScroll,
                    Location = new Point(5, 0), // Temporary position
                    Size = new Size(355, 18),
                    Text = winnerText,
                    ForeColour = Color.LightGray,
                    NotControl = true,
                    BackColour = Color.Transparent,
                    AutoSize = false,
                    Enabled = true,
                    Visible = true,
                    Sort = true,
                    Font = new Font(Settings.FontName, 8F)
                };
                label3.BringToFront();
                _drawHistoryLabels.Add(label3);
            }

            // If no history, show a message
            if (_drawHistoryLabels.Count == 0)
            {
                MirLabel noHistoryLabel = new MirLabel
                {
                    Parent = DrawHistoryScroll,
                    Location = new Point(5, 5),
                    Size = new Size(355, 18),
                    Text = "No draw history yet.",
                    ForeColour = Color.Gray,
                    NotControl = true,
                    BackColour = Color.Transparent,
                    AutoSize = false,
                    Enabled = true,
                    Visible = true,
                    Font = new Font(Settings.FontName, 8F)
                };
                _drawHistoryLabels.Add(noHistoryLabel);
            }

            // A rebuild always returns the history to its first page.
            _drawHistoryScrollOffset = 0;
            UpdateDrawHistoryDisplay();

            // Ensure scroll control is visible and all labels are properly set up
            if (DrawHistoryScroll != null)
            {
                DrawHistoryScroll.Visible = true;
                DrawHistoryScroll.Enabled = true;
                // Bring scroll control to front to ensure labels are visible
                DrawHistoryScroll.BringToFront();
                DrawHistoryScroll.Redraw();

                // Ensure all labels are on top of the scroll control
                foreach (var label in _drawHistoryLabels.Where(l => l != null && l.Visible))
                {
                    // Rows are raised after the container so they draw over its border box.
                    label.BringToFront();
                    label.Redraw();
                }
            }
        }

        /// <summary>
        /// Same seven-row window as the ticket list, plus a gap below the third row of each draw so
        /// draws are easy to tell apart.
        /// </summary>
        private void UpdateDrawHistoryDisplay()
        {
            if (_drawHistoryLabels.Count == 0) return;

            if (DrawHistoryScroll == null) return;

            int startY = 5;
            int labelHeight = 20;
            // Calculate visible count based on scroll box height
            int availableHeight = DrawHistoryScroll.Size.Height - 10;
            int visibleCount = Math.Max(1, availableHeight / labelHeight);
            int maxScroll = Math.Max(0, _drawHistoryLabels.Count - visibleCount);

            // Ensure scroll offset is within bounds
            _drawHistoryScrollOffset = Math.Min(_drawHistoryScrollOffset, maxScroll);

            // Position visible labels
            for (int i = 0; i < _drawHistoryLabels.Count; i++)
            {
                var label = _drawHistoryLabels[i];
                if (label != null)
                {
                    if (i >= _drawHistoryScrollOffset && i < _drawHistoryScrollOffset + visibleCount)
                    {
                        // Calculate visible index relative to scroll offset
                        int visibleIndex = i - _drawHistoryScrollOffset;
                        int yPos = startY + (visibleIndex * labelHeight);

                        // Every 3rd entry gets extra 5px spacing
                        if (i > 0 && (i + 1) % 3 == 0)
                        {
                            // The test uses the absolute row index, so the gap follows each
                            // winners row (index 2, 5, 8 and so on) wherever the page starts. The
                            // lowest slot reaches y 130, and with an 18-pixel row it ends at 148,
                            // still inside the 150-pixel box.
                            yPos += 5;
                        }

                        label.Location = new Point(5, yPos);
                        label.Visible = true;
                        label.Enabled = true;
                        label.Sort = true;
                        // Ensure parent is correct
                        if (label.Parent != DrawHistoryScroll)
                        {
                            label.Parent = DrawHistoryScroll;
                        }
                        // Ensure label is on top of the scroll control
                        label.BringToFront();
                        label.Redraw();
                    }
                    else
                    {
                        label.Visible = false;
                    }
                }
            }

            // Show/hide scroll buttons
            if (_drawHistoryUpButton != null)
                _drawHistoryUpButton.Visible = _drawHistoryLabels.Count > visibleCount && _drawHistoryScrollOffset > 0;
            if (_drawHistoryDownButton != null)
                _drawHistoryDownButton.Visible = _drawHistoryLabels.Count > visibleCount && _drawHistoryScrollOffset < maxScroll;

            DrawHistoryScroll.Redraw();
        }

        /// <summary>
        /// Prize totals and ticket states change only when the server sends a new snapshot.
        /// </summary>
        private void ClaimPrizes()
        {
            Network.Enqueue(new ClientPackets.ClaimLottoPrize());
        }

        /// <summary>
        /// Asks for a new snapshot; Show calls this too.
        /// </summary>
        private void Refresh()
        {
            Network.Enqueue(new ClientPackets.OpenLottoDialog());
        }

        private void ClearLostTickets()
        {
            Network.Enqueue(new ClientPackets.ClearLottoTickets { ClearType = "Lost" });
        }

        private void ClearWonTickets()
        {
            Network.Enqueue(new ClientPackets.ClearLottoTickets { ClearType = "Won" });
        }

        public override void Show()
        {
            // Showing an already visible dialog does nothing, so it sends no extra request.
            if (Visible)
                return;

            // Ensure scroll controls are visible when dialog is shown
            if (TicketsScroll != null)
            {
                TicketsScroll.Visible = true;
                TicketsScroll.Enabled = true;
            }
            if (DrawHistoryScroll != null)
            {
                DrawHistoryScroll.Visible = true;
                DrawHistoryScroll.Enabled = true;
            }

            // Ensure dialog is visible BEFORE checking control states
            Visible = true;
            // The dialog and its controls are made to take input again each time it opens.
            NotControl = false;
            Enabled = true;

            // Bring dialog to front to ensure it's on top
            BringToFront();

            // Ensure combo boxes are enabled and in control (only if they exist)
            if (TicketTypeCombo != null)
            {
                TicketTypeCombo.Enabled = true;
                TicketTypeCombo.NotControl = false;
            }

            if (DrawTypeCombo != null)
            {
                DrawTypeCombo.Enabled = true;
                DrawTypeCombo.NotControl = false;
            }

            // Ensure action buttons are enabled (only if they exist)
            if (BuyTicketButton != null)
            {
                BuyTicketButton.Enabled = true;
                BuyTicketButton.NotControl = false;
            }
            if (ClaimPrizesButton != null)
            {
                ClaimPrizesButton.Enabled = true;
                ClaimPrizesButton.NotControl = false;
            }
            if (RefreshButton != null)
            {
                RefreshButton.Enabled = true;
                RefreshButton.NotControl = false;
            }
            if (QuickPickButton != null)
            {
                QuickPickButton.Enabled = true;
                QuickPickButton.NotControl = false;
            }
            if (AddNumberButton != null)
            {
                AddNumberButton.Enabled = true;
                AddNumberButton.NotControl = false;
            }
            if (RemoveNumberButton != null)
            {
                RemoveNumberButton.Enabled = true;
                RemoveNumberButton.NotControl = false;
            }
            // Make scroll control's internal MirTextBox transparent (after dialog is shown)
            MakeScrollControlsTransparent();

            // Request data from server
            Refresh();
        }

        /// <summary>
        /// Uses reflection to read the non-public _textBox field declared on MirScrollControl from
        /// each list container. When a MirTextBox comes back, its background alpha is set to 0 and
        /// its control texture is turned off. Any exception ends the method quietly, and the rest
        /// of Show goes on.
        /// </summary>
        private void MakeScrollControlsTransparent()
        {
            try
            {
                // Access the scroll control's internal MirTextBox using reflection
                var scrollField = typeof(MirControls.MirScrollControl).GetField("_textBox", 
                    System.Reflection.BindingFlags.NonPublic | System.Reflection.BindingFlags.Instance);
                
                // The field lookup can return null, so each container is used only after the
                // lookup succeeded.
                if (TicketsScroll != null && scrollField != null)
                {
                    var textBox = scrollField.GetValue(TicketsScroll) as MirControls.MirTextBox;
                    if (textBox != null)
                    {
                        textBox.BackColour = Color.FromArgb(0, 0, 0, 0);
                        textBox.DrawControlTexture = false;
                        // MirTextBox uses TextBox (MirMultiLineTextBox) which has BackColor, not BackColour
                        if (textBox.TextBox != null)
                        {
                            textBox.TextBox.BackColor = Color.Transparent;
                        }
                        textBox.Redraw();
                    }
                }
                
                if (DrawHistoryScroll != null && scrollField != null)
                {
                    var textBox = scrollField.GetValue(DrawHistoryScroll) as MirControls.MirTextBox;
                    if (textBox != null)
                    {
                        textBox.BackColour = Color.FromArgb(0, 0, 0, 0);
                        textBox.DrawControlTexture = false;
                        // MirTextBox uses TextBox (MirMultiLineTextBox) which has BackColor, not BackColour
                        if (textBox.TextBox != null)
                        {
                            textBox.TextBox.BackColor = Color.Transparent;
                        }
                        textBox.Redraw();
                    }
                }
            }
            catch (Exception)
            {
                // If reflection fails, silently continue
            }
        }

        /// <summary>
        /// Hiding keeps all state, so picks and custom price are still there on the next Show.
        /// </summary>
        public override void Hide()
        {
            if (!Visible)
                return;

            Visible = false;
        }
    }
}
