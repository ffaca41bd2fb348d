/*
 * Shows a floating panel with the state of a map event sent by the server, and rebuilds its text
 * and layout whenever UpdateProgress gets a new MapEventProgress packet. The constructor only
 * creates the child controls at fixed starting positions. UpdateProgress hides the panel for an
 * inactive event. Otherwise it builds the progress text for the event type or the preparation
 * phase, sets the panel height from the number of text lines and the width from the modifier text,
 * then resizes and shows or hides the background panel, time label and modifiers label to match.
 * Each property is assigned only when its new value differs from the current one.
 */
using Client.MirControls;
using Client.MirGraphics;
using SlimDX.Direct3D9;
using System;
using System.Drawing;
using System.Drawing.Imaging;
using System.Windows.Forms;
using Font = System.Drawing.Font;

namespace Client.MirScenes.Dialogs
{
    public sealed class MapEventProgressDialog : MirImageControl
    {
        public MirLabel TitleLabel;
        public MirLabel ProgressLabel;
        public MirLabel TimeLabel;
        public MirLabel ModifiersLabel;
        public MirImageControl BackgroundPanel;

        /// <summary>
        /// Holds the last packet passed to UpdateProgress; it is stored before the Active check, so
        /// it is kept even for a packet that hides the panel.
        /// </summary>
        private ServerPackets.MapEventProgress _currentProgress;
        /// <summary>
        /// Layout values in pixels: BaseHeight is the panel height with no progress text or
        /// modifiers, LineHeight is the height given to each text line, and Padding is the left
        /// margin; label widths of Size.Width - 20 leave Padding on both sides.
        /// </summary>
        private const int BaseHeight = 80;
        private const int LineHeight = 20;
        private const int Padding = 10;

        public MapEventProgressDialog()
        {
            // No library image is drawn; with DrawControlTexture set, the panel shows as its
            // BackColour, a dark grey at alpha 200.
            Index = -1;
            Library = null;
            Movable = true;
            Sort = true;

            Size = new Size(180, BaseHeight);
            // The panel starts 20 pixels in from the right screen edge, based on the initial width
            // of 180; UpdateProgress changes the size but never the location.
            Location = new Point(Settings.ScreenWidth - Size.Width - 20, 100);
            Visible = false;
            DrawControlTexture = true;
            BackColour = Color.FromArgb(200, 30, 30, 30);

            // This lighter box sits behind the progress text; UpdateProgress sets its location and
            // size and decides when it is visible.
            BackgroundPanel = new MirImageControl
            {
                Index = -1,
                Library = null,
                DrawControlTexture = true,
                BackColour = Color.FromArgb(180, 50, 50, 50),
                Parent = this,
            };
            BackgroundPanel.Visible = true;

            TitleLabel = new MirLabel
            {
                Location = new Point(Padding, Padding),
                Size = new Size(Size.Width - 20, LineHeight),
                DrawFormat = TextFormatFlags.Left | TextFormatFlags.VerticalCenter,
                Parent = this,
                NotControl = true,
                ForeColour = Color.Yellow,
                Font = new Font(Settings.FontName, 9F, FontStyle.Bold),
                BackColour = Color.Transparent,
            };

            TimeLabel = new MirLabel
            {
                Location = new Point(Padding, 35),
                Size = new Size(Size.Width - 20, LineHeight),
                DrawFormat = TextFormatFlags.Left | TextFormatFlags.VerticalCenter,
                Parent = this,
                NotControl = true,
                ForeColour = Color.LightGreen,
                Font = new Font(Settings.FontName, 8F),
                BackColour = Color.Transparent,
            };

            // The label starts with zero height and top-aligned multi-line text, and
            // UpdateProgress sets its height from the lines it writes; it sits 5 pixels right of
            // the background panel's x of 10.
            ProgressLabel = new MirLabel
            {
                Location = new Point(15, 60),
                Size = new Size(Size.Width - 20 - Padding, 0),
                DrawFormat = TextFormatFlags.Left | TextFormatFlags.Top,
                Parent = this,
                NotControl = true,
                ForeColour = Color.White,
                Font = new Font(Settings.FontName, 8F),
                AutoSize = false,
                BackColour = Color.Transparent,
            };

            // A y of 0 is only a starting value; UpdateProgress moves the label to the last
            // LineHeight row of the panel.
            ModifiersLabel = new MirLabel
            {
                Location = new Point(Padding, 0),
                Size = new Size(Size.Width - 20, 15),
                DrawFormat = TextFormatFlags.Left | TextFormatFlags.VerticalCenter,
                Parent = this,
                NotControl = true,
                ForeColour = Color.Orange,
                Font = new Font(Settings.FontName, 7F),
                BackColour = Color.Transparent,
            };
        }

        public void UpdateProgress(ServerPackets.MapEventProgress progress)
        {
            _currentProgress = progress;

            // An inactive event only hides the panel; the labels and sizes keep their previous
            // values until the next active packet.
            if (!progress.Active)
            {
                Hide();
                return;
            }

            Show();

            // Update title
            if (TitleLabel.Text != progress.EventName)
            {
                TitleLabel.Text = progress.EventName;
            }

            // Calculate required height based on content
            var monstersCount = 0;
            // monstersCount counts names even in the preparation phase, where they are not written
            // to the text; it later decides whether the background panel shows.
            if (progress.MonsterNames != null && progress.MonsterNames.Count > 0)
            {
                monstersCount = progress.MonsterNames.Count;
            }

            var sb = new System.Text.StringBuilder(256);
            int progressLabelHeight = 0;

            // During preparation, two lines replace the event-specific text, so
            // progressLabelHeight is 40 whatever the event type.
            if (progress.PreparationPhase)
            {
                // Whole minutes, hours included: 3,725,000 ms displays as 62:05.
                var timeRemaining = TimeSpan.FromMilliseconds(progress.PreparationTimeRemaining);
                sb.Append("Preparation Phase");
                sb.Append('\n');
                sb.Append("Time Remaining: ");
                sb.Append(((int)timeRemaining.TotalMinutes).ToString("D2"));
                sb.Append(':');
                sb.Append(timeRemaining.Seconds.ToString("D2"));
                progressLabelHeight = LineHeight * 2;
            }
            else
            {
                // Each case sets progressLabelHeight to LineHeight per line it appends; an event
                // type not listed leaves the text empty and the height at 0.
                switch (progress.EventType)
                {
                    case MapEventType.Hunt:
                    case MapEventType.Race:
                        // Names are separated by newlines, with none before the first; with no
                        // names the text stays empty and the height stays 0.
                        if (progress.MonsterNames != null && progress.MonsterNames.Count > 0)
                        {
                            for (int i = 0; i < progress.MonsterNames.Count; i++)
                            {
                                if (i > 0) sb.Append('\n');
                                sb.Append(progress.MonsterNames[i]);
                            }
                            progressLabelHeight = progress.MonsterNames.Count * LineHeight;
                        }
                        break;

                    case MapEventType.Wave:
                        sb.Append("Wave: ");
                        // The wave number is shown as CurrentWave plus one, so CurrentWave 0 with
                        // TotalWaves 5 reads Wave: 1 / 5; monster names follow on their own lines,
                        // so three names give a height of 20 + 60 = 80.
                        sb.Append(progress.CurrentWave + 1);
                        sb.Append(" / ");
                        sb.Append(progress.TotalWaves);
                        progressLabelHeight = LineHeight;

                        if (progress.MonsterNames != null && progress.MonsterNames.Count > 0)
                        {
                            for (int i = 0; i < progress.MonsterNames.Count; i++)
                            {
                                sb.Append('\n');
                                sb.Append(progress.MonsterNames[i]);
                            }
                            progressLabelHeight += progress.MonsterNames.Count * LineHeight;
                        }
                        break;

                    case MapEventType.Damage:
                        // A RequiredDamage of 0 shows 0.0% instead of dividing by zero; 1,500 of
                        // 6,000 gives 25.0, and N0 adds group separators from the current culture.
                        var damagePercent = progress.RequiredDamage > 0 ? 
                            (double)progress.DamageDealt / progress.RequiredDamage * 100.0 : 0.0;
                        sb.Append("Damage: ");
                        sb.Append(progress.DamageDealt.ToString("N0"));
                        sb.Append(" / ");
                        sb.Append(progress.RequiredDamage.ToString("N0"));
                        sb.Append(" (");
                        sb.Append(damagePercent.ToString("F1"));
                        sb.Append("%)");
                        progressLabelHeight = LineHeight;
                        break;

                    // Survive gets one line of height but is not among the types that show the
                    // background panel.
                    case MapEventType.Survive:
                        sb.Append("Survive until time ends!");
                        progressLabelHeight = LineHeight;
                        break;

                    case MapEventType.Protection:
                        sb.Append("Protect the Ally!");
                        sb.Append('\n');
                        sb.Append("Ally Status: ");
                        sb.Append(progress.ProtectionAllyAlive ? "Alive" : "Dead");
                        progressLabelHeight = LineHeight * 2;

                        if (progress.MonsterNames != null && progress.MonsterNames.Count > 0)
                        {
                            for (int i = 0; i < progress.MonsterNames.Count; i++)
                            {
                                sb.Append('\n');
                                sb.Append(progress.MonsterNames[i]);
                            }
                            progressLabelHeight += progress.MonsterNames.Count * LineHeight;
                        }
                        break;
                }
            }

            // The text is compared first, so an unchanged packet does not reassign the label.
            var progressText = sb.ToString();
            if (ProgressLabel.Text != progressText)
            {
                ProgressLabel.Text = progressText;
            }

            // Calculate total required height
            var totalHeight = BaseHeight;
            // Example: the Wave case with three names gives 80 + (80 + 10) = 170, and active
            // modifiers add 20 more for 190.
            if (progressLabelHeight > 0)
            {
                totalHeight += progressLabelHeight + Padding;
            }
            if (progress.ActiveModifiers != null && progress.ActiveModifiers.Count > 0)
            {
                totalHeight += LineHeight;
            }

            // Check if we need to resize
            var maxLineLength = 140;
            // Width defaults to 140. Damage forces 180 without measuring modifiers; otherwise the
            // modifier line is estimated at 6 pixels per character plus 40, capped at 250. A
            // 30-character line gives 220, and a 40-character line gives 280, clamped to 250.
            if (progress.EventType == MapEventType.Damage)
            {
                maxLineLength = 180;
            }
            else if (progress.ActiveModifiers != null && progress.ActiveModifiers.Count > 0)
            {
                var modifierSb = new System.Text.StringBuilder(64);
                for (int i = 0; i < progress.ActiveModifiers.Count; i++)
                {
                    if (i > 0) modifierSb.Append(", ");
                    modifierSb.Append(progress.ActiveModifiers[i].ToString());
                }
                var modifierText = "Modifiers: " + modifierSb.ToString();
                var modifierLength = modifierText.Length * 6 + 40;
                if (modifierLength > maxLineLength)
                {
                    maxLineLength = Math.Min(modifierLength, 250);
                }
            }

            // Size is set before the labels below are resized, because all their widths come from
            // the new Size.Width.
            var newSize = new Size(maxLineLength, totalHeight);
            if (Size != newSize)
            {
                Size = newSize;
            }

            // Update label widths
            var titleSize = new Size(Size.Width - 20, LineHeight);
            if (TitleLabel.Size != titleSize)
            {
                TitleLabel.Size = titleSize;
            }

            var timeSize = new Size(Size.Width - 20, LineHeight);
            if (TimeLabel.Size != timeSize)
            {
                TimeLabel.Size = timeSize;
            }

            // The box is the text height plus Padding, or 60 when there is no text; it is only
            // used when the background is shown.
            var bgHeight = progressLabelHeight > 0 ? progressLabelHeight + Padding : 60;
            // The background shows when monster names exist, including during preparation, or for
            // Wave, Protection and Damage outside preparation; Hunt and Race without names, and
            // Survive, leave it hidden.
            var shouldShowBackground = monstersCount > 0 || 
                (progress.EventType == MapEventType.Wave && !progress.PreparationPhase && progressLabelHeight > 0) ||
                (progress.EventType == MapEventType.Protection && !progress.PreparationPhase && progressLabelHeight > 0) ||
                (progress.EventType == MapEventType.Damage && !progress.PreparationPhase && progressLabelHeight > 0);
            
            if (shouldShowBackground)
            {
                const int backgroundTopOffset = 60;
                var bgLocation = new Point(Padding, backgroundTopOffset);
                if (BackgroundPanel.Location != bgLocation)
                {
                    BackgroundPanel.Location = bgLocation;
                }
                var bgSize = new Size(Size.Width - 20, bgHeight);
                if (BackgroundPanel.Size != bgSize)
                {
                    BackgroundPanel.Size = bgSize;
                }
                if (!BackgroundPanel.Visible) BackgroundPanel.Visible = true;

                // Update progress label size
                var progressSize = new Size(Size.Width - 20 - Padding, bgHeight - Padding);
                // The label is Padding shorter than the box, so with three Wave names (bgHeight
                // 90) it gets 80 pixels, exactly its four lines.
                if (ProgressLabel.Size != progressSize)
                {
                    ProgressLabel.Size = progressSize;
                }
            }
            else
            {
                // Hide background panel if no progress label content
                if (BackgroundPanel.Visible) BackgroundPanel.Visible = false;

                // Without the background, the label is exactly as tall as its text, or 0 when
                // nothing was written.
                var progressSize = new Size(Size.Width - 20 - Padding, progressLabelHeight);
                if (ProgressLabel.Size != progressSize)
                {
                    ProgressLabel.Size = progressSize;
                }
            }

            // Update time limit display
            if (progress.HasTimeLimit && progress.TimeRemaining > 0)
            {
                // The time shows only when the event has a time limit with time left; 95,000 ms
                // reads Time: 01:35.
                var timeRemaining = TimeSpan.FromMilliseconds(progress.TimeRemaining);
                var timeText = $"Time: {(int)timeRemaining.TotalMinutes:D2}:{timeRemaining.Seconds:D2}";
                if (TimeLabel.Text != timeText)
                {
                    TimeLabel.Text = timeText;
                }
                if (!TimeLabel.Visible) TimeLabel.Visible = true;
            }
            else
            {
                if (TimeLabel.Text != "") TimeLabel.Text = "";
                if (TimeLabel.Visible) TimeLabel.Visible = false;
            }

            // Update modifiers
            if (progress.ActiveModifiers != null && progress.ActiveModifiers.Count > 0)
            {
                // The text is built the same way as the width estimate above: each modifier's
                // ToString, joined with commas after a Modifiers: prefix.
                var modSb = new System.Text.StringBuilder(64);
                for (int i = 0; i < progress.ActiveModifiers.Count; i++)
                {
                    if (i > 0) modSb.Append(", ");
                    modSb.Append(progress.ActiveModifiers[i].ToString());
                }
                var modifierText = "Modifiers: " + modSb.ToString();
                if (ModifiersLabel.Text != modifierText)
                {
                    ModifiersLabel.Text = modifierText;
                }
                // The label goes on the last row of the total height, which already includes the
                // LineHeight added for modifiers: 190 - 20 = 170 in the Wave example.
                var modifierLocation = new Point(Padding, totalHeight - LineHeight);
                if (ModifiersLabel.Location != modifierLocation)
                {
                    ModifiersLabel.Location = modifierLocation;
                }
                var modifierSize = new Size(Size.Width - 20, 15);
                if (ModifiersLabel.Size != modifierSize)
                {
                    ModifiersLabel.Size = modifierSize;
                }
                if (!ModifiersLabel.Visible) ModifiersLabel.Visible = true;
            }
            else
            {
                if (ModifiersLabel.Text != "") ModifiersLabel.Text = "";
                if (ModifiersLabel.Visible) ModifiersLabel.Visible = false;
            }
        }

        /// <summary>
        /// The guard means repeated inactive packets do nothing once the panel is hidden.
        /// </summary>
        public override void Hide()
        {
            if (!Visible) return;
            Visible = false;
        }

        /// <summary>
        /// BringToFront runs only when the panel goes from hidden to shown, not on every update of
        /// a visible panel.
        /// </summary>
        public override void Show()
        {
            if (Visible) return;
            Visible = true;
            BringToFront();
        }
    }
}
