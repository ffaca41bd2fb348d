using System;
using System.Drawing;
using System.Windows.Forms;
using Client.MirGraphics;
using Client.MirUtils;
namespace Client.MirControls
{
    /// <summary>
    /// Shows the current map name and fades it out after a delay
    /// </summary>
    public class MapNameDisplay : MirControl
    {
        // The label that displays the map name
        public MirLabel MapNameLabel;
        // Timer management
        private long _fadeStartTime;        
        private bool _isVisible;        
        private long _displayTime = 5000; // 5 seconds before starting to fade        
        private long _fadeDuration = 2000; // 2 seconds for the fade animation
        private float _currentOpacity = 1.0f;
        public MapNameDisplay()
        {
            // Basic setup
            Movable = false;
            Sort = false;            
            // Position centered at top of screen
            Location = new Point(Settings.ScreenWidth / 2 - 200, 50);
            Size = new Size(400, 50);            
            NotControl = true;
            BackColour = Color.Transparent;
            // Create the label
            MapNameLabel = new MirLabel
            {
                Text = "",
                Font = new System.Drawing.Font(Settings.FontName, 12F, FontStyle.Bold),
                DrawFormat = TextFormatFlags.HorizontalCenter | TextFormatFlags.VerticalCenter,
                Parent = this,
                NotControl = true,
                Location = new Point(0, 0),
                Size = new Size(400, 50),
                ForeColour = Color.White,
                OutLineColour = Color.Black,
                BackColour = Color.Transparent
            };
            AfterDraw += MapNameDisplay_AfterDraw;
        }          
        /// <summary>
        /// Handle drawing and updating the display each frame
        /// </summary>
        private void MapNameDisplay_AfterDraw(object sender, EventArgs e)
        {
            // Timing runs only once a name has been shown.
            if (!_isVisible) return;
            var currentTime = CMain.Time;
            
            // Check if we're in the fade-out phase
            if (currentTime >= _fadeStartTime)
            {
                // Worked example: shown at time T, the fade starts at T+5000, so at T+6000
                // fadeElapsed is 1000 and the opacity is 1 - 1000/2000 = 0.5.
                var fadeElapsed = currentTime - _fadeStartTime;
                
                // If fade is complete, hide the display
                if (fadeElapsed >= _fadeDuration)
                {
                    // Hide also clears _isVisible, so later draws skip all fade work.
                    Hide();
                }
                else
                {
                    // Use linear fade animation
                    _currentOpacity = 1.0f - (float)fadeElapsed / _fadeDuration;
                    MapNameLabel.Opacity = _currentOpacity;
                }
            }
        }
        /// <summary>
        /// Show the map name with fading
        /// </summary>
        public void ShowMapName(string mapName)
        {            
            // A null or empty name leaves the current display and its timer untouched.
            if (string.IsNullOrEmpty(mapName))
                return;
            // Translate map name if enabled
            if (Settings.TranslateMapNames)
            {
                mapName = Client.MirUtils.TranslationManager.TranslateIfEnabled(mapName, Settings.TranslateMapNames);
            }                
            // Set text and reset timing
            MapNameLabel.Text = mapName;
            _currentOpacity = 1.0f;
            // Reset here so that a new name arriving mid-fade starts fully opaque.
            MapNameLabel.Opacity = 1.0f;            
            // Show
            Show();            
            // Set timer for fade-out
            _fadeStartTime = CMain.Time + _displayTime;
            // Calling this again while a name is showing restarts the full five-second hold,
            // because Show returns early but the timing is reset anyway.
            _isVisible = true;
        }
        /// <summary>
        /// Show the display immediately
        /// </summary>
        public override void Show()
        {
            if (Visible) return;            
            Visible = true;
        }
        /// <summary>
        /// Hide the display immediately
        /// </summary>
        public override void Hide()
        {
            if (!Visible) return;            
            Visible = false;
            _isVisible = false;
        }
    }
}
