/*
 * Draws one bingo ticket as a 3-by-9 grid of labels, with a status header and an optional win
 * banner, all built from server ticket data. UpdateDisplay throws away and recreates every cell
 * and header label each time it runs. It is triggered by setting TicketData, GameInProgress or
 * AutoMark while visible, by becoming visible, and by clicking a cell. In automatic mode the
 * server's MarkedNumbers decide which cells are dabbed, using the style chosen in
 * Settings.BingoDabberStyle. In manual mode a local set of marks decides, which the player toggles
 * by clicking, and that set is reseeded from the server's marks whenever the ticket is replaced or
 * the mode switches.
 */
using System.Collections.Generic;
using System.Drawing;
using System.Linq;
using System.Windows.Forms;
using Client.MirControls;
using Client.MirGraphics;

namespace Client.MirScenes.Dialogs
{
    public sealed class BingoTicketControl : MirControl
    {
        #region Properties

        /// <summary>
        /// While null, UpdateDisplay returns immediately and nothing is drawn.
        /// </summary>
        private ServerPackets.BingoTicketData _ticketData;
        private bool _autoMark = true; // True = Automatic, False = Manual
        private bool _gameInProgress = false;
        /// <summary>
        /// Player-chosen marks used only for manual-mode drawing; no code in this control sends
        /// them anywhere.
        /// </summary>
        private HashSet<int> _manualMarks = new HashSet<int>();

        public ServerPackets.BingoTicketData TicketData
        {
            get { return _ticketData; }
            set
            {
                _ticketData = value;
                if (_ticketData != null)
                {
                    // Initialize manual marks with the numbers the server has marked
                    _manualMarks = new HashSet<int>(_ticketData.MarkedNumbers);
                }
                else
                {
                    _manualMarks = new HashSet<int>();
                }
                // A hidden control skips the rebuild; OnVisibleChanged redraws when it is shown
                // again.
                if (Visible)
                {
                    UpdateDisplay();
                }
            }
        }

        public bool GameInProgress
        {
            get { return _gameInProgress; }
            set
            {
                _gameInProgress = value;
                if (Visible && TicketData != null)
                {
                    UpdateDisplay();
                }
            }
        }

        public bool AutoMark
        {
            get { return _autoMark; }
            set
            {
                // The old value is kept so a real mode change can be told apart from setting the
                // same value, which only redraws.
                bool wasAutoMark = _autoMark;
                _autoMark = value;
                if (Visible && TicketData != null)
                {
                    // On any mode switch, manual marks start from the server state
                    if (value && !wasAutoMark)
                    {
                        // Switching to automatic - reset manual marks to match server
                        _manualMarks = new HashSet<int>(TicketData.MarkedNumbers);
                    }
                    else if (!value && wasAutoMark)
                    {
                        // Switching to manual - keep current server state as starting point
                        _manualMarks = new HashSet<int>(TicketData.MarkedNumbers);
                    }
                    UpdateDisplay();
                }
            }
        }

        #endregion

        #region Display Labels

        // Keep track of displayed labels for cleanup
        private List<MirLabel> _gridLabels = new List<MirLabel>();
        /// <summary>
        /// Rebuilt, along with the grid labels, on every UpdateDisplay.
        /// </summary>
        private MirLabel _statusLabel;
        /// <summary>
        /// Unlike the grid, this survives UpdateDisplay and is removed only by ClearWinPopup or
        /// replaced by the next ShowWinPopup.
        /// </summary>
        private MirLabel _winPopupLabel;

        #endregion

        #region Constructors

        public BingoTicketControl()
        {
            Border = false;
            DrawControlTexture = false;
            BackColour = Color.Transparent;
        }

        #endregion

        #region Methods

        protected override void OnVisibleChanged()
        {
            base.OnVisibleChanged();
            // Catches up on any changes made while hidden, since the property setters skip
            // redrawing then.
            if (Visible && TicketData != null)
            {
                UpdateDisplay();
            }
        }

        public void UpdateDisplay()
        {
            if (TicketData == null) return;

            // Cleanup previous labels
            foreach (var label in _gridLabels)
            {
                // Disposing the old cells also drops their click handlers, so handlers never pile
                // up across rebuilds.
                label.Dispose();
            }
            _gridLabels.Clear();
            if (_statusLabel != null)
            {
                _statusLabel.Dispose();
                _statusLabel = null;
            }


            // Columns are 35 pixels apart and rows 20 apart, with cells drawn 33 by 18, leaving a
            // 2-pixel gap. The grid covers 315 by 60 pixels, from y = 20 to 80.
            int labelSize = 35;
            int rowHeight = 20;
            int gridStartX = 5;
            int gridStartY = 20; // Leaves room for the status header

            // Create grid labels
            for (int row = 0; row < 3; row++)
            {
                for (int col = 0; col < 9; col++)
                {
                    // Row-major order: row 1, column 4 is index 13.
                    int index = row * 9 + col;
                    // A grid shorter than 27 entries yields -1 for the missing cells, which are
                    // drawn as blank white boxes.
                    int number = index < TicketData.Grid.Count ? TicketData.Grid[index] : -1;

                    var label = new MirLabel
                    {
                        Parent = this,
                        Location = new Point(gridStartX + col * labelSize, gridStartY + row * rowHeight),
                        Size = new Size(labelSize - 2, rowHeight - 2),
                        Text = number > 0 ? number.ToString() : "",
                        ForeColour = number > 0 ? Color.DarkGray : Color.Gray,
                        BackColour = number > 0 ? Color.White : Color.White,
                        Border = true,
                        BorderColour = Color.DarkGray,
                        DrawFormat = TextFormatFlags.VerticalCenter | TextFormatFlags.HorizontalCenter,
                        Font = new Font(Settings.FontName, 8F, FontStyle.Regular),
                        NotControl = true
                    };

                    string originalText = number > 0 ? number.ToString() : "";

                    // Highlight marked numbers based on AutoMark mode
                    if (number > 0)
                    {
                        // In automatic mode only the server's marks count; cells are not
                        // clickable.
                        if (AutoMark)
                        {
                            // Automatic mode: Check if server has marked it
                            if (TicketData.MarkedNumbers.Contains(number))
                            {
                                // The second argument is always true here, so the dabber style is
                                // applied.
                                ApplyDabberStyle(label, true, originalText);
                            }
                        }
                        else
                        {
                            // Manual mode: Check if player has manually marked it
                            if (_manualMarks.Contains(number))
                            {
                                // Manual marks are always orange, whatever dabber style is
                                // configured.
                                label.BackColour = Color.Orange; // Visual feedback for manual mark
                                label.ForeColour = Color.Black;
                                label.NotControl = false; // Make clickable for unmarking
                                label.Enabled = true; // Explicitly enable the label

                                // Click to unmark
                                var markedNumber = number;
                                label.MouseDown += (o, e) =>
                                {
                                    if (e.Button == MouseButtons.Left)
                                    {
                                        // Toggles the mark. In practice this removes it, since the
                                        // handler is attached only to marked cells and every click
                                        // rebuilds the grid.
                                        if (_manualMarks.Contains(markedNumber))
                                        {
                                            _manualMarks.Remove(markedNumber);
                                        }
                                        else
                                        {
                                            _manualMarks.Add(markedNumber);
                                        }
                                        // Rebuilding the grid gives the cell its new colour and
                                        // swaps in the handler for its new state.
                                        UpdateDisplay();
                                    }
                                };
                            }
                            else
                            {
                                // Allow clicking to mark in manual mode
                                label.NotControl = false;
                                label.Enabled = true; // Explicitly enable the label

                                var markableNumber = number;
                                label.MouseDown += (o, e) =>
                                {
                                    if (e.Button == MouseButtons.Left)
                                    {
                                        // Mark it
                                        _manualMarks.Add(markableNumber);
                                        UpdateDisplay();
                                    }
                                };
                            }
                        }
                    }

                    _gridLabels.Add(label);
                }
            }

            // Status label
            string statusText = "";
            Color statusColor = Color.White;
            // Header priority is claimed, then won, then in progress, then pending; only the first
            // matching state is shown.
            if (TicketData.Claimed)
            {
                statusText = "✓ Claimed";
                statusColor = Color.Gray;
            }
            else if (!string.IsNullOrEmpty(TicketData.WinType))
            {
                // Ticket won - show prize information
                statusText = $"💰 {TicketData.WinType} - {TicketData.PrizeAmount:N0} gold";
                statusColor = Color.Gold; // Gold color for winning ticket
            }
            else if (_gameInProgress)
            {
                statusText = "Active";
                statusColor = Color.LightGreen;
            }
            else
            {
                statusText = "Pending";
                statusColor = Color.White;
            }

            _statusLabel = new MirLabel
            {
                Parent = this,
                Location = new Point(5, 5),
                Size = new Size(345, 15),
                Text = $"Ticket #{TicketData.TicketId} - {statusText}",
                ForeColour = statusColor,
                Font = new Font(Settings.FontName, 8F, FontStyle.Bold),
                NotControl = true
            };


            // Show win popup if ticket has won (WinType is set and PrizeAmount > 0)
            if (!string.IsNullOrEmpty(TicketData.WinType) && TicketData.PrizeAmount > 0)
            {
                ShowWinPopup(TicketData.WinType);
            }
        }

        #region Labels

        public void ClearWinPopup()
        {
            if (_winPopupLabel != null)
            {
                _winPopupLabel.Dispose();
                _winPopupLabel = null;
            }
        }

        /// <summary>
        /// Replaces any current banner. For an unrecognised win type the old banner is still
        /// cleared, but no new one is created.
        /// </summary>
        private void ShowWinPopup(string winType)
        {
            // Clear any existing popup first
            ClearWinPopup();

            // Create popup message based on win type
            string winMessage = "";
            if (winType == "SingleLine")
            {
                winMessage = "You Won 1 Line!";
            }
            else if (winType == "TwoLines")
            {
                winMessage = "You Won 2 Lines!";
            }
            else if (winType == "FullHouse")
            {
                winMessage = "You Won Full House!";
            }

            if (!string.IsNullOrEmpty(winMessage))
            {
                // Create a prominent popup border around the ticket
                // Add to this control so it appears on top
                _winPopupLabel = new MirLabel
                {
                    Parent = this, // Add to ticket control so it's on top
                    Location = new Point((Size.Width - 200) / 2, (Size.Height - 30) / 2), // Center on ticket
                    Size = new Size(200, 30),
                    Text = winMessage,
                    ForeColour = Color.Gold,
                    BackColour = Color.FromArgb(200, Color.Black),
                    Font = new Font(Settings.FontName, 10f, FontStyle.Bold),
                    DrawFormat = TextFormatFlags.VerticalCenter | TextFormatFlags.HorizontalCenter,
                    NotControl = true,
                    Border = true,
                    BorderColour = Color.Gold
                };
                // Bring to front to ensure it's visible on top of ticket
                _winPopupLabel.BringToFront();
            }
        }

        #endregion

        /// <summary>
        /// Does nothing when isMarked is false. Otherwise it restyles the cell according to
        /// Settings.BingoDabberStyle, with any unknown style value falling back to light green.
        /// </summary>
        private void ApplyDabberStyle(MirLabel label, bool isMarked, string originalText)
        {
            if (!isMarked) return;

            switch (Settings.BingoDabberStyle)
            {
                case 0: // Green Dabber (Default)
                    label.BackColour = Color.DarkGreen;
                    label.ForeColour = Color.White;
                    label.Text = originalText; // Keep number
                    break;
                case 1: // X Mark
                    label.BackColour = Color.White; // Keep background white for 'X'
                    label.ForeColour = Color.Red;
                    // The X style replaces the number with a cross, so the marked number is no
                    // longer readable on the ticket.
                    label.Text = "✕";
                    break;
                case 2: // Blue Dabber
                    label.BackColour = Color.DarkBlue;
                    label.ForeColour = Color.White;
                    label.Text = originalText;
                    break;
                case 3: // Orange Dabber
                    label.BackColour = Color.DarkOrange;
                    label.ForeColour = Color.White;
                    label.Text = originalText;
                    break;
                case 4: // Purple Dabber
                    label.BackColour = Color.Purple;
                    label.ForeColour = Color.White;
                    label.Text = originalText;
                    break;
                default: // Fallback
                    label.BackColour = Color.LightGreen;
                    label.ForeColour = Color.Black;
                    label.Text = originalText;
                    break;
            }
        }

        #endregion
    }
}
