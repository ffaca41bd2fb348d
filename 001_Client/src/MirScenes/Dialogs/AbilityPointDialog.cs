/*
 * Shows the ability mastery window, where the player spends points on stats across four tabs and
 * then saves or discards the result. All edits go to `_pendingRanks`, a working copy cloned from
 * `GameScene.ParagonStats` whenever the window is shown or hidden. Before every draw,
 * `RefreshInterface` rebuilds the tab captions, footer labels and button states from that copy,
 * and each `ParagonRow` does the same for its own stat. The plus and minus buttons go through
 * `AddRank` and `RemoveRank`, which check the safe zone, the maximum rank and the tab's budget.
 * `Save` sends a clone of the copy, Reset Tab zeroes one tab and sends a reset packet, and closing
 * asks for confirmation while the copy differs from the live stats.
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

namespace Client.MirScenes.Dialogs
{
    public sealed class AbilityPointDialog : MirImageControl
    {
        /// <summary>
        /// Fixed colours for the flat, texture-drawn controls. The refresh code switches each
        /// control between its normal, selected or active colour and its disabled colour.
        /// </summary>
        private static readonly Color ContentBackColour = Color.FromArgb(255, 22, 18, 16);
        private static readonly Color TabBackColour = Color.FromArgb(255, 38, 32, 26);
        private static readonly Color TabBackSelectedColour = Color.FromArgb(255, 62, 40, 18);
        private static readonly Color TabBorderColour = Color.FromArgb(255, 130, 100, 55);
        private static readonly Color RowBackColour = Color.FromArgb(255, 30, 24, 20);
        private static readonly Color RowBackActiveColour = Color.FromArgb(255, 40, 28, 20);
        private static readonly Color RowBorderColour = Color.FromArgb(255, 150, 110, 40);
        private static readonly Color ButtonBackColour = Color.FromArgb(255, 52, 46, 38);
        private static readonly Color ButtonBorderColour = Color.FromArgb(255, 170, 135, 75);
        private static readonly Color ButtonDisabledBackColour = Color.FromArgb(255, 44, 42, 40);
        private static readonly Color ButtonDisabledBorderColour = Color.FromArgb(255, 95, 80, 60);

        public MirButton CloseButton;
        public MirButton SaveButton;
        public MirButton ResetButton;
        public MirButton LockButton;
        public MirLabel TitleLabel, SafeZoneLabel, TabTotalLabel, ParagonLevelLabel;

        /// <summary>
        /// Tab whose rows are shown. It starts at the enum's default value and changes only when a
        /// tab button is clicked.
        /// </summary>
        private ParagonTab _selectedTab;
        /// <summary>
        /// One button per tab, indexed by the tab's byte value. The array length of four also
        /// bounds the tab loops in `CreateTabButtons` and `RefreshInterface`.
        /// </summary>
        private readonly MirButton[] _tabButtons = new MirButton[4];
        /// <summary>
        /// Holds the rows for every stat of all four tabs, all created up front.
        /// `RefreshRowsVisibility` decides which rows are shown.
        /// </summary>
        private readonly List<ParagonRow> _rows = new List<ParagonRow>();
        /// <summary>
        /// Working copy of the ranks being edited. `GameScene.ParagonStats` is only read for
        /// comparison and re-cloning; it is never written from here.
        /// </summary>
        private ParagonRanks _pendingRanks = new ParagonRanks();

        public AbilityPointDialog()
        {
            // `Index` and `Library` together pick the window's background image.
            Index = 109;
            Library = Libraries.AchievementUI;
            Movable = true;
            Sort = true;
            Size = new Size(818, 569);
            // Centres the window on the configured screen size. For example, 1024x768 gives (103,
            // 99), because integer division drops the half pixel.
            Location = new Point((Settings.ScreenWidth - Size.Width) / 2, (Settings.ScreenHeight - Size.Height) / 2);
            // Starts hidden. `Show` clones the live ranks before making the window visible.
            Visible = false;
            NotControl = false;
            Enabled = true;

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
            // The close button goes through the discard prompt instead of hiding the window
            // directly.
            CloseButton.Click += (o, e) => CloseWithPrompt();

            TitleLabel = new MirLabel
            {
                AutoSize = false,
                Location = new Point(20, 14),
                Size = new Size(Size.Width - 60, 24),
                DrawFormat = TextFormatFlags.HorizontalCenter | TextFormatFlags.VerticalCenter,
                Parent = this,
                NotControl = true,
                ForeColour = Color.Gold,
                Font = new Font(Settings.FontName, 12F, FontStyle.Bold),
                OutLine = true,
                OutLineColour = Color.Black,
                Text = "ABILITY MASTERY",
            };

            // Dark backing panel behind the tabs, headers and rows. It is kept only as a local,
            // because nothing changes it after construction.
            MirControl content = new MirControl
            {
                Parent = this,
                Location = new Point(28, 48),
                Size = new Size(762, 452),
                BackColour = ContentBackColour,
                DrawControlTexture = true,
                NotControl = true,
            };

            // Warning text that `RefreshInterface` shows only while the player is outside a safe
            // zone.
            SafeZoneLabel = new MirLabel
            {
                AutoSize = false,
                Location = new Point(28, 96),
                Size = new Size(760, 22),
                DrawFormat = TextFormatFlags.HorizontalCenter | TextFormatFlags.VerticalCenter,
                Parent = this,
                NotControl = true,
                ForeColour = Color.OrangeRed,
                Font = new Font(Settings.FontName, 9F, FontStyle.Bold),
                Text = "Mastery points can only be changed in a Safe Zone.",
            };

            // Tabs, headers and rows are created here. They all depend on `CreateTextButton` and
            // on this dialog as their parent.
            CreateTabButtons();
            CreateHeaders();
            CreateRows();

            TabTotalLabel = new MirLabel
            {
                AutoSize = false,
                Location = new Point(42, 506),
                Size = new Size(240, 24),
                DrawFormat = TextFormatFlags.Left | TextFormatFlags.VerticalCenter,
                Parent = this,
                NotControl = true,
                ForeColour = Color.Gold,
                Font = new Font(Settings.FontName, 9F, FontStyle.Bold),
            };
            ParagonLevelLabel = new MirLabel
            {
                AutoSize = false,
                Location = new Point(312, 506),
                Size = new Size(150, 24),
                DrawFormat = TextFormatFlags.HorizontalCenter | TextFormatFlags.VerticalCenter,
                Parent = this,
                NotControl = true,
                ForeColour = Color.White,
                Font = new Font(Settings.FontName, 9F, FontStyle.Bold),
            };

            // `RefreshInterface` sets the Save button's enabled state and colours on every draw.
            SaveButton = CreateTextButton("Save", new Point(468, 506), new Size(90, 26));
            SaveButton.Click += (o, e) => Save();

            ResetButton = CreateTextButton("Reset Tab", new Point(568, 506), new Size(100, 26));
            ResetButton.Click += (o, e) => ConfirmResetTab();

            LockButton = CreateTextButton("EXP Mode", new Point(678, 506), new Size(100, 26));
            // The EXP toggle sends a chat command rather than its own packet. The button's caption
            // then follows `GameScene.ExperienceSwitch` on later draws.
            LockButton.Click += (o, e) => Network.Enqueue(new ClientPackets.Chat { Message = "@EXPERIENCESWITCH" });

            // State-dependent text and enabled flags are recomputed just before each draw instead
            // of on change events. This keeps safe-zone status, level and the experience switch
            // current without extra wiring.
            BeforeDraw += (o, e) => RefreshInterface();
        }

        /// <summary>
        /// Places the four tab buttons 185 pixels apart, at x = 40 + i*185, so tab 3 sits at x =
        /// 595. Their text starts empty and is filled by `RefreshInterface`.
        /// </summary>
        private void CreateTabButtons()
        {
            for (int i = 0; i < _tabButtons.Length; i++)
            {
                // A C# `for` loop shares one counter across all iterations. Copying the tab into a
                // loop-local lets each click handler capture its own tab; capturing `i` would make
                // every button select the value `i` had after the loop ended.
                ParagonTab tab = (ParagonTab)(byte)i;
                MirButton button = CreateTextButton(string.Empty, new Point(40 + (i * 185), 50), new Size(170, 42));
                button.Click += (o, e) =>
                {
                    _selectedTab = tab;
                    // Row visibility is changed only here and in `Show`, not on every draw.
                    RefreshRowsVisibility();
                };
                _tabButtons[i] = button;
            }
        }

        private void CreateHeaders()
        {
            // Header x positions roughly follow the row columns, which start at the row's x of 42
            // plus each label's offset.
            CreateHeaderLabel("Stat", 54, 124, 220);
            CreateHeaderLabel("Total", 302, 124, 110);
            CreateHeaderLabel("Ranks", 430, 124, 90);
            CreateHeaderLabel("Cost", 535, 124, 80);
            CreateHeaderLabel("Change", 642, 124, 110);
        }

        /// <summary>
        /// The label is not stored anywhere; its parent is set to this dialog and the text never
        /// changes.
        /// </summary>
        private void CreateHeaderLabel(string text, int x, int y, int width)
        {
            new MirLabel
            {
                AutoSize = false,
                Location = new Point(x, y),
                Size = new Size(width, 18),
                Parent = this,
                NotControl = true,
                ForeColour = Color.FromArgb(210, 180, 150, 85),
                Text = text,
            };
        }

        /// <summary>
        /// Within each tab, rows stack from y = 150 in 40-pixel steps, so a tab's third stat is at
        /// y = 230. The position resets to 150 for every tab, so rows of different tabs overlap and
        /// only visibility separates them.
        /// </summary>
        private void CreateRows()
        {
            for (int tabIndex = 0; tabIndex < 4; tabIndex++)
            {
                int rowY = 150;
                foreach (ParagonStat stat in ParagonHelper.TabStats[tabIndex])
                {
                    _rows.Add(new ParagonRow(this, stat, new Point(42, rowY)));
                    rowY += 40;
                }
            }
        }

        /// <summary>
        /// Shared factory for flat text buttons: no image, a drawn control texture and a border. It
        /// serves the tab buttons, the footer buttons and each row's +/- buttons, all parented to
        /// the dialog.
        /// </summary>
        private MirButton CreateTextButton(string text, Point location, Size size)
        {
            return new MirButton
            {
                Parent = this,
                Location = location,
                Size = size,
                Text = text,
                Sound = SoundList.ButtonA,
                NotControl = false,
                Enabled = true,
                DrawImage = false,
                DrawControlTexture = true,
                Border = true,
                BorderColour = ButtonBorderColour,
                BackColour = ButtonBackColour,
                CenterText = true,
                FontColour = Color.White,
            };
        }

        private void RefreshInterface()
        {
            bool inSafeZone = GameScene.InSafeZone;
            // Computed once per refresh and used for the Save button. The rows read the safe-zone
            // flag through the argument passed to them.
            bool hasChanges = HasPendingChanges();

            SafeZoneLabel.Visible = !inSafeZone;

            for (int i = 0; i < _tabButtons.Length; i++)
            {
                ParagonTab tab = (ParagonTab)(byte)i;
                // Unspent points are the tab's total at the current level minus the cost of the
                // pending ranks, so they include unsaved edits.
                int unspent = GetUnspentPoints(tab);
                bool selected = tab == _selectedTab;
                // The selected tab shows its name in angle brackets with "Unspent: n"; other tabs
                // show "n points". A non-selected tab with points left is drawn in yellow instead
                // of grey.
                _tabButtons[i].Text = selected
                    ? "< " + ParagonHelper.GetTabName(tab) + " >\nUnspent: " + unspent
                    : ParagonHelper.GetTabName(tab) + "\n" + unspent + " points";
                _tabButtons[i].BackColour = selected ? TabBackSelectedColour : TabBackColour;
                _tabButtons[i].BorderColour = selected ? Color.Gold : TabBorderColour;
                _tabButtons[i].FontColour = selected ? Color.Gold : (unspent > 0 ? Color.FromArgb(230, 205, 90) : Color.LightGray);
            }

            // This shows the tab's full allowance at the current level, not what remains after
            // spending.
            TabTotalLabel.Text = ParagonHelper.GetTabName(_selectedTab) + " Total Points: " + ParagonHelper.GetTotalPointsForTab(GetParagonLevel(), _selectedTab);
            ParagonLevelLabel.Text = "Mastery Lv. " + GetParagonLevel();

            // Save needs both a safe zone and at least one pending rank that differs from the live
            // stats.
            SaveButton.Enabled = inSafeZone && hasChanges;
            SaveButton.BackColour = SaveButton.Enabled ? Color.FromArgb(255, 40, 95, 45) : ButtonDisabledBackColour;
            SaveButton.BorderColour = SaveButton.Enabled ? ButtonBorderColour : ButtonDisabledBorderColour;
            SaveButton.FontColour = SaveButton.Enabled ? Color.White : Color.Gray;

            // Reset is enabled when the selected tab has any pending rank above zero. That
            // includes ranks added but not yet saved.
            ResetButton.Enabled = inSafeZone && GetSpentRanks(_selectedTab) > 0;
            ResetButton.BackColour = ResetButton.Enabled ? Color.FromArgb(255, 95, 60, 40) : ButtonDisabledBackColour;
            ResetButton.BorderColour = ResetButton.Enabled ? ButtonBorderColour : ButtonDisabledBorderColour;
            ResetButton.FontColour = ResetButton.Enabled ? Color.White : Color.Gray;

            // An `ExperienceSwitch` of 0 reads as normal; any other value reads as mastery.
            LockButton.Text = GameScene.ExperienceSwitch == 0 ? "EXP: Normal" : "EXP: Mastery";
            LockButton.FontColour = GameScene.ExperienceSwitch == 0 ? Color.LightGray : Color.Gold;

            // Rows in hidden tabs are refreshed too, so the work is the same whichever tab is
            // shown.
            foreach (ParagonRow row in _rows)
            {
                row.Refresh(inSafeZone);
            }
        }

        /// <summary>
        /// Shows only the rows whose stat belongs to `_selectedTab`, using `ParagonHelper.GetTab`
        /// to map each stat to its tab.
        /// </summary>
        private void RefreshRowsVisibility()
        {
            foreach (ParagonRow row in _rows)
            {
                row.SetVisible(ParagonHelper.GetTab(row.Stat) == _selectedTab);
            }
        }

        private ushort GetParagonLevel()
        {
            // With no user loaded, the level counts as 0 and tab totals are computed for level 0.
            if (GameScene.User == null) return 0;
            return GameScene.User.AbilityLevel;
        }

        /// <summary>
        /// Adds up rank times per-rank cost for the tab's stats. For example, ranks 3 and 2 at
        /// costs 1 and 2 give 3*1 + 2*2 = 7.
        /// </summary>
        private int GetTotalSpentCost(ParagonTab tab)
        {
            int spent = 0;
            foreach (ParagonStat stat in ParagonHelper.TabStats[(int)tab])
            {
                spent += _pendingRanks.Get(stat) * Settings.ParagonCost[(byte)stat];
            }
            return spent;
        }

        /// <summary>
        /// The result is not clamped. A total of 10 with 12 spent gives -2, and `AddRank` then
        /// refuses every stat in that tab.
        /// </summary>
        private int GetUnspentPoints(ParagonTab tab)
        {
            return ParagonHelper.GetTotalPointsForTab(GetParagonLevel(), tab) - GetTotalSpentCost(tab);
        }

        /// <summary>
        /// Counts ranks, not their cost. `RefreshInterface` uses this count to decide whether Reset
        /// Tab has anything to clear.
        /// </summary>
        private int GetSpentRanks(ParagonTab tab)
        {
            return ParagonHelper.TabStats[(int)tab].Sum(stat => _pendingRanks.Get(stat));
        }

        private bool HasPendingChanges()
        {
            // Compares pending and live ranks entry by entry over the first 19 entries. It returns
            // at the first difference.
            for (int i = 0; i < 19; i++)
            {
                if (_pendingRanks.Ranks[i] != GameScene.ParagonStats.Ranks[i])
                {
                    return true;
                }
            }
            return false;
        }

        /// <summary>
        /// Checks run in order: safe zone, then maximum rank, then the tab's budget. Only the
        /// safe-zone refusal tells the player; the other two return silently. For example, a cost
        /// of 2 with 1 unspent point leaves the rank unchanged.
        /// </summary>
        private void AddRank(ParagonStat stat)
        {
            if (!GameScene.InSafeZone)
            {
                GameScene.Scene.ChatDialog.ReceiveChat("Mastery points can only be changed in a Safe Zone.", ChatType.System);
                return;
            }

            // The stat's byte value indexes the per-stat tables in `Settings`.
            int index = (byte)stat;
            ushort current = _pendingRanks.Get(stat);
            if (current >= Settings.ParagonMax[index]) return;
            if (GetUnspentPoints(ParagonHelper.GetTab(stat)) < Settings.ParagonCost[index]) return;
            _pendingRanks.Set(stat, (ushort)(current + 1));
        }

        /// <summary>
        /// Removing needs no budget check. The zero check below keeps the unsigned rank from
        /// wrapping around.
        /// </summary>
        private void RemoveRank(ParagonStat stat)
        {
            if (!GameScene.InSafeZone)
            {
                GameScene.Scene.ChatDialog.ReceiveChat("Mastery points can only be changed in a Safe Zone.", ChatType.System);
                return;
            }

            ushort current = _pendingRanks.Get(stat);
            if (current == 0) return;
            _pendingRanks.Set(stat, (ushort)(current - 1));
        }

        private void Save()
        {
            // Repeats the enabled check, so a click that arrives while the button is disabled
            // sends nothing.
            if (!SaveButton.Enabled) return;
            // Sends a clone so later edits do not alter the ranks object in the queued packet.
            // `_pendingRanks` is left as it is, and `HasPendingChanges` stays true until
            // `GameScene.ParagonStats` matches it.
            Network.Enqueue(new ClientPackets.SaveParagon { Ranks = _pendingRanks.Clone() });
        }

        private void ConfirmResetTab()
        {
            if (!ResetButton.Enabled) return;

            // Asks for confirmation before clearing the tab. Nothing changes unless Yes is
            // clicked.
            MirMessageBox box = new MirMessageBox("Reset all " + ParagonHelper.GetTabName(_selectedTab) + " Mastery ranks?", MirMessageBoxButtons.YesNo, true);
            box.YesButton.Click += (o, e) =>
            {
                // Only the selected tab's pending ranks are zeroed; unsaved edits in other tabs
                // stay pending. `_selectedTab` is read when Yes is clicked, not when the box was
                // opened.
                foreach (ParagonStat stat in ParagonHelper.TabStats[(int)_selectedTab])
                {
                    _pendingRanks.Set(stat, 0);
                }
                // The reset packet is sent along with the local change, separately from `Save`.
                Network.Enqueue(new ClientPackets.ResetParagonTab { Tab = _selectedTab });
            };
            box.Show();
        }

        /// <summary>
        /// Hides at once when nothing differs from the live stats. Otherwise it asks first, and
        /// `Hide` throws the edits away by re-cloning.
        /// </summary>
        public void CloseWithPrompt()
        {
            if (!HasPendingChanges())
            {
                Hide();
                return;
            }

            MirMessageBox box = new MirMessageBox("Discard unsaved Mastery changes?", MirMessageBoxButtons.YesNo, true);
            box.YesButton.Click += (o, e) => Hide();
            box.Show();
        }

        public override void OnKeyDown(KeyEventArgs e)
        {
            // The base class handles the key first. Escape is taken only if nothing else handled
            // it and the window is visible.
            base.OnKeyDown(e);
            if (e.Handled) return;

            if (e.KeyCode != Keys.Escape || !Visible) return;
            e.Handled = true;
            CloseWithPrompt();
        }

        public override void Show()
        {
            // Each opening starts from the live stats. `RefreshRowsVisibility` then hides other
            // tabs' rows, since every row is visible right after construction.
            _pendingRanks = GameScene.ParagonStats.Clone();
            Visible = true;
            RefreshRowsVisibility();
            base.Show();
        }

        public override void Hide()
        {
            // Re-cloning on hide means discarded edits never carry over to the next opening.
            _pendingRanks = GameScene.ParagonStats.Clone();
            Visible = false;
            base.Hide();
        }

        /// <summary>
        /// One row per stat: a panel holding name, value, rank and cost labels, plus minus and plus
        /// buttons. The buttons belong to the dialog, not the panel, so their positions add the
        /// row's location. This is also why `SetVisible` switches every control one by one.
        /// </summary>
        private sealed class ParagonRow
        {
            public readonly ParagonStat Stat;
            private readonly AbilityPointDialog _dialog;
            private readonly MirControl _panel;
            private readonly MirLabel _nameLabel, _valueLabel, _rankLabel, _costLabel;
            private readonly MirButton _minusButton, _plusButton;

            public ParagonRow(AbilityPointDialog dialog, ParagonStat stat, Point location)
            {
                // The row keeps the dialog to reach its pending ranks and unspent-point
                // calculation during `Refresh`.
                _dialog = dialog;
                Stat = stat;
                _panel = new MirControl
                {
                    Parent = dialog,
                    Location = location,
                    Size = new Size(715, 30),
                    BackColour = Color.FromArgb(255, 16, 12, 13),
                    Border = true,
                    BorderColour = Color.FromArgb(185, 150, 105, 35),
                    DrawControlTexture = true,
                    NotControl = true,
                };
                _nameLabel = new MirLabel
                {
                    AutoSize = false,
                    Location = new Point(12, 3),
                    Size = new Size(220, 24),
                    Parent = _panel,
                    NotControl = true,
                    ForeColour = Color.FromArgb(235, 210, 80),
                    Font = new Font(Settings.FontName, 9F, FontStyle.Bold),
                    DrawFormat = TextFormatFlags.Left | TextFormatFlags.VerticalCenter,
                    Text = ParagonHelper.GetStatName(stat),
                };
                _valueLabel = CreateLabel(_panel, new Point(250, 3), new Size(110, 24), Color.LightGreen);
                _rankLabel = CreateLabel(_panel, new Point(382, 3), new Size(90, 24), Color.LightGray);
                _costLabel = CreateLabel(_panel, new Point(490, 3), new Size(86, 24), Color.LightSteelBlue);
                _minusButton = dialog.CreateTextButton("-", new Point(location.X + 596, location.Y + 3), new Size(30, 24));
                // Both button handlers capture the row's stat and call the dialog's checks, so the
                // row itself holds no rank state.
                _minusButton.Click += (o, e) => dialog.RemoveRank(stat);
                _plusButton = dialog.CreateTextButton("+", new Point(location.X + 638, location.Y + 3), new Size(30, 24));
                _plusButton.Click += (o, e) => dialog.AddRank(stat);
            }

            public void SetVisible(bool visible)
            {
                _panel.Visible = visible;
                _nameLabel.Visible = visible;
                _valueLabel.Visible = visible;
                _rankLabel.Visible = visible;
                _costLabel.Visible = visible;
                _minusButton.Visible = visible;
                _plusButton.Visible = visible;
            }

            /// <summary>
            /// Rebuilds the row from pending ranks on every draw. The displayed value is rank times
            /// per-rank value; for example, 3 ranks at 0.5 give 1.5, shown as "+1.5".
            /// </summary>
            public void Refresh(bool inSafeZone)
            {
                ushort current = _dialog._pendingRanks.Get(Stat);
                int index = (byte)Stat;
                ushort max = Settings.ParagonMax[index];
                ushort cost = Settings.ParagonCost[index];
                float total = current * Settings.ParagonValue[index];
                // "Affordable" is judged against the whole tab's unspent points, which all rows in
                // that tab share.
                bool affordable = _dialog.GetUnspentPoints(ParagonHelper.GetTab(Stat)) >= cost;

                _valueLabel.Text = FormatValue(total);
                _rankLabel.Text = current + "/" + max;
                // Default cost text. The branches below replace it unless the rank can actually be
                // bought.
                _costLabel.Text = cost == 1 ? "1 point" : cost + " points";
                _panel.BorderColour = current > 0 ? Color.Gold : RowBorderColour;
                _panel.BackColour = current > 0 ? RowBackActiveColour : RowBackColour;
                // Clearing `TextureValid` after changing colours makes the panel rebuild its drawn
                // texture; the same is done for both buttons.
                _panel.TextureValid = false;

                _minusButton.Enabled = inSafeZone && current > 0;
                _minusButton.FontColour = _minusButton.Enabled ? Color.White : Color.Gray;
                _minusButton.BorderColour = _minusButton.Enabled ? ButtonBorderColour : ButtonDisabledBorderColour;
                _minusButton.BackColour = _minusButton.Enabled ? Color.FromArgb(255, 70, 40, 30) : ButtonDisabledBackColour;
                _minusButton.TextureValid = false;

                // Plus needs all three conditions: a safe zone, a rank below the maximum, and
                // enough unspent points.
                _plusButton.Enabled = inSafeZone && current < max && affordable;
                _plusButton.FontColour = _plusButton.Enabled ? Color.White : Color.Gray;
                _plusButton.BorderColour = _plusButton.Enabled ? ButtonBorderColour : ButtonDisabledBorderColour;
                _plusButton.BackColour = _plusButton.Enabled ? Color.FromArgb(255, 50, 85, 35) : ButtonDisabledBackColour;
                _plusButton.TextureValid = false;

                // The cost label takes the first matching case: Safe Zone, then Max, then "Need
                // n". Only the last branch keeps the "n points" text set above.
                if (!inSafeZone)
                {
                    _costLabel.Text = "Safe Zone";
                    _costLabel.ForeColour = Color.OrangeRed;
                }
                else if (current >= max)
                {
                    _costLabel.Text = "Max";
                    _costLabel.ForeColour = Color.Gold;
                }
                else if (!affordable)
                {
                    _costLabel.Text = "Need " + cost;
                    _costLabel.ForeColour = Color.Orange;
                }
                else
                {
                    _costLabel.ForeColour = Color.LightSteelBlue;
                }
            }

            /// <summary>
            /// Plain left-aligned, non-interactive label placed inside the row's panel.
            /// </summary>
            private static MirLabel CreateLabel(MirControl parent, Point location, Size size, Color color)
            {
                return new MirLabel
                {
                    AutoSize = false,
                    Location = location,
                    Size = size,
                    Parent = parent,
                    NotControl = true,
                    ForeColour = color,
                    DrawFormat = TextFormatFlags.Left | TextFormatFlags.VerticalCenter,
                };
            }

            /// <summary>
            /// Whole numbers print with no decimals and others with up to two: 5 gives "+5" and
            /// 1.333 gives "+1.33". Percent stats also get a "%" suffix.
            /// </summary>
            private string FormatValue(float value)
            {
                string text = value % 1 == 0 ? value.ToString("0") : value.ToString("0.##");
                return ParagonHelper.IsPercent(Stat) ? "+" + text + "%" : "+" + text;
            }
        }
    }
}
