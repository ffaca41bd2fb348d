/*
 * Keeps the player's auto-potion, auto-melee and auto-RT settings in public static fields and
 * edits them through checkboxes and bounded numeric text boxes. SetValues loads a UserInformation
 * packet into the controls. Each text box's change handler parses its text, clamps it, and stores
 * it in AutoPotValues or RtDelay. Checkbox clicks update the static flags, and RefreshInterface
 * enables or disables the matching text boxes. Every Hide, including the one from the close
 * button, enqueues a SaveAutoOptions packet with the current static values.
 */
using Client.MirControls;
using Client.MirGraphics;
using Client.MirNetwork;
using Client.MirSounds;
using ClientPackets;
using ServerPackets;
using System;
using System.Drawing;

namespace Client.MirScenes.Dialogs.MainDialog.GameSettings
{
    public sealed class AutoDialog : MirImageControl
    {
        #region Properties

        public static bool AutoPot, AutoMelee, AutoRt;
        /// <summary>
        /// Sized by the number of FieldType members, which is four. It is indexed by a FieldType
        /// cast to int, which is also the value each potion text box carries in its Tag.
        /// </summary>
        public static int[] AutoPotValues = new int[Enum.GetValues(typeof (FieldType)).Length];
        public static int RtDelay;

        /// <summary>
        /// The member order sets each field's slot in AutoPotValues, so reordering members moves
        /// where Save reads each value from.
        /// </summary>
        public enum FieldType
        {
            HpPercent,
            HpDelay,
            MpPercent,
            MpDelay
        }

        public MirCheckBox ToggleAutoPot, ToggleMelee, ToggleRt;

        public MirTextBox HpPercentTextBox, HpDelayTextBox, MpPercentTextBox, MpDelayTextBox, RtDelayTextBox;
        public MirButton CloseButton;

        #endregion

        public AutoDialog()
        {
            Index = 233;
            Library = Libraries.CustomUI;
            Sort = true;
            Movable = true;
            // Centres the dialog on screen using its current Size.
            Location = new Point((Settings.ScreenWidth - Size.Width) / 2, ((Settings.ScreenHeight) - Size.Height) / 2);

            CloseButton = new MirButton
            {
                Index = 360,
                HoverIndex = 361,
                Library = Libraries.Prguse2,
                Location = new Point(Size.Width - 22, 6),
                Parent = this,
                Sound = SoundList.ButtonA,
                PressedIndex = 362
            };
            // Goes through the overridden Hide, so closing the dialog also saves the settings.
            CloseButton.Click += (o, e) => Hide();
            
            #region AutoPot

            ToggleAutoPot = new MirCheckBox
            {
                LabelText = "",
                Location = new Point(15, 63),
                Parent = this,
                Index = 2086,
                UnTickedIndex = 2086,
                TickedIndex = 2087,
                Library = Libraries.Prguse
            };
            ToggleAutoPot.Click += ToggleAutoPot_Clicked;

            // The Tag ties this box to its AutoPotValues slot. MinValue and MaxValue are the
            // bounds TextBox_TextChanged clamps to, so a percentage stays within 0 to 100.
            HpPercentTextBox = new MirTextBox
            {
                Parent = this,
                Border = true,
                BorderColour = Color.Gray,
                Location = new Point(94, 84),
                Size = new Size(26, 17),
                Tag = (int) FieldType.HpPercent,
                MinValue = 0,
                MaxValue = 100
            };
            HpPercentTextBox.TextBox.TextChanged += (o, e) => TextBox_TextChanged(HpPercentTextBox);

            // Delay boxes clamp to 0 to 60 rather than the 0 to 100 used for percentages.
            HpDelayTextBox = new MirTextBox
            {
                Parent = this,
                Border = true,
                BorderColour = Color.Gray,
                Location = new Point(200, 84),
                Size = new Size(26, 17),
                Tag = (int) FieldType.HpDelay,
                MinValue = 0,
                MaxValue = 60
            };
            HpDelayTextBox.TextBox.TextChanged += (o, e) => TextBox_TextChanged(HpDelayTextBox);

            MpPercentTextBox = new MirTextBox
            {
                Parent = this,
                Border = true,
                BorderColour = Color.Gray,
                Location = new Point(94, 104),
                Size = new Size(26, 17),
                Tag = (int) FieldType.MpPercent,
                MinValue = 0,
                MaxValue = 100
            };
            MpPercentTextBox.TextBox.TextChanged += (o, e) => TextBox_TextChanged(MpPercentTextBox);

            MpDelayTextBox = new MirTextBox
            {
                Parent = this,
                Border = true,
                BorderColour = Color.Gray,
                Location = new Point(200, 104),
                Size = new Size(26, 17),
                Tag = (int) FieldType.MpDelay,
                MinValue = 0,
                MaxValue = 60
            };
            MpDelayTextBox.TextBox.TextChanged += (o, e) => TextBox_TextChanged(MpDelayTextBox);

            #endregion

            #region AutoMelee

            ToggleMelee = new MirCheckBox
            {
                LabelText = "",
                Location = new Point(15, 127),
                Parent = this,
                Index = 2086,
                UnTickedIndex = 2086,
                TickedIndex = 2087,
                Library = Libraries.Prguse
            };

            ToggleMelee.Click += ToggleMelee_Clicked;
            #endregion

            #region Auto RT
            ToggleRt = new MirCheckBox
            {
                LabelText = "",
                Location = new Point(15, 149),
                Parent = this,
                Index = 2086,
                UnTickedIndex = 2086,
                TickedIndex = 2087,
                Library = Libraries.Prguse
            };

            ToggleRt.Click += ToggleRt_Clicked;

            // This box has no Tag, so it cannot use the shared AutoPotValues handler and gets its
            // own handler writing to RtDelay, bounded 0 to 999.
            RtDelayTextBox = new MirTextBox
            {
                Parent = this,
                Border = true,
                BorderColour = Color.Gray,
                Location = new Point(200, 147),
                Size = new Size(26, 17),
                MinValue = 0,
                MaxValue = 999
            };
            RtDelayTextBox.TextBox.TextChanged += (o, e) => RtDelayTextBox_TextChanged();

            #endregion

            // The flags are static, so a new instance starts with enable states from whatever flag
            // values were last set.
            RefreshInterface();
        }

        /// <summary>
        /// Copies the checkbox state into the static flag, then re-applies the enabled state of the
        /// potion text boxes.
        /// </summary>
        private void ToggleAutoPot_Clicked(object sender, EventArgs e)
        {
            AutoPot = ToggleAutoPot.Checked;
            RefreshInterface();
        }

        private void ToggleMelee_Clicked(object sender, EventArgs e)
        {
            AutoMelee = ToggleMelee.Checked;
            RefreshInterface();
        }

        private void ToggleRt_Clicked(object sender, EventArgs e)
        {
            AutoRt = ToggleRt.Checked;
            RefreshInterface();
        }

        /// <summary>
        /// TryParse writes straight into the array slot named by the box's Tag. A parsed value is
        /// clamped into the box's range. Unparsable or empty text falls back to MinValue. The box
        /// text is then rewritten to the stored value, so for example "150" in the HP percent box
        /// becomes 100 and "abc" becomes 0.
        /// </summary>
        private void TextBox_TextChanged(MirTextBox sender)
        {
            if (int.TryParse(sender.Text, out AutoPotValues[sender.Tag]))
                AutoPotValues[sender.Tag] = Math.Min(Math.Max(AutoPotValues[sender.Tag], sender.MinValue), sender.MaxValue);
            else
                AutoPotValues[sender.Tag] = sender.MinValue;
            sender.Text = AutoPotValues[sender.Tag].ToString();
        }

        /// <summary>
        /// Same parse, clamp and rewrite as TextBox_TextChanged, but the target is the single
        /// RtDelay field. For example, "1500" becomes 999 and "-3" becomes 0.
        /// </summary>
        private void RtDelayTextBox_TextChanged()
        {
            var sender = RtDelayTextBox;
            
            if (int.TryParse(sender.Text, out RtDelay))
                RtDelay = Math.Min(Math.Max(RtDelay, sender.MinValue), sender.MaxValue);
            else
                RtDelay = sender.MinValue;
            sender.Text = RtDelay.ToString();
        }
        
        /// <summary>
        /// Flags are set on the static fields and the checkboxes directly. The numbers are written
        /// only to the text boxes, so AutoPotValues and RtDelay are updated only through the boxes'
        /// change handlers.
        /// </summary>
        public void SetValues(UserInformation info)
        {
            AutoPot = info.AutoPot;
            AutoMelee = info.AutoMelee;
            AutoRt = info.AutoRt;

            ToggleAutoPot.Checked = AutoPot;
            ToggleMelee.Checked = AutoMelee;
            ToggleRt.Checked = AutoRt;
            
            HpPercentTextBox.Text = info.HpPercent.ToString();
            HpDelayTextBox.Text = info.HpDelay.ToString();
            MpPercentTextBox.Text = info.MpPercent.ToString();
            MpDelayTextBox.Text = info.MpDelay.ToString();
            
            RtDelayTextBox.Text = info.RtDelay.ToString();
           
            // Runs after the flags are loaded so the boxes' enabled states match the loaded
            // settings.
            RefreshInterface();
        }

        /// <summary>
        /// AutoMelee has no text box, so only AutoPot and AutoRt affect which boxes are enabled.
        /// </summary>
        public void RefreshInterface()
        {
            HpPercentTextBox.Enabled = AutoPot;
            HpDelayTextBox.Enabled = AutoPot;
            MpPercentTextBox.Enabled = AutoPot;
            MpDelayTextBox.Enabled = AutoPot;
            
            RtDelayTextBox.Enabled = AutoRt;
        }

        /// <summary>
        /// Reads the static fields, not the text boxes, so it sends the last clamped values held in
        /// AutoPotValues and RtDelay.
        /// </summary>
        private void Save()
        {
            Network.Enqueue(new SaveAutoOptions
            {
                AutoPot = AutoPot,
                AutoMelee = AutoMelee,
                AutoRt = AutoRt,
                HpPercent = AutoPotValues[(int) FieldType.HpPercent],
                HpDelay = AutoPotValues[(int) FieldType.HpDelay],
                MpPercent = AutoPotValues[(int) FieldType.MpPercent],
                MpDelay = AutoPotValues[(int) FieldType.MpDelay],
                RtDelay = RtDelay
            });
        }

        /// <summary>
        /// Saving before base.Hide means every hide sends a SaveAutoOptions packet, even when
        /// nothing changed.
        /// </summary>
        public override void Hide()
        {
            Save();

            base.Hide();
        }
    }
}
