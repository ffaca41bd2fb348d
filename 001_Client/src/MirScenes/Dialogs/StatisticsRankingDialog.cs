/*
 * Ranking board for player statistics, showing one category at a time, chosen from a dropdown
 * built from the StatisticsType names. Each category has its own cached list, server total and
 * last request time. RequestStatisticsRanks either redraws from that cache or queues a
 * GetStatisticRanking packet, and RecieveRanks stores the reply and redraws when it is for the
 * shown category. Twenty fixed rows show a window into the list starting at RowOffset, and every
 * write to RowOffset moves the scroll bar and repaints through UpdateRanks. Buttons on the left
 * hide this board and open the other ranking dialogs.
 */
using Client.MirControls;
using Client.MirGraphics;
using Client.MirNetwork;
using Client.MirSounds;
using ClientPackets;
using System;
using System.Collections.Generic;
using System.Drawing;
using System.Linq;
using System.Windows.Forms;

namespace Client.MirScenes.Dialogs
{
    public class StatisticsRankingDialog : MirImageControl
    {
        public MirButton NextButton, PrevButton, ScrollBar, CloseButton, CardRankButton, AchievementRankButton, LevelRankButton;

        public MirLabel MyRank;

        public int[] Rank = new int[6];
        /// <summary>
        /// Twenty visible rows. The literal 20 also serves as the window size in the scroll and
        /// count code, so changing this length means changing those too.
        /// </summary>
        public StatisticsRankingRow[] Rows = new StatisticsRankingRow[20];

        /// <summary>
        /// Scroll-bar pixels per row of offset, set by SetRankCount. It is 0 when the list fits in
        /// the twenty rows.
        /// </summary>
        private float GapPerRow;
        /// <summary>
        /// Travel range of the scroll bar in pixels, fixed in the constructor.
        /// </summary>
        private int ScrollHeight;
        private int rowOffset;

        /// <summary>
        /// Setting the offset also moves the scroll bar to PrevButton.Y + 13 + offset * GapPerRow
        /// and repaints the rows.
        /// </summary>
        private int RowOffset
        {
            get { return rowOffset; }
            set
            {
                rowOffset = value;
                ScrollBar.Location = new Point(PrevButton.Location.X, (int)(PrevButton.Location.Y + 13 + rowOffset * GapPerRow));
                UpdateRanks((int)CurrentRankType);
            }
        }
        public int RankCount = 0;
        public byte RankType = 0;
        public List<StatisticsRankCharacterInfo>[] RankList;

        private DateTime NextRequestTime = DateTime.MinValue;

        public StatisticsType CurrentRankType;
        /// <summary>
        /// For each category, the CMain.Time of its last request in milliseconds; 0 means never
        /// requested. The array is sized and indexed by the count of enum names, which relies on
        /// StatisticsType values running from 0 to n-1.
        /// </summary>
        long[] LastRequest = new long[Enum.GetNames(typeof(StatisticsType)).Length];
        /// <summary>
        /// For each category, the total the server reported, kept so that a cached redraw can
        /// restore the scroll range.
        /// </summary>
        private readonly int[] RankCounts = new int[Enum.GetNames(typeof(StatisticsType)).Length];

        public MirDropDownBox Ranks;

        public StatisticsRankingDialog()
        {
            Library = Libraries.AchievementUI;
            Index = 13;
            Movable = false;
            Sort = true;

            // Centred on the screen using the size of the background image.
            Location = new Point((Settings.ScreenWidth - Size.Width) / 2, (Settings.ScreenHeight - Size.Height) / 2);

            CloseButton = new MirButton
            {
                HoverIndex = 358,
                Index = 357,
                Location = new Point(694, 8),
                Library = Libraries.Prguse2,
                Parent = this,
                PressedIndex = 359,
                Sound = SoundList.ButtonA,
            };
            CloseButton.Click += (o, e) => Hide();

            CardRankButton = new MirButton
            {
                Index = 903,
                HoverIndex = 901,
                Library = Libraries.Title,
                Hint = "Card Ranking",
                Location = new Point(11, 226),
                Parent = this,
                Sound = SoundList.ButtonA
            };
            CardRankButton.Click += (o, e) =>
            {
                Hide();
                GameScene.Scene.CardRankingDialog.Show();
            };

            AchievementRankButton = new MirButton
            {
                Index = 900,
                HoverIndex = 898,
                Library = Libraries.Title,
                Hint = "Achievement Ranking",
                Location = new Point(11, 165),
                Parent = this,
                Sound = SoundList.ButtonA
            };
            AchievementRankButton.Click += (o, e) =>
            {
                Hide();
                GameScene.Scene.AchievementRankingDialog.Show();
            };

            LevelRankButton = new MirButton
            {
                Index = 906,
                HoverIndex = 904,
                Library = Libraries.Title,
                Hint = "Level Ranking",
                Location = new Point(11, 104),
                Parent = this,
                Sound = SoundList.ButtonA
            };
            LevelRankButton.Click += (o, e) =>
            {
                Hide();
                GameScene.Scene.RankingDialog.Show();
            };

            NextButton = new MirButton
            {
                Index = 207,
                HoverIndex = 208,
                PressedIndex = 209,
                Library = Libraries.Prguse2,
                Location = new Point(704, 364),
                Parent = this,
                Sound = SoundList.ButtonA
            };
            NextButton.Click += (o, e) => Move(1);

            PrevButton = new MirButton
            {
                Index = 197,
                HoverIndex = 198,
                PressedIndex = 199,
                Library = Libraries.Prguse2,
                Location = new Point(704, 78),
                Parent = this,
                Sound = SoundList.ButtonA
            };
            PrevButton.Click += (o, e) => Move(-1);

            // With the buttons at y 78 and 364, this is 364 - 78 - 32 = 254 px.
            ScrollHeight = NextButton.Location.Y - PrevButton.Location.Y - 32;

            ScrollBar = new MirButton
            {
                Index = 205,
                HoverIndex = 206,
                PressedIndex = 206,
                Location = new Point(704, PrevButton.Location.Y + 13),
                Library = Libraries.Prguse2,
                Parent = this,
                Movable = true,
                Sound = SoundList.ButtonA
            };
            // Dragging clamps the bar to y 88..346 and turns its position back into an offset.
            // Example: 120 entries give GapPerRow 254 / 100 = 2.54, so a bar at y 218 yields (218
            // - 91) / 2.54 = 50 and shows ranks 51 to 70. Positions above 91 give a negative
            // value, which Math.Max lifts to 0.
            ScrollBar.OnMoving += (o, e) =>
            {
                int scrollBarY = ScrollBar.Location.Y;

                if (scrollBarY < 88) scrollBarY = 88;
                if (scrollBarY > 346) scrollBarY = 346;

                ScrollBar.Location = new Point(ScrollBar.Location.X, scrollBarY);

                float offset = Math.Max(0, Math.Min(RankCount - 20, (scrollBarY - PrevButton.Location.Y - 13) / GapPerRow));
                RowOffset = (int)offset;

                NextRequestTime = CMain.Now + TimeSpan.FromSeconds(0.5);
            };

            // Rows are stacked 16 px apart from y 67. Each row forwards the mouse wheel, so the
            // wheel scrolls the list while the pointer is over any row.
            for (int i = 0; i < Rows.Count(); i++)
            {
                Rows[i] = new StatisticsRankingRow
                {
                    Parent = this,
                    Location = new Point(191, 67 + (i * 16)),
                    Size = new Size(508, 16)
                };
                Rows[i].MouseWheel += (o, e) => Ranking_MouseWheel(o, e);
            }

            // One list per category, indexed by the numeric value of StatisticsType.
            RankList = new List<StatisticsRankCharacterInfo>[Enum.GetNames(typeof(StatisticsType)).Length];

            for (int j = 0; j < RankList.Length; j++)
            {
                RankList[j] = new List<StatisticsRankCharacterInfo>();
            }

            Ranks = new MirDropDownBox
            {
                Parent = this,
                Location = new Point(45, 335),
                Size = new Size(109, 14),
                ForeColour = Color.White,
                Visible = true,
                Enabled = true,
            };
            // The new selection is read from _WantedIndex and passed on; OnRankTypeSelect also
            // writes it back to SelectedIndex.
            Ranks.ValueChanged += (o, e) => OnRankTypeSelect(Ranks._WantedIndex);
            // Enum.GetNames returns names in value order, so dropdown position i is passed on as
            // category value i.
            Ranks.Items.AddRange(Enum.GetNames(typeof(StatisticsType)).Select(s => s.AddSpacesToSentence()));
        }

        public override void Show()
        {
            // A request runs only when the dialog goes from hidden to shown, and it always resets
            // to the first category.
            if (Visible) return;

            Visible = true;

            RequestStatisticsRanks();
        }

        public override void Hide()
        {
            if (!Visible) return;
            Visible = false;
        }

        public override void OnKeyDown(KeyEventArgs e)
        {
            base.OnKeyDown(e);
            if (e.Handled) return;
            if (e.KeyCode == Keys.Escape && Visible)
            {
                e.Handled = true;
                Hide();
            }
        }

        public void Ranking_MouseWheel(object sender, MouseEventArgs e)
        {
            // One standard wheel notch gives ±1. Wheeling up (positive delta) scrolls toward rank
            // 1. A partial notch truncates to 0 and is ignored.
            int t = e.Delta / SystemInformation.MouseWheelScrollDelta;
            if (t == 0) return;
            // Only the sign of the notch count matters here: three notches at once still move a
            // single row, because Move steps by one.
            Move(-t);
        }

        public void Toggle()
        {
            if (!Visible)
                Show();
            else
                Hide();
        }

        public void GoToMyRank()
        {

        }

        /// <summary>
        /// Steps exactly one row in the direction of distance's sign, whatever its size, and zero
        /// counts as backwards. Forward movement stops at RankCount - 20 and backward movement at
        /// 0. Each assignment to RowOffset repaints the rows.
        /// </summary>
        public void Move(int distance)
        {
            if (distance > 0)
            {
                RowOffset = RowOffset < RankCount - 20 ? RowOffset + 1 : RowOffset;
            }
            else
            {
                RowOffset = RowOffset > 0 ? RowOffset - 1 : RowOffset;
            }

            NextRequestTime = CMain.Now + TimeSpan.FromSeconds(0.5);
        }

        public void OnRankTypeSelect(int Index)
        {
            Ranks.SelectedIndex = Index;
            RequestStatisticsRanks(Index);
        }

        /// <summary>
        /// Always shows the first StatisticsType, and the dropdown shows it too. Data younger than
        /// 300000 ms (5 minutes) is redrawn from the cache instead of requested again.
        /// </summary>
        public void RequestStatisticsRanks()
        {
            OnRankTypeSelect(0);
        }
        /// <summary>
        /// The index serves both as the enum value and as the array position, so it must lie within
        /// the category count.
        /// </summary>
        public void RequestStatisticsRanks(int index)
        {
            CurrentRankType = (StatisticsType)(byte)index;
            // On a cache hit the rows are cleared before RowOffset is reset. UpdateRanks only
            // writes rows that have data, so without the clear, rows past a shorter list would
            // keep the previous category's entries.
            if (LastRequest[index] != 0 && LastRequest[index] + 300000 > CMain.Time)
            {
                for (int k = 0; k < Rows.Count(); k++)
                {
                    Rows[k].Clear();
                }
                SetRankCount(RankCounts[index]);
                RowOffset = 0;
                return;
            }

            // The time is stamped before any reply arrives, so a second request for the same
            // category within five minutes redraws from the cache even if the reply is still
            // pending.
            LastRequest[index] = CMain.Time;

            // Rows are not cleared here; the old content stays until RecieveRanks handles the
            // reply.
            Network.Enqueue(new GetStatisticRanking { Type = CurrentRankType });
        }

        /// <summary>
        /// Count is the server's total, which may exceed the entries received. UpdateRanks stops at
        /// the end of the list. The rows of the shown type start again from the top.
        /// </summary>
        public void RecieveRanks(List<StatisticsRankCharacterInfo> Ranking, StatisticsType Type, int Count)
        {
            int index = (int)Type;
            RankList[index].Clear();
            RankList[index] = Ranking;
            RankCounts[index] = Count;
            // A reply for a category that is not shown is only cached. It is drawn when that
            // category is selected again while its request is under five minutes old.
            if (Type != CurrentRankType) return;

            for (int k = 0; k < Rows.Count(); k++)
                Rows[k].Clear();
            SetRankCount(Count);
            RowOffset = 0;
        }

        private void SetRankCount(int count)
        {
            // Example: 60 entries give maxPlayers 40 and GapPerRow 254 / 40 = 6.35. With 20 or
            // fewer entries GapPerRow is 0, so the bar stays at PrevButton.Y + 13.
            RankCount = count;
            int maxPlayers = count - 20;
            GapPerRow = maxPlayers > 0 ? (float)ScrollHeight / maxPlayers : 0;
        }

        public void UpdateRanks(int type)
        {
            // Row i shows list entry RowOffset + i as rank RowOffset + i + 1, e.g. offset 50 puts
            // rank 51 on the top row.
            for (int i = 0; i < Rows.Count(); i++)
            {
                if (RowOffset + i >= RankList[type].Count) break;

                Rows[i].Update(RankList[type][RowOffset + i], RowOffset + i + 1, CurrentRankType);
            }
        }

        /// <summary>
        /// One clickable line of the board. It stays hidden until Update fills it and is hidden
        /// again by Clear.
        /// </summary>
        public sealed class StatisticsRankingRow : MirControl
        {
            public StatisticsRankCharacterInfo Listing = null;
            public MirLabel RankLabel, NameLabel, PointsLabel;

            /// <summary>
            /// PlayerId of the shown entry, sent as the object ID when the row is clicked.
            /// </summary>
            public long Index = 0;
            public StatisticsRankingRow()
            {
                Sound = SoundList.ButtonA;
                BorderColour = Color.Lime;
                Visible = false;

                Click += (o, e) => Inspect();

                RankLabel = new MirLabel
                {
                    Location = new Point(124, 0),
                    AutoSize = true,
                    DrawFormat = TextFormatFlags.HorizontalCenter | TextFormatFlags.VerticalCenter,
                    Parent = this,
                    NotControl = true,
                };
                NameLabel = new MirLabel
                {
                    Location = new Point(242, 0),
                    AutoSize = true,
                    DrawFormat = TextFormatFlags.HorizontalCenter | TextFormatFlags.VerticalCenter,
                    Parent = this,
                    NotControl = true,
                };
                PointsLabel = new MirLabel
                {
                    Location = new Point(391, 0),
                    AutoSize = true,
                    DrawFormat = TextFormatFlags.HorizontalCenter | TextFormatFlags.VerticalCenter,
                    Parent = this,
                    NotControl = true,
                };
            }

            public void Inspect()
            {
                // Inspect requests share GameScene.InspectTime, so a click within 500 ms of any
                // earlier inspect is dropped.
                if (CMain.Time <= GameScene.InspectTime) return;

                GameScene.InspectTime = CMain.Time + 500;
                // The ID is narrowed to uint for both the inspect dialog and the packet.
                MainDialog.InspectDialog.InspectID = (uint)Index;
                Network.Enqueue(new Inspect { ObjectID = (uint)Index, Ranking = true });
            }

            public void Clear()
            {
                Visible = false;
                NameLabel.Text = string.Empty;
                RankLabel.Text = string.Empty;
                PointsLabel.Text = string.Empty;
            }
            public void Update(StatisticsRankCharacterInfo listing, int RankIndex, StatisticsType type)
            {
                Listing = listing;
                RankLabel.Text = (RankIndex).ToString();
                // TimePlayed points are milliseconds and are formatted as a time span; every other
                // category shows the raw number.
                if (type == StatisticsType.TimePlayed)
                    PointsLabel.Text = Functions.PrintTimeSpanFromMilliSeconds(Listing.Points);
                else
                    PointsLabel.Text = Listing.Points.ToString();
                NameLabel.Text = listing.Name;
                Index = listing.PlayerId;

                // Ranks 1, 2 and 3 use gold, silver and rosy brown, even for the player's own
                // entry. The player's name otherwise shows green, and every other row white.
                // Colours are set on every call because rows are reused as the offset changes.
                if (RankLabel.Text == "1")
                {
                    RankLabel.ForeColour = Color.Gold;
                    NameLabel.ForeColour = Color.Gold;
                    PointsLabel.ForeColour = Color.Gold;
                }
                else if (RankLabel.Text == "2")
                {
                    RankLabel.ForeColour = Color.Silver;
                    NameLabel.ForeColour = Color.Silver;
                    PointsLabel.ForeColour = Color.Silver;
                }
                else if (RankLabel.Text == "3")
                {
                    RankLabel.ForeColour = Color.RosyBrown;
                    NameLabel.ForeColour = Color.RosyBrown;
                    PointsLabel.ForeColour = Color.RosyBrown;
                }
                else if (NameLabel.Text == GameScene.User.Name)
                {
                    RankLabel.ForeColour = Color.Green;
                    NameLabel.ForeColour = Color.Green;
                    PointsLabel.ForeColour = Color.Green;
                }
                else if(Convert.ToInt32(RankLabel.Text) > 3)
                {
                    RankLabel.ForeColour = Color.White;
                    NameLabel.ForeColour = Color.White;
                    PointsLabel.ForeColour = Color.White;
                }
                Visible = true;
            }
        }
    }
}
