/*
 * Shows a conquest scoreboard that splits incoming scorecards by guild and lists each guild's
 * entries in its own seven-row panel. Show(scores) groups the cards by guild name and rejects
 * input that does not give exactly two groups. Otherwise it resets both offsets, clears every row
 * and calls UpdateRanks. The arrow buttons (TopMove, BottomMove) and the draggable thumbs
 * (OnTopScrollPosition, OnBottomScrollPosition) each change one offset and then redraw through
 * UpdateRanks. UpdateRanks fills the rows from the offsets and places each thumb in proportion.
 * The two panels share no state and use the same math with different pixel bases: 72 for the top,
 * 231 for the bottom.
 */
using Client.MirControls;
using Client.MirGraphics;
using Client.MirSounds;
using System;
using System.Collections.Generic;
using System.Drawing;
using System.Linq;
using System.Windows.Forms;
using C = ClientPackets;
using S = ServerPackets;

namespace Client.MirScenes.Dialogs
{
    public class ConquestRankingDialog : MirImageControl
    {
        #region Components
        /// <summary>
        /// Each panel has its own prev/next arrow pair and a draggable thumb. The thumb's vertical
        /// travel is computed from the arrows' Y positions, so moving an arrow also changes the
        /// scroll math.
        /// </summary>
        public MirButton TopNextButton, TopPrevButton, TopScrollPosition, 
                         BottomNextButton, BottomPrevButton, BottomScrollPosition;

        /// <summary>
        /// Seven rows per panel; the literal 7 in the offset limits and thumb math must match these
        /// lengths.
        /// </summary>
        public ConquestRankingRow[] TopRows = new ConquestRankingRow[7], 
                                  BottomRows = new ConquestRankingRow[7];

        public MirButton CloseButton;

        public MirLabel TopName, 
                        BottomName;
        #endregion

        /// <summary>
        /// Index of the first scorecard shown in each panel. The move handlers keep it between 0
        /// and Count - 7, and Show(scores) resets both to 0.
        /// </summary>
        public int TopRowOffset, BottomRowOffset;

        /// <summary>
        /// Empty until Show(scores) has accepted exactly two guilds. UpdateRanks and the move
        /// handlers read Count.
        /// </summary>
        public List<ConquestScorecard> TopScores = new List<ConquestScorecard>(), BottomScores = new List<ConquestScorecard>();

        #region Overrides
        public ConquestRankingDialog()
        {
            Index = 226;
            Library = Libraries.CustomUI;
            Movable = true;
            Sort = true;
            // Centres the dialog on screen using its current Size.
            Location = new Point((Settings.ScreenWidth - Size.Width)/2, (Settings.ScreenHeight - Size.Height)/2); 

            CloseButton = new MirButton
            {
                HoverIndex = 358,
                Index = 357,
                Location = new Point(440, 0),
                Library = Libraries.Prguse2,
                Parent = this,
                PressedIndex = 359,
                Sound = SoundList.ButtonA,
            };
            CloseButton.Click += delegate
            {
                Hide();
            };

            TopNextButton = new MirButton
            {
                Index = 207,
                HoverIndex = 208,
                PressedIndex = 209,
                Library = Libraries.Prguse2,
                Location = new Point(418, 168),
                Parent = this,
                Sound = SoundList.ButtonA,
            };
            TopNextButton.Click += delegate
            {
                TopMove(1);
            };

            TopPrevButton = new MirButton
            {
                Index = 197,
                HoverIndex = 198,
                PressedIndex = 199,
                Library = Libraries.Prguse2,
                Location = new Point(418, 56),
                Parent = this,
                Sound = SoundList.ButtonA,
            };
            TopPrevButton.Click += delegate
            {
                TopMove(-1);
            };

            TopScrollPosition = new MirButton
            {
                HoverIndex = 2016,
                Index = 2015,
                Library = Libraries.Prguse,
                Location = new Point(421, 72),
                Movable = true,
                Parent = this,
                PressedIndex = 2017,
                Visible = false
            };
            TopScrollPosition.OnMoving += OnTopScrollPosition;

            TopName = new MirLabel()
            {
                Location = new Point(200, 38),
                AutoSize = true,
                DrawFormat = TextFormatFlags.VerticalCenter|TextFormatFlags.Left,
                Parent = this,
                NotControl = true,
            };

            // Rows sit 16 px apart from Y 70, so row 6 lands at 166.
            for (int i = 0; i < TopRows.Count(); i++)
            {
                TopRows[i] = new ConquestRankingRow
                {
                    Parent = this,
                    Location = new Point(38, 70 + i * 16),
                    Size = new Size(265, 15),
                };
            }

            BottomName = new MirLabel()
            {
                Location = new Point(200, 196),
                AutoSize = true,
                DrawFormat = TextFormatFlags.VerticalCenter|TextFormatFlags.Left,
                Parent = this,
                NotControl = true,
            };

            BottomNextButton = new MirButton
            {
                Index = 207,
                HoverIndex = 208,
                PressedIndex = 209,
                Library = Libraries.Prguse2,
                Location = new Point(418, 327),
                Parent = this,
                Sound = SoundList.ButtonA,
            };
            BottomNextButton.Click += delegate
            {
                BottomMove(1);
            };

            BottomPrevButton = new MirButton
            {
                Index = 197,
                HoverIndex = 198,
                PressedIndex = 199,
                Library = Libraries.Prguse2,
                Location = new Point(418, 215),
                Parent = this,
                Sound = SoundList.ButtonA,
            };
            BottomPrevButton.Click += delegate
            {
                BottomMove(-1);
            };

            BottomScrollPosition = new MirButton
            {
                HoverIndex = 2016,
                Index = 2015,
                Library = Libraries.Prguse,
                Location = new Point(421, 231),
                Movable = true,
                Parent = this,
                PressedIndex = 2017,
                Visible = false
            };
            BottomScrollPosition.OnMoving += OnBottomScrollPosition;

            // Same layout as the top panel, starting at Y 229.
            for (int i = 0; i < BottomRows.Count(); i++)
            {
                BottomRows[i] = new ConquestRankingRow
                {
                    Parent = this,
                    Location = new Point(38, 229 + i * 16),
                    Size = new Size(265, 15),
                };
            }
        }
        public override void Show()
        {
            // Only makes the dialog visible; the current lists, offsets and row contents are left
            // as they were.
            if (Visible) return;

            Visible = true;
        }
        public void Show(List<ConquestScorecard> scores)
        {
            // GroupBy keeps groups in the order each guild first appears in scores, so the guild
            // of the first card fills the top panel.
            var list = scores.GroupBy(x => x.GuildName);
            // One guild, or three or more, returns here and leaves the dialog and its earlier data
            // untouched.
            if (list.Count() != 2) return;

            int i = 0;
            TopRowOffset = BottomRowOffset = 0;
            // Clearing first matters because UpdateRanks only writes rows that have data, so rows
            // past the end of a shorter list stay hidden.
            foreach (ConquestRankingRow row in TopRows.Concat(BottomRows))
                row.Clear();

            foreach (var score in list)
            {
                var scoreList = score.ToList();
                if (i == 0)
                {
                    // Every card in a group shares the same GuildName, so the first card's name
                    // labels the panel.
                    TopName.Text = scoreList[0].GuildName;
                    TopScores = scoreList;
                }
                else
                {
                    BottomName.Text = scoreList[0].GuildName;
                    BottomScores = scoreList;
                }
                i++;
            }
            Visible = true;
            UpdateRanks();
        }
        public override void Hide()
        {
            if (!Visible) return;
            Visible = false;
        }
        #endregion

        #region Methods
        public void TopMove(int distance)
        {
            // Moves by exactly one row in the sign's direction, whatever the size of distance. For
            // example, with 10 scores the offset stops at 3, and with 7 or fewer it never rises
            // above 0.
            if (distance > 0)
                TopRowOffset = TopRowOffset < TopScores.Count - 7 ? ++TopRowOffset : TopRowOffset;
            else
                TopRowOffset = TopRowOffset > 0 ? --TopRowOffset : TopRowOffset;

            UpdateRanks();
        }
        /// <summary>
        /// Runs while the thumb is dragged. It clamps the thumb's new Y between 72 and 14 px above
        /// the next arrow (154 with the arrow at 168) and converts that Y to an offset. Finally it
        /// pins the thumb back to X 421 so it only slides vertically.
        /// </summary>
        private void OnTopScrollPosition(object sender, MouseEventArgs e)
        {
            int x = 421;
            int y = TopScrollPosition.Location.Y;

            if (y >= TopNextButton.Location.Y - 14)
                y = TopNextButton.Location.Y - 14;
            if (y < 72)
                y = 72;

            // The inverse of the thumb placement in UpdateRanks: with buttons at 56 and 168 the
            // travel is 80 px, so with 20 scores y 112 gives (112 - 72) * 13 / 80 → offset 6.
            int range = TopNextButton.Location.Y - 32 - TopPrevButton.Location.Y;
            int count = (y - 72) * Math.Max(0, TopScores.Count - 7) / range;

            // With 7 or fewer scores Count - 7 is zero or negative, so count is forced to 0.
            if (count > TopScores.Count - 7)
                count = Math.Max(0, TopScores.Count - 7);

            // UpdateRanks snaps the thumb to the offset's exact position, but the assignment after
            // this block puts it back at the clamped drag Y, so the thumb follows the cursor.
            if (count != TopRowOffset)
            {
                TopRowOffset = count;
                UpdateRanks();
            }

            TopScrollPosition.Location = new Point(x, y);
        }
        /// <summary>
        /// Same one-step clamp as TopMove, against BottomScores.
        /// </summary>
        public void BottomMove(int distance)
        {
            if (distance > 0)
                BottomRowOffset = BottomRowOffset < BottomScores.Count - 7 ? ++BottomRowOffset : BottomRowOffset;
            else
                BottomRowOffset = BottomRowOffset > 0 ? --BottomRowOffset : BottomRowOffset;

            UpdateRanks();
        }
        /// <summary>
        /// Mirror of OnTopScrollPosition for the bottom panel, with Y held between 231 and 14 px
        /// above the bottom next arrow (313 with the arrow at 327).
        /// </summary>
        private void OnBottomScrollPosition(object sender, MouseEventArgs e)
        {
            int x = 421;
            int y = BottomScrollPosition.Location.Y;

            if (y >= BottomNextButton.Location.Y - 14)
                y = BottomNextButton.Location.Y - 14;
            if (y < 231)
                y = 231;

            // 327 - 32 - 215 gives the same 80 px travel as the top panel.
            int range = BottomNextButton.Location.Y - 32 - BottomPrevButton.Location.Y;
            int count = (y - 231) * Math.Max(0, BottomScores.Count - 7) / range;

            if (count > BottomScores.Count - 7)
                count = Math.Max(0, BottomScores.Count - 7);

            if (count != BottomRowOffset)
            {
                BottomRowOffset = count;
                UpdateRanks();
            }

            BottomScrollPosition.Location = new Point(x, y);
        }

        /// <summary>
        /// Fills each panel's rows starting at its offset, passing the 1-based rank offset + i + 1.
        /// It stops at the end of the list, leaving later rows as Show(scores) cleared them.
        /// </summary>
        public void UpdateRanks()
        {
            for (int i = 0; i < TopRows.Count(); i++)
            {
                if (TopRowOffset + i >= TopScores.Count) break;

                TopRows[i].Update(TopScores[TopRowOffset + i], TopRowOffset + i + 1);
            }

            // With exactly 7 scores the thumb is shown but length is 0, so it stays at the top
            // position.
            TopScrollPosition.Visible = TopScores.Count >= 7;

            int range = TopNextButton.Location.Y - 32 - TopPrevButton.Location.Y;
            int length = TopScores.Count - 7;

            // Maps offset to thumb Y. With 10 scores at offset 3, length is 3 and range is 80,
            // giving 72 + 3 * 80 / 3 = 152.
            TopScrollPosition.Location = new Point(TopScrollPosition.Location.X, 72 + (length > 0 ? TopRowOffset * range / length : 0));

            for (int i = 0; i < BottomRows.Count(); i++)
            {
                if (BottomRowOffset + i >= BottomScores.Count) break;

                BottomRows[i].Update(BottomScores[BottomRowOffset + i], BottomRowOffset + i + 1);
            }

            BottomScrollPosition.Visible = BottomScores.Count >= 7;

            range = BottomNextButton.Location.Y - 32 - BottomPrevButton.Location.Y;
            length = BottomScores.Count - 7;

            // Same mapping from base 231; with 10 scores at offset 1 the thumb sits at 231 + 80 /
            // 3 = 257.
            BottomScrollPosition.Location = new Point(BottomScrollPosition.Location.X, 231 + (length > 0 ? BottomRowOffset * range / length : 0));
        }
        #endregion
        /// <summary>
        /// One line of a panel, holding character name, kills, deaths and points at X 0, 126, 226
        /// and 326. It starts hidden until Update fills it.
        /// </summary>
        public sealed class ConquestRankingRow : MirControl
        {
            public ConquestScorecard Listing;

            public MirLabel NameLabel, KillsLabel, DeathsLabel, PointsLabel;

            public long Index;

            public ConquestRankingRow()
            {
                Sound = SoundList.ButtonA;
                BorderColour = Color.Lime;
                Visible = false;

                NameLabel = new MirLabel()
                {
                    Location = new Point(0, 0),
                    AutoSize = true,
                    DrawFormat = TextFormatFlags.VerticalCenter|TextFormatFlags.Left,
                    Parent = this,
                    NotControl = true,
                };
                KillsLabel = new MirLabel()
                {
                    Location = new Point(126, 0),
                    AutoSize = true,
                    DrawFormat = TextFormatFlags.VerticalCenter|TextFormatFlags.Left,
                    Parent = this,
                    NotControl = true,
                };

                DeathsLabel = new MirLabel()
                {
                    Location = new Point(226, 0),
                    AutoSize = true,
                    DrawFormat = TextFormatFlags.VerticalCenter|TextFormatFlags.Left,
                    Parent = this,
                    NotControl = true,
                };

                PointsLabel = new MirLabel()
                {
                    Location = new Point(326, 0),
                    AutoSize = true,
                    DrawFormat = TextFormatFlags.VerticalCenter|TextFormatFlags.Left,
                    Parent = this,
                    NotControl = true,
                };
            }

            /// <summary>
            /// Hides the row and blanks its labels so earlier text cannot reappear when the row is
            /// shown again.
            /// </summary>
            public void Clear()
            {
                Visible = false;
                NameLabel.Text = string.Empty;
                KillsLabel.Text = string.Empty;
                DeathsLabel.Text = string.Empty;
                PointsLabel.Text = string.Empty;
            }
            /// <summary>
            /// Keeps the card in Listing and writes its four values as text before making the row
            /// visible.
            /// </summary>
            public void Update(ConquestScorecard listing, int RankIndex)
            {
                Listing = listing;

                NameLabel.Text = listing.CharacterName;
                KillsLabel.Text = listing.KillCount.ToString();
                DeathsLabel.Text = listing.DeathCount.ToString();
                PointsLabel.Text = listing.TotalPoints.ToString();
                Visible = true;
            }
        }
    }
}
