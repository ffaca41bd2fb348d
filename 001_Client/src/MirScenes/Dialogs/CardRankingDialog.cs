/*
 * Shows the top card-point rankings in three tabs (normal, shiny, total), twenty rows at a time,
 * scrolled by a draggable thumb, arrow buttons or the mouse wheel, with buttons that switch to the
 * level, achievement and statistics ranking dialogs. A tab click calls RequestCardRanks, which
 * either reuses the cached list or sends GetCardRanking. The reply arrives through RecieveRanks,
 * which stores the list and its count and calls SelectRank. SelectRank sets RankCount and
 * GapPerRow for that tab and resets RowOffset, whose setter moves the thumb and fills the rows
 * through UpdateRanks. Clicking a filled row sends an inspect request for that player.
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
using ClientPackets;

namespace Client.MirScenes.Dialogs
{
    public class CardRankingDialog : MirImageControl
    {
        public MirButton NormalButton, ShinyButton, TotalButton, NextButton, PrevButton, ScrollBar, CloseButton, LevelRankButton, AchievementRankButton, StatisticsRankButton;

        /// <summary>
        /// Pixel travel of the thumb between the arrow buttons. GapPerRow is that travel divided by
        /// the number of rows past the first twenty, or 0 when there are twenty or fewer.
        /// </summary>
        private int ScrollHeight;
        private float GapPerRow;

        public MirLabel MyRank;
        public int[] Rank = new int[6];

        public CardRankingRow[] Rows = new CardRankingRow[20];
        /// <summary>
        /// One cached list per rank type, indexed 0 normal, 1 shiny, 2 total, as the tab buttons
        /// pass them; RankCounts holds the matching totals.
        /// </summary>
        public List<CardRankCharacterInfo>[] RankList = new List<CardRankCharacterInfo>[3];
        public int RankCount;
        private readonly int[] RankCounts = new int[3];
        /// <summary>
        /// CMain.Time of the last request for each type; 0 means the type was never requested.
        /// </summary>
        public long[] LastRequest = new long[3];
        public byte RankType;
        DateTime NextRequestTime = DateTime.MinValue;


        private int rowOffset;
        /// <summary>
        /// Setting this also moves the thumb, GapPerRow pixels per row, and repaints the rows.
        /// </summary>
        private int RowOffset
        {
            get => rowOffset;
            set
            {
                rowOffset = value;
                // At offset 0 the thumb top sits 13 pixels below the up arrow. Example: with
                // GapPerRow 2, offset 50 puts the thumb at 78 + 13 + 100 = 191.
                ScrollBar.Location = new Point(PrevButton.Location.X, (int)(PrevButton.Location.Y + 13 + (rowOffset * GapPerRow)));
                UpdateRanks();
            }
        }


        public CardRankingDialog()
        {
            Index = 223;
            Library = Libraries.CustomUI;
            Movable = false;
            Sort = true;
            // Centres the dialog on screen using Size as it stands at this point.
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
            LevelRankButton.Click += (o, e) => { Hide(); GameScene.Scene.RankingDialog.Show(); };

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
            AchievementRankButton.Click += (o, e) => { Hide(); GameScene.Scene.AchievementRankingDialog.Show(); };

            StatisticsRankButton = new MirButton
            {
                Index = 908,
                HoverIndex = 909,
                Library = Libraries.Title,
                Hint = "Statistics Ranking",
                Location = new Point(11, 287),
                Parent = this,
                Sound = SoundList.ButtonA
            };
            StatisticsRankButton.Click += (o, e) => { Hide(); GameScene.Scene.StatisticsRankingDialog.Show(); };

            NormalButton = new MirButton
            {
                Index = 222,
                HoverIndex = 238,
                PressedIndex = 217,
                Size = new Size(107, 26),
                Library = Libraries.CustomUI,
                Hint = "Normal TOP 20",
                Location = new Point(379, 41),
                Parent = this,
                Sound = SoundList.ButtonA
            };
            NormalButton.Click += (o, e) => RequestCardRanks(0);

            ShinyButton = new MirButton
            {
                Index = 221,
                HoverIndex = 239,
                PressedIndex = 219,
                Size = new Size(107, 26),
                Library = Libraries.CustomUI,
                Hint = "Shiny TOP 20",
                Location = new Point(486, 41),
                Parent = this,
                Sound = SoundList.ButtonA
            };
            ShinyButton.Click += (o, e) => RequestCardRanks(1);

            TotalButton = new MirButton
            {
                Index = 220,
                HoverIndex = 240,
                PressedIndex = 218,
                Size = new Size(107, 26),
                Library = Libraries.CustomUI,
                Hint = "Total TOP 20",
                Location = new Point(593, 41),
                Parent = this,
                Sound = SoundList.ButtonA
            };
            TotalButton.Click += (o, e) => RequestCardRanks(2);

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

            // 364 − 78 − 32 = 254 pixels of travel.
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
            // Converts the dragged thumb into a row offset. Y is clamped to 88..346, measured from
            // the offset-0 position (91), divided by GapPerRow and held within 0..RankCount − 20.
            // Example: 147 entries give GapPerRow 254 / 127 = 2, so Y 191 gives offset 50. Setting
            // RowOffset then snaps the thumb to that row's exact position.
            ScrollBar.OnMoving += (o, e) =>
            {
                int scrollBarY = ScrollBar.Location.Y;

                if (scrollBarY < 88) scrollBarY = 88;
                if (scrollBarY > 346) scrollBarY = 346;

                ScrollBar.Location = new Point(ScrollBar.Location.X, scrollBarY);

                float value = Math.Max(0, Math.Min(RankCount - 20, (scrollBarY - PrevButton.Location.Y - 13) / GapPerRow));

                RowOffset = (int) value;

                NextRequestTime = CMain.Now + TimeSpan.FromSeconds(0.5);
            };


            // Twenty fixed rows, 16 pixels apart starting at Y 67; wheel events over any row
            // scroll the list.
            for (int i = 0; i < Rows.Count(); i++)
            {
                Rows[i] = new CardRankingRow
                {
                    Parent = this,
                    Location = new Point(191, 67 + (i * 16)),
                    Size = new Size(508, 16)
                };
                Rows[i].MouseWheel += (o, e) => Ranking_MouseWheel(o, e);
            }
            // Starts each type with an empty list so UpdateRanks can index any type before its
            // first reply.
            for (int i = 0; i < RankList.Length; i++)
            {
                RankList[i] = new List<CardRankCharacterInfo>();
            }
        }

        /// <summary>
        /// Requests the current tab on opening; RequestCardRanks may show cached data at once.
        /// </summary>
        public override void Show()
        {
            if (Visible) return;

            Visible = true;
            RequestCardRanks(RankType);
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

        /// <summary>
        /// One wheel notch (usually 120 delta) moves one row; wheel up gives a positive delta and
        /// so moves up. A partial notch truncates to 0 and is ignored.
        /// </summary>
        public void Ranking_MouseWheel(object sender, MouseEventArgs e)
        {
            int notches = e.Delta / SystemInformation.MouseWheelScrollDelta;
            if (notches == 0) return;

            Move(-notches);
        }

        public void Toggle()
        {
            if (!Visible)
            {
                Show();
                return;
            }
            Hide();
        }
        public void GoToMyRank()
        {
        }


        /// <summary>
        /// Moves one row in the direction of distance's sign, whatever its size, and stays within
        /// 0..RankCount − 20. Every assignment to RowOffset, even of its own value, repaints the
        /// rows.
        /// </summary>
        public void Move(int distance)
        {
            if (distance > 0)
            {
                if (RowOffset >= RankCount - 20) RowOffset = RowOffset;
                else RowOffset = ++RowOffset;
            }
            else
            {
                if (RowOffset <= 0) RowOffset = RowOffset;
                else RowOffset = --RowOffset;
            }

            NextRequestTime = CMain.Now + TimeSpan.FromSeconds(0.5);
        }

        /// <summary>
        /// Ignores types above 2. Within 300000 of CMain.Time after the last request for this type,
        /// the cached list is shown without a network call. Otherwise the time is stored and the
        /// server is asked, and the list appears when RecieveRanks runs.
        /// </summary>
        public void RequestCardRanks(byte RankType)
        {
            if (RankType > 2) return;

            if (LastRequest[RankType] != 0 && LastRequest[RankType] + 300000 > CMain.Time)
            {
                SelectRank(RankType);
                return;
            }

            LastRequest[RankType] = CMain.Time;
            Network.Enqueue(new GetCardRanking { RankIndex = RankType });
        }

        /// <summary>
        /// Replaces the cached list for the type. Count is stored separately as the full ranking
        /// size used for the scroll limits, while UpdateRanks stops at the list's own length.
        /// </summary>
        public void RecieveRanks(List<CardRankCharacterInfo> Ranking, byte rankType, int Count)
        {
            RankList[rankType].Clear();
            RankList[rankType] = Ranking;
            RankCounts[rankType] = Count;

            SelectRank(rankType);
        }

        /// <summary>
        /// Also makes the type the current tab, hiding its own tab button and showing the other
        /// two.
        /// </summary>
        public void SelectRank(byte rankType)
        {
            RankType = rankType;
            // Each type keeps its own ranking size and so its own scroll limits.
            RankCount = RankCounts[rankType];
            // Example: 147 entries give 254 / 127 = 2 pixels per row, while 20 or fewer entries
            // give 0 and no scrolling range.
            GapPerRow = RankCount > 20 ? (float)ScrollHeight / (RankCount - 20) : 0;
            for (int i = 0; i < Rows.Count(); i++)
            {
                // Clear hides each row, and a row shows again only when UpdateRanks fills it, so
                // rows past the end of a short list stay hidden.
                Rows[i].Clear();
            }

            RowOffset = 0;

            UpdateRanks();


            NormalButton.Visible = rankType != 0;
            ShinyButton.Visible = rankType != 1;
            TotalButton.Visible = rankType != 2;
        }

        /// <summary>
        /// Fills row i with entry RowOffset + i, numbered from 1, and stops at the end of the list.
        /// Example: offset 5 puts the sixth entry in the top row, labelled 6.
        /// </summary>
        public void UpdateRanks()
        {
            for (int i = 0; i < Rows.Length; i++)
            {
                if (RowOffset + i >= RankList[RankType].Count) break;
                Rows[i].Update(RankList[RankType][RowOffset + i], RowOffset + i + 1);
            }
        }

        /// <summary>
        /// One ranking line showing rank, name, and normal, shiny and total points; clicking it
        /// inspects the player.
        /// </summary>
        public sealed class CardRankingRow : MirControl
        {
            public CardRankCharacterInfo Listing;
            public MirLabel RankLabel, NameLabel, NormalLabel, ShinyLabel, TotalLabel;
            public long Index;
            public CardRankingRow()
            {
                Sound = SoundList.ButtonA;
                BorderColour = Color.Lime;
                Visible = false;

                Click += (o, e) => Inspect();

                RankLabel = new MirLabel
                {
                    Location = new Point(25, 0),
                    AutoSize = true,
                    DrawFormat = TextFormatFlags.HorizontalCenter | TextFormatFlags.VerticalCenter,
                    Parent = this,
                    NotControl = true,
                };

                NameLabel = new MirLabel
                {
                    Location = new Point(104, 0),
                    AutoSize = true,
                    DrawFormat = TextFormatFlags.HorizontalCenter | TextFormatFlags.VerticalCenter,
                    Parent = this,
                    NotControl = true,
                };

                NormalLabel = new MirLabel
                {
                    Location = new Point(235, 0),
                    AutoSize = true,
                    DrawFormat = TextFormatFlags.HorizontalCenter | TextFormatFlags.VerticalCenter,
                    Parent = this,
                    NotControl = true,
                };

                ShinyLabel = new MirLabel
                {
                    Location = new Point(345, 0),
                    AutoSize = true,
                    DrawFormat = TextFormatFlags.HorizontalCenter | TextFormatFlags.VerticalCenter,
                    Parent = this,
                    NotControl = true,
                };

                TotalLabel = new MirLabel
                {
                    Location = new Point(445, 0),
                    AutoSize = true,
                    DrawFormat = TextFormatFlags.HorizontalCenter | TextFormatFlags.VerticalCenter,
                    Parent = this,
                    NotControl = true,
                };
            }
            /// <summary>
            /// Allows one inspect per 500 of CMain.Time, shared through GameScene.InspectTime. It
            /// stores the ID on the inspect dialog and flags the request as coming from a ranking.
            /// </summary>
            public void Inspect()
            {
                if (CMain.Time <= GameScene.InspectTime)
                    return;

                GameScene.InspectTime = CMain.Time + 500;

                MainDialog.InspectDialog.InspectID = (uint)Index;
                Network.Enqueue(new Inspect { ObjectID = (uint)Index, Ranking = true });
            }
            public void Clear()
            {
                Visible = false;
                NameLabel.Text = string.Empty;
                RankLabel.Text = string.Empty;
                NormalLabel.Text = string.Empty;
                ShinyLabel.Text = string.Empty;
                TotalLabel.Text = string.Empty;
            }

            /// <summary>
            /// Colours the whole line by rank: 1 gold, 2 silver, 3 rosy brown, the user's own line
            /// green, all others white. The checks run in that order, so a user in the top three
            /// keeps the medal colour. Rows are reused while scrolling, so each case sets all five
            /// labels.
            /// </summary>
            public void Update(CardRankCharacterInfo listing, int RankIndex)
            {
                Listing = listing;

                RankLabel.Text = RankIndex.ToString();
                NormalLabel.Text = Listing.NormalPoints.ToString();
                ShinyLabel.Text = Listing.ShinyPoints.ToString();
                TotalLabel.Text = Listing.TotalPoints.ToString();
                NameLabel.Text = listing.Name;
                Index = listing.PlayerId;

                if (RankLabel.Text == "1")
                {
                    RankLabel.ForeColour = Color.Gold;
                    NameLabel.ForeColour = Color.Gold;
                    NormalLabel.ForeColour = Color.Gold;
                    ShinyLabel.ForeColour = Color.Gold;
                    TotalLabel.ForeColour = Color.Gold;
                }
                else if (RankLabel.Text == "2")
                {
                    RankLabel.ForeColour = Color.Silver;
                    NameLabel.ForeColour = Color.Silver;
                    NormalLabel.ForeColour = Color.Silver;
                    ShinyLabel.ForeColour = Color.Silver;
                    TotalLabel.ForeColour = Color.Silver;
                }
                else if (RankLabel.Text == "3")
                {
                    RankLabel.ForeColour = Color.RosyBrown;
                    NameLabel.ForeColour = Color.RosyBrown;
                    NormalLabel.ForeColour = Color.RosyBrown;
                    ShinyLabel.ForeColour = Color.RosyBrown;
                    TotalLabel.ForeColour = Color.RosyBrown;
                }
                else if (NameLabel.Text == GameScene.User.Name)
                {
                    RankLabel.ForeColour = Color.Green;
                    NameLabel.ForeColour = Color.Green;
                    NormalLabel.ForeColour = Color.Green;
                    ShinyLabel.ForeColour = Color.Green;
                    TotalLabel.ForeColour = Color.Green;
                }
                else if (Convert.ToInt32(RankLabel.Text) > 3)
                {
                    RankLabel.ForeColour = Color.White;
                    NameLabel.ForeColour = Color.White;
                    NormalLabel.ForeColour = Color.White;
                    ShinyLabel.ForeColour = Color.White;
                    TotalLabel.ForeColour = Color.White;
                }
                Visible = true;
            }
        }
            
    }
}
