/*
 * A game dialog that shows a roulette table by placing a separate WebView2 window over its own
 * screen area and sending it JSON messages. On Show, the window is created and positioned, then
 * initialized asynchronously. When initialization succeeds, `_isInitialized` becomes true and
 * state can be sent. Incoming `RouletteDialogData` is always stored, but it reaches the page only
 * through `UpdateData` or `SendCurrentStateToWeb` while the window exists and is initialized.
 * Moving, showing, hiding and disposing the dialog are mirrored on the web window so that the two
 * stay aligned.
 */
using System;
using System.Drawing;
using System.Windows.Forms;
using System.Collections.Generic;
using Client.MirGraphics;
using Client.MirControls;
using ServerPackets;
using Microsoft.Web.WebView2.Core;
using Microsoft.Web.WebView2.WinForms;

namespace Client.MirScenes.Dialogs
{
    /// <summary>
    /// The dialog draws no image of its own (DrawImage is false) and serves as a movable, sortable
    /// frame whose bounds the web window follows.
    /// </summary>
    public sealed class RouletteDialog : MirImageControl
    {
        /// <summary>
        /// The separate top-level window that hosts the page. It is null until first created and is
        /// reset to null after a failed creation or on dispose.
        /// </summary>
        private WebView2Window _webViewWindow;
        /// <summary>
        /// Becomes true only after `InitializeAsync` has completed and `CoreWebView2` is non-null.
        /// Every send to the page checks it, so messages sent before that point are dropped.
        /// </summary>
        private bool _isInitialized = false;
        /// <summary>
        /// Set when window creation throws. Only the `BeforeDraw` path reads it, so it stops a
        /// retry and a message box on every frame but does not block `Show`.
        /// </summary>
        private bool _createFailed = false;
        /// <summary>
        /// The last game state received. It is kept even while the page is not ready, so
        /// `SendCurrentStateToWeb` can replay it later.
        /// </summary>
        private RouletteDialogData _currentData;

        public RouletteDialog()
        {
            Index = 109;
            Library = Libraries.AchievementUI;
            Movable = true;
            Sort = true;
            DrawImage = false;
            Size = new Size(1100, 580);
            // Centres the 1100x580 dialog on screen. For example, on a 1920x1080 screen the
            // location is ((1920-1100)/2, (1080-580)/2) = (410, 250).
            Location = new Point((Settings.ScreenWidth - 1100) / 2, (Settings.ScreenHeight - 580) / 2);
            Visible = false;
            NotControl = false; // Allow clicks on close button
            Enabled = true;

            // Initialize WebView2 in BeforeDraw to ensure dialog is fully initialized
            BeforeDraw += RouletteDialog_BeforeDraw;
            
            // Update WebView2 window position when dialog location changes
            LocationChanged += (o, e) =>
            {
                // Because the dialog is movable, each drag has to move the overlay window too, or
                // the page would stay behind at the old spot.
                UpdateWebViewPosition();
            };
        }

        public override void OnKeyPress(KeyPressEventArgs e)
        {
            // The base handler runs first, and Escape then hides both the dialog and the web
            // window through the overridden `Hide`.
            base.OnKeyPress(e);
            
            // ESC key to close dialog
            if (e.KeyChar == 27) // ESC = 27
            {
                e.Handled = true;
                Hide();
            }
        }

        public override void OnKeyDown(KeyEventArgs e)
        {
            // Catches Escape as a key code, alongside the character 27 handled in `OnKeyPress`,
            // and hides the dialog in the same way.
            base.OnKeyDown(e);
            
            // ESC key to close dialog
            if (e.KeyCode == Keys.Escape) // ESC = 27 (0x1B)
            {
                e.Handled = true;
                Hide();
            }
        }

        private void RouletteDialog_BeforeDraw(object sender, EventArgs e)
        {
            // Creates the web window lazily on the first draw while visible. Once a window exists,
            // later draws do nothing; after a failed attempt only the next Show tries again.
            if (_webViewWindow == null && Visible && !_createFailed)
            {
                InitializeWebView();
            }
        }
        
        private void InitializeWebView()
        {
            // Returns early only when a live window is already initialized. A live window that is
            // not yet initialized is torn down and rebuilt below.
            if (_isInitialized && _webViewWindow != null && !_webViewWindow.IsDisposed)
            {
                return;
            }
            
            // Check if we're on the UI thread
            if (Program.Form != null && Program.Form.InvokeRequired)
            {
                // Queues the call on the main form's thread and returns at once, so in this case
                // the window is created later rather than during this call.
                Program.Form.BeginInvoke(new Action(() => InitializeWebView()));
                return;
            }
            
            // Clean up existing window if any
            if (_webViewWindow != null)
            {
                // The inner web view is disposed before its host window. Any disposal errors are
                // swallowed, and the field is cleared either way so a fresh window can be built.
                try
                {
                    if (!_webViewWindow.IsDisposed)
                    {
                        if (_webViewWindow._webView != null && !_webViewWindow._webView.IsDisposed)
                        {
                            _webViewWindow._webView.Dispose();
                            _webViewWindow._webView = null;
                        }
                        _webViewWindow.Dispose();
                    }
                }
                catch
                {
                    // Ignore disposal errors
                }
                _webViewWindow = null;
            }
            
            // Create WebView2 separate window
            try
            {
            // The dialog is passed to the window so it can refer back to this dialog.
            _webViewWindow = new WebView2Window(this);
                // Set initial position before showing
            _webViewWindow.UpdatePosition(DisplayLocation, Size);
                _webViewWindow.Show();
                _webViewWindow.BringToFront();
            }
            catch (Exception ex)
            {
                // The failure is reported once. Setting `_createFailed` keeps `BeforeDraw` from
                // retrying and showing this box again on every frame.
                MessageBox.Show($"Failed to create WebView2 window: {ex.Message}\n\nMake sure WebView2 Runtime is installed.");
                _isInitialized = false;
                _createFailed = true;
                // Clean up on error
                if (_webViewWindow != null && !_webViewWindow.IsDisposed)
                {
                    try
                    {
                        _webViewWindow.Dispose();
                    }
                    catch
                    {
                        // Ignore disposal errors
                    }
                    _webViewWindow = null;
                }
            }
        }
        
        /// <summary>
        /// An async void method that callers start without awaiting. It waits 500 ms, then runs the
        /// window's `InitializeAsync` on the window's thread, and marks the dialog initialized only
        /// when `CoreWebView2` exists. Each stage re-checks for a null or disposed window because
        /// the dialog may be hidden or disposed during the awaits.
        /// </summary>
        private async void InitializeWebViewAsync()
        {
            // Check if disposed
            if (_webViewWindow == null || _webViewWindow.IsDisposed)
            {
                return;
            }
            
            if (_isInitialized)
            {
                // WebView2 already initialized, no need to reinitialize
                return;
            }
            
            try
            {
                // Wait a bit to ensure window is fully created
                await System.Threading.Tasks.Task.Delay(500);
                
                // Check again if disposed
                if (_webViewWindow == null || _webViewWindow.IsDisposed)
                {
                    return;
                }
                
                // WebView2Window must be initialized on UI thread
                if (_webViewWindow.InvokeRequired)
                {
                    // The async lambda runs as an `Action`, so `Invoke` returns when the lambda
                    // reaches its first await. Failures after that point are handled by the
                    // lambda's own catch, not by the outer one.
                    _webViewWindow.Invoke(new Action(async () =>
                    {
                        // Check if disposed before accessing
                        if (_webViewWindow == null || _webViewWindow.IsDisposed)
                        {
                            return;
                        }
                        try
                        {
                            await _webViewWindow.InitializeAsync();
                            
                            // Check again after async operation
                            if (_webViewWindow != null && !_webViewWindow.IsDisposed)
                            {
                                var webView = _webViewWindow._webView;
                                if (webView != null && !webView.IsDisposed && webView.CoreWebView2 != null)
                                {
                                    // After this flag is set, `UpdateData`, `UpdateSpinResult` and
                                    // `SendCurrentStateToWeb` start delivering messages. `TopMost`
                                    // keeps the page above the game form.
                                    _isInitialized = true;
                                    // Ensure WebView2 window is visible and on top
                                    _webViewWindow.Show();
                                    _webViewWindow.BringToFront();
                                    _webViewWindow.Activate();
                                    _webViewWindow.TopMost = true; // Keep on top
                                }
                            }
                        }
                        catch (Exception ex)
                        {
                            if (_webViewWindow != null && !_webViewWindow.IsDisposed)
                            {
                                MessageBox.Show($"Failed to initialize WebView2: {ex.Message}\n\nMake sure WebView2 Runtime is installed.");
                            }
                        }
                    }));
                }
                else
                {
                    // If already on UI thread, but check if disposed again
                    if (_webViewWindow.IsDisposed)
                    {
                        return;
                    }
                    // This is the same initialization as in the marshalled branch, used when the
                    // call already runs on the window's thread.
                    await _webViewWindow.InitializeAsync();
                    
                    // Check again after async operation
                    if (_webViewWindow != null && !_webViewWindow.IsDisposed)
                    {
                        var webView = _webViewWindow._webView;
                        if (webView != null && !webView.IsDisposed && webView.CoreWebView2 != null)
                        {
                            _isInitialized = true;
                            // Ensure WebView2 window is visible and on top
                            _webViewWindow.Show();
                            _webViewWindow.BringToFront();
                            _webViewWindow.Activate();
                            _webViewWindow.TopMost = true; // Keep on top
                        }
                    }
                }
            }
            catch (Exception ex)
            {
                // Covers the delay and the direct branch. An error box appears only if the window
                // still exists, so a failure caused by a dispose during the await stays silent.
                if (_webViewWindow != null && !_webViewWindow.IsDisposed)
                {
                    MessageBox.Show($"Failed to initialize WebView2: {ex.Message}\n\nMake sure WebView2 Runtime is installed.");
                }
            }
        }

        private void UpdateWebViewPosition()
        {
            if (_webViewWindow != null)
            {
                // Uses `DisplayLocation` and `Size` so the overlay matches the dialog's on-screen
                // bounds.
                _webViewWindow.UpdatePosition(DisplayLocation, Size);
            }
        }

        public void UpdateData(RouletteDialogData data)
        {
            // The data is stored before the readiness check, so a state that arrives before the
            // page is ready can still be replayed later.
            _currentData = data;
            // _webViewWindow must exist and _isInitialized must be true
            if (_webViewWindow != null && _isInitialized)
            {
                // Send game state to JavaScript
                string json = SerializeGameState(data);
                _webViewWindow.SendMessage(json);
            }
        }

        /// <summary>
        /// Spin results are not stored, so any result that arrives before initialization is never
        /// delivered.
        /// </summary>
        public void UpdateSpinResult(RouletteSpinResult result)
        {
            // _webViewWindow must exist and _isInitialized must be true
            if (_webViewWindow != null && _isInitialized)
            {
                // Send spin result to JavaScript
                string json = SerializeSpinResult(result);
                _webViewWindow.SendMessage(json);
            }
        }

        internal void SendCurrentStateToWeb()
        {
            // Replays the stored state. It returns silently when no data has arrived yet, when no
            // live window exists, or when initialization has not completed.
            if (_currentData == null) return;
            // _webViewWindow must exist, not be disposed, and _isInitialized must be true
            if (_webViewWindow == null || _webViewWindow.IsDisposed)
            {
                return;
            }
            if (!_isInitialized)
            {
                return;
            }
            
            string json = SerializeGameState(_currentData);
            _webViewWindow.SendMessage(json);
        }

        /// <summary>
        /// Builds the `gameState` message as a JSON object by hand. Booleans pass through `ToLower`
        /// to become JSON true or false, numbers are written unquoted, and names get backslashes
        /// and quotes escaped.
        /// </summary>
        private string SerializeGameState(RouletteDialogData data)
        {
            var currentPlayerName = GameScene.User?.Name ?? "Unknown";
            
            // Escape player name for JSON
            currentPlayerName = currentPlayerName.Replace("\\", "\\\\").Replace("\"", "\\\"");
            
            // Calculate player bet from bets
            ulong playerBet = 0;
            // Sums the amounts of the bets whose character name equals the current player's name.
            // For example, bets of 100 and 250 by the player give 350, and no matching bets give
            // 0.
            foreach (var bet in data.Bets)
            {
                if (bet.CharacterName == currentPlayerName)
                {
                    playerBet += bet.Amount;
                }
            }

            // Get current game type (season)
            // During tournaments (seasons 2-4), use tournament chips instead of regular gold
            ulong playerBank;
            // Chips are used only when the game type is 2, 3 or 4 and at least one tournament flag
            // is set. For example, type 3 with only `TournamentWaiting` set shows `PlayerChips`,
            // while type 3 with no flags, or type 1, shows `GameScene.Gold`.
            if (data.CurrentGameType >= 2 && data.CurrentGameType <= 4 && 
                (data.TournamentActive || data.TournamentWaiting || data.PlayerInTournament))
            {
                // During tournament, server sends personalized PlayerChips for each player
                playerBank = data.PlayerChips;
            }
            else
            {
                // Regular roulette, use gold
                playerBank = GameScene.Gold;
            }
            
            // Build JSON manually to avoid dependencies
            var json = new System.Text.StringBuilder();
            json.Append("{");
            json.Append("\"type\":\"gameState\",");
            json.Append($"\"currentPlayerName\":\"{currentPlayerName}\",");
            json.Append($"\"bank\":{playerBank},");
            json.Append($"\"currentBet\":{playerBet},");
            json.Append($"\"totalPot\":{data.TotalPot},");
            // `bool.ToString` returns "True" or "False", and lowering the case turns these into
            // the JSON literals true and false.
            json.Append($"\"wheelSpinning\":{data.WheelSpinning.ToString().ToLower()},");
            json.Append($"\"minBet\":{data.MinBet},");
            json.Append($"\"maxBet\":{data.MaxBet},");
            json.Append($"\"currentGameType\":{data.CurrentGameType},");
            json.Append($"\"tournamentActive\":{data.TournamentActive.ToString().ToLower()},");
            json.Append($"\"tournamentWaiting\":{data.TournamentWaiting.ToString().ToLower()},");
            json.Append($"\"playerInTournament\":{data.PlayerInTournament.ToString().ToLower()},");
            json.Append($"\"playerChips\":{data.PlayerChips},");
            json.Append($"\"tournamentEntryFee\":{data.TournamentEntryFee},");
            json.Append($"\"tournamentStartingChips\":{data.TournamentStartingChips},");
            json.Append($"\"tournamentMinPlayers\":{data.TournamentMinPlayers},");
            json.Append($"\"tournamentCurrentPlayers\":{data.TournamentCurrentPlayers},");
            json.Append($"\"tournamentPlayersNeeded\":{data.TournamentPlayersNeeded},");
            json.Append($"\"tournamentStartCountdownSeconds\":{data.TournamentStartCountdownSeconds},");
            json.Append($"\"tournamentMaxSpins\":{data.TournamentMaxSpins},");
            json.Append($"\"tournamentSpinsCompleted\":{data.TournamentSpinsCompleted},");
            json.Append($"\"tournamentSpinsRemaining\":{data.TournamentSpinsRemaining},");
            
            // Bets - send all bets for all players for trail display
            json.Append("\"bets\":[");
            // Every player's bets are listed, not only the current player's. The bet type and
            // numbers are written as quoted strings, and an empty name becomes "Unknown".
            for (int i = 0; i < data.Bets.Count; i++)
            {
                if (i > 0) json.Append(",");
                var bet = data.Bets[i];
                var betPlayerName = string.IsNullOrEmpty(bet.CharacterName) ? "Unknown" : bet.CharacterName;
                betPlayerName = betPlayerName.Replace("\\", "\\\\").Replace("\"", "\\\"");
                json.Append($"{{\"type\":\"{bet.BetType}\",\"number\":\"{bet.Numbers}\",\"amount\":{bet.Amount},\"playerName\":\"{betPlayerName}\"}}");
            }
            json.Append("],");
            
            // History
            json.Append("\"history\":[");
            for (int i = 0; i < data.History.Count; i++)
            {
                if (i > 0) json.Append(",");
                var h = data.History[i];
                // The spin time is written as year-month-day hour:minute:second with no time zone
                // marker.
                json.Append($"{{\"number\":{h.Number},\"timestamp\":\"{h.SpinTime:yyyy-MM-dd HH:mm:ss}\"}}");
            }
            json.Append("],");
            
            // Tournament leaderboard
            json.Append("\"tournamentLeaderboard\":[");
            // The leaderboard entries are sent in list order with their server-given rank, so the
            // order of this list does not affect the rank values.
            for (int i = 0; i < data.TournamentLeaderboard.Count; i++)
            {
                if (i > 0) json.Append(",");
                var leaderboard = data.TournamentLeaderboard[i];
                var playerName = string.IsNullOrEmpty(leaderboard.CharacterName) ? "Unknown" : leaderboard.CharacterName;
                playerName = playerName.Replace("\\", "\\\\").Replace("\"", "\\\"");
                json.Append($"{{\"characterName\":\"{playerName}\",\"chips\":{leaderboard.Chips},\"rank\":{leaderboard.Rank}}}");
            }
            json.Append("],");
            
            // Stack piles
            json.Append("\"stackPiles\":{");
            // The `firstPile` flag places a comma before every pile except the first. Each key
            // becomes a JSON property name, and its list becomes an array of the values' string
            // forms.
            bool firstPile = true;
            foreach (var kvp in data.StackPiles)
            {
                if (!firstPile) json.Append(",");
                firstPile = false;
                json.Append($"\"{kvp.Key}\":[");
                for (int i = 0; i < kvp.Value.Count; i++)
                {
                    if (i > 0) json.Append(",");
                    json.Append(kvp.Value[i]);
                }
                json.Append("]");
            }
            json.Append("},");
            
            // Betting window state
            json.Append($"\"bettingWindowOpen\":{data.BettingWindowOpen.ToString().ToLower()},");
            json.Append($"\"betWaitTimeSeconds\":{data.BetWaitTimeSeconds},");
            // A time of unspecified kind is assumed to be UTC already and is not shifted, while
            // local or UTC times go through `ToUniversalTime`. The result is written with
            // milliseconds and a literal Z.
            var windowStartUtc = data.BettingWindowStartTime.Kind == DateTimeKind.Unspecified
                ? DateTime.SpecifyKind(data.BettingWindowStartTime, DateTimeKind.Utc)
                : data.BettingWindowStartTime.ToUniversalTime();
            json.Append($"\"bettingWindowStartTime\":\"{windowStartUtc:yyyy-MM-ddTHH:mm:ss.fff}Z\",");
            json.Append("\"groupLobbyMembers\":[");
            var groupMembers = data.GroupLobbyMembers;
            // A null member list produces an empty array, so the page always receives the
            // `groupLobbyMembers` property.
            if (groupMembers != null)
            {
                for (int i = 0; i < groupMembers.Count; i++)
                {
                    if (i > 0) json.Append(",");
                    var m = groupMembers[i];
                    var name = string.IsNullOrEmpty(m.CharacterName) ? "Unknown" : m.CharacterName;
                    name = name.Replace("\\", "\\\\").Replace("\"", "\\\"");
                    json.Append($"{{\"name\":\"{name}\",\"boughtIn\":{m.BoughtIn.ToString().ToLower()},\"ready\":{m.Ready.ToString().ToLower()},\"isLeader\":{m.IsGroupLeader.ToString().ToLower()}}}");
                }
            }
            json.Append("],");
            json.Append($"\"groupLobbyRequireReady\":{data.GroupLobbyRequireReady.ToString().ToLower()},");
            // As the last property, this has no trailing comma before the closing brace.
            json.Append($"\"groupLobbyReadyCount\":{data.GroupLobbyReadyCount}");

            json.Append("}");
            
            return json.ToString();
        }

        /// <summary>
        /// Builds the `spinResult` message. Unlike the game state, this is never stored, so it is
        /// delivered only if the page is ready when it arrives.
        /// </summary>
        private string SerializeSpinResult(RouletteSpinResult result)
        {
            var json = new System.Text.StringBuilder();
            json.Append("{");
            json.Append("\"type\":\"spinResult\",");
            json.Append($"\"spinning\":{result.Spinning.ToString().ToLower()},");
            // When the spin has no winning number, the value is the JSON literal null rather than
            // a number.
            json.Append($"\"winningNumber\":{(result.WinningNumber.HasValue ? result.WinningNumber.ToString() : "null")},");
            json.Append($"\"totalPot\":{result.TotalPot},");
            json.Append($"\"durationSeconds\":{result.DurationSeconds},");
            json.Append("\"winners\":[");
            for (int i = 0; i < result.Winners.Count; i++)
            {
                if (i > 0) json.Append(",");
                var w = result.Winners[i];
                // A null winner name becomes an empty string here, whereas the game-state
                // serializer uses "Unknown".
                var winnerName = (w.CharacterName ?? string.Empty).Replace("\\", "\\\\").Replace("\"", "\\\"");
                json.Append($"{{\"playerName\":\"{winnerName}\",\"amount\":{w.PrizeAmount}}}");
            }
            json.Append("]}");
            return json.ToString();
        }

        public override void Show()
        {
            // The base call runs first so that `Visible` is true by the time the creation check
            // below reads it.
            base.Show();
            // Initialize WebView2 when dialog is shown if not already initialized
            if (_webViewWindow == null && this.Visible)
            {
                // This path does not check `_createFailed`, so a later Show retries a creation
                // that failed before.
                InitializeWebView();
            }
            // Always try to initialize WebView2 when dialog is shown (if not already done)
            if (_webViewWindow != null && !_webViewWindow.IsDisposed && !_isInitialized)
            {
                // Starts the async initialization without waiting for it. It does not run when the
                // window was marshalled onto another thread and is still null here.
                InitializeWebViewAsync();
            }
            // Show WebView2 window and position it
            if (_webViewWindow != null && !_webViewWindow.IsDisposed)
            {
                // The bounds are refreshed on each Show because the dialog may have moved while
                // the web window was hidden.
                _webViewWindow.UpdatePosition(DisplayLocation, Size);
                _webViewWindow.Show();
                _webViewWindow.BringToFront();
                _webViewWindow.Activate();
            }
        }

        public override void Hide()
        {
            base.Hide();
            // Hide WebView2 window instead of disposing (keeps it alive for next show)
            if (_webViewWindow != null && !_webViewWindow.IsDisposed)
            {
                // The window and its page are kept and `_isInitialized` stays true. Updates sent
                // while the dialog is hidden still reach the page, and the next Show does not need
                // to initialize again.
                _webViewWindow.Hide();
            }
        }

        protected override void Dispose(bool disposing)
        {
            if (disposing)
            {
                // Dispose WebView2 separate window
                if (_webViewWindow != null && !_webViewWindow.IsDisposed)
                {
                    // Clearing the field and the flag after disposal means no later call can send
                    // to a disposed page.
                    _webViewWindow.Dispose();
                }
                _webViewWindow = null;
                _isInitialized = false;
            }

            base.Dispose(disposing);
        }
    }
}
