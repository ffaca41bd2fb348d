/*
 * Shows the achievements window. A column of type buttons on the left picks a category, and the
 * right side lists that category's achievements six rows at a time. SelectType filters
 * GameScene.Achievements against the user's AchievementValues, where -1 marks a claimed entry and
 * a value equal to Amount marks one ready to claim. It then applies the hide and sort options,
 * resets scrolling and calls RefreshRightList, which rebuilds AchievementEntry rows for the
 * visible window. The scroll buttons and the draggable thumb move RightLineOffset and keep the
 * thumb position in step with it. Each AchievementEntry draws one achievement's progress bar and
 * sends a claim packet when its "Claim Reward" text is clicked.
 */
using Client.MirGraphics;
using Client.MirNetwork;
using Client.MirSounds;
using ClientPackets;
using System;
using System.Collections.Generic;
using System.Drawing;
using System.Linq;
using System.Windows.Forms;
using Client.MirControls;
using Client.MirScenes.Dialogs;
using Client.MirUtils;

namespace Client.MirScenes.Dialogs
{
    public sealed class AchievementDialog : MirImageControl
    {
        /// <summary>
        /// Left-side scrolling limits. The left list only scrolls when LeftLineCount is above this.
        /// </summary>
        private const int MaxLeftLineCount = 8;
        /// <summary>
        /// Number of achievement rows drawn at once on the right. The scroll buttons and the thumb
        /// only become active when the filtered list is longer than this.
        /// </summary>
        private const int MaxRightLineCount = 6;
        /// <summary>
        /// Pixels the scroll thumb can travel. The right thumb runs from Y 134 to 134 + 344 = 478,
        /// and thumb position maps linearly onto the line offset.
        /// </summary>
        private const int ScrollBarHeight = 344;
        /// <summary>
        /// -1 means no type is selected yet. Show and SwitchOption only call SelectType when this
        /// is 0 or more.
        /// </summary>
        public int CurrentType = -1;

        private int LeftLineOffset = 0;
        private int LeftLineCount = 0;

        private int RightLineOffset = 0;
        private int RightLineCount = 0;

        /// <summary>
        /// Static, so its value is shared by every dialog instance. Show sends a
        /// RequestAchievementInfos packet each time it opens while this is false.
        /// </summary>
        public static bool InfosReceieved = false;

        #region Controls

        /// <summary>
        /// Toggled by SwitchOption. SelectType reads both flags every time it rebuilds the list.
        /// </summary>
        private bool hideComplete = false;
        private bool sortComplete = false;

        private MirButton CloseButton,
                          LeftScrollBarUp,
                          LeftScrollBarDown,
                          LeftScrollBarBody,

                          RightScrollBarUp,
                          RightScrollBarDown,
                          RightScrollBarBody;

        private MirButton RankingButton;
        private MirLabel PointsLabel;

        #endregion Controls

        /// <summary>
        /// The filtered and optionally sorted achievements for CurrentType. It is null until the
        /// first SelectType, which makes RefreshRightList update only the points label.
        /// </summary>
        private List<AchievementInfo> CurrentInfos;

        public AchievementDialog()
        {
            Index = 0;
            Library = Libraries.AchievementUI;
            Movable = false;
            Size = new Size(820, 615);
            Location = TopLeft;
            Sort = true;

            // The close button is placed 24 pixels in from the right edge so it follows the dialog
            // width of 820.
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

            RankingButton = new MirButton
            {
                HoverIndex = 824,
                Index = 823,
                Location = new Point(230, 63),
                Library = Libraries.Title,
                Parent = this,
                PressedIndex = 825,
                Sound = SoundList.ButtonA,
            };
            // Opens the separate ranking dialog owned by the scene. This window stays open
            // underneath.
            RankingButton.Click += (o, e) => GameScene.Scene.AchievementRankingDialog.Show();

            PointsLabel = new MirLabel
            {
                Location = new Point(370, 64),
                Size = new Size(133, 26),
                Font = new Font(Settings.FontName, 13F),
                DrawFormat = TextFormatFlags.VerticalCenter | TextFormatFlags.Left,
                Parent = this,
                NotControl = true,
                Text = "Points: 0"
            };

            // One checkbox per string. The arrays are sized from this array, and SwitchOption's
            // cases 0 and 1 match the order here.
            string[] text = {"Hide Completed Achievements", "Sort Completed Achievements" };
            OptionsButtons = new MirButton[text.Length];
            OptionsStatus = new MirImageControl[text.Length];
            OptionsTexts = new MirLabel[text.Length];

            for (var i = 0; i < OptionsButtons.Length; i++)
            {
                // Unticked box image at 600, 70 + 20 * i, so the second option sits at Y 90. The
                // capture copy index keeps each lambda bound to its own option rather than the
                // final loop value.
                OptionsButtons[i] = new MirButton
                {
                    Visible = true,
                    Index = 1346,
                    Library = Libraries.Prguse,
                    Sound = SoundList.ButtonA,
                    Parent = this,
                    Location = new Point(600, 70 + 20 * i)
                };
                var index = i;
                OptionsButtons[i].Click += (o, e) => SwitchOption(index);
            }

            for (var i = 0; i < OptionsStatus.Length; i++)
            {
                // Tick image drawn over the same spot as the box. It starts hidden and
                // SwitchOption shows it when the option is on.
                OptionsStatus[i] = new MirImageControl
                {
                    Visible = false,
                    Index = 1347,
                    Library = Libraries.Prguse,
                    Parent = this,
                    NotControl = true,
                    Location = new Point(600, 70 + 20 * i)
                };
                var index = i;
                OptionsStatus[i].Click += (o, e) => SwitchOption(index);
            }

            for (var i = 0; i < OptionsTexts.Length; i++)
            {
                OptionsTexts[i] = new MirLabel
                {
                    Visible = true,
                    NotControl = true,
                    Parent = this,
                    Location = new Point(617, 69 + 20 * i),
                    AutoSize = true,
                    Text = text[i],
                };
            }
        }

        #region Options

        /// <summary>
        /// Flips one option, shows or hides its tick, then re-runs SelectType on the current type
        /// so the list is refiltered at once. Because t equals CurrentType in that call, the type
        /// button's highlight goes down by one and back up by one, so it is left as it was. An
        /// unknown index returns before the refresh.
        /// </summary>
        public void SwitchOption(int OptionIndex)
        {
            switch (OptionIndex)
            {
                case 0:
                    hideComplete = !hideComplete;
                        OptionsStatus[OptionIndex].Visible = hideComplete;
                        break;
                case 1:
                    sortComplete = !sortComplete;
                        OptionsStatus[OptionIndex].Visible = sortComplete;
                        break;
                default:
                    return;
            }
            if (CurrentType >= 0)
                SelectType(CurrentType);
        }

        /// <summary>
        /// Sort key for the "Sort Completed" option. Claimable entries, where the value equals
        /// Amount, get 2, claimed entries (-1) get 1 and entries still in progress get 0. With
        /// OrderByDescending, claimable entries come first, then claimed ones, then those in
        /// progress.
        /// </summary>
        static int GetAchievementSortPriority(AchievementInfo info)
        {
            // AchievementValues is indexed by Index - 1, so achievement Index 1 reads slot 0.
            var value = GameScene.User.AchievementValues[info.Index - 1];
            if (value == info.Amount) return 2;  
            if (value == -1) return 1;          
            return 0;                          
        }

        #endregion

        /// <summary>
        /// Rebuilt by UpdateInterface. Each button's Tag holds its loop position, which SelectType
        /// compares with CurrentType and t.
        /// </summary>
        List<MirButton> TypeButtons = new List<MirButton>();
        /// <summary>
        /// The row controls currently on screen. RefreshRightList disposes and refills this list on
        /// every refresh.
        /// </summary>
        List<AchievementEntry> Entries = new List<AchievementEntry>();

        public void UpdateInterface()
        {
            // Rebuilds one button per AchievementType value. The type buttons' Index is 100 + 2 *
            // i, which leaves room for the highlighted image at +1: type 3 uses 106 and 107 when
            // selected. The selected type keeps its highlight.
            for (int i = 0; i < TypeButtons.Count; i++)
            {
                if (TypeButtons[i] != null && !TypeButtons[i].IsDisposed)
                    TypeButtons[i].Dispose();
            }
            TypeButtons.Clear();

            // The button count comes from the number of enum names. Tag i is later compared with
            // (int)x.Type, so button i shows the achievements whose type has int value i.
            int typeCount = Enum.GetNames(typeof(AchievementType)).Length;
            for (var i = 0; i < typeCount; i++)
            {

                // Buttons stack 46 pixels apart from Y 60, so type 2 sits at Y 152.
                var button = new MirButton
                {
                    Index = 100 + (i * 2) + (i == CurrentType ? 1 : 0),
                    Location = new Point(23, 60 + (i * 46)),
                    Library = Libraries.AchievementUI,
                    Parent = this,
                    Sound = SoundList.ButtonA,
                    Tag = i
                };
                button.Click += (o, e) =>
                {
                    MirButton b = (MirButton)o;
                    this.SelectType(b.Tag);
                };
                TypeButtons.Add(button);
            }
        }

        /// <summary>
        /// Moves the highlight to type t and rebuilds the right-hand list. Buttons use Index + 1
        /// for the highlighted image, so the old button drops by one and the new one rises by one.
        /// When CurrentType is -1 no button matches the first test, and when t equals CurrentType
        /// both changes cancel out.
        /// </summary>
        public void SelectType(int t)
        {
            #region Button selection

            for (int i = 0; i < TypeButtons.Count; i++)
            {
                MirButton button = TypeButtons[i];
                if (button.Tag == CurrentType)
                    button.Index -= 1;
                if (button.Tag == t)
                    button.Index += 1;
            }

            #endregion

            CurrentType = t;

            #region Refresh achievement list

            // Starts from every achievement whose type matches t. The filters below then remove
            // entries in place.
            CurrentInfos = GameScene.Achievements.Where(x => (int)x.Type == t).ToList();
            
            // Walks backwards so that RemoveAt(i) only shifts entries that have already been
            // checked. A forward loop would skip the entry after each removal.
            for (int i = CurrentInfos.Count - 1; i >= 0; i--)
            {
                var ai = CurrentInfos[i];
                
                // With hideComplete on, claimed entries (-1) are dropped before any other test.
                if (GameScene.User.AchievementValues[ai.Index-1] == -1 && hideComplete)
                {
                    CurrentInfos.RemoveAt(i);
                    continue; 
                }

                // A hidden achievement stays listed only once it is claimable or claimed, so its
                // progress is never shown beforehand.
                if (ai.Hidden == true && GameScene.User.AchievementValues[ai.Index - 1] != ai.Amount && GameScene.User.AchievementValues[ai.Index - 1] != -1)
                {
                    CurrentInfos.RemoveAt(i);
                }
                //Logic for removing achievements based on requirements
                else if (ai.RequireAchievement != 0) 
                {
                    // An achievement with a prerequisite stays listed only when the prerequisite
                    // has reached its Amount or has been claimed. If no achievement has the
                    // required Index, match is null and the entry is kept.
                    AchievementInfo match = GameScene.Achievements.FirstOrDefault(x => x.Index == ai.RequireAchievement);
                    if (match != null && GameScene.User.AchievementValues[match.Index - 1] != match.Amount && GameScene.User.AchievementValues[match.Index - 1] != -1)
                    {
                        CurrentInfos.RemoveAt(i);
                    }
                }
            }
            if (sortComplete == true)
            {
                // OrderByDescending is a stable sort, so entries with the same priority keep the
                // order they had in GameScene.Achievements.
                CurrentInfos = CurrentInfos.OrderByDescending(GetAchievementSortPriority).ToList();
            }


            // Changing type or options always returns to the top of the list, with the thumb back
            // at Y 134.
            RightLineCount = CurrentInfos.Count;
            RightLineOffset = 0;
            RightScrollBarBody.Location = new Point(779, 134);

            // Seven or more rows need scrolling, because six fit. With six or fewer, the buttons
            // are disabled and the thumb is locked.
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


            #endregion

            RefreshRightList();
        }

        public void RefreshLeftList() { }
        public void RefreshRightList()
        {
            // Updated before the null check, so the points total refreshes even while no type is
            // selected.
            PointsLabel.Text = $"Points: {GameScene.User.AchievementPoints}";

            if (CurrentInfos == null) return;

            // Every entry control is disposed and rebuilt on each refresh. Without this, old rows
            // would stay drawn under the new ones.
            for (int i = 0; i < Entries.Count; i++)
            {
                if (Entries[i] != null && !Entries[i].IsDisposed)
                    Entries[i].Dispose();
            }
            Entries.Clear();

            // Draws the rows from RightLineOffset up to six further on, stopping early at the list
            // end. With offset 2 and 7 entries, this draws entries 2 to 6.
            for (int i = RightLineOffset; i < RightLineOffset + MaxRightLineCount; i++)
            {
                if (i >= CurrentInfos.Count) break;

                // Rows are 67 pixels apart from Y 137, so the sixth row (k = 5) sits at Y 472.
                var entry = new AchievementEntry
                {
                    Parent = this,
                    Location = new Point(263, 137 + 67 * (i - RightLineOffset)),
                };
                entry.Update(CurrentInfos[i]);
                Entries.Add(entry);
            }
        }

        #region Left list controls

        /// <summary>
        /// Each of these scroll methods moves the offset by one line, repositions the thumb, then
        /// redraws the rows.
        /// </summary>
        public void LeftScrollDown()
        {
            if (LeftLineCount <= MaxLeftLineCount) return;
            if (LeftLineOffset + MaxLeftLineCount >= LeftLineCount) return;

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
        /// <summary>
        /// Clamps the dragged thumb to its track, then turns its position into a line offset. The
        /// *100F and /100 cancel, leaving (Y - 153) / 344 * (LeftLineCount - 8).
        /// </summary>
        public void LeftScrollMove()
        {
            int location = LeftScrollBarBody.Location.Y;
            if (location < 153) location = 153;
            if (location > 153 + ScrollBarHeight) location = 153 + ScrollBarHeight;

            LeftScrollBarBody.Location = new Point(225, location);

            float progress = (float)(LeftScrollBarBody.Location.Y - 153) / (float)ScrollBarHeight
                * 100F * ((float)(LeftLineCount - MaxLeftLineCount) / 100);
            LeftLineOffset = (int)progress;
            RefreshLeftList();
        }
        public void RefreshLeftScrollBar()
        {
            // Integer arithmetic divides before multiplying, so each step is truncated. With 11
            // lines each step is 344 / 3 = 114 pixels, and offset 3 lands at 153 + 342.
            int offset = ScrollBarHeight /* makes it a value of 100% pos */ / (LeftLineCount - MaxLeftLineCount) * LeftLineOffset;
            LeftScrollBarBody.Location = new Point(LeftScrollBarBody.Location.X, 153 + offset);
        }

        #endregion

        #region Right list controls

        /// <summary>
        /// Does nothing when all rows already fit. Otherwise stops at offset RightLineCount - 6.
        /// With 10 rows, offset 4 shows rows 4 to 9, and 4 + 6 &gt;= 10 blocks a further step.
        /// </summary>
        public void RightScrollDown()
        {
            if (RightLineCount <= MaxRightLineCount) return;
            if (RightLineOffset + MaxRightLineCount >= RightLineCount) return;

            RightLineOffset++;
            RefreshRightScrollBar();
            RefreshRightList();
        }
        /// <summary>
        /// Stops at the top. The offset never goes below 0 here.
        /// </summary>
        public void RightScrollUp()
        {
            if (RightLineOffset == 0) return;

            RightLineOffset--;
            RefreshRightScrollBar();
            RefreshRightList();
        }
        /// <summary>
        /// Keeps the thumb on X 779 and between Y 134 and 478 while it is dragged. It then maps its
        /// position onto the offset.
        /// </summary>
        public void RightScrollMove()
        {
            int location = RightScrollBarBody.Location.Y;
            if (location < 134) location = 134;
            if (location > 134 + ScrollBarHeight) location = 134 + ScrollBarHeight;

            RightScrollBarBody.Location = new Point(779, location);

            // Same mapping as the left side: (Y - 134) / 344 * (RightLineCount - 6). With 10 rows
            // and the thumb at Y 306, this gives 172 / 344 * 4 = 2, so the list starts at row 2.
            float progress = (float)(RightScrollBarBody.Location.Y - 134) / (float)ScrollBarHeight
                * 100F * ((float)(RightLineCount - MaxRightLineCount) / 100);

            // Dragging fires on every mouse move. Returning when the truncated offset has not
            // changed avoids disposing and rebuilding all six rows for each pixel.
            if (RightLineOffset == (int)progress) return;
            RightLineOffset = (int)progress;
            RefreshRightList();
        }
        public void RefreshRightScrollBar()
        {
            // The inverse of RightScrollMove, multiplying first to keep precision. With 10 rows
            // and offset 2, 344 * 2 / 4 = 172 puts the thumb at Y 306. It is only reached from the
            // scroll buttons, whose guards allow a step only when there are more than six rows, so
            // the divisor is at least 1.
            int offset = ScrollBarHeight * RightLineOffset / (RightLineCount - MaxRightLineCount);
            RightScrollBarBody.Location = new Point(RightScrollBarBody.Location.X, 134 + offset);
        }

        #endregion

        private MirImageControl[] OptionsStatus;
        private MirButton[] OptionsButtons;
        private MirLabel[] OptionsTexts;

        public override void Show()
        {
            //Must be this way, need to make sure they can logout and refresh achievements, as it all gets smashed after showing.
            if (!InfosReceieved)
                Network.Enqueue(new RequestAchievementInfos());

            // Reopening re-runs SelectType so the filters and rows use the user's current
            // AchievementValues. Without a selected type, only the points label is refreshed.
            Visible = true;
            if (CurrentType >= 0)
                SelectType(CurrentType);
            else
                RefreshRightList();
        }

        protected override void Dispose(bool disposing)
        {
            base.Dispose(disposing);
        }

        public override void OnKeyDown(KeyEventArgs e)
        {
            // Escape hides the ranking dialogs as well as this window, and marks the key handled
            // so the base handler does not see it again.
            if (e.KeyCode == Keys.Escape && Visible) //Close Window
            {
                e.Handled = true;

                if (GameScene.Scene != null)
                {
                    if (GameScene.Scene.AchievementRankingDialog != null)
                        GameScene.Scene.AchievementRankingDialog?.Hide();
                    if (GameScene.Scene.CardRankingDialog != null)
                        GameScene.Scene.CardRankingDialog?.Hide();
                    if (GameScene.Scene.StatisticsRankingDialog != null)
                        GameScene.Scene.StatisticsRankingDialog?.Hide();
                    if (GameScene.Scene.RankingDialog != null)
                        GameScene.Scene.RankingDialog?.Hide();

                }
                Hide();
                return;
            }
            // Any key other than Escape, or Escape while hidden, goes to the base handling
            // unchanged.
            base.OnKeyDown(e);
        }
    }

    /// <summary>
    /// One achievement row, 480 by 59 pixels. It holds a points badge, name, description, a
    /// progress bar and a progress or claim label. Achievement is read by the bar's draw handler,
    /// so Update must set it before the row is drawn. RefreshRightList calls Update right after
    /// creating each entry.
    /// </summary>
    public sealed class AchievementEntry : MirControl
    {
        public AchievementInfo Achievement;

        public MirImageControl Background;
        public MirLabel NameLabel, DescriptionLabel, PointsLabel, ProgressLabel;

        public AchievementEntry()
        {
            Sound = MirSounds.SoundList.ButtonA;
            Visible = true;
            Size = new Size(480, 59);

            Background = new MirImageControl
            {
                Index = 12,
                Location = new Point(0, 0),
                Library = MirGraphics.Libraries.AchievementUI,
                Parent = this,
                NotControl = true
            };
            Background.AfterDraw += (o, e) =>
            {
                // A claimed entry (-1) draws the full 248-pixel bar. Otherwise the bar is value /
                // Amount, so 30 of 120 draws 62 pixels. This divides by zero when Amount is 0.
                float progress = GameScene.User.AchievementValues[Achievement.Index - 1] == -1 ? 1F : (float)GameScene.User.AchievementValues[Achievement.Index - 1] / (float)Achievement.Amount;
                // The source rectangle crops image 10 to the progress width, and it is drawn 146
                // pixels in and 40 down inside the row.
                Rectangle section = new Rectangle(0, 0, (int)(248 * progress), 14);
                MirGraphics.Libraries.AchievementUI.Draw(10,
                                                                    section,
                                                                    new Point(DisplayRectangle.Left + 146,
                                                                              DisplayRectangle.Top + 40),
                                                                    Color.White,
                                                                    false);
            };

            NameLabel = new MirLabel
            {
                Location = new Point(125, 10),
                AutoSize = true,
                DrawFormat = TextFormatFlags.VerticalCenter | TextFormatFlags.Left,
                Parent = this,
                NotControl = true
            };

            DescriptionLabel = new MirLabel
            {
                Location = new Point(325, 10),
                AutoSize = true,
                DrawFormat = TextFormatFlags.VerticalCenter | TextFormatFlags.Left,
                Parent = this,
                NotControl = true
            };

            PointsLabel = new MirLabel
            {
                Location = new Point(1, 1),
                Size = new Size(58, 57),
                Font = new Font(Settings.FontName, 24F),
                DrawFormat = TextFormatFlags.VerticalCenter | TextFormatFlags.HorizontalCenter,
                Parent = this,
                NotControl = true
            };

            ProgressLabel = new MirLabel
            {
                Location = new Point(270, 38),
                AutoSize = true,
                DrawFormat = TextFormatFlags.VerticalCenter | TextFormatFlags.HorizontalCenter,
                Parent = this
            };
            // The label only acts when the row is claimable. It then sends the achievement's Index
            // in an AchievementClaim packet.
            ProgressLabel.Click += (o, e) =>
            {
                if (!claim) return;
                Network.Enqueue(new AchievementClaim { AchievementIndex = Achievement.Index });
            };
            // While claimable, the label turns red under the mouse pointer and white otherwise, as
            // a hover cue for the claim link.
            ProgressLabel.BeforeDraw += (o, e) =>
            {
                if (!claim) return;

                if (ProgressLabel.IsMouseOver(CMain.MPoint))
                {
                    ProgressLabel.ForeColour = Color.Red;
                    return;
                }

                ProgressLabel.ForeColour = Color.White;
            };
        }

        /// <summary>
        /// True only while the value equals Amount. Rows are rebuilt on every refresh, so a new
        /// entry starts at false and the in-progress branch below never needs to reset it.
        /// </summary>
        bool claim;
        public void Update(AchievementInfo info)
        {
            Achievement = info;
            
            string achievementName = info.Name;

            // The name is passed through TranslationManager only when achievement translation is
            // on. Otherwise the raw Name is shown.
            if (Settings.TranslateAchievements)
            {
                achievementName = TranslationManager.TranslateIfEnabled(info.Name, Settings.TranslateAchievements);
            }
            NameLabel.Text = achievementName;
            PointsLabel.Text = info.Points.ToString();

            // Flag, Flag2 and Collector use Description as it is. Any other type value matches no
            // case and leaves the description empty.
            string description = "";
            switch (info.Type)
            {
                case AchievementType.Flag:
                    description = info.Description;
                    break;
                // Kill and Item build a default text from Amount and Parameter when the
                // description is empty. A null description is not equal to the empty string, so it
                // is used as it is.
                case AchievementType.Kill:
                    if (info.Description != string.Empty)
                        description = info.Description;
                    else
                        description = $"Kill {info.Amount} {info.Parameter}'s";
                    break;
                case AchievementType.Item:
                    if (info.Description != string.Empty)
                        description = info.Description;
                    else
                        description = $"Use {info.Amount} {info.Parameter}'s";
                    break;
                case AchievementType.Flag2:
                    description = info.Description;
                    break;
                case AchievementType.Collector:
                    description = info.Description;
                    break;
            }
            // Empty or null descriptions skip translation and are shown as they are.
            if (Settings.TranslateAchievements && !string.IsNullOrEmpty(description))
            {
                description = TranslationManager.TranslateIfEnabled(description, Settings.TranslateAchievements);
            }
            DescriptionLabel.Text = description;

            // -1 is the claimed state and shows "Complete" with no click action. A value equal to
            // Amount shows "Claim Reward" and enables the click handler.
            if (GameScene.User.AchievementValues[info.Index-1] == -1)
            {
                ProgressLabel.Text = "Complete";
                claim = false;
            }
            else if (GameScene.User.AchievementValues[info.Index - 1] == info.Amount)
            {
                ProgressLabel.Text = "Claim Reward";
                claim = true;
            }
            else
                ProgressLabel.Text = (info.Type) switch
                {
                    AchievementType.Flag or AchievementType.Kill or AchievementType.Item or AchievementType.Flag2 => $"({GameScene.User.AchievementValues[info.Index - 1]}/{info.Amount})",
                    _ => ProgressLabel.Text,
                };
            // AutoSize sets the width from the text, so subtracting half of it centres the label
            // on X 270. An 80-pixel label starts at X 230.
            ProgressLabel.Location = new Point(270 - (ProgressLabel.Size.Width / 2), 38);
        }
    }
}
