/*
 * Shows the ultimate talent tree as three columns of four tier buttons under a root button, along
 * with an experience bar, a soul point count and pulse colour controls. Every displayed value
 * comes from the last S.UltimateTalentUpdate passed to UpdateData, which stores it in _data and
 * then resets each button graphic, hint, link, title, colour control and the active-path highlight
 * from it. Clicks never change _data. They check the slot's flags, confirm with a message box and
 * enqueue an unlock, activate or colour packet, so the view changes only when the next update
 * arrives. The constructor builds every control that UpdateData later writes to.
 */
using Client.MirControls;
using Client.MirGraphics;
using Client.MirNetwork;
using Client.MirSounds;
using System;
using System.Drawing;
using System.Text;
using System.Windows.Forms;
using C = ClientPackets;
using S = ServerPackets;

namespace Client.MirScenes.Dialogs
{
    public sealed class UltimateTalentDialog : MirImageControl
    {
        /// <summary>
        /// These two counts size the control arrays and every loop, so column and tier numbers
        /// below are zero-based within 0..2 and 0..3.
        /// </summary>
        private const int TiersPerPath = 4;
        private const int PathCount = 3;

        private static readonly Point ExpBarLoc = new Point(19, 452);
        private static readonly Point ExpFillOffset = new Point(17, 5);

        // Tree columns (Rampage / Protection / third path): tier 1 → 4 top→bottom.
        private static readonly int[] PathX = { 54, 145, 236 };   // icon left X
        /// <summary>
        /// Button (c, t) sits at (PathX[c], TierY[t]), so each column shares the same four rows.
        /// </summary>
        private static readonly int[] TierY = { 185, 249, 313, 377 };

        /// <summary>
        /// Graphic indices are indexed [column][tier], and UpdateData swaps each tier button
        /// between this table and LockedIndex according to the slot's Unlocked flag.
        /// </summary>
        private static readonly int[][] UnlockedIndex =
        {
            new[] { 1013, 1014, 1015, 1016 },
            new[] { 1018, 1019, 1020, 1021 },
            new[] { 1023, 1024, 1025, 1026 }
        };

        private static readonly int[][] LockedIndex =
        {
            new[] { 1029, 1030, 1031, 1032 },
            new[] { 1033, 1034, 1035, 1036 },
            new[] { 1037, 1038, 1039, 1040 }
        };

        /// <summary>Path title/divider graphics, one per column.</summary>
        private static readonly int[] PathArrowIndex = { 1008, 1007, 1009 };
        private static readonly Point[] PathArrowLoc =
        {
            new Point(73, 125),   // graphic 1008
            new Point(164,123),   // graphic 1007
            new Point(171,125)    // graphic 1009
        };

        private static readonly int[] PathTitleIndex = { 1010, 1011, 1012 };
        private static readonly Point[] PathTitleLoc =
        {
            new Point(41, 161),   // graphic 1010
            new Point(133, 161),  // graphic 1011
            new Point(225, 161)   // graphic 1012
        };

        /// <summary>Vertical links inside each tree column (tier 1→2, 2→3, 3→4).</summary>
        private static readonly int[] TierArrowIndex = { 1017, 1022, 1027 };
        /// <summary>
        /// Link l of column c is placed at (TierArrowX[c], TierArrowY[l]), and all three links in a
        /// column use that column's TierArrowIndex graphic.
        /// </summary>
        private static readonly int[] TierArrowX = { 75, 166, 257 };
        private static readonly int[] TierArrowY = { 236, 300, 364 };

        private static readonly Point RootTalentLoc = new Point(143, 65);
        /// <summary>
        /// The root button shows RootUnlockedIndex or RootLockedIndex depending on the update's
        /// UltimateUnlocked flag.
        /// </summary>
        private const int RootUnlockedIndex = 1006;
        private const int RootLockedIndex = 1041;

        public MirButton CloseButton;

        private MirImageControl _expFrame;
        private MirImageControl _highlight;
        private readonly MirImageControl[] _pathArrows = new MirImageControl[PathCount];
        private readonly MirImageControl[] _pathTitles = new MirImageControl[PathCount];
        private readonly MirImageControl[] _tierArrows = new MirImageControl[PathCount * 3];
        private MirButton _rootTalent;
        private readonly MirButton[] _tierButtons = new MirButton[PathCount * TiersPerPath];

        private MirLabel _soulPointsLabel;
        private MirLabel _expPercentLabel;
        private MirLabel _colourCaption;
        private MirLabel _colourModeLabel;
        private MirLabel _colourPreview;
        private MirButton _colourPickerBtn;
        private MirButton _colourDefaultBtn;

        /// <summary>
        /// Holds the latest server update and is null before the first one arrives. Readers either
        /// check for null or run only after GetSlot has found a slot, which needs it set.
        /// </summary>
        private S.UltimateTalentUpdate _data;
        /// <summary>
        /// Holds ExpPercent clamped to 0..1, kept here so ExpBar_BeforeDraw can read it on every
        /// draw.
        /// </summary>
        private float _expPercent;

        /// <summary>
        /// Flattens (column, tier) into _tierButtons; for example column 2, tier 1 gives 2 * 4 + 1
        /// = 9.
        /// </summary>
        private static int SlotIndex(int column, int tier) => column * TiersPerPath + tier;

        /// <summary>Column 0→Rampage(1), 1→Protection(2), 2→third path(3)</summary>
        private static byte PathFromColumn(int column)
        {
            // Any column other than 0 or 1 maps to path 3, so the result is meaningful only for
            // columns 0..2.
            switch (column)
            {
                case 0: return (byte)UltimatePath.Rampage;
                case 1: return (byte)UltimatePath.Protection;
                default: return 3;
            }
        }

        /// <summary>
        /// Inverse of PathFromColumn; -1 marks a path with no column, and UpdateHighlight hides the
        /// highlight in that case.
        /// </summary>
        private static int ColumnFromPath(byte path)
        {
            switch (path)
            {
                case (byte)UltimatePath.Rampage: return 0;
                case (byte)UltimatePath.Protection: return 1;
                case 3: return 2;
                default: return -1;
            }
        }

        /// <summary>
        /// Supplies the path name shown in the activation prompt.
        /// </summary>
        private static string PathName(byte path)
        {
            switch (path)
            {
                case (byte)UltimatePath.Rampage: return "Rampage";
                case (byte)UltimatePath.Protection: return "Protection";
                case 3: return "Coming Soon";
                default: return "Unknown";
            }
        }

        /// <summary>
        /// Linear scan returning the first slot matching both path and tier. Returns null when
        /// there is no update, no slot list or no match.
        /// </summary>
        private UltimateTalentSlotInfo GetSlot(byte path, int tier)
        {
            if (_data?.Slots == null) return null;
            foreach (var slot in _data.Slots)
            {
                if (slot.Path == path && slot.Tier == tier)
                    return slot;
            }
            return null;
        }

        /// <summary>
        /// True as soon as any slot of the path is unlocked; UpdateData uses this to show that
        /// column's arrow and title.
        /// </summary>
        private bool PathHasUnlock(byte path)
        {
            if (_data?.Slots == null) return false;
            foreach (var slot in _data.Slots)
            {
                if (slot.Path == path && slot.Unlocked)
                    return true;
            }
            return false;
        }

        /// <summary>
        /// A missing slot counts as locked.
        /// </summary>
        private bool TierUnlocked(byte path, int tier)
        {
            var slot = GetSlot(path, tier);
            return slot?.Unlocked == true;
        }

        /// <summary>
        /// Scans from tier 3 down and returns the first unlocked tier. It returns 0 both when tier
        /// 0 is the highest and when nothing is unlocked, so UpdateHighlight checks TierUnlocked
        /// again to tell these cases apart.
        /// </summary>
        private int GetHighestUnlockedTier(byte path)
        {
            for (int t = 3; t >= 0; t--)
            {
                if (TierUnlocked(path, t)) return t;
            }
            return 0;
        }

        /// <summary>
        /// A locked tier passes three checks in order: path enabled, no restriction text, enough
        /// soul points. Each failing check shows a message and stops, and only then is a Yes/No
        /// prompt offered. For example, cost 3 with 2 points shows "Need 3, have 2." An unlocked
        /// tier leads to the path activation prompt instead.
        /// </summary>
        private void OnTierClick(byte path, int tier)
        {
            var slot = GetSlot(path, tier);
            // A button whose slot is absent from the update does nothing, which also covers _data
            // being null.
            if (slot == null) return;

            if (!slot.Unlocked)
            {
                if (!slot.PathEnabled)
                {
                    MirMessageBox.Show("This path is not available yet.", false);
                    return;
                }

                if (!string.IsNullOrEmpty(slot.RestrictReason))
                {
                    MirMessageBox.Show(slot.RestrictReason, false);
                    return;
                }

                if (_data.SoulPoints < slot.PointCost)
                {
                    MirMessageBox.Show(
                        $"You do not have enough Soul Points.\r\nNeed {slot.PointCost}, have {_data.SoulPoints}.",
                        false);
                    return;
                }

                // The plural suffix is dropped only for a cost of exactly 1, giving "1 Soul Point"
                // but "2 Soul Points".
                var messageBox = new MirMessageBox(
                    $"Unlock {slot.Name} for {slot.PointCost} Soul Point{(slot.PointCost == 1 ? "" : "s")}?",
                    MirMessageBoxButtons.YesNo);
                messageBox.YesButton.Click += (o, e) =>
                {
                    Network.Enqueue(new C.UnlockUltimateTier { Path = path, Tier = (byte)tier });
                };
                messageBox.Show();
                // Returning here keeps a locked tier from falling through to the activation prompt
                // below.
                return;
            }

            // Clicking any unlocked tier of the already active path does nothing.
            if (_data.ActivePath == path)
                return;

            if (!string.IsNullOrEmpty(slot.ActivateBlockReason))
            {
                MirMessageBox.Show(slot.ActivateBlockReason, false);
                return;
            }

            // When the weekly change is free, the prompt still shows the normal gold price for
            // reference. N0 adds group separators, so 25000 prints as 25,000 in an English
            // culture.
            string costLine = _data.PathChangeFreeThisWeek
                ? $"Cost: Free (weekly path change)\r\n(Normally {_data.PathChangeGoldCost:N0} gold)"
                : $"Cost: {_data.PathChangeGoldCost:N0} gold";

            var activateMessageBox = new MirMessageBox(
                $"Activate the {PathName(path)} path?\r\n{costLine}",
                MirMessageBoxButtons.YesNo);
            activateMessageBox.YesButton.Click += (o, e) =>
            {
                Network.Enqueue(new C.ActivateUltimatePath { Path = path });
            };
            activateMessageBox.Show();
        }

        /// <summary>
        /// Builds the tooltip as the name, an optional description, then either cost and
        /// restriction for a locked tier or active, blocked or activate text for an unlocked one.
        /// </summary>
        private string BuildHint(UltimateTalentSlotInfo slot)
        {
            if (slot == null) return string.Empty;

            var sb = new StringBuilder();
            sb.AppendLine(slot.Name);
            if (!string.IsNullOrWhiteSpace(slot.Description))
                sb.AppendLine(slot.Description);

            if (!slot.Unlocked)
            {
                sb.AppendLine($"Cost: {slot.PointCost} Soul Point{(slot.PointCost == 1 ? "" : "s")}");
                if (!string.IsNullOrEmpty(slot.RestrictReason))
                    sb.AppendLine("Restriction: " + slot.RestrictReason);
            }
            else
            {
                if (_data.ActivePath == slot.Path)
                    sb.AppendLine("(Active path)");
                else if (!string.IsNullOrEmpty(slot.ActivateBlockReason))
                    sb.AppendLine(slot.ActivateBlockReason);
                else
                    sb.AppendLine("Click to activate this path.");
            }

            // TrimEnd drops the line break that the last AppendLine leaves.
            return sb.ToString().TrimEnd();
        }

        /// <summary>
        /// Creates each control once, hidden or showing locked graphics; nothing reflects server
        /// state until UpdateData runs.
        /// </summary>
        public UltimateTalentDialog()
        {
            Index = 1028;
            Library = Libraries.Title;
            Movable = true;
            Sort = true;
            Location = Center;
            Visible = false;
            NotControl = false;
            Enabled = true;

            // The button is placed 24 pixels in from the right edge of the dialog's Size at
            // construction time.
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
            CloseButton.Click += (o, e) => Hide();

            _rootTalent = new MirButton
            {
                Index = RootLockedIndex,
                Library = Libraries.Title,
                Location = RootTalentLoc,
                Parent = this,
                Sound = SoundList.ButtonA
            };

            // Stays hidden until UpdateHighlight positions it over a tier button.
            _highlight = new MirImageControl
            {
                Index = 1005,
                Library = Libraries.Title,
                Parent = this,
                NotControl = true,
                Visible = false,
            };

            // Each column gets an arrow, a title, three tier links and four tier buttons.
            for (int column = 0; column < PathCount; column++)
            {
                _pathArrows[column] = new MirImageControl
                {
                    Index = PathArrowIndex[column],
                    Library = Libraries.Title,
                    Location = PathArrowLoc[column],
                    Parent = this,
                    NotControl = true,
                    Visible = false,
                };

                _pathTitles[column] = new MirImageControl
                {
                    Index = PathTitleIndex[column],
                    Library = Libraries.Title,
                    Location = PathTitleLoc[column],
                    Parent = this,
                    NotControl = true,
                    Visible = false,
                };

                for (int link = 0; link < 3; link++)
                {
                    // Links are stored three per column, so column 1, link 2 is index 5.
                    int idx = column * 3 + link;
                    _tierArrows[idx] = new MirImageControl
                    {
                        Index = TierArrowIndex[column],
                        Library = Libraries.Title,
                        Location = new Point(TierArrowX[column], TierArrowY[link]),
                        Parent = this,
                        NotControl = true,
                        Visible = false,
                    };
                }

                for (int tier = 0; tier < TiersPerPath; tier++)
                {
                    int idx = SlotIndex(column, tier);
                    // Copies into per-iteration locals so each click handler keeps its own path
                    // and tier instead of the loop variable's final value.
                    byte capturedPath = PathFromColumn(column);
                    int capturedTier = tier;

                    _tierButtons[idx] = new MirButton
                    {
                        Index = LockedIndex[column][tier],
                        Library = Libraries.Title,
                        Location = new Point(PathX[column], TierY[tier]),
                        Parent = this,
                        Sound = SoundList.ButtonA,
                    };

                    _tierButtons[idx].Click += (o, e) => { OnTierClick(capturedPath, capturedTier); };
                }
            }

            // With DrawImage off, the frame control's own image is not drawn, and
            // ExpBar_BeforeDraw paints both the frame and the fill.
            _expFrame = new MirImageControl
            {
                Index = 1003,
                Library = Libraries.Title,
                Location = ExpBarLoc,
                Parent = this,
                DrawImage = false,
                NotControl = true,
            };
            _expFrame.BeforeDraw += ExpBar_BeforeDraw;

            _soulPointsLabel = new MirLabel
            {
                Parent = this,
                Location = new Point(180, 512),
                Size = new Size(27, 23),
                DrawFormat = TextFormatFlags.HorizontalCenter | TextFormatFlags.VerticalCenter,
                ForeColour = Color.DodgerBlue,
                Font = new Font(Settings.FontName, 9F, FontStyle.Bold),
                NotControl = true,
                Text = "0",
            };

            _expPercentLabel = new MirLabel
            {
                Parent = this,
                Location = new Point(127, 454),
                Size = new Size(80, 14),
                DrawFormat = TextFormatFlags.HorizontalCenter | TextFormatFlags.VerticalCenter,
                ForeColour = Color.White,
                Font = new Font(Settings.FontName, 8F, FontStyle.Bold),
                NotControl = true,
                Text = "0%",
            };

            _colourCaption = new MirLabel
            {
                Parent = this,
                Location = new Point(18, 498),
                Size = new Size(80, 14),
                DrawFormat = TextFormatFlags.VerticalCenter,
                ForeColour = Color.Gainsboro,
                Font = new Font(Settings.FontName, 7F),
                NotControl = true,
                Text = "Pulse colour:",
            };

            _colourPickerBtn = new MirButton
            {
                Parent = this,
                Location = new Point(18, 514),
                Size = new Size(90, 17),
                Library = Libraries.Prguse2,
                Index = 2004,
                HoverIndex = 2005,
                PressedIndex = 2004,
                Sound = SoundList.ButtonA,
                Hint = "Choose pulse colour",
            };
            _colourPickerBtn.Click += (o, e) => OpenPulseColourPicker();

            _colourPreview = new MirLabel
            {
                Parent = this,
                Location = new Point(52, 511),
                Size = new Size(24, 24),
                Font = new Font(Settings.FontName, 16F),
                NotControl = true,
                Text = "■",
            };

            _colourDefaultBtn = new MirButton
            {
                Parent = this,
                Location = new Point(18, 536),
                Size = new Size(90, 17),
                Library = Libraries.Prguse2,
                Index = 2006,
                HoverIndex = 2007,
                PressedIndex = 2007,
                Sound = SoundList.ButtonA,
                Hint = "Reset to active path colour",
            };
            // Sends a request with UseCustom false; the zero colour and -1 preset go along with
            // that non-custom choice.
            _colourDefaultBtn.Click += (o, e) =>
                Network.Enqueue(new C.SetUltimatePulseColour { UseCustom = false, ColourArgb = 0, PresetIndex = -1 });

            // Shares the picker button's location; UpdateColourUi shows either this label or the
            // picker controls, never both.
            _colourModeLabel = new MirLabel
            {
                Parent = this,
                Location = new Point(18, 514),
                Size = new Size(150, 22),
                DrawFormat = TextFormatFlags.VerticalCenter,
                ForeColour = Color.Silver,
                Font = new Font(Settings.FontName, 7F),
                NotControl = true,
                Text = "Colour set by server",
                Visible = false,
            };
        }

        /// <summary>
        /// Does nothing unless the server allows custom colours (mode other than 0). ShowDialog
        /// blocks until the Windows colour dialog closes, starting from the resolved colour. Cancel
        /// sends nothing, OK enqueues the chosen ARGB as a custom colour, and the using block
        /// disposes the dialog either way.
        /// </summary>
        private void OpenPulseColourPicker()
        {
            if (_data == null || _data.PulseColourMode == 0)
                return;

            using (var dlg = new ColorDialog
            {
                FullOpen = true,
                AnyColor = true,
                Color = Color.FromArgb(_data.ResolvedPulseColourArgb),
            })
            {
                if (dlg.ShowDialog() != DialogResult.OK)
                    return;

                Network.Enqueue(new C.SetUltimatePulseColour
                {
                    UseCustom = true,
                    ColourArgb = dlg.Color.ToArgb(),
                    PresetIndex = -1,
                });
            }
        }

        public void UpdateData(S.UltimateTalentUpdate p)
        {
            _data = p;
            // A null update clears _data but leaves every control showing what it showed before.
            if (p == null) return;

            // Clamping keeps the bar and label within range: 1.2 becomes 1 and -0.1 becomes 0. The
            // label then rounds, so 0.456 reads "46%".
            _expPercent = Math.Max(0f, Math.Min(1f, p.ExpPercent));

            _soulPointsLabel.Text = p.SoulPoints.ToString();
            _expPercentLabel.Text = $"{(int)Math.Round(_expPercent * 100f)}%";

            _rootTalent.Index = p.UltimateUnlocked ? RootUnlockedIndex : RootLockedIndex;
            _rootTalent.Hint = p.UltimateUnlockHint ?? string.Empty;
            _rootTalent.Visible = true;

            for (int column = 0; column < PathCount; column++)
            {
                byte path = PathFromColumn(column);
                bool pathHasUnlock = PathHasUnlock(path);

                // A column's arrow and title appear once any of its tiers is unlocked.
                _pathArrows[column].Visible = pathHasUnlock;
                _pathTitles[column].Visible = pathHasUnlock;

                for (int link = 0; link < 3; link++)
                {
                    int idx = column * 3 + link;
                    // Link l shows when tier l is unlocked, so unlocking tier 0 reveals the link
                    // down to tier 1.
                    _tierArrows[idx].Visible = TierUnlocked(path, link);
                }

                for (int tier = 0; tier < TiersPerPath; tier++)
                {
                    int idx = SlotIndex(column, tier);
                    var slot = GetSlot(path, tier);
                    bool unlocked = slot?.Unlocked == true;

                    _tierButtons[idx].Index = unlocked ? UnlockedIndex[column][tier] : LockedIndex[column][tier];
                    _tierButtons[idx].Hint = BuildHint(slot);
                }
            }

            // Both helpers read _data, so they must run after it is assigned above.
            UpdateColourUi();
            UpdateHighlight();
        }

        /// <summary>
        /// Mode 0 means the server fixes the colour, so only the mode label shows. Any other mode
        /// shows the caption, picker, swatch and reset button, tints the swatch with the resolved
        /// colour and lists its A, R, G and B values in the picker hint.
        /// </summary>
        private void UpdateColourUi()
        {
            if (_data == null)
                return;

            bool lockedByServer = _data.PulseColourMode == 0;
            bool customMode = !lockedByServer;

            _colourModeLabel.Visible = lockedByServer;
            _colourCaption.Visible = customMode;
            _colourPickerBtn.Visible = customMode;
            _colourPreview.Visible = customMode;
            _colourDefaultBtn.Visible = customMode;

            if (lockedByServer)
                return;

            Color pulseColor = Color.FromArgb(_data.ResolvedPulseColourArgb);
            _colourPreview.ForeColour = pulseColor;
            _colourPickerBtn.Hint = $"Pulse colour — click to change (A:{pulseColor.A} R:{pulseColor.R} G:{pulseColor.G} B:{pulseColor.B})";
        }

        /// <summary>
        /// Places the highlight over the highest unlocked tier of the active path. Hides it when
        /// there is no data, no active path (0), a path with no column, or no unlocked tier on that
        /// path.
        /// </summary>
        private void UpdateHighlight()
        {
            if (_data == null || _data.ActivePath == 0)
            {
                _highlight.Visible = false;
                return;
            }

            int column = ColumnFromPath(_data.ActivePath);
            if (column < 0)
            {
                _highlight.Visible = false;
                return;
            }

            int tier = GetHighestUnlockedTier(_data.ActivePath);
            // Needed because GetHighestUnlockedTier also returns 0 when no tier is unlocked.
            if (!TierUnlocked(_data.ActivePath, tier))
            {
                _highlight.Visible = false;
                return;
            }

            int buttonIdx = SlotIndex(column, tier);
            // For column 1, tier 2 the highlight sits at (145 - 17, 313 - 19) = (128, 294).
            // Raising the highlight, then the button, then the close button keeps the button above
            // the highlight and the close button on top.
            _highlight.Location = new Point(PathX[column] - 17, TierY[tier] - 19);
            _highlight.Visible = true;
            _highlight.BringToFront();
            _tierButtons[buttonIdx].BringToFront();
            CloseButton.BringToFront();
        }

        private void ExpBar_BeforeDraw(object sender, EventArgs e)
        {
            if (_expFrame.Library == null) return;

            Point displayLocation = _expFrame.DisplayLocation;

            // Frame graphic — native art size (no scaling).
            Size frameSize = _expFrame.Library.GetTrueSize(1003);
            _expFrame.Library.Draw(1003, displayLocation, frameSize, Color.White);

            // Skips near-zero progress so the one-pixel minimum width below does not draw a sliver
            // at 0%.
            if (_expPercent <= 0.001f)
                return;

            // Fill graphic — native size, clipped to progress; drawn inside the frame.
            Size fillSize = _expFrame.Library.GetTrueSize(1004);
            // Two pixels are held back from the fill graphic's width. For example, a 102-pixel
            // fill at 0.25 gives 100 * 0.25 = 25 pixels, and the source rectangle crops the
            // graphic from its left edge to that width.
            int fillWidth = Math.Max(1, (int)((fillSize.Width - 2) * _expPercent));
            Point fillLocation = new Point(
                displayLocation.X + ExpFillOffset.X,
                displayLocation.Y + ExpFillOffset.Y);

            Rectangle sourceRegion = new Rectangle(0, 0, fillWidth, fillSize.Height);
            _expFrame.Library.Draw(1004, sourceRegion, fillLocation, Color.White, false);
        }

        /// <summary>
        /// Makes the dialog visible and raises it above its siblings; it does not refresh data, so
        /// it shows what the last UpdateData set.
        /// </summary>
        public override void Show()
        {
            Visible = true;
            BringToFront();
        }

        public override void OnKeyDown(KeyEventArgs e)
        {
            base.OnKeyDown(e);
            if (e.Handled)
                return;

            // Escape hides the dialog only if base handling has not already consumed the key, and
            // it then marks the key handled.
            if (e.KeyCode == Keys.Escape && Visible)
            {
                Hide();
                e.Handled = true;
            }
        }
    }
}
