/*
 * Hosts a roulette table as a borderless, always-on-top WinForms popup that contains a WebView2
 * browser, and passes messages between the page and the game server. The constructor builds a
 * custom title bar, a content panel and a corner resize grip. InitializeAsync then creates the
 * browser inside the content panel, loads a page that GenerateHtmlContent assembles from embedded
 * HTML, CSS and JS plus an injected bridge script, and routes page messages to HandleMessage. Page
 * actions arrive as "action|data" strings and become client packets, while state flows back to the
 * page through SendMessage as JSON. UpdatePosition places the popup over the game window, and
 * SnapHeightToStageAsync trims the window height to fit the scaled table.
 */
using System;
using System.Drawing;
using System.Linq;
using System.Threading.Tasks;
using System.Windows.Forms;
using System.IO;
using System.Runtime.InteropServices;
using Microsoft.Web.WebView2.WinForms;
using Microsoft.Web.WebView2.Core;
using System.Reflection;
using ClientPackets;
using Client.MirNetwork;
using Client.MirControls;

namespace Client.MirScenes.Dialogs
{
    /// <summary>
    /// WebView2-based roulette window that properly handles JavaScript execution.
    /// Uses embedded HTML/CSS/JS resources from Client/RouletteAssets/.
    /// </summary>
    internal class WebView2Window : Form
    {
        /// <summary>
        /// Null until InitializeAsync creates it, and set back to null by Dispose. A second
        /// InitializeAsync call disposes the current instance and assigns a new one, so a reference
        /// taken earlier can end up pointing at a disposed control.
        /// </summary>
        public WebView2? _webView;
        /// <summary>
        /// The owner dialog. The close button, the Escape key and the DOMContentLoaded handler all
        /// call into it, and each of those uses is guarded by its own null check.
        /// </summary>
        private RouletteDialog _parentDialog;
        /// <summary>
        /// Set only at the end of InitializeAsync, after navigation has started. SendMessage posts
        /// nothing while this is false, so any state pushed before then is silently dropped.
        /// </summary>
        private bool _isInitialized = false;
        /// <summary>
        /// Static, so every window in the process shares one browser environment and one user-data
        /// folder. The first InitializeAsync call creates it, and nothing here resets it, not even
        /// Dispose.
        /// </summary>
        private static CoreWebView2Environment? _sharedEnvironment;
        /// <summary>
        /// Set by OnResizeBegin and by the grip's MouseDown, and cleared in OnResizeEnd.
        /// UpdatePosition checks it so it never overwrites the size while the user is dragging.
        /// </summary>
        private bool _userResizing;      // true while the user is dragging the border
        /// <summary>
        /// Once true it stays true for the lifetime of the window. From then on UpdatePosition
        /// moves the window but keeps whatever size the user chose.
        /// </summary>
        private bool _userHasResized;    // after the user resizes once, don't auto-resize again

        // ---- Custom title bar ----
        private const int TitleBarHeight = 24;
        /// <summary>
        /// Side length in pixels of the square grip panel that is kept in the bottom-right corner
        /// of the client area.
        /// </summary>
        private const int ResizeGripSize = 14;

        /// <summary>
        /// The null-forgiving initialisers only satisfy nullable analysis. The constructor assigns
        /// all three panels before any handler that reads them can run.
        /// </summary>
        private Panel _titleBar = null!;
        private Panel _contentPanel = null!;
        private Panel _resizeGrip = null!;

        /// <summary>
        /// Win32 call that ends the mouse capture WinForms takes on MouseDown. Releasing it lets
        /// the simulated non-client press that follows start the system resize loop.
        /// </summary>
        [DllImport("user32.dll", EntryPoint = "ReleaseCapture")]
        private static extern bool ReleaseCapture();

        /// <summary>
        /// Sends a window message synchronously. It is used only to fake a press on the
        /// bottom-right sizing border, and it overloads the public SendMessage(string) below, the
        /// two being told apart by signature.
        /// </summary>
        [DllImport("user32.dll", EntryPoint = "SendMessage")]
        private static extern nint SendMessage(nint hWnd, int msg, int wParam, int lParam);

        /// <summary>
        /// Builds the frame without the browser. InitializeAsync adds the WebView2 later, and
        /// because StartPosition is Manual, UpdatePosition is what sets the real location and size.
        /// </summary>
        public WebView2Window(RouletteDialog parent)
        {
            // Stored without a null check; each handler below tests it again before use.
            _parentDialog = parent;

            // Use a borderless popup window (no native title bar)
            FormBorderStyle = FormBorderStyle.None;
            // With Manual placement the form stays wherever Location puts it until UpdatePosition
            // moves it over the game window.
            StartPosition = FormStartPosition.Manual;
            // TopMost keeps the popup above the game client, and without a taskbar entry it does
            // not show up as a separate window there.
            TopMost = true;
            ShowInTaskbar = false;
            ControlBox = false;
            // The same RGB (1,109,41) as the page background #016D29, so any gap between the
            // browser and the frame reads as part of the table.
            BackColor = Color.FromArgb(1, 109, 41);
            // Together with full opacity this keeps the form an ordinary, non-layered window.
            AllowTransparency = false;
            Opacity = 1.0;

            // No automatic form scaling
            AutoScaleMode = AutoScaleMode.None;
            // With AutoScaleMode.None this 96 DPI base has no effect. Sizes are instead scaled by
            // hand in UpdatePosition from the game's design resolution.
            AutoScaleDimensions = new SizeF(96f, 96f); // Standard DPI base

            // --- Custom TITLE BAR ---
            _titleBar = new Panel
            {
                Height = TitleBarHeight,      // keep your original height
                Dock = DockStyle.Top,
                BackColor = Color.FromArgb(180, 20, 20, 20) // semi-transparent like HUD
            };
            // Docked to the top. The BringToFront calls that follow keep the bar above the
            // fill-docked content panel in z-order.
            Controls.Add(_titleBar);

            // --- Content panel (actual browser area) ---
            // Positioned below title bar: Top = TitleBarHeight, Height = remaining space
            // Content panel will fill remaining space when window is resized
            _contentPanel = new Panel
            {
                Dock = DockStyle.Fill,
                BackColor = Color.FromArgb(1, 109, 41),   // same green as your page
                Padding = new Padding(0, TitleBarHeight, 0, 0), // Push content below title bar
                Margin = new Padding(0)
            };
            // Docked to fill, with a top padding of TitleBarHeight, so anything docked inside it
            // (the WebView2) starts TitleBarHeight pixels below the panel's own top.
            // SnapHeightToStageAsync counts this padding separately from the bar itself.
            Controls.Add(_contentPanel);

            // Ensure title bar stays on top
            _titleBar.BringToFront();

            // Title text + buttons on the bar
            var titleLabel = new Label
            {
                Text = "Roulette",
                ForeColor = Color.Gold,
                BackColor = Color.Transparent,
                Font = new Font(Settings.FontName, 9F, FontStyle.Bold),
                AutoSize = true,
                Location = new Point(8, 5)
            };
            // The label sits on the bar and would otherwise swallow mouse presses. It therefore
            // gets its own drag handlers below, which convert its coordinates into bar
            // coordinates.
            _titleBar.Controls.Add(titleLabel);

            // The initial Left uses the bar's width before layout has run. The bar's SizeChanged
            // handler below moves the button to bar width minus 30 once the bar has its docked
            // width.
            var closeBtn = new Button
            {
                Text = "×",
                ForeColor = Color.White,
                BackColor = Color.FromArgb(180, 60, 0, 0),
                FlatStyle = FlatStyle.Flat,
                Width = 24,
                Height = 20,
                Anchor = AnchorStyles.Top | AnchorStyles.Right,
                Location = new Point(_titleBar.Width - 30, 2),
                Font = new Font("Arial", 12, FontStyle.Bold)
            };
            // Flat style with no border; the two colours below give hover and pressed feedback.
            closeBtn.FlatAppearance.BorderSize = 0;
            closeBtn.FlatAppearance.MouseOverBackColor = Color.FromArgb(220, 120, 0, 0);
            closeBtn.FlatAppearance.MouseDownBackColor = Color.FromArgb(255, 180, 0, 0);
            // Closing only hides: the parent dialog and this form stay alive with their browser,
            // and UpdatePosition or InitializeAsync can show them again.
            closeBtn.Click += (s, e) => 
            { 
                // The parent is hidden first so that both disappear together.
                if (_parentDialog != null)
                {
                    _parentDialog.Hide();
                }
                // Hide, not Close, so the WebView2 and its loaded page survive until the form is
                // disposed.
                Hide(); 
            };
            _titleBar.Controls.Add(closeBtn);

            // Keep close button in its corner when the window is resized
            _titleBar.SizeChanged += (s, e) =>
            {
                // Keeps a 6 px right margin. On a 720-wide bar the 24-wide button ends up at 720 -
                // 24 - 6 = 690.
                closeBtn.Left = _titleBar.Width - closeBtn.Width - 6;
            };

            // Drag the window by the title bar (excluding the close button)
            bool dragging = false;
                    // Captured by all six drag lambdas below, so the bar and the label share one
                    // drag flag and one anchor point.
                    Point dragStart = Point.Empty;
                    // Remembers the press point in bar coordinates. Moving the form by the
                    // pointer's offset from that point keeps it under the cursor.
                    _titleBar.MouseDown += (s, e) =>
                    {
                        // Right and middle presses do not start a drag.
                        if (e.Button != MouseButtons.Left)
                return;

                        dragging = true;
                        // e.Location is relative to the bar, which moves with the form, so the
                        // anchor stays valid for the whole drag.
                        dragStart = e.Location;
                    };

            _titleBar.MouseMove += (s, e) =>
            {
                if (!dragging) return;
                // Moves by the offset from the anchor. If the press was at (50,10) and the pointer
                // is now at (58,7), the form moves 8 right and 3 up, which puts the pointer back
                // on the anchor in bar coordinates.
                Left += e.X - dragStart.X;
                Top += e.Y - dragStart.Y;
            };

            _titleBar.MouseUp += (s, e) =>
            {
                // Only the left button ends a drag, matching the button that started it.
                if (e.Button == MouseButtons.Left)
                    dragging = false;
            };

            // Same drag logic as the bar, except the label's own coordinates are shifted by its
            // Location (8,5) so the anchor is stored in bar coordinates.
            titleLabel.MouseDown += (s, e) =>
            {
                if (e.Button != MouseButtons.Left)
                    return;

                dragging = true;
                // A press at label point (10,4) becomes anchor (18,9), which is the same point the
                // bar would have reported for that spot.
                dragStart = new Point(e.X + titleLabel.Left, e.Y + titleLabel.Top);
            };

            titleLabel.MouseMove += (s, e) =>
            {
                if (!dragging) return;
                // Converts the current label point to bar coordinates before subtracting, so the
                // arithmetic matches the anchor stored at the press.
                Left += e.X + titleLabel.Left - dragStart.X;
                Top += e.Y + titleLabel.Top - dragStart.Y;
            };

            titleLabel.MouseUp += (s, e) =>
            {
                // Clears the shared flag, which ends the drag for the bar and the label alike.
                if (e.Button == MouseButtons.Left)
                    dragging = false;
            };

            // --- BOTTOM-RIGHT RESIZE GRIP ---

            const int WM_NCLBUTTONDOWN = 0xA1;
            // Win32 hit-test code for the bottom-right sizing corner. It is sent with
            // WM_NCLBUTTONDOWN (0xA1) so Windows behaves as if that border had been pressed.
            const int HTBOTTOMRIGHT = 17;

            // Anchored right and bottom, but its Left and Top are also set by hand in the
            // SizeChanged handler below.
            _resizeGrip = new Panel
            {
                Width = ResizeGripSize,
                Height = ResizeGripSize,
                BackColor = Color.Transparent,
                Anchor = AnchorStyles.Right | AnchorStyles.Bottom,
                Cursor = Cursors.SizeNWSE
            };
            // Added to the form rather than to the content panel, so it covers the browser's
            // corner. The BringToFront calls keep it above the docked panels.
            Controls.Add(_resizeGrip);

            // Ensure resize grip is above content panel
            _resizeGrip.BringToFront();

            // Make sure the title bar is above the content panel
            _titleBar.BringToFront();
            
            // Puts the grip in the corner of the current client size. The form still has its
            // default size here, so SizeChanged repositions the grip once UpdatePosition applies
            // the real bounds.
            _resizeGrip.Left = ClientSize.Width - _resizeGrip.Width;
            _resizeGrip.Top = ClientSize.Height - _resizeGrip.Height;

            // Runs on every size change, including the programmatic ones from SetBounds in
            // UpdatePosition and from ClientSize in SnapHeightToStageAsync. For a 900x544 client
            // the grip lands at (886,530).
            SizeChanged += (s, e) =>
            {
                // Covers a size change that arrives before the grip field has been assigned.
                if (_resizeGrip == null) return;
                _resizeGrip.Left = ClientSize.Width - _resizeGrip.Width;
                _resizeGrip.Top = ClientSize.Height - _resizeGrip.Height;
                // Repeats the z-order pushes after each resize so the grip and the bar stay above
                // the content panel and the browser inside it.
                _resizeGrip.BringToFront();
                if (_titleBar != null)
                    _titleBar.BringToFront();
            };

            // Start native resize the same way Chrome would for the bottom-right corner
            _resizeGrip.MouseDown += (s, e) =>
            {
                // Only a left press starts the resize.
                if (e.Button != MouseButtons.Left) return;

                // Mark that the user is manually resizing; SetBounds will respect this.
                _userResizing = true;
                // Set before the native loop starts so UpdatePosition stops auto-sizing right
                // away. OnResizeEnd later clears _userResizing and keeps _userHasResized.
                _userHasResized = true;

                // CRITICAL: Release any existing mouse capture so the
                //          non-client resize can start properly.
                ReleaseCapture();

                // Start the system resize operation just like dragging a native border.
                SendMessage(Handle, WM_NCLBUTTONDOWN, HTBOTTOMRIGHT, 0);
            };

            // MinimumSize MUST be set BEFORE SnapHeightToStageAsync so SetBounds/ClientSize
            // can actually shrink the form (otherwise the pass can no-op and look "wide but same height").
            MinimumSize = new Size(720, 420);

            // Handle native resize events (keyboard resize, other resize methods)
            Resize += async (s, e) =>
            {
                // Keep the stage scaled correctly as the window is resized
                try
                {
                    // This resize handler is async void. When a browser core exists, it waits 50
                    // ms and then asks the page to refit its stage to the new viewport.
                    if (_webView != null && !_webView.IsDisposed && _webView.CoreWebView2 != null)
                    {
                        await Task.Delay(50);
                        // The typeof guard turns the script into a no-op while the page has not
                        // yet defined fitStage, for example during navigation.
                        await _webView.CoreWebView2.ExecuteScriptAsync("if (typeof fitStage === 'function') fitStage();");
                    }
                }
                catch
                {
                    // Ignore - WebView2 might not be ready yet
                }
            };

            // Allow ESC to close
            KeyPreview = true;
            // KeyPreview lets the form see key presses before its child controls do.
            KeyDown += (s, e) =>
            {
                if (e.KeyCode == Keys.Escape)
                {
                    // Marks Escape as handled and then hides exactly the way the close button
                    // does: the parent dialog first, then this form.
                    e.Handled = true;
                    if (_parentDialog != null)
                    {
                        _parentDialog.Hide();
                    }
                    Hide();
                }
            };
            
            // Ensure window is visible and on top
            BringToFront();
        }

        /// <summary>
        /// Entering a system move/resize loop raises this first, whether the user drags natively or
        /// the grip simulates a press. UpdatePosition reads the flag so it leaves the size alone.
        /// </summary>
        protected override void OnResizeBegin(EventArgs e)
        {
            _userResizing = true;
            base.OnResizeBegin(e);
        }

        /// <summary>
        /// When the loop ends the user-resized flag sticks and the height is snapped to the stage.
        /// The returned task is not awaited, so this method returns at once and the snap completes
        /// on later turns of the message loop.
        /// </summary>
        protected override void OnResizeEnd(EventArgs e)
        {
            _userResizing = false;
            _userHasResized = true;
            base.OnResizeEnd(e);

            // Snap height to remove extra green once resize has finished
            SnapHeightToStageAsync();
        }

        /// <summary>
        /// Calculate the scaled stage height and resize the popup height to match,
        /// while keeping the current width. This removes the giant green band on tall windows.
        /// </summary>
        private async Task SnapHeightToStageAsync()
        {
            // Everything runs in one try block, so a missing browser, a failing script or an
            // unparsable result leaves the size unchanged. The method asks the page for the stage
            // height that fits the current browser size, then builds a client height from that.
            try
            {
                // Without a created CoreWebView2 there is no page to query.
                if (_webView == null || _webView.IsDisposed || _webView.CoreWebView2 == null)
                    return;

                // The browser's size, which under Dock=Fill equals the content panel's size minus
                // its top padding.
                int width = _webView.Width;
                int height = _webView.Height;

                // A zero size, for example when minimised, would give a zero stage height, so the
                // method stops.
                if (width <= 0 || height <= 0)
                    return;

                // Ask the page how tall the stage would be at the current size
                string result = await _webView.CoreWebView2.ExecuteScriptAsync(
                    $"getScaledStageHeightForSize({width},{height})");

                // Result is a quoted string (e.g. \"470\"). Parse it.
                string trimmed = result.Trim().Trim('"');

                // ExecuteScriptAsync returns JSON: a number comes back as 564 and a string as
                // "564" with quotes. Trimming the quotes accepts both forms, while anything else,
                // such as null from a missing function, fails TryParse and ends the method.
                if (!int.TryParse(trimmed, out int stageHeight))
                    return;

                // WebView2 is Dock=Fill in _contentPanel, so WebView2 height = content panel height.
                // _contentPanel has padding of TitleBarHeight on top.
                // We need to calculate the total client height needed.
                int contentTopPadding = TitleBarHeight; // Content panel top padding
                // Two extra pixels are added on top of the stage height.
                int platformInsetAdjust = 2;
                // Worked example for a 1320x700 browser: the page scale is min(1320/1100, 700/470)
                // = 1.2, so stageHeight = ceil(470 x 1.2) = 564, and this gives 24 + 24 + 564 + 2
                // = 614.
                int targetContentPanelHeight = TitleBarHeight + contentTopPadding + stageHeight + platformInsetAdjust;
                // Adds the bar height once more; in the example above the client target becomes 24
                // + 614 = 638.
                int targetClientHeight = TitleBarHeight + targetContentPanelHeight; // Total form client height

                // Sane minimum so the window doesn't shrink down to nothing
                int minClientH = TitleBarHeight + contentTopPadding + 200;
                // minClientH is 24 + 24 + 200 = 248, so the target never drops below 248 even for
                // a very narrow window.
                if (targetClientHeight < minClientH)
                    targetClientHeight = minClientH;

                // Temporarily allow the height we want so SetBounds can actually apply it.
                var originalMinSize = MinimumSize;
                // On a borderless form MinimumSize bounds the client area too. It is lowered just
                // enough that the ClientSize assignment below is not clamped back up; with a
                // 720x420 minimum and a 300 target, it becomes 720x300.
                if (targetClientHeight < MinimumSize.Height)
                    MinimumSize = new Size(MinimumSize.Width, Math.Max(minClientH, targetClientHeight));
                
                // Only resize height; leave width as-is.
                // Use ClientSize setter which is more reliable for setting client area size
                if (Math.Abs(ClientSize.Height - targetClientHeight) > 2)
                {
                    // The size is changed only when it differs by more than 2 px. Setting
                    // ClientSize raises SizeChanged and Resize, which move the grip and refit the
                    // stage.
                    ClientSize = new Size(
                        ClientSize.Width,
                        targetClientHeight
                    );
                }
                
                // Update minimum size after resizing
                if (originalMinSize.Height != MinimumSize.Height)
                {
                    // Runs only if the minimum was lowered above. After a 100 ms pause the minimum
                    // height is set to the target, so in the example it stays at 720x300 rather
                    // than returning to 420.
                    await Task.Delay(100); // Let the resize settle
                    MinimumSize = new Size(originalMinSize.Width, Math.Max(minClientH, targetClientHeight));
                }
            }
            catch
            {
                // If script fails (page not ready, etc.), just ignore and keep current size
            }
        }

        /// <summary>
        /// Can be called from any thread, because off the UI thread it re-enters itself through
        /// Invoke. If the form is already disposed on entry it just returns, but if the window is
        /// hidden or disposed during one of the waits it throws.
        /// </summary>
        public async Task InitializeAsync()
        {
            // Check if form is disposed
            if (IsDisposed)
                return;

            // Ensure we're on the UI thread
            if (InvokeRequired)
            {
                // Invoke runs the lambda on the UI thread, and the lambda returns at its first
                // await. The cast picks up the Task it produced, so awaiting it completes only
                // when the UI-thread run has finished.
                if (IsDisposed)
                    return;
                    
                await (Task)Invoke(new Func<Task>(async () =>
                {
                    // The recursive call now sees InvokeRequired as false and does the real work.
                    if (!IsDisposed)
                        await InitializeAsync();
                }));
                return;
            }

            // Double-check we're on UI thread and form is valid
            if (IsDisposed)
                return;

            // Clean up any existing WebView first
            if (_webView != null)
            {
                // Any existing browser is removed from the panel and disposed first, so repeated
                // calls leave only one WebView2 in the panel. Errors during disposal are ignored,
                // and the field is cleared either way.
                try
                {
                    if (!_webView.IsDisposed)
                    {
                        _contentPanel.Controls.Remove(_webView);
                _webView.Dispose();
                    }
                }
                catch { }
                _webView = null;
            }

            // Make sure form is visible before initializing WebView
            if (!Visible)
            {
                // The form is shown before the browser is created. The check after the 300 ms wait
                // throws if it has been hidden again in the meantime.
                Show();
            }

            // Get handle to ensure window is fully created
            var handle = Handle;
            
            // Check again if disposed after creating handle
            if (IsDisposed)
                return;

            // Recreate WebView if needed (inside content panel)
            _webView = new WebView2
            {
                Dock = DockStyle.Fill,
                AllowExternalDrop = false
                // Don't set explicit size - let Dock.Fill handle it
            };
            // Docked to fill the padded content panel, so its top edge sits TitleBarHeight below
            // the panel's top and its size follows every window resize.
            _contentPanel.Controls.Add(_webView);

            // Ensure title bar stays on top after adding WebView
            _titleBar.BringToFront();
            
            // Ensure resize grip stays above content panel
            if (_resizeGrip != null)
            {
                _resizeGrip.BringToFront();
            }

            // Give window time to be fully rendered
            await Task.Delay(300);

            // Ensure window is still visible after delay
            if (!Visible || IsDisposed)
            {
                // The 300 ms pause yields to the message loop, during which the popup can be
                // closed. A hide or dispose in that window ends initialization here with an
                // exception.
                throw new Exception("Window became invisible or disposed during initialization");
            }

            // Create shared environment in AppData (not Client folder) to keep client clean
            if (_sharedEnvironment == null)
            {
                // Use LocalAppData for WebView2 data - keeps client folder clean
                string userDataFolder = Path.Combine(
                    Environment.GetFolderPath(Environment.SpecialFolder.LocalApplicationData),
                    "MeldeBex",
                    "WebView2"
                );
                
                // Ensure directory exists
                if (!Directory.Exists(userDataFolder))
                {
                    // Creates the data folder under the user's local application data;
                    // CreateDirectory also builds any missing parent folders. This block runs only
                    // for the first window that initializes.
                    Directory.CreateDirectory(userDataFolder);
                }
                
                // A null browser folder means the installed WebView2 runtime is used. The
                // environment is cached in the static field for all later calls.
                _sharedEnvironment = await CoreWebView2Environment.CreateAsync(
                    null,
                    userDataFolder
                );
            }

            // Final check before WebView initialization
            if (IsDisposed || _webView == null || _webView.IsDisposed)
            {
                // Checked again because CreateAsync was awaited and the form or browser may have
                // been disposed in the meantime.
                throw new Exception("Window or WebView2 was disposed before initialization");
            }

            // WebView2 will automatically initialize when visible
            // Force it to initialize by ensuring CoreWebView2 is created
            if (_webView.CoreWebView2 == null)
            {
                // Binds the control to the shared environment, so every instance uses the same
                // user-data folder.
                await _webView.EnsureCoreWebView2Async(_sharedEnvironment);
            }

            // Additional delay to ensure WebView2 is fully ready
            await Task.Delay(200);

            // Final check after WebView initialization
            if (IsDisposed || _webView == null || _webView.IsDisposed)
            {
                // After another 200 ms yield, the same disposal check is repeated.
                throw new Exception("Window or WebView2 was disposed during initialization");
            }

            var coreWebView2 = _webView.CoreWebView2;
            if (coreWebView2 == null)
            {
                // Guards the property accesses below. Reaching this line means initialization
                // finished without producing a core.
                throw new Exception("CoreWebView2 is null after initialization");
            }
            
            // Configure WebView2 settings for popup
            coreWebView2.Settings.IsWebMessageEnabled = true;
            // The page's alert and confirm dialogs, the status bar and the browser's shortcut keys
            // are switched off. Web messages stay enabled because all page-to-host traffic uses
            // postMessage.
            coreWebView2.Settings.AreDefaultScriptDialogsEnabled = false;
            coreWebView2.Settings.IsStatusBarEnabled = false;
            coreWebView2.Settings.AreBrowserAcceleratorKeysEnabled = false;
            // Turns off user zooming with Ctrl+wheel and Ctrl+plus/minus.
            coreWebView2.Settings.IsZoomControlEnabled = false; // Disable zoom on the WebView itself

            // Don't try to zoom the WebView2 control – we keep ZoomFactor at 1.0
            // and do our own scaling via the 'stage' div transform.
            _webView.ZoomFactor = 1.0;

            // Keep ZoomFactor locked at 1.0 to avoid double-scaling
            _webView.ZoomFactorChanged += (s, e) =>
            {
                // Always keep it at 1.0 so our stage scaling is the only scaling.
                if (Math.Abs(_webView.ZoomFactor - 1.0) > 0.001)
                {
                    // Any other value, such as 1.25, is set back immediately. That raises this
                    // event once more with 1.0, which then stops because the difference is below
                    // 0.001.
                    _webView.ZoomFactor = 1.0;
                }
            };

            // Handle messages from JavaScript
            coreWebView2.WebMessageReceived += WebView_WebMessageReceived;

            // Generate HTML content
            string html = GenerateHtmlContent();

            // Navigate to HTML content
            _webView.NavigateToString(html);

            // Ensure window is visible
            Show();
            // Brings the popup to the foreground and makes it the active window after navigation
            // has started.
            BringToFront();
            // Makes this the active window so it takes the foreground right after navigation has
            // started.
            Activate();

            // Wait for DOM to be ready
            coreWebView2.DOMContentLoaded += async (object sender, CoreWebView2DOMContentLoadedEventArgs e) =>
            {
                // This async void handler is attached right after navigation starts. Errors from
                // the waits, the state push, the fit or the snap are all swallowed here.
                try
                {
                    // Waits 200 ms after the DOM exists before pushing state to the page.
                    await Task.Delay(200);
                    // Update state from server
                    if (_parentDialog != null)
                    {
                        // Pushes the current state once the DOM exists. The page also requests it
                        // itself with 'requestUpdate|' 200 ms after its load event, which
                        // HandleMessage routes to this same call.
                        _parentDialog.SendCurrentStateToWeb();
                    }
                    
                    // One-time fit on initial load to finalize scaling
                    if (_webView != null && !_webView.IsDisposed && _webView.CoreWebView2 != null)
                    {
                        // The fit runs first, and after a 100 ms pause SnapHeightToStageAsync
                        // measures against the page's now-fitted layout.
                        await _webView.CoreWebView2.ExecuteScriptAsync("if (typeof fitStage === 'function') fitStage();");
                        // Give layout a moment to settle, then resize popup height to remove spare green
                        await Task.Delay(100);
                        await SnapHeightToStageAsync();
                    }
                    
                }
                catch
                {
                    // Ignore resize errors
                }
            };

            // Mark as initialized - mirRoulette is defined in GenerateHtmlContent via JavaScript
            _isInitialized = true;

            // Re-query server state now that bridge should be alive
            // This ensures chips, bets, and game state are updated after WebView init
            if (_parentDialog != null)
            {
                // This push happens right after navigation starts, before DOMContentLoaded. The
                // handler above and the page's own request both repeat it later.
                _parentDialog.SendCurrentStateToWeb();
            }
        }

        #region WebView Communication

        /// <summary>
        /// Runs for every postMessage from the page. A message such as "placeBet|red|1,3,5|100"
        /// splits into action "placeBet" and data "red|1,3,5|100"; every part after the first is
        /// rejoined with '|' so each handler receives its own pipe-separated fields.
        /// </summary>
        private void WebView_WebMessageReceived(object? sender, CoreWebView2WebMessageReceivedEventArgs e)
        {
            try
            {
                // Throws when the page posted a non-string value. That exception, and any
                // exception from a handler, ends in the silent catch below.
                string messageStr = e.TryGetWebMessageAsString();
                // Empty messages are ignored.
                if (string.IsNullOrEmpty(messageStr))
                {
                    return;
                }

                // Parse message with format: "action|data"
                string[] parts = messageStr.Split('|');
                // Split always returns at least one element, so the action is parts[0]. For
                // "spin|" the action is "spin" and the data is "".
                string action = parts.Length > 0 ? parts[0] : messageStr;
                string data = parts.Length > 1 ? string.Join("|", parts.Skip(1)) : string.Empty;

                // Ensure we're on the UI thread
                if (InvokeRequired)
                {
                    // Invoke is synchronous, so the handler, including any Network.Enqueue call,
                    // finishes before this returns.
                    Invoke(new Action(() => HandleMessage(action, data)));
                }
                else
                {
                    HandleMessage(action, data);
                }
            }
            catch (Exception)
            {
                // Error handled silently
            }
        }

        /// <summary>
        /// Routes on the exact, case-sensitive action name. Unknown actions fall through with no
        /// effect.
        /// </summary>
        private void HandleMessage(string action, string data)
        {
            switch (action)
            {
                // Bet actions carry "type|numbers|amount" data. The clear, repeat, spin and join
                // actions ignore their data.
                case "placeBet":
                    HandlePlaceBet(data);
                    break;
                case "removeBet":
                    HandleRemoveBet(data);
                    break;
                case "clearBets":
                    HandleClearBets();
                    break;
                case "repeatBets":
                    HandleRepeatBets();
                    break;
                case "spin":
                    HandleSpin();
                    break;
                case "joinTournament":
                    HandleJoinTournament();
                    break;
                case "joinGroupBuyIn":
                    HandleJoinGroupBuyIn();
                    break;
                // Sent by the page after its load event, and answered by asking the parent dialog
                // to push its current state.
                case "requestUpdate":
                    if (_parentDialog != null)
                    {
                        _parentDialog.SendCurrentStateToWeb();
                    }
                    break;
            }
        }

        #endregion

        #region Action Handlers

        private void HandleSpin()
        {
            // Spin is handled server-side via @spin command, not through this button
            // This button doesn't actually do anything - spinning is done via command
        }

        private void HandleJoinTournament()
        {
            try
            {
                // Send command to join tournament
                ClientPackets.Chat packet = new ClientPackets.Chat { Message = "@joinroulette" };
                Network.Enqueue(packet);
            }
            catch { }
        }

        private void HandleJoinGroupBuyIn()
        {
            try
            {
                ClientPackets.Chat packet = new ClientPackets.Chat { Message = "@joingrouproulette" };
                Network.Enqueue(packet);
            }
            catch { }
        }

        /// <summary>
        /// Checks run in order and the first match wins. A four-number list beats everything; then
        /// come low/high by numbers, then named types (dozens, columns, colours, parity, oerb),
        /// then lists of 2, 3 or 6 numbers, then zero, then singles; anything else returns
        /// jsBetType unchanged.
        /// </summary>
        private string MapBetTypeToServer(string jsBetType, string numbers)
        {
            // JS uses types like "Dozen1", "outside_Dozen1", "1", "1, 2", "low", "red", "odd", etc.
            // Server expects: "inside_whole", "split", "street", "corner_bet", "double_street",
            //                 "outside_red", "outside_black", "outside_odd", "outside_even",
            //                 "outside_low", "outside_high", "outside_dozen1", "outside_dozen2", "outside_dozen3",
            //                 "outside_column1", "outside_column2", "outside_column3", "zero"
            
            string normalizedType = jsBetType.ToLower().Trim();
            // Matching uses lower-cased, trimmed copies, but the fallback at the end returns the
            // original jsBetType with its original case.
            string normalizedNumbers = numbers.ToLower().Trim();
            
            // Split numbers to analyze structure
            var numberParts = numbers.Split(',').Select(n => n.Trim()).Where(n => !string.IsNullOrEmpty(n)).ToList();
            
            // Check corner bet (4 numbers)
            if (numberParts.Count == 4)
                return "corner_bet";
            
            // Check low/high by number range
            if (normalizedNumbers == "1-18" || normalizedNumbers == "low")
                return "outside_low";
            // Only the exact strings match here. Lists of numbers are handled by the 18-number
            // check below.
            if (normalizedNumbers == "19-36" || normalizedNumbers == "high")
                return "outside_high";
            
            // Check if numbers span 1-18 or 19-36 (for outside bets represented as number lists)
            if (numberParts.Count == 18)
            {
                // Non-numeric entries become -1 and are filtered out, so all 18 must parse as
                // positive. Red, black, odd and even lists also have 18 entries, but none of them
                // has minimum 1 with maximum 18 or minimum 19 with maximum 36, so they fall
                // through to the type checks.
                var nums = numberParts.Select(n => int.TryParse(n, out int num) ? num : -1).Where(n => n > 0).ToList();
                if (nums.Count == 18)
                {
                    // Only the minimum and maximum are tested, not each value in between.
                    if (nums.Min() == 1 && nums.Max() == 18)
                        return "outside_low";
                    if (nums.Min() == 19 && nums.Max() == 36)
                        return "outside_high";
                }
            }
            
            // Check explicit outside bet types first
            if (normalizedType == "low" || normalizedType == "1-18" || normalizedType == "outside_low")
                return "outside_low";
            if (normalizedType == "high" || normalizedType == "19-36" || normalizedType == "outside_high")
                return "outside_high";
            
            // Contains also matches spellings such as "outside_Dozen1". The numbered checks come
            // before the bare "dozen" check because "dozen2" also contains "dozen".
            if (normalizedType == "dozen1" || normalizedType == "outside_dozen1" || normalizedType.Contains("dozen1"))
                return "outside_dozen1";
            if (normalizedType == "dozen2" || normalizedType == "outside_dozen2" || normalizedType.Contains("dozen2"))
                return "outside_dozen2";
            if (normalizedType == "dozen3" || normalizedType == "outside_dozen3" || normalizedType.Contains("dozen3"))
                return "outside_dozen3";
            if (normalizedType == "dozen" || normalizedType == "outside_dozen" || normalizedType.Contains("dozen"))
                return "outside_dozen"; // Generic, but server might need specific dozen number
            
            // Columns follow the same ordering rule: numbered column types are tested before the
            // bare "column" fallback.
            if (normalizedType == "column1" || normalizedType == "outside_column1" || normalizedType.Contains("column1"))
                return "outside_column1";
            if (normalizedType == "column2" || normalizedType == "outside_column2" || normalizedType.Contains("column2"))
                return "outside_column2";
            if (normalizedType == "column3" || normalizedType == "outside_column3" || normalizedType.Contains("column3"))
                return "outside_column3";
            if (normalizedType == "column" || normalizedType == "outside_column" || normalizedType.Contains("column"))
                return "outside_column"; // Generic, but server might need specific column number
            
            // Color/Parity bets
            if (normalizedType == "red")
                return "outside_red";
            // Only the bare names match here. A type already spelled "outside_red" reaches the
            // final fallback and is returned unchanged, unless its number count triggers an
            // earlier rule.
            if (normalizedType == "black")
                return "outside_black";
            if (normalizedType == "odd")
                return "outside_odd";
            if (normalizedType == "even")
                return "outside_even";
            
            // Already in server format (OERB)
            if (normalizedType == "outside_oerb")
                return "outside_oerb";
            
            // Number bets based on structure
            if (numberParts.Count == 2)
                return "split";
            // Classified by count: "7,8" gives split, "1,2,3" gives street and six numbers give
            // double_street. These checks run after the named outside types, so a type "red" with
            // three numbers still maps to outside_red.
            if (numberParts.Count == 3)
                return "street";
            // A type of "zero" is tested next and counts only when the numbers are exactly "0";
            // any other single number falls to inside_whole.
            if (numberParts.Count == 6)
                return "double_street";
            
            // Zero
            if (normalizedType == "zero" && numbers.Trim() == "0" && numberParts.Count == 1)
                return "zero";
            
            // Singles - single number bets
            if (numberParts.Count == 1)
                return "inside_whole";
            
            // Default fallback
            return jsBetType;
        }
        
        /// <summary>
        /// Expands dash ranges only for low and high. Every other bet, and a low/high whose numbers
        /// are not a range (an existing list or the word "low"), is returned as given.
        /// </summary>
        private string FormatNumbersForServer(string serverBetType, string numbers)
        {
            // Format numbers based on server bet type
            if (serverBetType == "outside_low")
            {
                // If numbers string is a range like "1-18", expand it to comma format
                if (numbers.Contains("-") && numbers.StartsWith("1"))
                {
                    // "1-18" becomes "1,2,...,18", with no spaces between the values.
                    return string.Join(",", Enumerable.Range(1, 18).Select(n => n.ToString()));
                }
            }
            else if (serverBetType == "outside_high")
            {
                // Range(19, 18) yields the 18 values from 19 through 36.
                if (numbers.Contains("-") && numbers.StartsWith("19"))
                {
                    return string.Join(",", Enumerable.Range(19, 18).Select(n => n.ToString()));
                }
            }
            
            // Most bets already have numbers in comma format
            return numbers;
        }

        /// <summary>
        /// Splits the data into exactly three fields, parses the amount, translates type and
        /// numbers, and enqueues a PlaceRouletteBet packet. Malformed input is dropped without any
        /// reply to the page.
        /// </summary>
        private void HandlePlaceBet(string data)
        {
            // Format: "type|numbers|amount"
            string[] parts = data.Split('|');
            // Requires exactly three fields; numbers separated by '|' or an extra field cause the
            // bet to be dropped.
            if (parts.Length != 3)
            {
                return;
            }

            string jsBetType = parts[0];
            string numbers = parts[1];

            // Parsing as ulong rejects negative, decimal and overflowing values such as "-5" or
            // "1.5", but zero passes.
            if (!ulong.TryParse(parts[2], out ulong amount))
            {
                return;
            }

            // Map JS bet type to server bet type
            string serverBetType = MapBetTypeToServer(jsBetType, numbers);
            // The number expansion runs after the server type is known, because it depends on that
            // type. The page's renderBetsFromServer compares bets by their sorted numbers and
            // expands "1-18" and "19-36" the same way, so a range and its list map to the same
            // board cell.
            string serverNumbers = FormatNumbersForServer(serverBetType, numbers);

            ClientPackets.PlaceRouletteBet packet = new ClientPackets.PlaceRouletteBet
            {
                BetType = serverBetType,
                Numbers = serverNumbers,
                Amount = amount
            };

            // No try block here, so an exception from Enqueue reaches the catch in
            // WebView_WebMessageReceived.
            Network.Enqueue(packet);
        }

        /// <summary>
        /// Mirrors HandlePlaceBet with the same validation and mapping, so a removal names its bet
        /// by the same server type and number list it was placed with.
        /// </summary>
        private void HandleRemoveBet(string data)
        {
            // Format: "type|numbers|amount"
            string[] parts = data.Split('|');
            if (parts.Length != 3)
            {
                return;
            }

            string jsBetType = parts[0];
            string numbers = parts[1];

            if (!ulong.TryParse(parts[2], out ulong amount))
            {
                return;
            }

            // Map JS bet type to server bet type
            string serverBetType = MapBetTypeToServer(jsBetType, numbers);

            ClientPackets.RemoveRouletteBet packet = new ClientPackets.RemoveRouletteBet
            {
                BetType = serverBetType,
                Numbers = FormatNumbersForServer(serverBetType, numbers),
                Amount = amount
            };

            Network.Enqueue(packet);
        }

        /// <summary>
        /// Sends nothing while disconnected. Otherwise it enqueues an empty RepeatRouletteBets
        /// packet, which carries no bet data of its own.
        /// </summary>
        private void HandleRepeatBets()
        {
            if (!Network.Connected)
            {
                return;
            }

            // Send RepeatRouletteBets packet - server will repeat last round's bets
            try
            {
                ClientPackets.RepeatRouletteBets packet = new ClientPackets.RepeatRouletteBets();
                Network.Enqueue(packet);
            }
            catch { }
        }

        /// <summary>
        /// No connection check and no try block; any exception ends in the message handler's catch.
        /// </summary>
        private void HandleClearBets()
        {
            // Send clear bets packet
            ClientPackets.ClearRouletteBets packet = new ClientPackets.ClearRouletteBets();
            Network.Enqueue(packet);
        }

        #endregion

        #region Window Positioning and Resizing

        /// <summary>
        /// Updates window position relative to MirForm. Stores MIR2 coordinates and applies DPI scaling.
        /// Window can be resized by user - position and size are independent.
        /// </summary>
        public void UpdatePosition(Point mirLocation, Size mirSize)
        {
            // Returns early when the form is disposed or there is no main game form to position
            // against. Otherwise it maps a point in game design coordinates onto the screen and
            // then applies bounds.
            if (IsDisposed || Program.Form == null)
                return;

            // Moves the call to the UI thread synchronously and returns; the re-entered call does
            // the work.
            if (InvokeRequired)
            {
                Invoke(new Action(() => UpdatePosition(mirLocation, mirSize)));
                return;
            }

            // Get DPI scaling factors
            int designWidth = Settings.ScreenWidth;
            // Compares the design resolution from settings with the game form's actual client size
            // to get per-axis scale factors.
            int designHeight = Settings.ScreenHeight;
            int clientWidth = Program.Form.ClientSize.Width;
            int clientHeight = Program.Form.ClientSize.Height;

            // A design size of zero falls back to a factor of 1.0 instead of dividing by zero. For
            // example, design 1024x768 shown in a 2048x1536 client gives scaleX = scaleY = 2.0.
            float scaleX = designWidth > 0 ? (float)clientWidth / designWidth : 1.0f;
            float scaleY = designHeight > 0 ? (float)clientHeight / designHeight : 1.0f;

            // Scale MIR2 coordinates by DPI factors
            Point scaledLocation = new Point(
                (int)Math.Round(mirLocation.X * scaleX),
                (int)Math.Round(mirLocation.Y * scaleY)
            );

            // Convert client coordinates to screen coordinates
            Point screenLocation = Program.Form.PointToScreen(scaledLocation);

            // With those factors, game point (100,50) becomes client point (200,100), which
            // PointToScreen turns into a screen position. After any user resize only that position
            // is applied, because BoundsSpecified.Location makes SetBounds ignore the width and
            // height.
            if (_userResizing || _userHasResized)
            {
                // Once the user has touched the handle, ONLY update position; leave size alone.
                SetBounds(
                    screenLocation.X,
                    screenLocation.Y,
                    Width,
                    Height,
                    BoundsSpecified.Location
                );
            }
            else
            {
                // Initial auto-sizing roughly matched to the design aspect ratio.
                int initialWidth = (int)Math.Round(mirSize.Width * scaleX);
                // Before any user resize the size is scaled too, so a 600x300 game size becomes
                // 1200x600. The form's current MinimumSize still enlarges a result that is too
                // small.
                int initialHeight = (int)Math.Round(mirSize.Height * scaleY);

                // Apply position and size in ONE atomic operation
                SetBounds(
                    screenLocation.X,
                    screenLocation.Y,
                    initialWidth,
                    initialHeight,
                    BoundsSpecified.All
                );
            }

            // Because this shows the window, any position update makes a hidden popup visible
            // again, including one closed with the button or Escape.
            if (!Visible)
            {
                Show();
            }

            // Always keep the popup on top of the client
            BringToFront();
        }

        #endregion

        #region Message Sending

        /// <summary>
        /// Posts a string to the page, whose listener parses it as JSON and acts only on objects
        /// whose type is "gameState" or "spinResult". Until InitializeAsync has finished, calls are
        /// dropped silently.
        /// </summary>
        public void SendMessage(string json)
        {
            if (_webView?.CoreWebView2 != null && _isInitialized)
            {
                // CoreWebView2 must be used on the UI thread, so calls from other threads go
                // through a synchronous Invoke.
                if (InvokeRequired)
                {
                    Invoke(new Action(() =>
                    {
                        _webView.CoreWebView2.PostWebMessageAsString(json);
                    }));
                }
                else
                {
                    _webView.CoreWebView2.PostWebMessageAsString(json);
                }
            }
        }

        #endregion

        #region HTML Generation

        /// <summary>
        /// Builds the complete page string from the three embedded resources, a small patch to the
        /// app script, a bridge script, and host CSS and markup around a #stage element. If any
        /// resource is missing or empty, it returns a static error page instead.
        /// </summary>
        private string GenerateHtmlContent()
        {
            // Load HTML, CSS, and JS from embedded resources
            string html = "";
            string css = "";
            // All three strings start empty. A null stream leaves its string empty, which the
            // check below turns into the error page.
            string js = "";

            try
            {
                // Resources are looked up by their dotted manifest names under the
                // Client.RouletteAssets prefix.
                var assembly = Assembly.GetExecutingAssembly();

                // Load HTML
                    using (var stream = assembly.GetManifestResourceStream("Client.RouletteAssets.index.html"))
                    {
                        // GetManifestResourceStream returns null for a name that is not embedded,
                        // and that case produces no error here.
                        if (stream != null)
                        {
                        using (var reader = new StreamReader(stream))
                    {
                            // StreamReader decodes as UTF-8 by default and honours a byte-order
                            // mark if one is present.
                            html = reader.ReadToEnd();
                    }
                }
            }

                // Load CSS
                using (var stream = assembly.GetManifestResourceStream("Client.RouletteAssets.assets.css.style.css"))
                {
                    if (stream != null)
                    {
                        using (var reader = new StreamReader(stream))
        {
                            css = reader.ReadToEnd();
                        }
                    }
                }

                // Load JavaScript
                using (var stream = assembly.GetManifestResourceStream("Client.RouletteAssets.assets.js.app.js"))
                {
                    if (stream != null)
                    {
                        using (var reader = new StreamReader(stream))
                        {
                            js = reader.ReadToEnd();
                        }
                    }
                }
            }
            catch (Exception)
            {
                // Missing resources are reported below
            }

            // If embedded resources fail, return error message
            if (string.IsNullOrEmpty(html) || string.IsNullOrEmpty(css) || string.IsNullOrEmpty(js))
            {
                // Returned before any patching, so this page has no bridge script. Nothing it does
                // reaches the host, and anything SendMessage posts to it is never read.
                return @"
<!DOCTYPE html>
<html>
<head>
    <meta charset=""utf-8"">
    <title>Roulette - Error</title>
    <style>
        body {
            font-family: Arial, sans-serif;
            background: #016D29;
            color: #FFFFFF;
            display: flex;
            justify-content: center;
            align-items: center;
            height: 100vh;
            margin: 0;
            padding: 20px;
            text-align: center;
        }
        .error-container {
            background: rgba(0, 0, 0, 0.8);
            border: 3px solid #FF0000;
            border-radius: 10px;
            padding: 30px;
            max-width: 500px;
        }
        h1 {
            color: #FF0000;
            margin-top: 0;
        }
        p {
            line-height: 1.6;
        }
    </style>
</head>
<body>
    <div class=""error-container"">
        <h1>⚠️ Roulette Assets Not Found</h1>
        <p>Failed to load embedded roulette assets.</p>
        <p>Please ensure the roulette HTML/CSS/JS files are properly embedded in the client.</p>
        <p>Contact an administrator for assistance.</p>
    </div>
</body>
</html>";
            }

            // Attach the roulette container to the scaled stage
            js = ModifyJavaScriptForCSharp(js);

            // All scaling is done purely via the 'stage' container transform.

            // Add a JavaScript bridge to communicate with C#
            string csharpBridge = @"
    // C# Communication Bridge for WebView2
    console.log('Setting up mirRoulette communication bridge...');
    window.mirRoulette = {
        sendMessage: function(action, data) {
            console.log('mirRoulette.sendMessage called:', action, data);
            try {
                if (window.chrome && window.chrome.webview && window.chrome.webview.postMessage) {
                    var message = action + '|' + (data || '');
                    console.log('Sending to C#:', message);
                    window.chrome.webview.postMessage(message);
                    console.log('Message sent successfully');
                } else {
                    console.error('window.chrome.webview.postMessage not available!');
                }
            } catch (e) {
                console.error('Error in sendMessage:', e);
            }
        }
    };

    // Initialize communication on load (guarded to prevent duplicate listener)
    window.addEventListener('load', function() {
        try {
            if (!window._mirListenerAttached) {
                window._mirListenerAttached = true;
                window.chrome.webview.addEventListener('message', function(event) {
                    try {
                        var data = JSON.parse(event.data);
                        if (data.type === 'gameState') {
                            updateGameState(data);
                        } else if (data.type === 'spinResult') {
                            handleSpinResult(data);
                        }
                    } catch (e) {
                        console.error('Error parsing message:', e);
                    }
                });
            }
        } catch (e) { console.error('Failed to attach message listener:', e); }
    });


    // Render chips on the board from server bets data
    function renderBetsFromServer(betsFromServer, myPlayerName) {
        try {
            console.log('[Roulette] renderBetsFromServer called with', betsFromServer.length, 'bets');

            // The server echoes a bet under its own type name, with low/high expanded (MapBetTypeToServer,
            // FormatNumbersForServer), so a position is matched by its numbers alone.
            function normBetKey(type, nums) {
                var n = (nums || '').replace(/\s+/g, '');
                if (n === '1-18' || n === '19-36') {
                    var low = n === '1-18' ? 1 : 19;
                    n = Array.from({ length: 18 }, function(x, i) { return low + i; }).join(',');
                }
                return n.split(',').filter(function(x) { return x.length; }).sort().join(',');
            }

            // Group server bets by position to stack chips
            var betStacks = {};

            betsFromServer.forEach(function(serverBet) {
                var key = normBetKey(serverBet.type, serverBet.number);
                if (!betStacks[key]) {
                    betStacks[key] = {
                        type: serverBet.type,
                        numbers: serverBet.number,
                        totalAmount: 0,
                        hasOwnBet: false,
                        players: [],
                        contributions: {} // name -> amount
                    };
                }
                betStacks[key].totalAmount += serverBet.amount;
                betStacks[key].contributions[serverBet.playerName] = (betStacks[key].contributions[serverBet.playerName] || 0) + serverBet.amount;
                if (serverBet.playerName === myPlayerName) {
                    betStacks[key].hasOwnBet = true;
                }
                if (betStacks[key].players.indexOf(serverBet.playerName) === -1) {
                    betStacks[key].players.push(serverBet.playerName);
                }
            });

            // Update local bet[] array to match server (only our bets)
            bet = [];
            for (var key in betStacks) {
                var stack = betStacks[key];
                if (stack.hasOwnBet) {
                    bet.push({
                        numbers: stack.numbers,
                        type: stack.type,
                        amt: stack.contributions[myPlayerName] || 0,
                        odds: 1
                    });
                }
            }

            var board = document.getElementById('betting_board');
            if (!board) {
                console.warn('[Roulette] Betting board not found');
                return;
            }

            // Remove chips that no longer exist in server stacks
            var chipParents = board.querySelectorAll('[data-numbers]');
            for (var i = 0; i < chipParents.length; i++) {
                var parent = chipParents[i];
                var existingChip = parent.querySelector('.chip');
                if (!existingChip) continue;
                var dNums = parent.getAttribute('data-numbers') || '';
                var dType = parent.getAttribute('data-bet-type') || '';
                var normKey = normBetKey(dType, dNums);
                var stackExists = false;
                for (var k in betStacks) {
                    var s = betStacks[k];
                    var sKey = normBetKey(s.type, s.numbers);
                    if (sKey === normKey) { stackExists = true; break; }
                }
                if (!stackExists) {
                    existingChip.remove();
                    console.log('[Roulette] Removed outdated chip at', dType, dNums);
                }
            }

            // Add/update chips for current stacks
            for (var key in betStacks) {
                var stack = betStacks[key];

                // Find matching element
                var allClickable = board.querySelectorAll('[data-numbers]');
                var targetElement = null;
                for (var idx = 0; idx < allClickable.length; idx++) {
                    var elem = allClickable[idx];
                    var dataNumbers = elem.getAttribute('data-numbers') || '';
                    var dataBetType = elem.getAttribute('data-bet-type') || '';
                    if (normBetKey(dataBetType, dataNumbers) === normBetKey(stack.type, stack.numbers)) {
                        targetElement = elem;
                        break;
                    }
                }

                if (!targetElement) {
                    console.warn('[Roulette] Could not find element for', stack.type, stack.numbers);
                    continue;
                }

                // Build tooltip with per-player contributions
                var contribParts = [];
                for (var name in stack.contributions) {
                    var amt = stack.contributions[name];
                    // Show full amounts in tooltip/hints
                    var fullAmt = (typeof amt === 'number') ? amt.toLocaleString('en-GB') : String(amt);
                    contribParts.push(name + ': ' + fullAmt);
                }
                var currency = (window._isTournamentActive) ? ' chips' : ' gold';
                var tooltipText = contribParts.join(', ') + currency;

                // Update/create chip
                var existingChip = targetElement.querySelector('.chip');
                var chipClass = 'chip ' + chipClassFromAmount(stack.totalAmount);
                if (stack.hasOwnBet) chipClass += ' own-bet';
                if (existingChip) {
                    existingChip.setAttribute('class', chipClass);
                    existingChip.title = tooltipText;
                    var chipSpan = existingChip.querySelector('.chipSpan');
                    if (chipSpan) chipSpan.innerText = formatChipValue(stack.totalAmount);
                } else {
                    var chip = document.createElement('div');
                    chip.setAttribute('class', chipClass);
                    chip.title = tooltipText;
                    var chipSpan = document.createElement('span');
                    chipSpan.setAttribute('class', 'chipSpan');
                    chipSpan.innerText = formatChipValue(stack.totalAmount);
                    chip.appendChild(chipSpan);
                    targetElement.appendChild(chip);
                }
            }
        } catch (e) { }
    }

    function updateTournamentWaitingStatus(data) {
        try {
            const statusPanel = document.getElementById('tournamentWaitingStatus');
            if (!statusPanel) return;

            const gameType = data.currentGameType;
            const isTournamentTable = (gameType === 2 || gameType === 3 || gameType === 4) && (data.tournamentActive === true || data.tournamentWaiting === true);
            const playerIn = data.playerInTournament === true;
            const isWaiting = data.tournamentWaiting === true;

            if (isTournamentTable && playerIn && isWaiting) {
                statusPanel.classList.add('show');

                const playersText = document.getElementById('tournamentWaitingPlayers');
                const countdownText = document.getElementById('tournamentWaitingCountdown');

                const minPlayers = data.tournamentMinPlayers || 0;
                const curPlayers = data.tournamentCurrentPlayers || 0;
                const needPlayers = data.tournamentPlayersNeeded || 0;
                const startIn = data.tournamentStartCountdownSeconds || 0;

                const reqReady = data.groupLobbyRequireReady === true;
                const readyN = data.groupLobbyReadyCount || 0;
                const roster = Array.isArray(data.groupLobbyMembers) ? data.groupLobbyMembers : [];

                if (needPlayers > 0) {
                    if (playersText) playersText.innerText = `Waiting: ${curPlayers}/${minPlayers} buy-ins (${needPlayers} more needed)`;
                    if (countdownText) countdownText.innerText = reqReady ? `Ready (typed @readygrouproulette): ${readyN}/${curPlayers}` : '';
                } else {
                    if (playersText) playersText.innerText = reqReady
                        ? `Bought in ${curPlayers}/${minPlayers}. Ready ${readyN}/${curPlayers}. Leader uses @launchgrouproulette when all ready.`
                        : `Bought in ${curPlayers}/${minPlayers}. Leader uses @launchgrouproulette.`;
                    if (countdownText) countdownText.innerText = startIn > 0 ? `Starting in ${startIn} seconds...` : '';
                }

                const rosterEl = document.getElementById('groupLobbyRosterLines');
                if (rosterEl && gameType === 2 && isWaiting) {
                    let lines = roster.map(function (m) {
                        const tag = m.isLeader ? ' (leader)' : '';
                        const st = m.boughtIn ? (m.ready ? '✓ ready' : '… not ready') : '— pending buy-in';
                        return (m.name || '?') + tag + ': ' + st;
                    });
                    rosterEl.innerText = lines.length ? lines.join(String.fromCharCode(10)) : '';
                } else if (rosterEl) {
                    rosterEl.innerText = '';
                }
            } else {
                statusPanel.classList.remove('show');
            }
        } catch (e) {
            console.error('[Roulette] Error updating waiting status', e);
        }
    }

    function updateTournamentJoinUI(data) {
        try {
            const overlay = document.getElementById('tournamentJoinOverlay');
            if (!overlay) return;

            const gameType = data.currentGameType;
            const isTournamentTable = (gameType === 2 || gameType === 3 || gameType === 4) && (data.tournamentActive === true || data.tournamentWaiting === true);
            const playerIn = data.playerInTournament === true;

            if (!isTournamentTable || playerIn) {
                overlay.classList.remove('show');
                return;
            }

            overlay.classList.add('show');

            const buyIn = document.getElementById('tournamentBuyInPill');
            const chipsPill = document.getElementById('tournamentChipsPill');
            const status = document.getElementById('tournamentJoinStatus');
            const countdown = document.getElementById('tournamentJoinCountdown');
            const subtitle = document.getElementById('tournamentJoinSubtitle');

            const entryFee = data.tournamentEntryFee || 0;
            const startChips = data.tournamentStartingChips || 0;
            const minPlayers = data.tournamentMinPlayers || 0;
            const curPlayers = data.tournamentCurrentPlayers || 0;
            const needPlayers = data.tournamentPlayersNeeded || 0;
            const startIn = data.tournamentStartCountdownSeconds || 0;

            if (buyIn) buyIn.innerText = `Buy-in: ${entryFee.toLocaleString('en-GB')} gold`;
            if (chipsPill) chipsPill.innerText = `Start stack: ${startChips.toLocaleString('en-GB')} chips`;

            if (subtitle) {
                if (gameType === 4) subtitle.innerText = 'Last Man Standing - out on zero chips';
                else if (gameType === 2 && data.tournamentWaiting) subtitle.innerText = 'Group roulette — buy in, type @readygrouproulette, leader runs @launchgrouproulette';
                else subtitle.innerText = 'Tournament table entry';
            }

            if (needPlayers > 0) {
                if (status) status.innerText = `${needPlayers} more buy-in${needPlayers === 1 ? '' : 's'} needed (${curPlayers}/${minPlayers})`;
                if (countdown) countdown.innerText = '';
            } else {
                if (status) status.innerText = `Enough players bought in (${curPlayers}/${minPlayers})`;
                if (countdown) countdown.innerText = startIn > 0 ? `Game begins in ${startIn}s` : '';
            }
        } catch (e) {
            console.error('[Roulette] Error updating join UI', e);
        }
    }

    // Update game state from server
    function updateGameState(data) {
        try {
            

            // Update chip values based on game type and tournament status (uses helpers in app.js)
            if (data.currentGameType !== undefined) {
                const isTourneyChips = !!data.tournamentActive || (!!data.tournamentWaiting && (data.currentGameType === 2 || data.currentGameType === 3 || data.currentGameType === 4));
                const newChipValues = getChipValues(data.currentGameType, isTourneyChips);
                applyChipValues(newChipValues);
                window._isTournamentActive = isTourneyChips;
            }

            // Update tournament join overlay
            updateTournamentJoinUI(data);
            
            // Update tournament waiting status (for players already joined)
            updateTournamentWaitingStatus(data);

            (function(){
                const spinsRemaining = data.tournamentSpinsRemaining || 0;
                const maxSpins = data.tournamentMaxSpins || 0;
                const lbTitle = document.querySelector('#tournamentLeaderboard .leaderboard-title');
                if (lbTitle && maxSpins > 0 && data.tournamentActive === true && data.currentGameType >= 2 && data.currentGameType <= 4) {
                    lbTitle.innerText = `Tournament Leaderboard — Spins left: ${spinsRemaining} / ${maxSpins}`;
                }
            })();
            
            // Track current player name
            if (data.currentPlayerName !== undefined) {
                currentPlayerName = data.currentPlayerName;
                
            }
            
            // Update bankValue from server
            if (data.bank !== undefined) {
                bankValue = data.bank;
                
                
                // Update display
                var bankSpan = document.getElementById('bankSpan');
                if (bankSpan) {
                    bankSpan.innerText = bankValue.toLocaleString('en-GB');
                }
            }
            
            // Update current bet
            if (data.currentBet !== undefined) {
                currentBet = data.currentBet;
                var betSpan = document.getElementById('betSpan');
                if (betSpan) {
                    betSpan.innerText = currentBet.toLocaleString('en-GB');
                }
            }
            
            // Render chips from server bets data
            if (Array.isArray(data.bets)) {
                if (data.bets.length > 0) {
                    renderBetsFromServer(data.bets, currentPlayerName);
                } else {
                    // No bets present: clear chips and local tracking
                    removeChips();
                    bet = [];
                    numbersBet = [];
                }
            }
            
            // Track betting window state changes
            if (data.bettingWindowOpen !== undefined) {
                var wasClosed = !bettingWindowOpen;
                bettingWindowOpen = data.bettingWindowOpen;
                
                // If betting window just reopened, clear all chips from previous round
                if (bettingWindowOpen && wasClosed) {
                    
                    removeChips();
                    bet = [];
                    numbersBet = [];
                    currentBet = 0;
                    var betSpan = document.getElementById('betSpan');
                    if (betSpan) {
                        betSpan.innerText = '0';
                    }
                }
            }
            
            // Track wheel spinning state for timer
            if (data.wheelSpinning !== undefined) {
                var wasSpinning = (typeof wheelSpinning !== 'undefined') ? wheelSpinning : false;
                wheelSpinning = data.wheelSpinning;
                
                // If wheel just started spinning, clear any countdown and show a closed state
                if (wheelSpinning && !wasSpinning) {
                    
                    if (bettingCountdownInterval) {
                        clearInterval(bettingCountdownInterval);
                        bettingCountdownInterval = null;
                    }
                    const timerDisplay = document.getElementById('bettingTimer');
                    const timerLabel = document.querySelector('#bettingTimer .timer-label');
                    const timerValue = document.getElementById('bettingTimerValue');
                    if (timerDisplay && timerLabel && timerValue) {
                        timerLabel.innerText = 'Spinning';
                        timerValue.innerText = '...';
                        timerDisplay.classList.add('closed');
                        timerDisplay.style.display = 'block';
                    }
                }
            }
            
            // Update betting window countdown timer (only when not spinning)
            if (!wheelSpinning && data.betWaitTimeSeconds !== undefined && data.bettingWindowStartTime !== undefined) {
                startBettingCountdown(data.betWaitTimeSeconds, data.bettingWindowStartTime, bettingWindowOpen);
            }

            // Render recent spin history across the bottom strip
            if (Array.isArray(data.history)) {
                renderHistory(data.history);
            }

            const joinBtnGlobal = document.getElementById('joinTournamentBtn');
            if (joinBtnGlobal) {
                const isGroupLobbyBtn = data.currentGameType === 2 && data.tournamentWaiting === true && data.tournamentActive !== true;
                joinBtnGlobal.onclick = function() {
                    if (window.chrome && window.chrome.webview && window.chrome.webview.postMessage) {
                        window.chrome.webview.postMessage(isGroupLobbyBtn ? 'joinGroupBuyIn|' : 'joinTournament|');
                    }
                };
            }

            // Update clear/repeat chip tooltips to match currency mode (gold vs chips)
            try {
                const isChips = !!window._isTournamentActive;
                const clearChip = document.querySelector('.cdChip.clearBet');
                const repChip = document.querySelector('.cdChip.repeatBet');
                if (clearChip) clearChip.title = isChips ? 'Clear your bets (refunds chips on the server)' : 'Clear your bets (refunds gold on the server)';
                if (repChip) repChip.title = isChips ? 'Repeat last round bets (uses tournament chips)' : 'Repeat last round bets (uses gold)';
            } catch (tooltipEx) { }
        } catch (e) { }
    }
    
    // Betting window countdown timer
    let bettingCountdownInterval = null;
    let wheelSpinning = false;
    
    function startBettingCountdown(totalSeconds, startTimeStr, isWindowOpen) {
        // Clear existing countdown
        if (bettingCountdownInterval) {
            clearInterval(bettingCountdownInterval);
        }

        console.log('[Roulette] Starting countdown:', totalSeconds, 's, window open:', isWindowOpen);
        
        // Use the pre-defined timer element (already in HTML)
        let timerDisplay = document.getElementById('bettingTimer');
        let timerValue = document.getElementById('bettingTimerValue');
        let timerLabel = document.querySelector('#bettingTimer .timer-label');
        if (!timerDisplay || !timerValue || !timerLabel) {
            return;
        }
        
        // Show the timer
        timerDisplay.style.display = 'block';
        
        // Parse server start time
        let startTime = new Date(startTimeStr).getTime();
        if (isNaN(startTime)) {
            startTime = Date.now();
        }
        let endTime = startTime + (totalSeconds * 1000);
        
        

        // Update countdown every 100ms for smooth display
        bettingCountdownInterval = setInterval(function() {
            if (wheelSpinning) {
                // Don't update timer while spinning; spinning handler owns the display
                return;
            }
            
            let now = new Date().getTime();
            let remaining = Math.max(0, endTime - now);
            let secondsLeft = Math.ceil(remaining / 1000);
            
            if (secondsLeft <= 0) {
                // Countdown finished
                if (isWindowOpen) {
                    // Betting window just closed
                    timerLabel.innerText = 'Bets are closed';
                    timerValue.innerText = '';
                    timerDisplay.classList.add('closed');
                } else {
                    // Waiting for window to reopen (next server update refreshes the timer)
                    timerLabel.innerText = 'Bets reopen in';
                    timerValue.innerText = '0s';
                    timerDisplay.classList.add('closed');
                }
            } else {
                // Show countdown timer
                if (isWindowOpen) {
                    timerLabel.innerText = 'Bets close in';
                    timerDisplay.classList.remove('closed');
                } else {
                    timerLabel.innerText = 'Bets reopen in';
                    timerDisplay.classList.add('closed');
                }
                timerValue.innerText = secondsLeft + 's';
            }
        }, 100);
    }
    
    function updateBettingWindowStatus_disabled() { /* removed - timer handles all messaging */ }

    // Render the last spins on the bottom bar
    function renderHistory(history) {
        try {
            let pnContent = document.getElementById('pnContent');
            if (!pnContent) {
                // If the board hasn't finished building yet, retry shortly
                setTimeout(function() { renderHistory(history); }, 200);
                return;
            }

            pnContent.innerHTML = '';
            // Take only the latest 15 numbers and reverse so newest spins are on the right
            let trimmedHistory = Array.isArray(history) ? history.slice(-15) : [];
            let reversedHistory = trimmedHistory.slice().reverse();
            reversedHistory.forEach(function(item) {
                if (!item || item.number === undefined || item.number === null) return;
                let num = item.number;
                let pnSpan = document.createElement('span');
                let pnClass = (num === 0) ? 'pnGreen' : (numRed.includes(num) ? 'pnRed' : 'pnBlack');
                pnSpan.setAttribute('class', pnClass);
                pnSpan.innerText = num;
                pnContent.appendChild(pnSpan);
            });
        } catch (e) {
            console.error('[Roulette] Error rendering history:', e);
        }
    }
    
    // Handle spin result
    function handleSpinResult(data) {
        console.log('[Roulette] Spin result:', data);
        // Only trigger the wheel animation on the initial ""spinning"" message
        if (data.spinning === true) {
            window.__mirRouletteAllowBets = false;
            if (typeof spinWheel === 'function' && data.winningNumber !== undefined) {
                var duration = data.durationSeconds !== undefined ? data.durationSeconds : 10;
                spinWheel(data.winningNumber, duration);
            }
        } else {
            // Final result message (spinning == false) is used for payouts/UI only
            console.log('[Roulette] Final result received without triggering extra spin');
        }
    }
    
    // Request initial state after page loads
    window.addEventListener('load', function() {
        setTimeout(function() {
            if (window.chrome && window.chrome.webview && window.chrome.webview.postMessage) {
                window.chrome.webview.postMessage('requestUpdate|');
                console.log('[Roulette] Requested initial state from server');
            }
        }, 200);
    });
    ";

            // Build complete HTML with modified JavaScript
            string finalHtml = $@"
<!DOCTYPE html>
<html>
<head>
    <meta charset=""utf-8"">
    <meta name=""viewport"" content=""width=device-width, initial-scale=1.0"">
    <style>{css}</style>

    <style>
        /* Page background should match the table green (no white space) */
        html, body {{
            margin: 0;
            padding: 0;
            width: 100%;
            height: 100%;
            overflow: hidden;
            background: #016D29 !important;
        }}
        
        /* Ensure all containers also have green background */
        #container, #stage {{
            background: #016D29 !important;
        }}

        /*
          We DO NOT touch #container / .wheel / #betting_board.
          The original CSS must remain in full control of layout and offsets.
          We only scale a fixed wrapper (#stage) so everything stays identical to Chrome.
        */
        #stage {{
            position: absolute;
            left: 50%;
            top: 0;
            width: 1100px;   /* design width of roulette layout */
            height: 470px;   /* design height of roulette layout (#container) */
            transform-origin: top center;
            will-change: transform;
            margin-top: 0;   /* No top margin - content panel has padding */
        }}
        
        /* Ensure body starts below any padding */
        body {{
            margin-top: 0;
            padding-top: 0;
        }}
        
        /* Countdown overlay for spin - positioned over wheel (left side) */
        #spinCountdown {{
            position: fixed;
            top: 30%;
            left: 25%;
            transform: translate(-50%, -50%);
            background: rgba(0, 0, 0, 0.9);
            color: #FFD700;
            font-size: 28px;
            font-weight: bold;
            padding: 25px 50px;
            border: 3px solid #FFD700;
            border-radius: 15px;
            z-index: 10000;
            text-align: center;
            display: none;
            box-shadow: 0 0 30px rgba(255, 215, 0, 0.5);
            pointer-events: none; /* Allow clicks to pass through to table */
        }}
        
        #spinCountdown.show {{
            display: block;
        }}
        
        #spinCountdown .countdown-number {{
            font-size: 42px;
            color: #FF0000;
            margin: 10px 0;
        }}
        
        /* Tooltip for showing bet details on hover */
        .bet-tooltip {{
            position: fixed;
            background: rgba(0, 0, 0, 0.95);
            color: #FFD700;
            padding: 8px 12px;
            border: 2px solid #FFD700;
            border-radius: 5px;
            font-size: 12px;
            z-index: 10001;
            pointer-events: none;
            white-space: pre-line;
            box-shadow: 0 2px 8px rgba(0, 0, 0, 0.8);
            max-width: 300px;
        }}
        
        /* Glow effect for own bets to make them stand out */
        .chip.own-bet {{
            animation: own-bet-pulse 2s ease-in-out infinite;
        }}
        
        .chip.chip-1.own-bet {{
            box-shadow: 0 0 15px 3px rgba(255, 0, 0, 0.8), 0 0 8px 1px rgba(255, 0, 0, 0.6) inset !important;
            border: 2px solid rgba(255, 0, 0, 0.9) !important;
        }}
        
        .chip.chip-5.own-bet {{
            box-shadow: 0 0 15px 3px rgba(0, 255, 255, 0.8), 0 0 8px 1px rgba(0, 255, 255, 0.6) inset !important;
            border: 2px solid rgba(0, 255, 255, 0.9) !important;
        }}
        
        .chip.chip-10.own-bet {{
            box-shadow: 0 0 15px 3px rgba(255, 165, 0, 0.8), 0 0 8px 1px rgba(255, 165, 0, 0.6) inset !important;
            border: 2px solid rgba(255, 165, 0, 0.9) !important;
        }}
        
        .chip.chip-100.own-bet {{
            box-shadow: 0 0 15px 3px rgba(0, 255, 0, 0.8), 0 0 8px 1px rgba(0, 255, 0, 0.6) inset !important;
            border: 2px solid rgba(0, 255, 0, 0.9) !important;
        }}
        
        @keyframes own-bet-pulse {{
            0%, 100% {{
                box-shadow: 0 0 15px 3px rgba(0, 255, 255, 0.8), 0 0 8px 1px rgba(0, 255, 255, 0.6) inset;
            }}
            50% {{
                box-shadow: 0 0 25px 5px rgba(0, 255, 255, 1), 0 0 12px 2px rgba(0, 255, 255, 0.8) inset;
            }}
        }}
        
        /* Hide spin button completely - GM uses @spin command */
        .spinBtn,
        button.spinBtn,
        [class*=""spin""][class*=""btn""],
        button[onclick*=""spin""],
        button[onclick*=""Spin""],
        button[id*=""spin""],
        button[title*=""spin""],
        button[title*=""Spin""],
        [id*=""spin""][class*=""btn""] {{
            display: none !important;
            visibility: hidden !important;
            opacity: 0 !important;
            pointer-events: none !important;
            position: absolute !important;
            left: -9999px !important;
        }}

        
        /* Force chip color classes to override any legacy ones - must apply to all selectors */
        .chip.chip-1, .cdChip.chip-1 {{ border-color: #0066FF !important; background-color: #6699FF !important; }}
        .chip.chip-5, .cdChip.chip-5 {{ border-color: #00FFFF !important; background-color: #00AAAA !important; }}
        .chip.chip-10, .cdChip.chip-10 {{ border-color: #FFA500 !important; background-color: #FFB84D !important; }}
        .chip.chip-100, .cdChip.chip-100 {{ border-color: #00FF00 !important; background-color: #33FF33 !important; color: #000 !important; }}
        
        /* Override any glow/pulse animations to use blue for chip-1 */
        .chip.chip-1.own-bet, .cdChip.chip-1.own-bet {{
            box-shadow: 0 0 15px 3px rgba(0, 102, 255, 0.8), 0 0 8px 1px rgba(0, 102, 255, 0.6) inset !important;
            border: 2px solid rgba(0, 102, 255, 0.9) !important;
        }}

        /* Tournament leaderboard */
        #tournamentLeaderboard {{
            position: fixed;
            bottom: 20px;
            left: 50%;
            transform: translateX(-50%);
            background: rgba(0, 0, 0, 0.9);
            border: 2px solid #FFD700;
            border-radius: 8px;
            padding: 10px 15px;
            z-index: 9999;
            min-width: 400px;
            max-width: 600px;
            display: none;
            box-shadow: 0 4px 12px rgba(0, 0, 0, 0.8);
        }}
        
        #tournamentLeaderboard.show {{
            display: block;
        }}
        
        #tournamentLeaderboard .leaderboard-title {{
            color: #FFD700;
            font-size: 16px;
            font-weight: bold;
            text-align: center;
            margin-bottom: 8px;
            border-bottom: 1px solid #FFD700;
            padding-bottom: 5px;
        }}
        
        #tournamentLeaderboard .leaderboard-entry {{
            display: flex;
            justify-content: space-between;
            align-items: center;
            padding: 5px 8px;
            margin: 3px 0;
            background: rgba(255, 255, 255, 0.05);
            border-radius: 4px;
            color: #FFFFFF;
            font-size: 13px;
        }}
        
        #tournamentLeaderboard .leaderboard-entry.rank-1 {{
            background: rgba(255, 215, 0, 0.2);
            border: 1px solid #FFD700;
            font-weight: bold;
        }}
        
        #tournamentLeaderboard .leaderboard-entry .rank {{
            color: #FFD700;
            font-weight: bold;
            min-width: 30px;
        }}
        
        #tournamentLeaderboard .leaderboard-entry .name {{
            flex: 1;
            margin: 0 10px;
        }}
        
        #tournamentLeaderboard .leaderboard-entry .chips {{
            color: #90EE90;
            font-weight: bold;
        }}

        /* Betting window countdown timer - compact and anchored to bottom-left under credit */
        #bettingTimer {{
            position: absolute;
            bottom: 4px;
            left: 4px;
            background: rgba(0, 0, 0, 0.9);
            color: #FFD700;
            padding: 4px 8px;
            border: 1px solid #FFD700;
            border-radius: 4px;
            font-size: 10px;
            font-weight: bold;
            z-index: 9999;
            box-shadow: 0 2px 5px rgba(0, 0, 0, 0.65);
            display: none;
            min-width: 0;
            white-space: normal;
            overflow: visible;
            line-height: 1.2;
        }}

        #bettingTimer .timer-label,
        #bettingTimer .timer-value {{
            white-space: nowrap;
        }}

        #bettingTimer.show {{
            display: block;
        }}

        #bettingTimer.closed {{
            background: rgba(200, 0, 0, 0.85);
            border-color: #FF0000;
            color: #FFFFFF;
        }}

        #bettingTimer .timer-label {{
            font-size: 10px;
            color: #CCCCCC;
            margin-right: 6px;
            display: inline-block;
        }}

        #bettingTimer .timer-value {{
            font-size: 12px;
            color: #FFD700;
            display: inline-block;
        }}

        #bettingTimer.closed .timer-value {{
            color: #FFFFFF;
        }}

        /* Stack above the timer bar so text is not clipped by body overflow:hidden at the bottom */
        #tournamentWaitingStatus {{
            position: absolute;
            left: 50%;
            bottom: 100%;
            top: auto;
            margin-bottom: 6px;
            transform: translateX(-50%);
            background: rgba(1, 109, 41, 0.95);
            color: #FFD700;
            padding: 8px 16px;
            border: 2px solid #d5b714;
            border-radius: 8px;
            font-size: 13px;
            font-weight: bold;
            z-index: 10001;
            box-shadow: 0 3px 8px rgba(0, 0, 0, 0.5);
            display: none;
            text-align: center;
            min-width: 200px;
            max-width: min(440px, calc(100vw - 16px));
            white-space: normal;
            box-sizing: border-box;
        }}

        #tournamentWaitingStatus.show {{
            display: block;
        }}

        #tournamentWaitingStatus .status-line {{
            margin: 2px 0;
            white-space: normal;
            word-wrap: break-word;
            overflow-wrap: anywhere;
            line-height: 1.35;
        }}

        #tournamentWaitingStatus .countdown-line {{
            color: #90EE90;
            font-size: 12px;
            margin-top: 4px;
        }}

        #groupLobbyRosterLines {{
            font-weight: normal;
            color: #e8ffe8;
            font-size: 11px;
            margin-top: 6px;
            text-align: left;
            max-width: 440px;
            white-space: pre-wrap;
        }}

        #tournamentJoinOverlay {{
            position: fixed;
            inset: 0;
            display: none;
            align-items: center;
            justify-content: center;
            background: rgba(0, 0, 0, 0.55);
            z-index: 50;
        }}

        #tournamentJoinOverlay.show {{
            display: flex;
        }}

        .tournament-join-card {{
            min-width: 320px;
            max-width: 420px;
            background: #0f5132;
            color: #f8fff4;
            border: 3px solid #d5b714;
            border-radius: 10px;
            padding: 16px 18px;
            box-shadow: 0 12px 28px rgba(0,0,0,0.45);
            text-align: center;
            font-family: Arial, sans-serif;
        }}

        .tournament-join-title {{
            font-size: 18px;
            font-weight: bold;
            margin-bottom: 8px;
            color: #ffe066;
        }}

        .tournament-join-subtitle {{
            font-size: 13px;
            margin-bottom: 10px;
            color: #d9f2e6;
        }}

        .tournament-join-meta {{
            display: flex;
            justify-content: space-between;
            gap: 10px;
            margin: 10px 0;
            font-size: 12px;
        }}

        .tournament-join-meta .pill {{
            flex: 1;
            background: rgba(0,0,0,0.2);
            border: 1px solid rgba(255,255,255,0.2);
            border-radius: 8px;
            padding: 8px 6px;
            color: #fff;
        }}

        .tournament-join-status {{
            margin: 10px 0 12px 0;
            font-size: 13px;
            color: #f0f4ff;
        }}

        .tournament-join-countdown {{
            font-size: 14px;
            font-weight: bold;
            color: #ffd700;
            margin-bottom: 10px;
        }}

        #joinTournamentBtn {{
            width: 100%;
            padding: 10px 12px;
            background: linear-gradient(90deg, #f5b301, #ffda6b);
            border: 2px solid #c19200;
            border-radius: 8px;
            color: #1b1b1b;
            font-weight: bold;
            cursor: pointer;
            font-size: 14px;
            transition: transform 0.1s ease, box-shadow 0.1s ease;
        }}

        #joinTournamentBtn:hover {{
            transform: translateY(-1px);
            box-shadow: 0 6px 14px rgba(0,0,0,0.25);
        }}

        #joinTournamentBtn:active {{
            transform: translateY(0);
            box-shadow: none;
        }}
    </style>
</head>

<body>
    <div id=""stage""></div>
    <div id=""tournamentJoinOverlay"">
        <div class=""tournament-join-card"">
            <div class=""tournament-join-title"">Tournament Join</div>
            <div class=""tournament-join-subtitle"" id=""tournamentJoinSubtitle"">Buy-in to enter the table.</div>
            <div class=""tournament-join-meta"">
                <div class=""pill"" id=""tournamentBuyInPill""></div>
                <div class=""pill"" id=""tournamentChipsPill""></div>
            </div>
            <div class=""tournament-join-status"" id=""tournamentJoinStatus"">Waiting for players...</div>
            <div class=""tournament-join-countdown"" id=""tournamentJoinCountdown""></div>
            <button id=""joinTournamentBtn"">Join tournament</button>
        </div>
    </div>
    <div id=""spinCountdown"">
        <div>Table is now locked</div>
        <div>Spin will start in</div>
        <div class=""countdown-number"">10</div>
        <div>seconds</div>
    </div>
    <div id=""bettingTimer"">
        <div class=""timer-label"">Betting closes in</div>
        <div class=""timer-value"" id=""bettingTimerValue"">30</div>
        <div id=""tournamentWaitingStatus"">
            <div class=""status-line"" id=""tournamentWaitingPlayers"">Waiting for players...</div>
            <div class=""countdown-line"" id=""tournamentWaitingCountdown""></div>
            <div id=""groupLobbyRosterLines""></div>
        </div>
    </div>
    <div id=""tournamentLeaderboard"">
        <div class=""leaderboard-title"">Tournament Leaderboard</div>
        <div id=""leaderboardEntries""></div>
    </div>

<script>
    // Scale the entire stage to fit the WebView viewport, preserving internal offsets 1:1.
    function fitStage() {{
        var stage = document.getElementById('stage');
        if (!stage) return;

        var designW = 1100;
        var designH = 470;

        // Use document dimensions which are more reliable in WebView2
        var viewW = document.documentElement.clientWidth || document.body.clientWidth || window.innerWidth || designW;
        var viewH = document.documentElement.clientHeight || document.body.clientHeight || window.innerHeight || designH;

        // Calculate scale to fit both dimensions, allow scaling up or down
        var scaleW = viewW / designW;
        var scaleH = viewH / designH;
        var scale = Math.min(scaleW, scaleH);

        // Center horizontally like the browser, align to top
        stage.style.transform = 'translateX(-50%) scale(' + scale + ')';
    }}
    
    // Force fit with explicit dimensions (called from C#)
    function fitStageWithSize(width, height) {{
        var stage = document.getElementById('stage');
        if (!stage) return;

        var designW = 1100;
        var designH = 470;

        var scaleW = width / designW;
        var scaleH = height / designH;
        var scale = Math.min(scaleW, scaleH);

        stage.style.transform = 'translateX(-50%) scale(' + scale + ')';
    }}

    // Used by C# to resize the popup height to remove extra green
    function getScaledStageHeight() {{
        var designW = 1100;
        var designH = 470;

        var viewW = window.innerWidth || designW;
        var viewH = window.innerHeight || designH;

        var scaleW = viewW / designW;
        var scaleH = viewH / designH;
        var scale = Math.min(scaleW, scaleH);
        return Math.ceil(designH * scale);
    }}

    function getScaledStageHeightForSize(width, height) {{
        var designW = 1100;
        var designH = 470;

        var scaleW = width / designW;
        var scaleH = height / designH;
        var scale = Math.min(scaleW, scaleH);

        return Math.ceil(designH * scale);
    }}

    window.addEventListener('resize', fitStage);
</script>

   <script>
    // Do NOT redeclare variables (bankValue/currentBet/wager) here.
    // The original roulette JS declares them. We only add flags + error logging.
    window._serverInitialized = false;
    window.__mirRouletteAllowBets = true;

    window.addEventListener('error', function (e) {{
        console.error('[Roulette JS] Global error:', e.message, 'at', e.filename, ':', e.lineno);
    }});
</script>


    <script>
        {csharpBridge}
    </script>
    
    <!-- Original JavaScript from files - runs after our overrides are set up -->
    <script>
        {js}
    </script>
</body>
</html>";

            // Scripts load in this order: fitStage helpers, two flags with an error logger, the
            // bridge, then the app script. The bridge's functions refer to app globals only inside
            // function bodies, which run later when messages arrive. fitStage scales the 1100x470
            // #stage by min(viewW/1100, viewH/470) on every resize, and
            // getScaledStageHeightForSize does the same arithmetic for given sizes for
            // SnapHeightToStageAsync. Braces in the CSS and script are doubled because the string
            // is interpolated.
            return finalHtml;
        }

        /// <summary>
        /// Modify JavaScript so the roulette container is attached to the scaled stage
        /// </summary>
        private string ModifyJavaScriptForCSharp(string originalJs)
        {
            // Protect against null
            if (originalJs == null)
                return "";

            // IMPORTANT: DO NOT wrap the JS in another IIFE or modify the closing.
            // We only do a targeted replacement to attach #container to #stage (not body)
            // so our fitStage() can scale it.
            string appendTarget = "document.body.append(container);";
            // An exact text replacement turns each "document.body.append(container);" into an
            // append to #stage, falling back to body if #stage does not exist. If the app script
            // writes that call any other way, nothing changes and the container stays outside the
            // scaled stage.
            string appendTargetReplacement = "(document.getElementById('stage') || document.body).append(container);";
            
            if (originalJs.Contains(appendTarget))
            {
                // Replace rewrites every occurrence, not just the first.
                originalJs = originalJs.Replace(appendTarget, appendTargetReplacement);
            }

            return originalJs;
        }

        #endregion

        /// <summary>
        /// Disposes the browser together with the form. The static shared environment is left in
        /// place for any later window.
        /// </summary>
        protected override void Dispose(bool disposing)
        {
            if (disposing && _webView != null)
            {
                _webView.Dispose();
                // Cleared so the resize handler, SnapHeightToStageAsync and SendMessage see null
                // and skip the browser.
                _webView = null;
            }
            base.Dispose(disposing);
        }
    }
}
