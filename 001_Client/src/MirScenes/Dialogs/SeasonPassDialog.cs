/*
 * Builds a season pass window with two rows of twelve reward cells, one free and one premium, laid
 * over a longer list of rewards indexed by level. SetData turns the season info into the
 * RewardItems and PremiumRewardItems arrays, where slot i holds the reward for level i+1.
 * RefreshItems then sets each cell's ItemSlot to its column plus RewardOffset and marks claimed
 * rewards from GameScene.SeasonPassClaims. Show requests the info from the server when none is
 * cached, or loads the cached info if nothing is loaded yet. The arrow buttons move RewardOffset,
 * and the experience bar is drawn partly in its BeforeDraw handler.
 */
using System;
using System.Linq;
using Client.MirControls;
using Client.MirGraphics;
using Client.MirNetwork;
using Client.MirObjects;
using Client.MirSounds;

namespace Client.MirScenes.Dialogs
{
    public sealed class SeasonPassDialog : MirImageControl
    {
        /// <summary>
        /// Holds whatever was last passed to SetData, including null.
        /// </summary>
        private SeasonPassInfo Info;
        /// <summary>
        /// Slot i is the free reward for level i+1 and is null where that level has no free item;
        /// the length equals the highest level in the info, or zero when no data is loaded.
        /// </summary>
        public UserItem[] RewardItems;
        public UserItem[] PremiumRewardItems;

        public MirItemCell[] RewardGrid;
        public MirItemCell[] PremiumRewardGrid;
        public MirButton CloseButton, RewardLeft, RewardBigLeft, RewardRight, RewardBigRight;
        private MirImageControl LockImage, ExperienceBar;
        /// <summary>
        /// Index of the slot shown in the first column; the shift methods keep it between 0 and
        /// RewardItems.Length - 12.
        /// </summary>
        public int RewardOffset;
        private MirLabel LevelLabel;
        private MirLabel EndLabel;
        private MirLabel StartLabel;
        private MirLabel SeasonTier;
        private MirLabel[] LevelLabels, PremLevelLabels;
        private MirImageControl[] ClaimedLabels, PremiumClaimedLabels;
        private float Percent =0;
        public SeasonPassDialog()
        {
            Index = 0;
            Library = Libraries.SeasonPassLib;
            Movable = false;
            Sort = true;
            Location = Center;

            // Starting empty makes Show's length check load the cached data on first open, and it
            // keeps ShiftRight from moving before data arrives.
            RewardItems = new UserItem[0];
            PremiumRewardItems = new UserItem[0];

            CloseButton = new MirButton
            {
                HoverIndex = 361,
                Index = 360,
                Library = Libraries.Prguse2,
                Location = new System.Drawing.Point(Size.Width - 24, 6),
                Parent = this,
                PressedIndex = 362,
                Sound = SoundList.ButtonA,
            };
            CloseButton.Click += (o, e) => Hide();

            // Twelve columns are visible at once; the loops, the page buttons and the shift limits
            // all use this same count.
            RewardGrid = new MirItemCell[12];
            PremiumRewardGrid = new MirItemCell[12];

            LevelLabels = new MirLabel[12];
            PremLevelLabels = new MirLabel[12];

            ClaimedLabels = new MirImageControl[12];
            PremiumClaimedLabels = new MirImageControl[12];

            LockImage = new MirImageControl
            {
                Index = 1,
                Library = Libraries.SeasonPassLib,
                Location = new System.Drawing.Point(57, 186),
                Parent = this,
                DrawImage = true,
                NotControl = true,
                Visible = true,
            };

            // Columns are 56 pixels apart, so column 0 sits at x 62 and column 11 at x 678 in both
            // rows.
            for (int i = 0; i < 12; i++)
            {
                RewardGrid[i] = new MirItemCell
                {
                    ItemSlot = i,
                    GridType = MirGridType.Season,
                    Library = Libraries.Items,
                    Parent = this,
                    Location = new System.Drawing.Point((i * 56) + 62, 86)
                };
                PremiumRewardGrid[i] = new MirItemCell
                {
                    ItemSlot = i,
                    GridType = MirGridType.SeasonPremium,
                    Library = Libraries.Items,
                    Parent = this,
                    Location = new System.Drawing.Point((i * 56) + 62, 193)
                };

                LevelLabels[i] = new MirLabel
                {
                    Parent = this,
                    Location = new System.Drawing.Point((i * 56) + 55, 68),
                    Size = new System.Drawing.Size(75, 20),
                    Font = new System.Drawing.Font(Settings.FontName, 8F, System.Drawing.FontStyle.Bold),
                    Text = $"Level {i + 1}"
                };
                PremLevelLabels[i] = new MirLabel
                {
                    Parent = this,
                    Location = new System.Drawing.Point((i * 56) + 55, 174),
                    Size = new System.Drawing.Size(75, 20),
                    Font = new System.Drawing.Font(Settings.FontName, 8F, System.Drawing.FontStyle.Bold),
                    Text = $"Level {i + 1}"
                };

                ClaimedLabels[i] = new MirImageControl
                {
                    Index = 4,
                    Library = Libraries.SeasonPassLib,
                    Location = new System.Drawing.Point((i * 56) + 60, 117),
                    Parent = this,
                    DrawImage = true,
                    NotControl = true,
                    Visible =false,
                };

                PremiumClaimedLabels[i] = new MirImageControl
                {
                    Index = 4,
                    Library = Libraries.SeasonPassLib,
                    Location = new System.Drawing.Point((i * 56) + 60, 223),
                    Parent = this,
                    DrawImage = true,
                    NotControl = true,
                    Visible = false,
                };
            }

            // When there is no user yet the label reads "0"; LevelChanged refreshes it later.
            LevelLabel = new MirLabel
            {
                Parent = this,
                Location = new System.Drawing.Point(462, 284),
                Size = new System.Drawing.Size(57, 20),
                Font = new System.Drawing.Font(Settings.FontName, 10F),
                Text = GameScene.User?.SeasonLevel.ToString() ?? "0"
            };

            EndLabel = new MirLabel
            {
                Parent = this,
                Location = new System.Drawing.Point(575, 260),
                Size = new System.Drawing.Size(100, 20),
                Font = new System.Drawing.Font(Settings.FontName, 10F),
            };

            StartLabel = new MirLabel
            {
                Parent = this,
                Location = new System.Drawing.Point(263, 260),
                Size = new System.Drawing.Size(100, 20),
                Font = new System.Drawing.Font(Settings.FontName, 10F),
            };

            SeasonTier = new MirLabel
            {
                Parent = this,
                Location = new System.Drawing.Point(437, 47),
                Size = new System.Drawing.Size(57, 20),
                Font = new System.Drawing.Font(Settings.FontName, 10F),
            };

            // DrawImage is off so the full bar is never drawn; ExperienceBar_BeforeDraw draws only
            // the filled part.
            ExperienceBar = new MirImageControl
            {
                Index = 2487,
                Library = Libraries.Prguse,
                Location = new System.Drawing.Point(23, 306),
                Parent = this,
                DrawImage = false,
                NotControl = true,
            };

            ExperienceBar.BeforeDraw += new EventHandler(ExperienceBar_BeforeDraw);

            RewardBigLeft = new MirButton
            {
                Index = 3,
                Library = Libraries.SeasonPassLib,
                Location = new System.Drawing.Point(57, 156),
                Parent = this,
                Size = new System.Drawing.Size(16, 16),
                Sound = SoundList.ButtonA,
            };
            // The outer arrows move a whole page of twelve levels, the inner ones move one level.
            RewardBigLeft.Click += (o, e) => ShiftLeft(12);

            RewardLeft = new MirButton
            {
                Index = 2,
                Library = Libraries.SeasonPassLib,
                Location = new System.Drawing.Point(85, 156),
                Parent = this,
                Size = new System.Drawing.Size(12, 16),
                Sound = SoundList.ButtonA,
            };
            RewardLeft.Click += (o, e) => ShiftLeft(1);

            RewardRight = new MirButton
            {
                Index = 5,
                Library = Libraries.SeasonPassLib,
                Location = new System.Drawing.Point(679, 156),
                Parent = this,
                Size = new System.Drawing.Size(12, 16),
                Sound = SoundList.ButtonA,
            };
            RewardRight.Click += (o, e) => ShiftRight(1);

            RewardBigRight = new MirButton
            {
                Index = 6,
                Library = Libraries.SeasonPassLib,
                Location = new System.Drawing.Point(703, 156),
                Parent = this,
                Size = new System.Drawing.Size(16, 16),
                Sound = SoundList.ButtonA,
            };
            RewardBigRight.Click += (o, e) => ShiftRight(12);
        }

        public void SetData(SeasonPassInfo info)
        {
            Info = info;

            // With no usable data the arrays are emptied and the offset is reset, so the grid
            // shows levels 1 to 12 with no items.
            if (info == null || info.Items == null || info.Items.Count == 0)
            {
                RewardItems = new UserItem[0];
                PremiumRewardItems = new UserItem[0];

                EndLabel.Text = string.Empty;
                StartLabel.Text = string.Empty;
                SeasonTier.Text = string.Empty;

                RewardOffset = 0;
                RefreshItems();
                return;
            }

            // The highest level sets the array length, so gaps are allowed: levels 1, 2 and 5 give
            // length 5, with slots 2 and 3 left null.
            short max = info.Items.Max(x => x.Level);
            RewardItems = new UserItem[max];
            PremiumRewardItems = new UserItem[max];

            EndLabel.Text = info.EndDate.ToString();
            StartLabel.Text = info.StartDate.ToString();
            SeasonTier.Text = info.Index.ToString();

            for (int i = 0; i < max; i++)
            {
                // If two entries share a level, only the first is used.
                SeasonPassItemInfo item = info.Items.FirstOrDefault(x => x.Level == i + 1);

                if (item != null)
                {
                    if (item.Item != null) RewardItems[i] = new UserItem(item.Item);
                    if (item.PremiumItem != null) PremiumRewardItems[i] = new UserItem(item.PremiumItem);
                }
            }

            RefreshItems();
        }

        public void ClaimReward(int level, bool premium)
        {
            // The request is sent only if the player has reached the level; whether the reward was
            // already claimed is not checked here.
            if (GameScene.User.SeasonLevel < level) return;
            Network.Enqueue(new ClientPackets.SeasonPassClaim() { Level = level, Premium = premium });
        }

        public void LevelChanged()
        {
            LevelLabel.Text = GameScene.User.SeasonLevel.ToString();
        }

        public override void Show()
        {
            base.Show();

            // base.Show runs first, so the dialog is visible before any data arrives.
            if (GameScene.SeasonPass == null)
            {
                Network.Enqueue(new ClientPackets.RequestSeasonPassInfo());
            }
            else
            {
                // Once rewards are loaded, Show does not read GameScene.SeasonPass again; a later
                // change has to come in through SetData.
                if (RewardItems.Length == 0)
                {
                    SetData(GameScene.SeasonPass);
                }
            }
        }

        private void ShiftLeft(int amount)
        {
            // For example, offset 5 with a page jump of 12 gives Max(0, -7) = 0.
            if (RewardOffset > 0) 
                RewardOffset = System.Math.Max(0, RewardOffset - amount);

            RefreshItems();
        }

        private void ShiftRight(int amount)
        {
            // With 30 levels, offset 10 and a page jump, the new offset is Min(18, 22) = 18; with
            // 12 levels or fewer the offset stays at 0.
            if (RewardOffset < RewardItems.Length - 12) 
                RewardOffset = System.Math.Min(RewardItems.Length - 12, RewardOffset + amount);

            RefreshItems();
        }

        public void RefreshItems()
        {
            // Level labels follow the column position plus the offset, even past the last level in
            // the data.
            for (int i = 0; i < 12; i++)
            {
                RewardGrid[i].ItemSlot = i + RewardOffset;
                // A free claim is stored as its level number: slot 0 checks for 1.
                ClaimedLabels[i].Visible = GameScene.SeasonPassClaims.Contains(RewardGrid[i].ItemSlot + 1);

                PremiumRewardGrid[i].ItemSlot = i + RewardOffset;
                // A premium claim is stored as the level plus 1000000, so level 1 checks for
                // 1000001. The free cell's slot is used here, but it always equals the premium
                // cell's slot.
                PremiumClaimedLabels[i].Visible = GameScene.SeasonPassClaims.Contains(RewardGrid[i].ItemSlot + 1 + 1000000);

                LevelLabels[i].Text = $"Level {i + 1 + RewardOffset}";

                PremLevelLabels[i].Text = $"Level {i + 1 + RewardOffset}";
            }

            // The lock over the premium row stays visible until the player has the premium pass.
            LockImage.Visible = !GameScene.SeasonPassPremium;
        }

        private void ExperienceBar_BeforeDraw(object sender, EventArgs e)
        {
            if (ExperienceBar.Library == null) return;

            // SeasonExperience is read as a percentage: 45 becomes 0.45, values over 100 are
            // capped at 1, and zero or less draws nothing.
            double percent = MapObject.User.SeasonExperience / 100d;

            if (percent > 1)
                percent = 1;

            if (percent <= 0) return;

            // The rectangle starts at the image origin and covers the left fraction of the bar: a
            // width of 103 at 0.45 gives (100 * 0.45) = 45 pixels.
            System.Drawing.Rectangle part = new System.Drawing.Rectangle()
            {
                Size = new System.Drawing.Size((int) ((ExperienceBar.Size.Width - 3) * percent),
                    ExperienceBar.Size.Height),
            };

            ExperienceBar.Library.Draw(ExperienceBar.Index, part, ExperienceBar.DisplayLocation, System.Drawing.Color.White, false);
        }

        public override void OnKeyDown(System.Windows.Forms.KeyEventArgs e)
        {
            base.OnKeyDown(e);

            if (e.Handled)
                return;
            
            // Escape closes the dialog only if the base handler did not already handle the key and
            // the dialog is shown; marking it handled keeps the key from reaching other handlers.
            if (e.KeyCode == System.Windows.Forms.Keys.Escape && Visible)
            {
                e.Handled = true;
                Hide();
            }
        }
    }
}
