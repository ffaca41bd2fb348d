/*
 * Builds a movable options panel where the player picks colours for each chat channel's text and
 * background, plus the colour and avatar of their own chat bubble. The constructor lays out one
 * row per channel, each with a caption, two image buttons and two "■" preview squares. Every
 * button passes a key string to OpenColorPicker. That method seeds a Windows colour dialog from
 * Settings, then on OK calls SaveColor, which updates Settings, the ini file and, for the bubble
 * colour, the server. UpdateColorPreview then recolours the matching square. Show re-reads every
 * square from Settings, so the panel reflects changes made while it was hidden.
 */
using System.Drawing;
using System.Windows.Forms;
using Client.MirControls;
using Client.MirGraphics;
using Client.MirNetwork;
using Client.MirSounds;

namespace Client.MirScenes.Dialogs
{
    /// <summary>
    /// Image-backed dialog whose background comes from the Prguse library. It is built once in the
    /// constructor and afterwards only shown and hidden, never rebuilt.
    /// </summary>
    public class ChatOptionDialog : MirImageControl
    {
        /// <summary>
        /// Clickable swatch buttons, one fore/back pair per chat channel. The own-bubble row has a
        /// single button because it stores only one colour.
        /// </summary>
        public MirButton CloseButton, MainForeColorButton, MainBackColorButton, HintForeColorButton, HintBackColorButton, GroupForeColorButton, GroupBackColorButton,
            WhisperOutForeColorButton, WhisperOutBackColorButton, WhisperInForeColorButton, WhisperInBackColorButton, GuildForeColorButton, GuildBackColorButton,
            RelationshipForeColorButton, RelationshipBackColorButton, MentorForeColorButton, MentorBackColorButton, OwnBubbleColorButton;
        /// <summary>
        /// Preview labels draw a single "■" glyph whose ForeColour is the stored colour.
        /// OwnBubbleColorLabel and OwnBubbleAvatarLabel share this declaration but hold caption
        /// text, not a colour.
        /// </summary>
        public MirLabel MainForeColorPreview, MainBackColorPreview, HintForeColorPreview, HintBackColorPreview, GroupForeColorPreview, GroupBackColorPreview,
            WhisperOutForeColorPreview, WhisperOutBackColorPreview, WhisperInForeColorPreview, WhisperInBackColorPreview, GuildForeColorPreview, GuildBackColorPreview,
            RelationshipForeColorPreview, RelationshipBackColorPreview, MentorForeColorPreview, MentorBackColorPreview, OwnBubbleColorPreview,
            OwnBubbleColorLabel, OwnBubbleAvatarLabel;
        /// <summary>
        /// Empty bordered control whose content is painted in its AfterDraw handler from
        /// Settings.ChatBubbleAvatar, so it needs no field holding the avatar.
        /// </summary>
        public MirControl OwnBubbleAvatarPreview;
        /// <summary>
        /// Caption labels at the left of each channel row.
        /// </summary>
        public MirLabel MainForeLabel, MainBackLabel, HintForeLabel, HintBackLabel, GroupForeLabel, GroupBackLabel,
            WhisperOutForeLabel, WhisperOutBackLabel, WhisperInForeLabel, WhisperInBackLabel, GuildForeLabel, GuildBackLabel,
            RelationshipForeLabel, RelationshipBackLabel, MentorForeLabel, MentorBackLabel;

        /// <summary>
        /// Creates every child control and wires its handlers. Each child sets Parent = this, which
        /// attaches it to the dialog so it draws and moves with it.
        /// </summary>
        public ChatOptionDialog()
        {
            // Index and Library together select the background image for the panel.
            Index = 3084;
            Library = Libraries.Prguse;
            // The 222x390 size matches the layout below: the rightmost previews end at x = 187 +
            // 24 = 211 and the avatar preview ends at y = 297 + 28 = 325.
            Size = new Size(222, 390);
            Movable = true;
            Sort = true;
            // Centres the dialog on screen. For a 1024x768 screen this gives ((1024 - 222) / 2,
            // (768 - 390) / 2) = (401, 189), with integer division dropping any half pixel.
            Location = new Point(
                (Settings.ScreenWidth - Size.Width) / 2,
                (Settings.ScreenHeight - Size.Height) / 2);

            // Close button at x = 195 sits near the right edge of the 222-wide panel. Index,
            // HoverIndex and PressedIndex pick its three image states from Prguse2.
            CloseButton = new MirButton
            {
                HoverIndex = 361,
                Index = 360,
                Location = new Point(195, 5),
                Library = Libraries.Prguse2,
                Parent = this,
                PressedIndex = 362,
                Sound = SoundList.ButtonA,
            };
            // Only hides the dialog. The controls survive and are reused by the next Show or
            // Toggle.
            CloseButton.Click += (o, e) => Hide();

            // Main Chat Text Color
            MainForeLabel = new MirLabel
            {
                Text = "Main Chat:",
                Parent = this,
                Location = new Point(10, 66),
                Size = new Size(80, 20),
                ForeColour = Color.FromArgb(255, 165, 165, 146)
            };

            // Fore-colour buttons use image 2004 with hover 2005 and stay on 2004 when pressed.
            // Back-colour buttons use 2006/2007 and show 2007 when pressed. Fore buttons sit at x
            // = 84 and back buttons at x = 153.
            MainForeColorButton = new MirButton
            {
                Index = 2004,
                HoverIndex = 2005,
                PressedIndex = 2004,
                Location = new Point(84, 62),
                Parent = this,
                Library = Libraries.Prguse2,
                Sound = SoundList.ButtonA,
                Size = new Size(110, 17),
                NotControl = false,
                Enabled = true
            };
            // The key string must match a case in OpenColorPicker, SaveColor and
            // UpdateColorPreview. A key with no case leaves the setting unchanged but still
            // refreshes the chat window.
            MainForeColorButton.Click += (o, e) => OpenColorPicker("MainForeColor");

            // Preview squares sit 34 px right of their button (84 → 118, 153 → 187) and 9 px above
            // it (62 → 53). The 16-point glyph in a 24x24 label shows the colour as a filled
            // block. Its initial colour is read from Settings here and re-read on every Show.
            MainForeColorPreview = new MirLabel
            {
                Text = "■",
                ForeColour = Settings.MainForeColor,
                Location = new Point(118, 53),
                Parent = this,
                Size = new Size(24, 24),
                Font = new Font(Settings.FontName, 16F)
            };

            // Main Chat Back Color
            MainBackColorButton = new MirButton
            {
                Index = 2006,
                HoverIndex = 2007,
                PressedIndex = 2007,
                Location = new Point(153, 62),
                Parent = this,
                Library = Libraries.Prguse2,
                Sound = SoundList.ButtonA,
                Size = new Size(110, 17),
                NotControl = false,
                Enabled = true
            };
            MainBackColorButton.Click += (o, e) => OpenColorPicker("MainBackColor");

            // Back-colour previews show the stored background colour in the same way, as the
            // glyph's ForeColour rather than as a label background.
            MainBackColorPreview = new MirLabel
            {
                Text = "■",
                ForeColour = Settings.MainBackColor,
                Location = new Point(187, 53),
                Parent = this,
                Size = new Size(24, 24),
                Font = new Font(Settings.FontName, 16F)
            };

            // Hint Chat Text Color
            HintForeLabel = new MirLabel
            {
                Text = "Hint Chat:",
                Parent = this,
                Location = new Point(10, 94),
                Size = new Size(80, 20),
                ForeColour = Color.FromArgb(255, 165, 165, 146)
            };

            HintForeColorButton = new MirButton
            {
                Index = 2004,
                HoverIndex = 2005,
                PressedIndex = 2004,
                Location = new Point(84, 90),
                Parent = this,
                Library = Libraries.Prguse2,
                Sound = SoundList.ButtonA,
                Size = new Size(110, 17),
                NotControl = false,
                Enabled = true
            };
            // Routes to the hint text colour. As with every row, the lambda captures only the key
            // string, not the button.
            HintForeColorButton.Click += (o, e) => OpenColorPicker("HintForeColor");

            HintForeColorPreview = new MirLabel
            {
                Text = "■",
                ForeColour = Settings.HintForeColor,
                Location = new Point(118, 81),
                Parent = this,
                Size = new Size(24, 24),
                Font = new Font(Settings.FontName, 16F)
            };

            // Hint Chat Back Color
            HintBackColorButton = new MirButton
            {
                Index = 2006,
                HoverIndex = 2007,
                PressedIndex = 2007,
                Location = new Point(153, 90),
                Parent = this,
                Library = Libraries.Prguse2,
                Sound = SoundList.ButtonA,
                Size = new Size(110, 17),
                NotControl = false,
                Enabled = true
            };
            HintBackColorButton.Click += (o, e) => OpenColorPicker("HintBackColor");

            HintBackColorPreview = new MirLabel
            {
                Text = "■",
                ForeColour = Settings.HintBackColor,
                Location = new Point(187, 81),
                Parent = this,
                Size = new Size(24, 24),
                Font = new Font(Settings.FontName, 16F)
            };

            // Group Chat Text Color
            GroupForeLabel = new MirLabel
            {
                Text = "Group Chat:",
                Parent = this,
                Location = new Point(10, 122),
                Size = new Size(80, 20),
                ForeColour = Color.FromArgb(255, 165, 165, 146)
            };

            GroupForeColorButton = new MirButton
            {
                Index = 2004,
                HoverIndex = 2005,
                PressedIndex = 2004,
                Location = new Point(84, 118),
                Parent = this,
                Library = Libraries.Prguse2,
                Sound = SoundList.ButtonA,
                Size = new Size(110, 17),
                NotControl = false,
                Enabled = true
            };
            GroupForeColorButton.Click += (o, e) => OpenColorPicker("GroupForeColor");

            GroupForeColorPreview = new MirLabel
            {
                Text = "■",
                ForeColour = Settings.GroupForeColor,
                Location = new Point(118, 109),
                Parent = this,
                Size = new Size(24, 24),
                Font = new Font(Settings.FontName, 16F)
            };

            // Group Chat Back Color
            GroupBackColorButton = new MirButton
            {
                Index = 2006,
                HoverIndex = 2007,
                PressedIndex = 2007,
                Location = new Point(153, 118),
                Parent = this,
                Library = Libraries.Prguse2,
                Sound = SoundList.ButtonA,
                Size = new Size(110, 17),
                NotControl = false,
                Enabled = true
            };
            GroupBackColorButton.Click += (o, e) => OpenColorPicker("GroupBackColor");

            GroupBackColorPreview = new MirLabel
            {
                Text = "■",
                ForeColour = Settings.GroupBackColor,
                Location = new Point(187, 109),
                Parent = this,
                Size = new Size(24, 24),
                Font = new Font(Settings.FontName, 16F)
            };

            // Whisper Out Text Color
            WhisperOutForeLabel = new MirLabel
            {
                Text = "Whisper Out:",
                Parent = this,
                Location = new Point(10, 150),
                Size = new Size(80, 20),
                ForeColour = Color.FromArgb(255, 165, 165, 146)
            };

            WhisperOutForeColorButton = new MirButton
            {
                Index = 2004,
                HoverIndex = 2005,
                PressedIndex = 2004,
                Location = new Point(84, 146),
                Parent = this,
                Library = Libraries.Prguse2,
                Sound = SoundList.ButtonA,
                Size = new Size(110, 17),
                NotControl = false,
                Enabled = true
            };
            WhisperOutForeColorButton.Click += (o, e) => OpenColorPicker("WhisperOutForeColor");

            WhisperOutForeColorPreview = new MirLabel
            {
                Text = "■",
                ForeColour = Settings.WhisperOutForeColor,
                Location = new Point(118, 137),
                Parent = this,
                Size = new Size(24, 24),
                Font = new Font(Settings.FontName, 16F)
            };

            // Whisper Out Back Color
            WhisperOutBackColorButton = new MirButton
            {
                Index = 2006,
                HoverIndex = 2007,
                PressedIndex = 2007,
                Location = new Point(153, 146),
                Parent = this,
                Library = Libraries.Prguse2,
                Sound = SoundList.ButtonA,
                Size = new Size(110, 17),
                NotControl = false,
                Enabled = true
            };
            WhisperOutBackColorButton.Click += (o, e) => OpenColorPicker("WhisperOutBackColor");

            WhisperOutBackColorPreview = new MirLabel
            {
                Text = "■",
                ForeColour = Settings.WhisperOutBackColor,
                Location = new Point(187, 137),
                Parent = this,
                Size = new Size(24, 24),
                Font = new Font(Settings.FontName, 16F)
            };

            // Whisper In Text Color
            WhisperInForeLabel = new MirLabel
            {
                Text = "Whisper In:",
                Parent = this,
                Location = new Point(10, 178),
                Size = new Size(80, 20),
                ForeColour = Color.FromArgb(255, 165, 165, 146)
            };

            // Whisper In fore button at y 174. Its key "WhisperInForeColor" maps to
            // Settings.WhisperInForeColor in every switch below.
            WhisperInForeColorButton = new MirButton
            {
                Index = 2004,
                HoverIndex = 2005,
                PressedIndex = 2004,
                Location = new Point(84, 174),
                Parent = this,
                Library = Libraries.Prguse2,
                Sound = SoundList.ButtonA,
                Size = new Size(110, 17),
                NotControl = false,
                Enabled = true
            };
            WhisperInForeColorButton.Click += (o, e) => OpenColorPicker("WhisperInForeColor");

            WhisperInForeColorPreview = new MirLabel
            {
                Text = "■",
                ForeColour = Settings.WhisperInForeColor,
                Location = new Point(118, 165),
                Parent = this,
                Size = new Size(24, 24),
                Font = new Font(Settings.FontName, 16F)
            };

            // Whisper In Back Color
            WhisperInBackColorButton = new MirButton
            {
                Index = 2006,
                HoverIndex = 2007,
                PressedIndex = 2007,
                Location = new Point(153, 174),
                Parent = this,
                Library = Libraries.Prguse2,
                Sound = SoundList.ButtonA,
                Size = new Size(110, 17),
                NotControl = false,
                Enabled = true
            };
            WhisperInBackColorButton.Click += (o, e) => OpenColorPicker("WhisperInBackColor");

            WhisperInBackColorPreview = new MirLabel
            {
                Text = "■",
                ForeColour = Settings.WhisperInBackColor,
                Location = new Point(187, 165),
                Parent = this,
                Size = new Size(24, 24),
                Font = new Font(Settings.FontName, 16F)
            };

            // Guild Chat Text Color
            GuildForeLabel = new MirLabel
            {
                Text = "Guild Chat:",
                Parent = this,
                Location = new Point(10, 206),
                Size = new Size(80, 20),
                ForeColour = Color.FromArgb(255, 165, 165, 146)
            };

            GuildForeColorButton = new MirButton
            {
                Index = 2004,
                HoverIndex = 2005,
                PressedIndex = 2004,
                Location = new Point(84, 202),
                Parent = this,
                Library = Libraries.Prguse2,
                Sound = SoundList.ButtonA,
                Size = new Size(110, 17),
                NotControl = false,
                Enabled = true
            };
            GuildForeColorButton.Click += (o, e) => OpenColorPicker("GuildForeColor");

            GuildForeColorPreview = new MirLabel
            {
                Text = "■",
                ForeColour = Settings.GuildForeColor,
                Location = new Point(118, 193),
                Parent = this,
                Size = new Size(24, 24),
                Font = new Font(Settings.FontName, 16F)
            };

            // Guild Chat Back Color
            GuildBackColorButton = new MirButton
            {
                Index = 2006,
                HoverIndex = 2007,
                PressedIndex = 2007,
                Location = new Point(153, 202),
                Parent = this,
                Library = Libraries.Prguse2,
                Sound = SoundList.ButtonA,
                Size = new Size(110, 17),
                NotControl = false,
                Enabled = true
            };
            GuildBackColorButton.Click += (o, e) => OpenColorPicker("GuildBackColor");

            GuildBackColorPreview = new MirLabel
            {
                Text = "■",
                ForeColour = Settings.GuildBackColor,
                Location = new Point(187, 193),
                Parent = this,
                Size = new Size(24, 24),
                Font = new Font(Settings.FontName, 16F)
            };

            // Lover Chat Text Color
            RelationshipForeLabel = new MirLabel
            {
                Text = "Lover Chat:",
                Parent = this,
                Location = new Point(10, 234),
                Size = new Size(80, 20),
                ForeColour = Color.FromArgb(255, 165, 165, 146)
            };

            RelationshipForeColorButton = new MirButton
            {
                Index = 2004,
                HoverIndex = 2005,
                PressedIndex = 2004,
                Location = new Point(84, 230),
                Parent = this,
                Library = Libraries.Prguse2,
                Sound = SoundList.ButtonA,
                Size = new Size(110, 17),
                NotControl = false,
                Enabled = true
            };
            RelationshipForeColorButton.Click += (o, e) => OpenColorPicker("RelationshipForeColor");

            RelationshipForeColorPreview = new MirLabel
            {
                Text = "■",
                ForeColour = Settings.RelationshipForeColor,
                Location = new Point(118, 221),
                Parent = this,
                Size = new Size(24, 24),
                Font = new Font(Settings.FontName, 16F)
            };

            // Lover Chat Back Color
            RelationshipBackColorButton = new MirButton
            {
                Index = 2006,
                HoverIndex = 2007,
                PressedIndex = 2007,
                Location = new Point(153, 230),
                Parent = this,
                Library = Libraries.Prguse2,
                Sound = SoundList.ButtonA,
                Size = new Size(110, 17),
                NotControl = false,
                Enabled = true
            };
            RelationshipBackColorButton.Click += (o, e) => OpenColorPicker("RelationshipBackColor");

            RelationshipBackColorPreview = new MirLabel
            {
                Text = "■",
                ForeColour = Settings.RelationshipBackColor,
                Location = new Point(187, 221),
                Parent = this,
                Size = new Size(24, 24),
                Font = new Font(Settings.FontName, 16F)
            };

            // Discord Chat Text Color
            MentorForeLabel = new MirLabel
            {
                Text = "Discord Chat:",
                Parent = this,
                Location = new Point(10, 262),
                Size = new Size(80, 20),
                ForeColour = Color.FromArgb(255, 165, 165, 146)
            };
            
            MentorForeColorButton = new MirButton
            {
                Index = 2004,
                HoverIndex = 2005,
                PressedIndex = 2004,
                Location = new Point(84, 258),
                Parent = this,
                Library = Libraries.Prguse2,
                Sound = SoundList.ButtonA,
                Size = new Size(110, 17),
                NotControl = false,
                Enabled = true
            };
            MentorForeColorButton.Click += (o, e) => OpenColorPicker("MentorForeColor");

            MentorForeColorPreview = new MirLabel
            {
                Text = "■",
                ForeColour = Settings.MentorForeColor,
                Location = new Point(118, 249),
                Parent = this,
                Size = new Size(24, 24),
                Font = new Font(Settings.FontName, 16F)
            };

            // Discord Chat Back Color
            MentorBackColorButton = new MirButton
            {
                Index = 2006,
                HoverIndex = 2007,
                PressedIndex = 2007,
                Location = new Point(153, 258),
                Parent = this,
                Library = Libraries.Prguse2,
                Sound = SoundList.ButtonA,
                Size = new Size(110, 17),
                NotControl = false,
                Enabled = true
            };
            MentorBackColorButton.Click += (o, e) => OpenColorPicker("MentorBackColor");

            MentorBackColorPreview = new MirLabel
            {
                Text = "■",
                ForeColour = Settings.MentorBackColor,
                Location = new Point(187, 249),
                Parent = this,
                Size = new Size(24, 24),
                Font = new Font(Settings.FontName, 16F)
            };

            // The own-bubble row begins at y = 290, 32 px below the Mentor row's 258 instead of
            // the usual 28, which leaves a visual gap before the bubble settings.
            OwnBubbleColorLabel = new MirLabel
            {
                Text = "Own Bubble:",
                Parent = this,
                Location = new Point(10, 294),
                Size = new Size(80, 20),
                ForeColour = Color.FromArgb(255, 165, 165, 146)
            };

            // Only one colour button exists for the bubble, placed in the fore-colour column. The
            // back-colour column of this row holds the avatar preview instead.
            OwnBubbleColorButton = new MirButton
            {
                Index = 2004,
                HoverIndex = 2005,
                PressedIndex = 2004,
                Location = new Point(84, 290),
                Parent = this,
                Library = Libraries.Prguse2,
                Sound = SoundList.ButtonA,
                Size = new Size(110, 17),
                NotControl = false,
                Enabled = true
            };
            // This key uses the "Colour" spelling because it matches the Settings property and ini
            // key it writes. It is also the only key whose save also notifies the server.
            OwnBubbleColorButton.Click += (o, e) => OpenColorPicker("ChatBubbleColour");

            // Bubble colour square, placed like the other fore-colour previews (x 118, y = 290 - 9
            // = 281).
            OwnBubbleColorPreview = new MirLabel
            {
                Text = "■",
                ForeColour = Settings.ChatBubbleColour,
                Location = new Point(118, 281),
                Parent = this,
                Size = new Size(24, 24),
                Font = new Font(Settings.FontName, 16F)
            };

            // Caption above the avatar box, sitting in the back-colour column at y 280.
            OwnBubbleAvatarLabel = new MirLabel
            {
                Text = "Avatar",
                Parent = this,
                Location = new Point(153, 280),
                Size = new Size(60, 16),
                ForeColour = Color.FromArgb(255, 165, 165, 146),
                NotControl = true
            };

            // A 28x28 bordered box. The border stays visible even when no valid avatar is set, so
            // the player still has something to click.
            OwnBubbleAvatarPreview = new MirControl
            {
                Parent = this,
                Location = new Point(159, 297),
                Size = new Size(28, 28),
                NotControl = false,
                Border = true,
                BorderColour = Color.FromArgb(255, 90, 80, 60)
            };
            // Repaints the avatar on top of the control after each normal draw. It reads Settings
            // every time, so a new avatar appears without any explicit refresh call.
            OwnBubbleAvatarPreview.AfterDraw += (o, e) =>
            {
                // The sender is the control itself. The cast guard just stops drawing if the
                // handler were attached to something that is not a MirControl.
                MirControl control = o as MirControl;
                if (control == null)
                    return;

                // An avatar id that fails Globals.IsValidChatBubbleAvatar draws nothing, leaving
                // only the empty bordered box.
                int ownAvatar = Settings.ChatBubbleAvatar;
                if (!Globals.IsValidChatBubbleAvatar(ownAvatar))
                    return;

                // The avatar id is used directly as an image index in Prguse. The image is drawn
                // at the control's on-screen DisplayLocation and stretched to the control's 28x28
                // size.
                Libraries.Prguse.Draw(ownAvatar, control.DisplayLocation, new Size(control.Size.Width, control.Size.Height), Color.White);
            };
            // Opens or closes the avatar picker on the active game scene. If no scene or picker
            // exists, the null-conditional calls make the click do nothing.
            OwnBubbleAvatarPreview.Click += (o, e) => GameScene.Scene?.ChatAvatarPickerDialog?.Toggle();
        }

        /// <summary>
        /// Seeds the picker from the current setting, then persists and previews the result.
        /// Because ShowDialog is modal, the game loop waits on this call until the player closes
        /// the colour dialog.
        /// </summary>
        private void OpenColorPicker(string colorName)
        {
            // The using block disposes the Windows dialog on every exit path, including when the
            // player cancels.
            using (ColorDialog colorDialog = new ColorDialog())
            {
                // FullOpen shows the custom-colour section immediately, and AnyColor allows
                // colours beyond the basic palette.
                colorDialog.FullOpen = true;
                colorDialog.AnyColor = true;
                
                // Pre-selects the colour currently stored, so cancelling or accepting straight
                // away keeps it. An unknown key leaves the dialog's own default colour selected.
                switch (colorName)
                {
                    case "MainForeColor": colorDialog.Color = Settings.MainForeColor; break;
                    case "MainBackColor": colorDialog.Color = Settings.MainBackColor; break;
                    case "HintForeColor": colorDialog.Color = Settings.HintForeColor; break;
                    case "HintBackColor": colorDialog.Color = Settings.HintBackColor; break;
                    case "GroupForeColor": colorDialog.Color = Settings.GroupForeColor; break;
                    case "GroupBackColor": colorDialog.Color = Settings.GroupBackColor; break;
                    case "WhisperOutForeColor": colorDialog.Color = Settings.WhisperOutForeColor; break;
                    case "WhisperOutBackColor": colorDialog.Color = Settings.WhisperOutBackColor; break;
                    case "WhisperInForeColor": colorDialog.Color = Settings.WhisperInForeColor; break;
                    case "WhisperInBackColor": colorDialog.Color = Settings.WhisperInBackColor; break;
                    case "GuildForeColor": colorDialog.Color = Settings.GuildForeColor; break;
                    case "GuildBackColor": colorDialog.Color = Settings.GuildBackColor; break;
                    case "RelationshipForeColor": colorDialog.Color = Settings.RelationshipForeColor; break;
                    case "RelationshipBackColor": colorDialog.Color = Settings.RelationshipBackColor; break;
                    case "MentorForeColor": colorDialog.Color = Settings.MentorForeColor; break;
                    case "MentorBackColor": colorDialog.Color = Settings.MentorBackColor; break;
                    case "ChatBubbleColour": colorDialog.Color = Settings.ChatBubbleColour; break;
                }

                // Only OK applies the change; Cancel or closing the dialog leaves Settings, the
                // file and the previews untouched. Saving runs before the preview update, so by
                // the time the square changes, Settings already holds the same colour.
                if (colorDialog.ShowDialog() == DialogResult.OK)
                {
                    SaveColor(colorName, colorDialog.Color);
                    UpdateColorPreview(colorName, colorDialog.Color);
                }
            }
        }

        /// <summary>
        /// Stores one chosen colour under the given key in three places: the static Settings
        /// property, the "ChatColour" section of the ini file, and, for the bubble colour only, the
        /// server and the chat window's own-appearance state.
        /// </summary>
        private void SaveColor(string colorName, Color color)
        {
            // The path is relative, so it resolves against the process's current working
            // directory. A new reader is created on every call instead of being held by the
            // dialog.
            InIReader reader = new InIReader(@".\Mir2Config.ini");
            
            // Each case writes Settings first and then the file, using the same key name for both.
            // Any key added here needs matching cases in OpenColorPicker and UpdateColorPreview.
            switch (colorName)
            {
                case "MainForeColor":
                    Settings.MainForeColor = color;
                    // The ini entry uses the key name itself within the "ChatColour" section, so
                    // the value is read back under that same name.
                    reader.Write("ChatColour", "MainForeColor", color);
                    break;
                case "MainBackColor":
                    Settings.MainBackColor = color;
                    reader.Write("ChatColour", "MainBackColor", color);
                    break;
                case "HintForeColor":
                    Settings.HintForeColor = color;
                    reader.Write("ChatColour", "HintForeColor", color);
                    break;
                case "HintBackColor":
                    Settings.HintBackColor = color;
                    reader.Write("ChatColour", "HintBackColor", color);
                    break;
                case "GroupForeColor":
                    Settings.GroupForeColor = color;
                    reader.Write("ChatColour", "GroupForeColor", color);
                    break;
                case "GroupBackColor":
                    Settings.GroupBackColor = color;
                    reader.Write("ChatColour", "GroupBackColor", color);
                    break;
                case "WhisperOutForeColor":
                    Settings.WhisperOutForeColor = color;
                    reader.Write("ChatColour", "WhisperOutForeColor", color);
                    break;
                case "WhisperOutBackColor":
                    Settings.WhisperOutBackColor = color;
                    reader.Write("ChatColour", "WhisperOutBackColor", color);
                    break;
                case "WhisperInForeColor":
                    Settings.WhisperInForeColor = color;
                    reader.Write("ChatColour", "WhisperInForeColor", color);
                    break;
                case "WhisperInBackColor":
                    Settings.WhisperInBackColor = color;
                    reader.Write("ChatColour", "WhisperInBackColor", color);
                    break;
                case "GuildForeColor":
                    Settings.GuildForeColor = color;
                    reader.Write("ChatColour", "GuildForeColor", color);
                    break;
                case "GuildBackColor":
                    Settings.GuildBackColor = color;
                    reader.Write("ChatColour", "GuildBackColor", color);
                    break;
                case "RelationshipForeColor":
                    Settings.RelationshipForeColor = color;
                    reader.Write("ChatColour", "RelationshipForeColor", color);
                    break;
                case "RelationshipBackColor":
                    Settings.RelationshipBackColor = color;
                    reader.Write("ChatColour", "RelationshipBackColor", color);
                    break;
                case "MentorForeColor":
                    Settings.MentorForeColor = color;
                    reader.Write("ChatColour", "MentorForeColor", color);
                    break;
                case "MentorBackColor":
                    Settings.MentorBackColor = color;
                    reader.Write("ChatColour", "MentorBackColor", color);
                    break;
                // The bubble colour gets extra steps. It is sent to the server and pushed into the
                // chat window's own-appearance state, presumably so other players and the local
                // chat see it.
                case "ChatBubbleColour":
                    // Forces the alpha to fully opaque while keeping R, G and B. For example,
                    // ARGB(128, 10, 20, 30) becomes ARGB(255, 10, 20, 30). Settings, the file and
                    // the packet all receive this opaque value.
                    color = Color.FromArgb(255, color.R, color.G, color.B);
                    Settings.ChatBubbleColour = color;
                    reader.Write("ChatColour", "ChatBubbleColour", color);
                    // Sends the colour as a packed 32-bit ARGB integer. For ARGB(255, 10, 20, 30),
                    // Color.ToArgb gives 0xFF0A141E, which is a negative int because the top bit
                    // is set.
                    Network.Enqueue(new ClientPackets.ChangeChatBubbleColour
                    {
                        ColourArgb = color.ToArgb()
                    });
                    // Passes the current avatar along with the new colour, so the chat window's
                    // own appearance keeps the avatar unchanged.
                    GameScene.Scene?.ChatDialog?.UpdateOwnAppearance(color, Settings.ChatBubbleAvatar);
                    break;
            }

            // Runs after every case and also for an unmatched key, so the chat window redraws
            // using the updated Settings colours.
            if (GameScene.Scene?.ChatDialog != null)
                GameScene.Scene.ChatDialog.Update();
        }

        /// <summary>
        /// Recolours only the one square matching the key, using the colour just saved. Unknown
        /// keys change nothing.
        /// </summary>
        private void UpdateColorPreview(string colorName, Color color)
        {
            switch (colorName)
            {
                case "MainForeColor": MainForeColorPreview.ForeColour = color; break;
                case "MainBackColor": MainBackColorPreview.ForeColour = color; break;
                case "HintForeColor": HintForeColorPreview.ForeColour = color; break;
                case "HintBackColor": HintBackColorPreview.ForeColour = color; break;
                case "GroupForeColor": GroupForeColorPreview.ForeColour = color; break;
                case "GroupBackColor": GroupBackColorPreview.ForeColour = color; break;
                case "WhisperOutForeColor": WhisperOutForeColorPreview.ForeColour = color; break;
                case "WhisperOutBackColor": WhisperOutBackColorPreview.ForeColour = color; break;
                case "WhisperInForeColor": WhisperInForeColorPreview.ForeColour = color; break;
                case "WhisperInBackColor": WhisperInBackColorPreview.ForeColour = color; break;
                case "GuildForeColor": GuildForeColorPreview.ForeColour = color; break;
                case "GuildBackColor": GuildBackColorPreview.ForeColour = color; break;
                case "RelationshipForeColor": RelationshipForeColorPreview.ForeColour = color; break;
                case "RelationshipBackColor": RelationshipBackColorPreview.ForeColour = color; break;
                case "MentorForeColor": MentorForeColorPreview.ForeColour = color; break;
                case "MentorBackColor": MentorBackColorPreview.ForeColour = color; break;
                case "ChatBubbleColour":
                    // Only the bubble square is null-checked here. The other squares are assumed
                    // to exist because the constructor always creates them.
                    if (OwnBubbleColorPreview != null)
                        OwnBubbleColorPreview.ForeColour = color;
                    break;
            }
        }

        /// <summary>
        /// Re-reads every square from Settings, so colours changed elsewhere, or loaded after
        /// construction, show up correctly. Called from Show each time the dialog becomes visible.
        /// </summary>
        private void RefreshColorPreviews()
        {
            MainForeColorPreview.ForeColour = Settings.MainForeColor;
            MainBackColorPreview.ForeColour = Settings.MainBackColor;
            HintForeColorPreview.ForeColour = Settings.HintForeColor;
            HintBackColorPreview.ForeColour = Settings.HintBackColor;
            GroupForeColorPreview.ForeColour = Settings.GroupForeColor;
            GroupBackColorPreview.ForeColour = Settings.GroupBackColor;
            WhisperOutForeColorPreview.ForeColour = Settings.WhisperOutForeColor;
            WhisperOutBackColorPreview.ForeColour = Settings.WhisperOutBackColor;
            WhisperInForeColorPreview.ForeColour = Settings.WhisperInForeColor;
            WhisperInBackColorPreview.ForeColour = Settings.WhisperInBackColor;
            GuildForeColorPreview.ForeColour = Settings.GuildForeColor;
            GuildBackColorPreview.ForeColour = Settings.GuildBackColor;
            RelationshipForeColorPreview.ForeColour = Settings.RelationshipForeColor;
            RelationshipBackColorPreview.ForeColour = Settings.RelationshipBackColor;
            MentorForeColorPreview.ForeColour = Settings.MentorForeColor;
            MentorBackColorPreview.ForeColour = Settings.MentorBackColor;
            // The bubble square goes through the public refresh method, so other code that changes
            // the bubble colour can update just that square.
            RefreshBubbleColourPreview();
        }

        /// <summary>
        /// Public entry point that simply forwards to RefreshBubbleAppearancePreview.
        /// </summary>
        public void RefreshBubbleColourPreview()
        {
            RefreshBubbleAppearancePreview();
        }

        /// <summary>
        /// Updates only the colour square. The avatar box needs no call here, because its AfterDraw
        /// handler reads Settings.ChatBubbleAvatar on each draw.
        /// </summary>
        public void RefreshBubbleAppearancePreview()
        {
            if (OwnBubbleColorPreview != null)
                OwnBubbleColorPreview.ForeColour = Settings.ChatBubbleColour;
        }

        /// <summary>
        /// Refreshes the previews only on the hidden-to-visible transition. Calling Show while
        /// already visible does nothing, so it does not re-read Settings.
        /// </summary>
        public override void Show()
        {
            if (Visible) return;
            Visible = true;
            RefreshColorPreviews();
        }

        /// <summary>
        /// Hiding keeps all controls and state. No settings are saved here, because each colour is
        /// saved at the moment it is picked.
        /// </summary>
        public override void Hide()
        {
            if (!Visible) return;
            Visible = false;
        }

        /// <summary>
        /// Flips visibility through Show and Hide, so opening by toggle still refreshes the
        /// previews.
        /// </summary>
        public void Toggle()
        {
            if (!Visible)
            {
                Show();
            }
            else
            {
                Hide();
            }
        }

        /// <summary>
        /// The base class handles the key first. If it marks the event handled, Escape is ignored
        /// here.
        /// </summary>
        public override void OnKeyDown(KeyEventArgs e)
        {
            base.OnKeyDown(e);
            if (e.Handled)
                return;

            // Escape closes the dialog only while it is visible, and marks the key handled so no
            // later handler reacts to the same press.
            if (e.KeyCode == Keys.Escape && Visible)
            {
                e.Handled = true;
                Hide();
            }
        }
    }
}
