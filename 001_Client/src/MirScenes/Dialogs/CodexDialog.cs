/*
 * Shows codex entries grouped by category. UpdateCategories replaces the category list, rebuilds
 * one button per category and selects the first. Setting CurrentType clears CurrentInfos and calls
 * GetCurrentInfos, which reads the category's infos from GameScene.CodexCategoryInfoList or sends
 * one RequestCodexInfos per category and waits; the after-draw handler retries while CurrentInfos
 * stays null. Loaded infos can be filtered and reordered by two option toggles, and
 * RefreshRightList shows a six-row page of reusable CodexEntry rows starting at RightLineOffset.
 * Each CodexEntry shows required items, rewards and a claim button, and sends deposit and claim
 * requests.
 */
using Client.MirControls;
using Client.MirGraphics;
using Client.MirNetwork;
using Client.MirSounds;
using Client.MirUtils;
using ClientPackets;
using System;
using System.Collections.Generic;
using System.Drawing;
using System.Linq;
using System.Windows.Forms;

namespace Client.MirScenes.Dialogs
{
    public sealed class CodexDialog : MirImageControl
    {
        #region Properties

        /// <summary>
        /// Rows visible per page. The right list shows six entries at once, and ScrollBarHeight is
        /// the 344 px of thumb travel, matching the right thumb range 134 to 478.
        /// </summary>
        private const int MaxLeftLineCount = 9;
        private const int MaxRightLineCount = 6;
        private const int ScrollBarHeight = 344;

        /// <summary>
        /// Offsets are the index of the first visible row, and counts are the total rows in each
        /// list.
        /// </summary>
        private int LeftLineOffset, LeftLineCount, RightLineOffset, RightLineCount;

        public static bool InfosReceieved = false;

        /// <summary>
        /// Every assignment, even of the same value, drops the loaded list and reloads it through
        /// GetCurrentInfos, which needs a valid category index. A value of -1 in the field means
        /// nothing is selected.
        /// </summary>
        public int CurrentType { get => currentType;
            set
            {
                currentType = value;
                CurrentInfos = null;
                GetCurrentInfos();
            }
        } 
        private int currentType = -1;

        /// <summary>
        /// Option flags toggled by SwitchOption: one hides claimed entries, the other puts
        /// ready-to-claim entries first.
        /// </summary>
        private bool hideComplete, sortComplete;

        private List<MirButton> TypeButtons = new List<MirButton>();
        private List<CodexEntry> Entries = new List<CodexEntry>();

        private MirButton CloseButton, LeftScrollBarUp, LeftScrollBarDown, LeftScrollBarBody,
            RightScrollBarUp, RightScrollBarDown, RightScrollBarBody, AutoFillButton;

        /// <summary>
        /// RequestedCategories remembers each category already asked for, so a missing category is
        /// requested once; nothing here removes names from it.
        /// </summary>
        private List<string> Categories = new List<string>(), RequestedCategories = new List<string>();
        /// <summary>
        /// Null while the selected category has not arrived. Otherwise it holds the list the right
        /// side pages through, after any filtering and sorting.
        /// </summary>
        private List<CodexInfo> CurrentInfos;

        private MirImageControl[] OptionsStatus;
        private MirButton[] OptionsButtons;
        private MirLabel[] OptionsTexts;

        #endregion

        public CodexDialog()
        {
            Index = 96;
            Library = Libraries.AchievementUI;

            Movable = false;

            Size = new Size(820, 564);
            Location = TopLeft;

            Sort = true;

            AfterDraw += CodexDialog_AfterDraw;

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

            //Left window

            LeftScrollBarUp = new MirButton
            {
                HoverIndex = 92,
                Index = 93,
                Location = new Point(5, 518),
                Library = Libraries.AchievementUI,
                Parent = this,
                PressedIndex = 80,
                Sound = SoundList.ButtonA,
            };
            LeftScrollBarUp.Click += (o, e) => LeftScrollUp();

            LeftScrollBarDown = new MirButton
            {
                HoverIndex = 89,
                Index = 90,
                Location = new Point(96, 518),
                Library = Libraries.AchievementUI,
                Parent = this,
                PressedIndex = 88,
                Sound = SoundList.ButtonA,
            };
            LeftScrollBarDown.Click += (o, e) => LeftScrollDown();

            //Right window

            RightScrollBarUp = new MirButton
            {
                HoverIndex = 198,
                Index = 197,
                Location = new Point(779, 120),
                Library = Libraries.Prguse2,
                Parent = this,
                PressedIndex = 199,
                Sound = SoundList.ButtonA,
            };
            RightScrollBarUp.Click += (o, e) => RightScrollUp();

            RightScrollBarDown = new MirButton
            {
                HoverIndex = 208,
                Index = 207,
                Location = new Point(779, 499),
                Library = Libraries.Prguse2,
                Parent = this,
                PressedIndex = 209,
                Sound = SoundList.ButtonA,
            };
            RightScrollBarDown.Click += (o, e) => RightScrollDown();

            RightScrollBarBody = new MirButton
            {
                HoverIndex = 206,
                Index = 205,
                Location = new Point(779, 134),
                Library = Libraries.Prguse2,
                Parent = this,
                PressedIndex = 206,
                Sound = SoundList.ButtonA,
            };
            RightScrollBarBody.OnMoving += (o, e) => RightScrollMove();

            AutoFillButton = new MirButton
            {
                HoverIndex = 181,
                Index = 180,
                Location = new Point(204, 46),
                Library = Libraries.Title,
                Parent = this,
                PressedIndex = 182,
                Sound = SoundList.ButtonA,
                Hint = TranslationManager.TranslateIfEnabled("Automatically Fills Codex with Available Items", Settings.TranslateOtherDialogs)
            };
            AutoFillButton.Click += (o, e) => AutoFill();


            //Options
            string[] Options = { "Hide Completed Codex's", "Ready to Claim First" };

            OptionsButtons = new MirButton[Options.Length];
            OptionsStatus = new MirImageControl[Options.Length];
            OptionsTexts = new MirLabel[Options.Length];

            for (int i = 0; i < OptionsButtons.Length; i++)
            {
                OptionsButtons[i] = new MirButton
                {
                    Index = 1346,
                    Library = Libraries.Prguse,
                    Sound = SoundList.ButtonA,
                    Parent = this,
                    Location = new Point(628, 57 + (20 * i)),
                };

                // Copied on each pass so each handler keeps its own option number rather than the
                // loop variable's final value.
                int index = i;
                OptionsButtons[i].Click += (o, e) => SwitchOption(index);

            }

            // Check images start hidden because both options start off, and they sit at the same
            // spots as their buttons.
            for (int i = 0; i < OptionsStatus.Length; i++)
            {
                OptionsStatus[i] = new MirImageControl
                {
                    Visible = false,
                    Index = 1347,
                    Library = Libraries.Prguse,
                    Parent = this,
                    NotControl = true,
                    Location = new Point(628, 57 + (20 * i)),
                };
                int index = i;
                OptionsStatus[i].Click += (o, e) => SwitchOption(index);
            }
            for (int i = 0; i < OptionsTexts.Length; i++)
            {
                OptionsTexts[i] = new MirLabel
                {
                    NotControl = true,
                    Parent = this,
                    Location = new Point(643, 56 + (20 * i)),
                    AutoSize = true,
                    Text = Options[i],
                };
            }
        }

        /// <summary>
        /// Retries loading on every draw while a category is selected but its infos have not
        /// arrived.
        /// </summary>
        public void CodexDialog_AfterDraw(object sender, EventArgs e)
        {
            if (CurrentType >= 0)
            {
                if (CurrentInfos == null)
                {
                    GetCurrentInfos();
                    return;
                }
            }
        }


        /// <summary>
        /// Requires Categories to contain CurrentType; RefreshCodexList skips it while none is selected.
        /// </summary>
        private void GetCurrentInfos()
        {
            var category = Categories[CurrentType];

            // On a miss, TryGetValue leaves CurrentInfos null, which makes the after-draw handler
            // call this again on each draw until the category data is stored.
            if (!GameScene.CodexCategoryInfoList.TryGetValue(category, out CurrentInfos))
            {
                if (!RequestedCategories.Contains(category))
                {
                    RequestedCategories.Add(category);
                    Network.Enqueue(new RequestCodexInfos { Category = category });
                }
                return;
            };

            // Keeps entries that have no stored value or whose reward is unclaimed. Where and
            // ToList build a new list, so the list stored in CodexCategoryInfoList stays whole,
            // and switching the option off restores the hidden entries.
            if (hideComplete)
                CurrentInfos = CurrentInfos.Where(x => !GameScene.User.CodexValues.ContainsKey(x.Index) || !CodexInfo.CodexRewardClaimed(GameScene.User.CodexValues[x.Index])).ToList();

            // OrderByDescending on a bool puts true first, and its stable ordering keeps the
            // original order within each group; for example [A not ready, B ready, C ready]
            // becomes [B, C, A].
            if (sortComplete)
                CurrentInfos = CurrentInfos.OrderByDescending(IsReadyToClaim).ToList();

            RightLineCount = CurrentInfos.Count;

            // A newly loaded or refiltered list starts at its first row.
            RightLineOffset = 0;

            // Scrolling is enabled only with more than six entries; six or fewer fit on one page.
            if (RightLineCount > MaxRightLineCount)
            {
                RightScrollBarUp.Enabled = true;
                RightScrollBarDown.Enabled = true;
                RightScrollBarBody.Movable = true;
            }
            else
            {
                RightScrollBarUp.Enabled = false;
                RightScrollBarDown.Enabled = false;
                RightScrollBarBody.Movable = false;
            }

            RefreshRightList();
        }

        /// <summary>
        /// Both the option button and its check image call this. An unknown index returns without
        /// reloading.
        /// </summary>
        public void SwitchOption(int OptionIndex)
        {
            switch (OptionIndex)
            {
                case 0: // hide
                    hideComplete = !hideComplete;
                    OptionsStatus[OptionIndex].Visible = hideComplete;
                    break;
                case 1: // sort
                    sortComplete = !sortComplete;
                    OptionsStatus[OptionIndex].Visible = sortComplete;
                    break;
                default:
                    return;
            }

            // Reloads so the new filter or order applies to the current category at once.
            RefreshCodexList();
        }

        /// <summary>
        /// Returns true only when the user has a stored value for this codex, the reward is
        /// unclaimed, and HasCodexRequirement holds for every requirement index. A codex with no
        /// requirements and an unclaimed stored value counts as ready.
        /// </summary>
        private static bool IsReadyToClaim(CodexInfo info)
        {
            byte status
                ;
            if (!GameScene.User.CodexValues.TryGetValue(info.Index, out status))
                return false;

            if (CodexInfo.CodexRewardClaimed(status))
                return false;

            for (int i = 0; i < info.Requirements.Count; i++)
            {
                if (!CodexInfo.HasCodexRequirement(status, i))
                    return false;
            }

            return true;
        }

        public void RefreshCodexList()
        {
            // Skipped while no category is selected, because GetCurrentInfos would index
            // Categories with -1.
            if (CurrentType >= 0) GetCurrentInfos();
        }

        public void AutoFill()
        {
            Network.Enqueue(new AutoFillCodex());
        }

        /// <summary>
        /// Disposes the old category buttons and builds one per category, stacked 32 px apart from
        /// y 51. Each button's Tag holds its category index, which the click handler passes to
        /// SelectType.
        /// </summary>
        public void UpdateInterface()
        {
            foreach (MirButton button in TypeButtons)
            {
                if (button == null || button.IsDisposed) continue;
                button.Dispose();
            }
            TypeButtons.Clear();

            int Counter = Categories.Count;

            for (int i = 0; i < Counter; i++)
            {
                var button = new MirButton
                {
                    Index = 98,
                    Location = new Point(17, 51 + (32 * i)),
                    Library = Libraries.AchievementUI,
                    CenterText = true,
                    Font = new Font(Settings.FontName, 14F),
                    Text = Categories[i],
                    Parent = this,
                    Sound = SoundList.ButtonA,
                    Tag = i,
                };
                button.Click += (o, e) => { SelectType(((MirButton)o).Tag); };

                TypeButtons.Add(button);

            }
        }

        /// <summary>
        /// Moves the previous button back one image index in white and the new one forward one in
        /// yellow, then assigns CurrentType, which loads the list. Picking the current type again
        /// does nothing.
        /// </summary>
        public void SelectType(int t)
        {
            if (CurrentType == t) return;

            for (int i = 0; i < TypeButtons.Count; i++)
            {
                MirButton button = TypeButtons[i];
                if (button.Tag == CurrentType)
                {
                    button.Index--;
                    button.FontColour = Color.White;
                }

                if (button.Tag == t)
                {
                    button.Index++;
                    button.FontColour = Color.Yellow;
                }
            }

            CurrentType = t;
        }

        public void RefreshLeftList()
        {
        }

        /// <summary>
        /// Hides every row first so rows from another page or category do not stay on screen, then
        /// shows up to six rows starting at RightLineOffset.
        /// </summary>
        public void RefreshRightList()
        {
            //Hide all current Entrys
            foreach (var entry in Entries)
                entry.Visible = false;

            if (CurrentInfos == null) return;

            for (int i = RightLineOffset; i < RightLineOffset + MaxRightLineCount; i++)
            {
                if (i >= CurrentInfos.Count) break;

                // Rows are reused by matching Info and created only when none matches, so Entries
                // keeps every row made so far.
                CodexEntry entry = Entries.Find(x => x.Info == CurrentInfos[i]);

                if (entry == null)
                {
                    entry = new CodexEntry();
                    entry.Parent = this;
                    Entries.Add(entry);
                }

                // Rows sit 67 px apart from y 137, placed by their position on the page: offset 2
                // with i = 3 puts the row second on the page, at y 204.
                entry.Location = new Point(263, 137 + (i - RightLineOffset) * 67);
                entry.Visible = true;
                entry.Update(CurrentInfos[i]);
            }
        }

        /// <summary>
        /// Advances one row only when the list is longer than a page and the last page is not yet
        /// shown.
        /// </summary>
        public void LeftScrollDown()
        {
            if (LeftLineCount <= MaxLeftLineCount) return;
            if ((LeftLineOffset + MaxLeftLineCount) >= LeftLineCount) return;

            LeftLineOffset++;

            RefreshLeftScrollBar();
            RefreshLeftList();
        }
        public void LeftScrollUp()
        {
            if (LeftLineOffset == 0) return;

            LeftLineOffset--;

            RefreshLeftScrollBar();
            RefreshLeftList();
        }
        public void LeftScrollMove()
        {
            int MouseY = LeftScrollBarBody.Location.Y;
            if (MouseY < 153) MouseY = 153;
            if (MouseY > 497) MouseY = 497;
            LeftScrollBarBody.Location = new Point(225, MouseY);

            float temp = ((LeftScrollBarBody.Location.Y - 153) / (float)ScrollBarHeight * 100 * ((LeftLineCount - MaxLeftLineCount) / 100F));

            LeftLineOffset = (int)temp;
            RefreshLeftList();
        }
        public void RefreshLeftScrollBar()
        {
            int gap = (ScrollBarHeight / (LeftLineCount - MaxLeftLineCount)) * LeftLineOffset;
            LeftScrollBarBody.Location = new Point(LeftScrollBarBody.Location.X, 153 + gap);
        }

        /// <summary>
        /// Advances one row while rows remain below the page. With 10 entries the offset stops at
        /// 4, which shows rows 4 to 9.
        /// </summary>
        public void RightScrollDown()
        {
            if (RightLineCount <= MaxRightLineCount) return;
            if ((RightLineOffset + MaxRightLineCount) >= RightLineCount) return;

            RightLineOffset++;

            RefreshRightScrollBar();
            RefreshRightList();
        }
        public void RightScrollUp()
        {
            if (RightLineOffset == 0) return;

            RightLineOffset--;

            RefreshRightScrollBar();
            RefreshRightList();
        }
        /// <summary>
        /// Turns the dragged thumb position into a row offset. The thumb is clamped to 134..478,
        /// and its share of the 344 px travel times the number of extra rows gives the offset. With
        /// 10 entries, a thumb at 306 gives 172/344 × 4 = 2; the ×100 and /100F cancel out.
        /// </summary>
        public void RightScrollMove()
        {
            int mouseY = RightScrollBarBody.Location.Y;
            if (mouseY < 134) mouseY = 134;
            if (mouseY > 478) mouseY = 478;
            RightScrollBarBody.Location = new Point(779, mouseY);

            float temp = ((RightScrollBarBody.Location.Y - 134) / (float)ScrollBarHeight * 100 * ((RightLineCount - MaxRightLineCount) / 100F));

            // Skips the rebuild when dragging has not moved the offset to another row.
            if (RightLineOffset == (int)temp) return;

            RightLineOffset = (int)temp;
            RefreshRightList();
        }
        /// <summary>
        /// Places the thumb in proportion to the offset using whole-pixel steps: 10 entries give
        /// 344 / 4 = 86 px per row, so offset 2 puts the thumb at y 306. The scroll buttons reach
        /// this only with more than six entries, so the divisor is not zero on those paths.
        /// </summary>
        public void RefreshRightScrollBar()
        {
            int gap = (ScrollBarHeight / (RightLineCount - MaxRightLineCount)) * RightLineOffset;
            RightScrollBarBody.Location = new Point(RightScrollBarBody.Location.X, 134 + gap);
        }

        /// <summary>
        /// Opening the dialog reloads the current category so values changed while it was hidden
        /// are applied.
        /// </summary>
        public override void Show()
        {
            Visible = true;
            RefreshCodexList();
        }

        /// <summary>
        /// Replacing categories rebuilds the buttons and clears the selection, so SelectType(0)
        /// highlights the new first button and reloads its list.
        /// </summary>
        public void UpdateCategories(List<string> categories)
        {
            Categories = categories;
            UpdateInterface();
            // Set through the field because the setter would load Categories[-1]. Clearing it also
            // keeps SelectType(0) from returning early when the old selection was 0.
            currentType = -1;

            if (Categories.Count > 0)
                SelectType(0);
        }


        protected override void Dispose(bool disposing)
        {
            base.Dispose(disposing);
        }
    }

    /// <summary>
    /// One codex row: five required-item cells and two reward cells, each backed by a private
    /// UserItem array, plus a name label, claim button, claimed mark and stat buff icon. Update
    /// fills the row from a CodexInfo and the user's CodexValues.
    /// </summary>
    public sealed class CodexEntry : MirControl
    {
        public CodexInfo Info;
        public MirImageControl Background, Claimed, BuffIcon;

        public MirLabel NameLabel, RewardLabel;

        public MirButton ClaimButton;

        /// <summary>
        /// Cells read their item from the shared array at their ItemSlot, so writing
        /// RequiredItems[i] in Update changes what cell i shows.
        /// </summary>
        public MirItemCell[] RequiredItemCells = new MirItemCell[5];
        private UserItem[] RequiredItems = new UserItem[5];

        public MirItemCell[] RewardItemCells = new MirItemCell[2];
        private UserItem[] RewardItems = new UserItem[2];

        public CodexEntry()
        {
            Sound = SoundList.ButtonA;

            Visible = true;

            Size = new Size(480, 59);

            Background = new MirImageControl
            {
                Index = 14,
                Location = new Point(-10, -10),
                Library = Libraries.AchievementUI,
                Parent = this,
                NotControl = true,
            };

            NameLabel = new MirLabel
            {
                Location = new Point(-8, -9),
                AutoSize = true,
                DrawFormat = TextFormatFlags.HorizontalCenter | TextFormatFlags.VerticalCenter,               
                Parent = this,
                NotControl = true,
            };

            RewardLabel = new MirLabel
            {
                Location = new Point(358, -10),
                AutoSize = true,
                DrawFormat = TextFormatFlags.HorizontalCenter | TextFormatFlags.VerticalCenter,               
                Parent = this,
                Text = "Reward",
                NotControl = true,
            };

            //Required Items

            for (int i = 0; i < RequiredItemCells.Length; i++)
            {
                RequiredItemCells[i] = new MirItemCell
                {
                    BorderColour = Color.Transparent,
                    Size = new Size(35, 31),
                    GridType = MirGridType.CodexRequirements,
                    Library = Libraries.Items,
                    Parent = this,
                    Location = new Point(-4 + (i * 49), 8),
                    ItemSlot = i,
                    Items = RequiredItems,
                    GrayScale = true,
                };

                // Dropping an item on any required cell sends this codex's index, with the slot of
                // GameScene.SelectedCell as the source; the slot of the cell dropped on is not
                // sent.
                RequiredItemCells[i].ItemAccepted += (o, e) =>
                {
                    Network.Enqueue(new DepositCodexItem { CodexIndex = Info.Index, From = GameScene.SelectedCell.ItemSlot });
                };
            }

            //Reward Items
            for (int i = 0; i < RewardItemCells.Length; i++)
            {
                RewardItemCells[i] = new MirItemCell
                {
                    BorderColour = Color.Transparent,
                    Size = new Size(35, 31),
                    GridType = MirGridType.CodexReward,
                    Library = Libraries.Items,
                    Parent = this,
                    Location = new Point(366 + (i * 54), 6),
                    ItemSlot = i,
                    Items = RewardItems,
                };
            }

            ClaimButton = new MirButton
            {
                Index = 16,
                Location = new Point(236, -3),
                Library = Libraries.AchievementUI,
                Parent = this,
                Sound = SoundList.ButtonA,
                Visible = false,
            };
            ClaimButton.Click += (o, e) => ClaimReward();

            Claimed = new MirImageControl
            {
                Index = 17,
                Location = new Point(236, -3),
                Library = Libraries.AchievementUI,
                Parent = this,
                NotControl = true,
                Visible = false,
            };

            BuffIcon = new MirImageControl
            {
                Index = 19,
                Location = new Point(420, 2),
                Library = Libraries.AchievementUI,
                Parent = this,
                HintOpacity = 1,
                Visible = false,
            };
        }

        private void ClaimReward()
        {
            Network.Enqueue(new CodexClaim { CodexIndex = Info.Index });
        }

        public void Update(CodexInfo info)
        {
            Info = info;

            List<ItemInfo> requiredItems = info.Requirements.Select(x => x.Item).ToList();

            int HaveRequirements = 0;

            for (int i = 0; i < RequiredItemCells.Length; i++)
            {
                // Only as many cells as there are requirements are shown; for example, three
                // requirements leave cells 3 and 4 hidden.
                RequiredItemCells[i].Visible = i < requiredItems.Count;

                if (RequiredItemCells[i].Visible)
                {
                    // QualityCount is how far the required grade is above the item's base grade: a
                    // requirement of grade 3 on a grade 1 item gives 2.
                    RequiredItems[i] = new UserItem(requiredItems[i])
                    {
                        QualityCount = (byte)(info.Requirements[i].Grade - requiredItems[i].Grade)
                    };
                    // A requirement counts as met only if the user has a stored value for this
                    // codex and HasCodexRequirement holds for index i. Unmet requirements are
                    // drawn in grayscale.
                    bool HasRequirement = GameScene.User.CodexValues.ContainsKey(info.Index) && CodexInfo.HasCodexRequirement(GameScene.User.CodexValues[info.Index], i);
                    if (HasRequirement) HaveRequirements++;
                    RequiredItemCells[i].GrayScale = !HasRequirement;
                }
            }

            if (info.RewardStats.Count > 0)
            {
                // Builds an infinite Codex buff with one slot per Stat name, filled at each reward
                // stat's enum value, so the icon hint shows the reward stats in the buff's own
                // text.
                Buff buff = new Buff
                {
                    Type = BuffType.Codex,
                    Values = new int[Enum.GetNames(typeof(Stat)).Length],
                    Infinite = true
                };

                foreach (var stat in info.RewardStats)
                {
                    buff.Values[(int)stat.Stat] = stat.Amount;
                }

                BuffIcon.Hint = buff.ToString();
                BuffIcon.Visible = true;
            }

            string name = info.Name;

            if (Settings.TranslateCodex)
                name = TranslationManager.TranslateIfEnabled(info.Name, Settings.TranslateCodex);

            // Shows met requirements over the total, for example "Name (2/5)".
            NameLabel.Text = $"{name} ({HaveRequirements}/{requiredItems.Count})";

            if (GameScene.User.CodexValues.ContainsKey(info.Index))
            {
                // The claim button appears only for an unclaimed codex with every requirement met,
                // such as 3/3. A claimed codex shows the Claimed image instead.
                ClaimButton.Visible = !CodexInfo.CodexRewardClaimed(GameScene.User.CodexValues[info.Index]) && HaveRequirements == requiredItems.Count;
                Claimed.Visible = CodexInfo.CodexRewardClaimed(GameScene.User.CodexValues[info.Index]);
            }
            for (int i = 0; i < RewardItemCells.Length; i++)
            {
                // Reward cells follow the same pattern as required cells, for up to two reward
                // items.
                RewardItemCells[i].Visible = i < info.RewardItems.Count;

                if (RewardItemCells[i].Visible)
                {
                    RewardItems[i] = new UserItem(info.RewardItems[i]);
                }
            }
        }

        public override void OnKeyDown(KeyEventArgs e)
        {
            // Escape walks up the parents to the enclosing CodexDialog and hides it, so the whole
            // dialog closes rather than one row. Without such a parent, the row hides itself. The
            // key is marked handled first.
            if (e.KeyCode == Keys.Escape && Visible)
            {
                e.Handled = true;
                MirControl parent = Parent;
                while (parent != null && !(parent is CodexDialog))
                    parent = parent.Parent;
                if (parent is CodexDialog d) d.Hide();
                else Hide();
                return;
            }
            base.OnKeyDown(e);
        }
    }
}
