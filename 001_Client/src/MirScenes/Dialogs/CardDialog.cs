/*
 * Shows the player's card collections as a scrollable, expandable list on the left, and the cards
 * of one chosen set as images on the right, with a reward button and a ranking-points label.
 * BuildLabels makes one CollectionLabel per collection, and each CollectionLabel holds a SetLabel
 * per set and per shiny variant. RefreshList then lays these out in lines of 14 pixels and decides
 * which lines fall in the 28-line window that starts at LineOffset. Clicking a SetLabel calls
 * ShowSet, which rebuilds the card images and stores the set for the reward button and
 * RefreshCards. Throughout, a shiny variant is told apart by adding 10000 to a card or set index.
 */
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
    public sealed class CardDialog : MirImageControl
    {
        public MirButton CloseButton, RewardButton, ScrollBarUp, ScrollBarDown, ScrollBarBody, RankingButton;

        /// <summary>
        /// The set label currently drawn in red as the selection. It is static so that every
        /// SetLabel's click handler can restore the previous label's colour, and Dispose clears it.
        /// </summary>
        public static SetLabel OldLabel;
        private MirLabel PointsLabel;
        /// <summary>
        /// Set shown on the right. It stays null until a set label is clicked, which RefreshCards
        /// checks before redrawing.
        /// </summary>
        private SetLabel currentSet;

        /// <summary>
        /// The list shows 28 lines of 14 pixels each. 344 is the travel of the scroll thumb, from Y
        /// 101 to Y 445.
        /// </summary>
        private const int MaxLineCount = 28, ScrollBarHeight = 344;

        /// <summary>
        /// LineOffset is the first list line shown. Every RefreshList recomputes LineCount as one
        /// line per collection plus one line per set of each expanded collection.
        /// </summary>
        private int LineOffset, LineCount;

        List<CollectionLabel> collectionLabels = new List<CollectionLabel>();
        List<MirImageControl> cards = new List<MirImageControl>();

        public CardDialog()
        {
            Index = 0;
            Library = Libraries.CardDeck;
            
            Movable = false;            
            Size = new Size(930, 615);            
            Location = TopLeft;
            Sort = true;

            CloseButton = new MirButton
            {
                HoverIndex = 361,
                Index = 360,
                Location = new Point(Size.Width - 30, 6),
                Library = Libraries.Prguse2,
                Parent = this,
                PressedIndex = 362,
                Sound = SoundList.ButtonA,
            };
            CloseButton.Click += (o, e) => Hide();

            RewardButton = new MirButton
            {
                HoverIndex = 845,
                Index = 844,
                Location = new Point(185, Size.Height - 38),
                Library = Libraries.Title,
                Parent = this,
                PressedIndex = 846,
                Sound = SoundList.ButtonA,
                Visible = false,
            };
            // Sends the set index with 10000 added for a shiny set; RewardCollected receives the
            // same encoding back.
            RewardButton.Click += (o, e) => 
            Network.Enqueue(new CollectCardReward { Set = currentSet.Set.Index + (currentSet.Shiny ? 10000 : 0) });

            ScrollBarUp = new MirButton
            {
                HoverIndex = 198,
                Index = 197,
                Location = new Point(215, 86),
                Library = Libraries.Prguse2,
                Parent = this,
                PressedIndex = 199,
                Sound = SoundList.ButtonA,
            };
            ScrollBarUp.Click += (o, e) => ScrollUp();

            ScrollBarDown = new MirButton
            {
                HoverIndex = 208,
                Index = 207,
                Location = new Point(215, 466),
                Library = Libraries.Prguse2,
                Parent = this,
                PressedIndex = 209,
                Sound = SoundList.ButtonA,
            };
            ScrollBarDown.Click += (o, e) => ScrollDown();

            ScrollBarBody = new MirButton
            {
                HoverIndex = 206,
                Index = 205,
                Location = new Point(215, 101),
                Library = Libraries.Prguse2,
                Parent = this,
                PressedIndex = 206,
                Sound = SoundList.ButtonA,
            };
            ScrollBarBody.OnMoving += (o, e) => ScrollMove();

            PointsLabel = new MirLabel
            {
                AutoSize = true,
                Location = new Point(19, 8),
                Parent = this,
                NotControl = true,
            };

            RankingButton = new MirButton
            {
                HoverIndex = 824,
                Index = 823,
                Location = new Point(70, Size.Height - 38),
                Library = Libraries.Title,
                Parent = this,
                PressedIndex = 825,
                Sound = SoundList.ButtonA,
            };
            RankingButton.Click += (o, e) => GameScene.Scene.CardRankingDialog.Show();
        }

        /// <summary>
        /// Call after GameScene.CardCollections is loaded. Each call appends labels without
        /// removing earlier ones.
        /// </summary>
        public void BuildLabels()
        {
            foreach (CardCollection collection in GameScene.CardCollections)
                collectionLabels.Add(new CollectionLabel() { Collection = collection, Parent = this });

            RefreshList();
        }
        public void RefreshList()
        {

            LineCount = 0;

            for (int i = 0; i < collectionLabels.Count; i++)
            {
                // Lines above the window get a Y above 90 and lines below it go past the last row;
                // the test below hides the parts of both.
                collectionLabels[i].Location = new Point(34, 90 + (14 * (LineCount - LineOffset)));
                collectionLabels[i].Visible = true;

                if (LineCount < LineOffset || LineCount >= LineOffset + MaxLineCount)
                {
                    collectionLabels[i].label.Visible = false;
                    collectionLabels[i].expandButton.Visible = false;
                    collectionLabels[i].expandCollapseButton.Visible = false;
                }
                else
                {
                    collectionLabels[i].label.Visible = true;
                    // Shows only one of the two toggle buttons, matching the expanded state.
                    collectionLabels[i].expandButton.Visible = !collectionLabels[i].Expanded;
                    collectionLabels[i].expandCollapseButton.Visible = collectionLabels[i].Expanded;
                }

                // Recounts owned cards so the label text stays current after cards are gained.
                collectionLabels[i].CountCards();

                LineCount++;

                if (collectionLabels[i].Expanded)
                {
                    for (int j = 0; j < collectionLabels[i].SetLabels.Count; j++)
                    {
                        // Each set of an expanded collection takes one line and goes through the
                        // same window test.
                        collectionLabels[i].SetLabels[j].Visible = LineCount >= LineOffset && LineCount < LineOffset + MaxLineCount;
                        LineCount++;
                    }
                }
                else
                {
                    for (int j = 0; j < collectionLabels[i].SetLabels.Count; j++)
                        collectionLabels[i].SetLabels[j].Visible = false;
                }
            }

            // A collapse can leave the offset past the end of the shorter list.
            int maxOffset = System.Math.Max(0, LineCount - MaxLineCount);
            // Example: a list of 40 lines scrolled to offset 12 shrinks to 30 lines after a
            // collapse, so maxOffset is 2. The offset drops to 2, the thumb moves, and the list is
            // laid out again with the clamped offset. The second pass does not clamp again because
            // LineCount stays the same.
            if (LineOffset > maxOffset)
            {
                LineOffset = maxOffset;
                if (LineOffset > 0) RefreshScrollBar();
                else ScrollBarBody.Location = new Point(215, 101);
                RefreshList();
                return;
            }

            // The thumb can be dragged only when there are more lines than fit in the window.
            if (LineCount > MaxLineCount)
                ScrollBarBody.Movable = true;
            else ScrollBarBody.Movable = false;

            PointsLabel.Text = $"Ranking Points: {GameScene.User.CardPoints}";
            // Right-aligns the label 40 pixels from the right edge, using the width AutoSize gave
            // the new text.
            PointsLabel.Location = new Point(Size.Width - PointsLabel.Size.Width - 40, Size.Height - 17);
        }

        /// <summary>
        /// Redraws the shown set and the counts, so the view follows changes to the user's cards or
        /// rewards while a set is open.
        /// </summary>
        public void RefreshCards()
        {
            if (currentSet == null) return;
            ShowSet(currentSet);
            RefreshList();
        }

        /// <summary>
        /// Disposes the previous set's card images and builds new ones in columns of two: card n
        /// goes to column n / 2 and row n % 2. Example: the fifth card (n = 4) lands at X 251 + 144
        /// × 2 = 539, Y 75. An owned card shows its normal or shiny image from CardDeck. A card
        /// that is not owned, or is missing from CardInfoList, shows the set's BackImage from
        /// CardAnimation.
        /// </summary>
        public void ShowSet(SetLabel set)
        {
            bool shiny = set.Shiny;
            currentSet = set;

            for (int i = 0; i < cards.Count; i++)
                cards[i].Dispose();
            cards.Clear();

            int row = 0;
            foreach (int cardIndex in set.Set.Cards)
            {
                CardInfo card = GameScene.CardInfoList.FirstOrDefault(x => x.Index == cardIndex);
                // A shiny card counts as owned only when the user holds its index plus 10000.
                bool owned = card != null && GameScene.User.Cards.Contains(shiny ? card.Index + 10000 : card.Index);

                MirImageControl image = new MirImageControl()
                {
                    Index = (int)(owned ? (shiny ? card.ShinyImage : card.Image) : (uint)set.Set.BackImage),
                    Library = owned ? Libraries.CardDeck : Libraries.CardAnimation,
                    Location = new Point(251 + (144 * (row/2)), 75 + (210 * (row % 2))),
                    Parent = this,
                };
                cards.Add(image);

                row++;
            }

            // The button shows only while the reward for this exact variant is listed as
            // collectable.
            if (shiny)
                RewardButton.Visible = GameScene.User.CardRewards.Contains(set.Set.Index + 10000);
            else
                RewardButton.Visible = GameScene.User.CardRewards.Contains(set.Set.Index);
        }

        /// <summary>
        /// Steps down one line unless the last line is already in view.
        /// </summary>
        public void ScrollDown()
        {
            if (LineCount <= MaxLineCount) return;
            if (LineOffset + MaxLineCount >= LineCount) return;

            LineOffset++;
            RefreshScrollBar();
            RefreshList();
        }
        public void ScrollUp()
        {
            if (LineOffset == 0) return;

            LineOffset--;
            RefreshScrollBar();
            RefreshList();
        }

        /// <summary>
        /// Turns the dragged thumb position into a line offset. After clamping Y to 101..445, it
        /// takes the thumb's percentage of the 344-pixel travel and scales it by the number of
        /// lines that do not fit. Example: 48 lines and Y 273 give (172 / 344) × 100 = 50, then 50
        /// × (48 − 28) / 100 = 10, so the offset is 10.
        /// </summary>
        public void ScrollMove()
        {
            int location = ScrollBarBody.Location.Y;

            if (location < 101) location = 101;
            if (location > 445) location = 445;
            ScrollBarBody.Location = new Point(215, location);

            float LocationVariance = ((ScrollBarBody.Location.Y) - (101)) / (float)ScrollBarHeight * 100f;

            float cutOfVariance = (LineCount - MaxLineCount) / (float)100;
            LocationVariance *= cutOfVariance;

            LineOffset = (int)LocationVariance;

            RefreshList();
        }
        /// <summary>
        /// Does the reverse of ScrollMove, using integer division. Example: 48 lines give 344 / 20
        /// = 17 pixels per line, so offset 10 puts the thumb at Y 101 + 170 = 271.
        /// </summary>
        public void RefreshScrollBar()
        {
            int Change = (ScrollBarHeight / (LineCount - MaxLineCount)) * LineOffset;
            ScrollBarBody.Location = new Point(ScrollBarBody.Location.X, 101 + Change);
        }

        /// <summary>
        /// The server reply carries the same encoded index that was sent (+10000 for a shiny
        /// reward), so the button hides only on the view of that same variant.
        /// </summary>
        public void RewardCollected(int setIndex)
        {
            // Removes the reward from the user's list first, so a later ShowSet of this variant
            // also keeps the button hidden.
            GameScene.User.CardRewards.Remove(setIndex);

            if (currentSet.Set.Index + (currentSet.Shiny ? 10000 : 0) == setIndex)
                RewardButton.Visible = false;
        }

        public override void Show()
        {
            base.Show();
            // Rebuilds the list on each show so that counts and points reflect changes made while
            // the dialog was hidden.
            RefreshList();
        }

        /// <summary>
        /// Lets base handling run first; Escape closes the dialog only if nothing else handled the
        /// key.
        /// </summary>
        public override void OnKeyDown(KeyEventArgs e)
        {
            base.OnKeyDown(e);
            if (e.Handled)
            {
                return;
            }
            if (e.KeyCode == Keys.Escape && Visible)
            {
                e.Handled = true;
                this.Hide();
            }
        }

        protected override void Dispose(bool disposing)
        {
            base.Dispose(disposing);

            // Drops the static selection so a new dialog does not recolour a label of the disposed
            // one.
            OldLabel = null;
        }

        /// <summary>
        /// One collection line: a bold green name with an owned/total count and a toggle button,
        /// plus its SetLabels as children. Its height grows by 28 for each set found.
        /// </summary>
        private class CollectionLabel : MirControl
        {
            private CardCollection collection;
            public string name;
            private bool expanded;

            public MirButton expandButton, expandCollapseButton;
            public MirLabel label;
            public List<SetLabel> SetLabels = new List<SetLabel>();

            /// <summary>
            /// Assigning a collection builds its set labels. For each set index found in
            /// GameScene.CardSets, it adds a normal label and, unless the set has NoShinies, a
            /// shiny one, numbering them 14 pixels apart starting 14 down. Indices with no matching
            /// set are skipped. The labels start hidden, and RefreshList shows them while the
            /// collection is expanded.
            /// </summary>
            public CardCollection Collection
            {
                get { return collection; }
                set
                {
                    collection = value;
                    name = collection.Name;

                    int i = 0;
                    foreach (int index in collection.Sets)
                    {
                        CardSet set = GameScene.CardSets.FirstOrDefault(x => x.Index == index);
                        if (set != null)
                        {
                            i++;
                            SetLabels.Add(new SetLabel { Set = set, Parent = this, Location = new Point(2, 14 * i), Visible = false });
                            if (!set.NoShinies)
                            {
                                i++;
                                SetLabels.Add(new SetLabel { Set = set, Parent = this, Location = new Point(2, 14 * i), Visible = false, Shiny = true });
                            }
                            
                            Size = new Size(Size.Width, Size.Height + 28);
                        }
                    }
                }
            }
            /// <summary>
            /// Setting this swaps the two toggle buttons and lays out the whole dialog again
            /// through GameScene.Scene.CardDialog, so that dialog must exist before the property is
            /// set.
            /// </summary>
            public bool Expanded { get { return expanded; } set { expanded = value; if (value) { expandButton.Visible = false; expandCollapseButton.Visible = true; } else { expandButton.Visible = true; expandCollapseButton.Visible = false; } GameScene.Scene.CardDialog.RefreshList(); } }

            public CollectionLabel()
            {
                Size = new Size(100, 14);
                
                label = new MirLabel
                {
                    Parent = this,
                    AutoSize = true,
                    DrawFormat = TextFormatFlags.HorizontalCenter | TextFormatFlags.VerticalCenter,
                    Font = new Font(Settings.FontName, 9F, FontStyle.Bold),
                    Location = new Point(14, 0),
                    Sort = true,
                    Visible = true,
                    ForeColour = Color.Green,
                    OutLineColour = Color.Black
                };

                // This button and expandCollapseButton share one position, and only one of them is
                // visible at a time.
                expandButton = new MirButton
                {
                    Index = 22,
                    HoverIndex = 22,
                    Size = new Size(12, 11),
                    Location = new Point(4, 6),
                    Library = Libraries.Prguse,
                    Parent = this,
                    PressedIndex = 22,
                    Sound = SoundList.ButtonA,
                };

                expandButton.Click += (o, e) => Expanded = true;

                expandCollapseButton = new MirButton
                {
                    Index = 21,
                    HoverIndex = 21,
                    Size = new Size(12, 11),
                    Location = new Point(4, 6),
                    Library = Libraries.Prguse,
                    Parent = this,
                    PressedIndex = 21,
                    Sound = SoundList.ButtonA,
                    Visible = false,
                };

                expandCollapseButton.Click += (o, e) => Expanded = false;
            }

            /// <summary>
            /// Sums owned cards and card totals over every set label. A set with a shiny variant
            /// therefore counts twice in the collection's maximum.
            /// </summary>
            public void CountCards()
            {
                int count = 0, max = 0;

                foreach (SetLabel setLabel in SetLabels)
                {
                    count += setLabel.CountCards();
                    max += setLabel.Set.Cards.Count;
                }

                label.Text = $"{name}({count}/{max})";
            }
        }

        /// <summary>
        /// One line for a set, either normal (white) or shiny (gold, name between stars), showing
        /// owned/total cards. Clicking it marks it red and opens it in the dialog.
        /// </summary>
        public class SetLabel : MirControl
        {
            string name;
            CardSet set;
            MirLabel label;
            public int Count;

            private bool shiny;

            public CardSet Set
            {
                get
                {
                    return set;
                }
                set
                {
                    set = value;
                    name = " - " + set.Name;
                }
            }

            /// <summary>
            /// Set must be assigned before this, because the shiny name uses set.Name; the
            /// initializers above assign Set first. Only a change to true recolours and renames the
            /// label.
            /// </summary>
            public bool Shiny
            {
                get { return shiny; }
                set
                {
                    if (value == shiny) return;
                    shiny = value;

                    if (shiny)
                    {
                        label.ForeColour = Color.Gold;
                        name = " - *" + set.Name + "*";
                    }
                }
            }

            public SetLabel()
            {
                Size = new Size(200, 40);

                label = new MirLabel
                {
                    Parent = this,
                    AutoSize = true,
                    Font = new Font(Settings.FontName, 9F, FontStyle.Regular),
                    Visible = true,
                    ForeColour = Color.White,
                    OutLineColour = Color.Black
                };

                // Restores the previous selection to its base colour before marking this one, so
                // at most one label is red.
                label.Click += (o, e) =>
                {
                    if (OldLabel != null)
                    {
                        OldLabel.label.ForeColour = OldLabel.Shiny ? Color.Gold : Color.White;

                    }

                    OldLabel = this;
                    label.ForeColour = Color.Red;

                    GameScene.Scene.CardDialog.ShowSet(this);
                };
            }

            /// <summary>
            /// Counts the set's cards that the user owns, using index + 10000 for the shiny
            /// variant. It writes name(count/total) to the label and returns the count for the
            /// collection's sum.
            /// </summary>
            public int CountCards()
            {
                Count = 0;
                foreach (int cardIndex in Set.Cards)
                {
                    if (!Shiny) { if (GameScene.User.Cards.Contains(cardIndex)) Count++; }
                    else if (GameScene.User.Cards.Contains(cardIndex + 10000)) Count++;
                }                
                label.Text = $"{name}({Count}/{Set.Cards.Count})";
                return Count;
            }
        }
    }
}
