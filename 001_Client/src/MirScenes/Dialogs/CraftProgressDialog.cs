/*
 * Tracks crafts running side by side and shows each as a row with the item's icon, its name, a
 * live countdown and a View link. AddCraft creates or replaces a row keyed by craft id, with an
 * end time. CompleteCraft and EndCraft remove a row and rebuild the remaining rows' controls top
 * to bottom. LayoutDialog then resizes the window to fit the row count. While visible, the
 * BeforeDraw hook refreshes countdown text, and the query members consider only rows whose end
 * time is still ahead of CMain.Time, taking the first such row in list order.
 */
using System;
using System.Collections.Generic;
using System.Drawing;
using System.Linq;
using System.Windows.Forms;
using Client.MirControls;
using Client.MirGraphics;
using Client.MirSounds;

namespace Client.MirScenes.Dialogs
{
    /// <summary>
    /// Floating in-game progress window shown while one or more crafts are in progress.
    /// </summary>
    public sealed class CraftProgressDialog : MirControl
    {
        /// <summary>
        /// Vertical space per row; row n starts at HeaderPad + n * RowHeight, so the second row
        /// begins at Y 56.
        /// </summary>
        private const int RowHeight = 48;
        private const int HeaderPad = 8;

        /// <summary>
        /// Kept in the order crafts were added, which makes CompleteCraft(0) remove the oldest
        /// entry.
        /// </summary>
        private readonly List<CraftProgressRow> _rows = new();
        private MirButton _closeButton;

        /// <summary>
        /// Expired rows stay in the list until their craft completes, so every query here filters on EndTime
        /// itself.
        /// </summary>
        public bool IsInProgress => _rows.Any(r => r.EndTime > CMain.Time);
        public int ActiveCount => _rows.Count(r => r.EndTime > CMain.Time);

        /// <summary>
        /// Item index of the first unexpired row, or 0 when none is running.
        /// </summary>
        public int CraftingItemIndex => _rows.FirstOrDefault(r => r.EndTime > CMain.Time)?.ItemIndex ?? 0;
        public string CraftingItemName => _rows.FirstOrDefault(r => r.EndTime > CMain.Time)?.ItemName ?? string.Empty;
        /// <summary>
        /// Time left on the first unexpired row, or 0. For example, an EndTime 2500 ahead of
        /// CMain.Time returns 2500.
        /// </summary>
        public long RemainingMilliseconds
        {
            get
            {
                var row = _rows.FirstOrDefault(r => r.EndTime > CMain.Time);
                if (row == null || row.EndTime <= CMain.Time) return 0;
                return row.EndTime - CMain.Time;
            }
        }

        public CraftProgressDialog()
        {
            Movable = true;
            Sort = true;
            // One row's height, 8 + 48 = 56, matching what LayoutDialog gives for zero or one row.
            Size = new Size(218, 56);
            Location = new Point(Settings.ScreenWidth - Size.Width - 24, 120);
            BackColour = Color.FromArgb(220, 35, 30, 22);
            Border = true;
            BorderColour = Color.DarkGoldenrod;
            DrawControlTexture = true;
            Visible = false;

            // Countdowns are refreshed only while the dialog is visible. An expired row shows
            // "Finishing..." until the server completes its craft, so EndCraft removes that row.
            BeforeDraw += delegate
            {
                if (!Visible) return;
                UpdateRowLabels();
            };

            _closeButton = new MirButton
            {
                Parent = this,
                Location = new Point(Size.Width - 22, 4),
                Library = Libraries.Prguse2,
                Index = 360,
                HoverIndex = 361,
                PressedIndex = 362,
                Sound = SoundList.ButtonA,
                Hint = "Hide (crafts continue)",
            };
            // Hiding keeps every row and its end time, so Show or ShowIfInProgress brings the same
            // countdowns back.
            _closeButton.Click += (_, _) => Visible = false;
        }

        /// <summary>
        /// A craft id already in the list loses its row and controls first, so sending the same
        /// craft again restarts its timer as the new last row instead of adding a duplicate.
        /// </summary>
        public void AddCraft(int craftId, uint durationSeconds, int itemIndex, UserItem recipeItem, ItemGrade outputGrade)
        {
            var existing = _rows.FirstOrDefault(r => r.CraftId == craftId);
            if (existing != null)
            {
                DisposeRowUi(existing);
                _rows.Remove(existing);
            }

            var row = new CraftProgressRow
            {
                CraftId = craftId,
                EndTime = CMain.Time + (durationSeconds * 1000),
                ItemIndex = itemIndex,
            };

            if (recipeItem != null)
            {
                row.ItemName = recipeItem.FriendlyName;
                // The output grade is applied to the object returned by Clone, not to recipeItem
                // itself.
                var display = recipeItem.Clone();
                RecipeIngredientHelper.ApplyDisplayGrade(display, outputGrade);
                // DisplayItems is the array the icon cell reads at slot 0, so this entry becomes
                // the row's icon.
                row.DisplayItems[0] = display;
            }
            else if (itemIndex > 0)
            {
                var info = GameScene.GetInfo(itemIndex);
                if (info != null)
                {
                    row.ItemName = info.Name;
                    // Without a recipe item the icon comes from the item info with its durability.
                    // When neither source exists the name stays empty and the label shows
                    // "Crafting...".
                    row.DisplayItems[0] = new UserItem(info)
                    {
                        CurrentDura = info.Durability,
                    };
                }
            }

            // The row index is _rows.Count before the add, so the row is built in the new last
            // position.
            BuildRowUi(row, _rows.Count);
            _rows.Add(row);
            LayoutDialog();
            Show();
        }

        private void BuildRowUi(CraftProgressRow row, int rowIndex)
        {
            // For example, the third row (index 2) starts at 8 + 2 * 48 = 104.
            int y = HeaderPad + (rowIndex * RowHeight);

            row.IconCell = new MirItemCell
            {
                Parent = this,
                ItemSlot = 0,
                Items = row.DisplayItems,
                DisablePickup = true,
                Library = Libraries.Items,
                Location = new Point(5, y + 6),
                Size = new Size(36, 36),
            };

            row.NameLabel = new MirLabel
            {
                Parent = this,
                Location = new Point(46, y + 4),
                Size = new Size(120, 16),
                Text = string.IsNullOrEmpty(row.ItemName) ? "Crafting..." : row.ItemName,
                Font = new Font(Settings.FontName, 8F, FontStyle.Bold),
                ForeColour = Color.Gold,
                DrawFormat = TextFormatFlags.Left | TextFormatFlags.VerticalCenter | TextFormatFlags.EndEllipsis,
                NotControl = true,
            };

            row.TimeLabel = new MirLabel
            {
                Parent = this,
                Location = new Point(46, y + 22),
                Size = new Size(120, 16),
                Font = new Font(Settings.FontName, 8F),
                ForeColour = Color.LimeGreen,
                DrawFormat = TextFormatFlags.Left | TextFormatFlags.VerticalCenter,
                NotControl = true,
            };

            row.ViewLabel = new MirLabel
            {
                Parent = this,
                Location = new Point(168, y + 14),
                Size = new Size(36, 18),
                Text = "View",
                Font = new Font(Settings.FontName, 8F, FontStyle.Underline),
                ForeColour = Color.Gold,
                DrawFormat = TextFormatFlags.HorizontalCenter | TextFormatFlags.VerticalCenter,
                Sound = SoundList.ButtonA,
                Hint = "Open craft window on this recipe",
            };
            // The lambda captures the row, so the click reads that row's ItemIndex at click time.
            row.ViewLabel.Click += (_, _) => FocusCraftRecipe(row.ItemIndex);
        }

        /// <summary>
        /// Disposes the row's four controls but keeps its data, which RebuildAllRowUi needs to
        /// recreate them.
        /// </summary>
        private static void DisposeRowUi(CraftProgressRow row)
        {
            if (row == null)
            {
                return;
            }

            row.IconCell?.Dispose();
            row.NameLabel?.Dispose();
            row.TimeLabel?.Dispose();
            row.ViewLabel?.Dispose();
        }

        private void UpdateRowLabels()
        {
            foreach (var row in _rows)
            {
                if (row.TimeLabel == null) continue;

                // Past end times become 0 so that expired rows show "Finishing...".
                var ticks = row.EndTime > CMain.Time ? row.EndTime - CMain.Time : 0;
                if (ticks > 0)
                {
                    double seconds = ticks / 1000.0;
                    // At 10 s or more whole seconds are shown, truncated (12.7 s shows "12s").
                    // Below 10 s one decimal place is shown (4.56 s shows "4.6s").
                    row.TimeLabel.Text = seconds >= 10
                        ? $"Time left: {(int)seconds}s"
                        : $"Time left: {seconds:F1}s";
                }
                else
                {
                    row.TimeLabel.Text = "Finishing...";
                }
            }
        }

        /// <summary>
        /// A craftId of 0 or below removes the oldest row. Remaining rows are then rebuilt so they
        /// close up without gaps, and the dialog hides once none are left.
        /// </summary>
        public void CompleteCraft(int craftId)
        {
            CraftProgressRow row;
            // A positive id removes that craft's row; otherwise the oldest row is removed.
            if (craftId > 0) row = _rows.FirstOrDefault(r => r.CraftId == craftId);
            else row = _rows.FirstOrDefault();

            if (row != null)
            {
                DisposeRowUi(row);
                _rows.Remove(row);
            }

            // Recreating every remaining row at its new index closes the gap left by the removed
            // one.
            RebuildAllRowUi();

            if (_rows.Count == 0)
            {
                Visible = false;
                return;
            }

            LayoutDialog();
        }
        public void EndCraft() => CompleteCraft(0);

        /// <summary>
        /// An index of 0 or below never counts as active.
        /// </summary>
        public bool HasActiveCraftForItem(int itemIndex)
            => itemIndex > 0 && _rows.Any(r => r.ItemIndex == itemIndex && r.EndTime > CMain.Time);

        /// <summary>
        /// Returns 0 when no unexpired row matches itemIndex.
        /// </summary>
        public long RemainingMillisecondsForItem(int itemIndex)
        {
            var row = _rows.FirstOrDefault(r => r.ItemIndex == itemIndex && r.EndTime > CMain.Time);
            if (row == null) return 0;
            return row.EndTime - CMain.Time;
        }

        /// <summary>
        /// Every row's controls are disposed first, then recreated at indices 0 to Count - 1, so
        /// list order decides vertical order.
        /// </summary>
        private void RebuildAllRowUi()
        {
            foreach (var row in _rows.ToList())
            {
                DisposeRowUi(row);
            }

            for (int i = 0; i < _rows.Count; i++)
            {
                BuildRowUi(_rows[i], i);
            }
        }

        private void LayoutDialog()
        {
            // Zero rows are still sized as one row; three rows give 8 + 3 * 48 = 152 px.
            int rowCount = Math.Max(1, _rows.Count);
            Size = new Size(218, HeaderPad + (rowCount * RowHeight));
            _closeButton.Location = new Point(Size.Width - 22, 4);

            for (int i = 0; i < _rows.Count; i++)
            {
                int y = HeaderPad + (i * RowHeight);
                var row = _rows[i];
                if (row.IconCell != null) row.IconCell.Location = new Point(5, y + 6);
                if (row.NameLabel != null) row.NameLabel.Location = new Point(46, y + 4);
                if (row.TimeLabel != null) row.TimeLabel.Location = new Point(46, y + 22);
                if (row.ViewLabel != null) row.ViewLabel.Location = new Point(168, y + 14);
            }
        }

        /// <summary>
        /// Row data plus its controls. The controls stay null until BuildRowUi runs and are
        /// replaced on every rebuild.
        /// </summary>
        private sealed class CraftProgressRow
        {
            public int CraftId;
            public long EndTime;
            public int ItemIndex;
            public string ItemName = string.Empty;
            public UserItem[] DisplayItems = new UserItem[1];
            public MirItemCell IconCell;
            public MirLabel NameLabel;
            public MirLabel TimeLabel;
            public MirLabel ViewLabel;
        }

        /// <summary>
        /// With no itemIndex it falls back to the first unexpired row's item. It does nothing if
        /// there is none or no game scene exists.
        /// </summary>
        public void FocusCraftRecipe(int itemIndex = 0)
        {
            int idx = itemIndex > 0 ? itemIndex : CraftingItemIndex;
            if (idx <= 0) return;

            var scene = GameScene.Scene;
            if (scene == null) return;

            scene.InventoryDialog?.Show();
            scene.NewCraftDialog?.Show();

            // Looks for the craft dialog's recipe with a matching ItemIndex. If none is found both
            // windows are still opened but nothing is selected.
            var match = scene.NewCraftDialog?.CraftGoods.FirstOrDefault(g => g != null && g.ItemIndex == idx);
            if (match != null) scene.NewCraftDialog.SelectRecipe(match, true);
        }

        public override void Show()
        {
            // If any edge lies outside the screen, the dialog goes back to its default spot 24 px
            // from the right edge at Y 120, with X kept at 8 or more.
            if (Location.X < 0 || Location.Y < 0 ||
                Location.X + Size.Width > Settings.ScreenWidth ||
                Location.Y + Size.Height > Settings.ScreenHeight)
            {
                Location = new Point(Math.Max(8, Settings.ScreenWidth - Size.Width - 24), Math.Max(8, 120));
            }

            Visible = true;
            BringToFront();
            // Refreshing here makes the countdown current on the first frame instead of waiting
            // for BeforeDraw.
            UpdateRowLabels();
        }

        /// <summary>
        /// Shows the dialog only while at least one row has time left; otherwise visibility is left
        /// as it is.
        /// </summary>
        public void ShowIfInProgress()
        {
            if (!IsInProgress)
            {
                return;
            }

            Show();
        }
    }
}
