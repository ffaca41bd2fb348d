/*
 * Lets the player choose a cosmetic wardrobe item for each category. Category buttons set
 * SelectedCategory, whose setter repaints the buttons and rebuilds the item grid from
 * GameScene.ItemInfoList. The grid keeps wardrobe items whose type matches the category and whose
 * gender requirement fits the user. Slot 0 is a fixed "Nothing" entry that unequips, and slots
 * 1..119 hold items, greyed unless their index is in GameScene.WardrobeUnlocks. Confirming a
 * choice enqueues EquipWardrobe and moves the tick at once, and RefreshItems later rereads the
 * equipped item from the user.
 */
using System;
using System.Drawing;
using System.Linq;
using System.Windows.Forms;
using Client.MirControls;
using Client.MirGraphics;
using Client.MirNetwork;
using Client.MirSounds;
using Client.MirUtils;
using C = ClientPackets;

namespace Client.MirScenes.Dialogs
{
    public sealed class WardrobeDialog : MirImageControl
    {
        private MirButton[] CategoryButtons;
        public MirButton CloseButton;

        /// <summary>
        /// Assigning the current value does nothing; a new value refreshes the buttons and then the
        /// items. The backing field starts at -1, so the constructor's assignment of 0 triggers the
        /// first refresh.
        /// </summary>
        public int SelectedCategory
        {
            get { return selectedCategory; }
            set
            {
                if (selectedCategory == value)
                    return;

                selectedCategory = value;

                RefreshButtons();
                RefreshItems();
            }
        }

        private int selectedCategory = -1;

        /// <summary>
        /// Slot 0 is the unequip entry and slots 1..119 show items; TickIcons[i] is the overlay for
        /// ItemImages[i].
        /// </summary>
        private MirImageControl[] ItemImages = new MirImageControl[120];
        private MirImageControl[] TickIcons = new MirImageControl[120];
        /// <summary>
        /// Item index equipped in the current category, or -1 when none. Because slot 0's Tag is
        /// also -1, slot 0 gets the tick when nothing is equipped.
        /// </summary>
        private int currentEquippedIndex = -1;

        /// <summary>
        /// Wardrobe slot that shows only the item (scaled to fit the frame) — not Libraries.Items' baked 80×80 cell.
        /// </summary>
        private sealed class WardrobeItemSlot : MirImageControl
        {
            /// <summary>
            /// Size and TrueSize both report this cell size, so the slot keeps its 47×47 layout
            /// whatever image is assigned.
            /// </summary>
            private Size _cellSize;
            /// <summary>
            /// Leaves 2 pixels on each side, so a 47-pixel cell fits bounds up to 43 pixels before
            /// scaling.
            /// </summary>
            private const int Padding = 2;

            public WardrobeItemSlot(Size cellSize)
            {
                _cellSize = cellSize;
                base.Size = cellSize;
            }

            public override Size Size
            {
                get { return _cellSize; }
                set
                {
                    _cellSize = value;
                    base.Size = value;
                }
            }

            public override Size TrueSize => _cellSize;

            /// <summary>
            /// Draws the image so the rectangle from GetTrueBounds is centred in the cell. A
            /// rectangle that fits the padded area is drawn unscaled, using Blending or Opacity.
            /// Otherwise the whole image is scaled until that rectangle fills the padded area.
            /// DXManager's grayscale state is saved first and restored on every exit that follows.
            /// </summary>
            protected internal override void DrawControl()
            {
                if (!DrawImage || Library == null || Index < 0)
                    return;

                Rectangle mask = Library.GetTrueBounds(Index);
                if (mask.Width <= 0 || mask.Height <= 0)
                    return;

                bool prevGrayScale = DXManager.GrayScale;
                if (GrayScale)
                    DXManager.SetGrayscale(true);

                Point dest = DisplayLocationWithoutOffSet;
                int maxW = Math.Max(1, _cellSize.Width - Padding * 2);
                int maxH = Math.Max(1, _cellSize.Height - Padding * 2);

                if (mask.Width <= maxW && mask.Height <= maxH)
                {
                    // For bounds 30×20 at (25, 30), x is dest.X + 8 - 25, so the image shifts left
                    // by 25 and its bounded pixels start 8 pixels into the cell.
                    Point at = new Point(
                        dest.X + (_cellSize.Width - mask.Width) / 2 - mask.X,
                        dest.Y + (_cellSize.Height - mask.Height) / 2 - mask.Y);

                    if (Blending)
                        Library.DrawBlend(Index, at, ForeColour, false, BlendingRate);
                    else
                        Library.Draw(Index, at, ForeColour, false, Opacity);
                }
                else
                {
                    Size sheet = Library.GetSize(Index);
                    if (sheet.Width <= 0 || sheet.Height <= 0)
                    {
                        // Restores grayscale before leaving early, since it may already have been
                        // switched on above.
                        if (GrayScale)
                            DXManager.SetGrayscale(prevGrayScale);
                        return;
                    }

                    // For 60×40 bounds and 43×43 room, scale is min(0.717, 1.075) = 0.717, so the
                    // bounds draw at about 43×29. The offsets scale by the same factor to keep
                    // them centred.
                    float scale = Math.Min((float)maxW / mask.Width, (float)maxH / mask.Height);
                    int drawW = Math.Max(1, (int)Math.Round(sheet.Width * scale));
                    int drawH = Math.Max(1, (int)Math.Round(sheet.Height * scale));
                    int maskW = Math.Max(1, (int)Math.Round(mask.Width * scale));
                    int maskH = Math.Max(1, (int)Math.Round(mask.Height * scale));
                    int maskX = (int)Math.Round(mask.X * scale);
                    int maskY = (int)Math.Round(mask.Y * scale);

                    Point at = new Point(
                        dest.X + (_cellSize.Width - maskW) / 2 - maskX,
                        dest.Y + (_cellSize.Height - maskH) / 2 - maskY);

                    Library.Draw(Index, at, new Size(drawW, drawH), ForeColour);
                }

                if (GrayScale)
                    DXManager.SetGrayscale(prevGrayScale);
            }
        }

        /// <summary>
        /// Category buttons and slots are built before SelectedCategory = 0, because its setter
        /// uses both.
        /// </summary>
        public WardrobeDialog()
        {
            Index = 234;
            Library = Libraries.CustomUI;
            Movable = true;
            Size = new System.Drawing.Size(681, 652);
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
            // Closing with the button also hides the character dialog, while Escape hides only
            // this one.
            CloseButton.Click += (o, e) =>
            {
                Hide();
                GameScene.Scene.CharacterDialog.Hide();
            };

            CreateCategoryButtons();
            CreateItemImages();
            SelectedCategory = 0;
        }

        public override void OnKeyDown(KeyEventArgs e)
        {
            base.OnKeyDown(e);
            if (e.Handled)
                return;

            if (e.KeyCode == Keys.Escape && Visible)
            {
                e.Handled = true;
                Hide();
            }
        }

        private void CreateCategoryButtons()
        {
            // Creates one button per entry in Globals.WardrobeCategories, stacked 32 pixels apart
            // from y 40 (button 2 sits at y 104). Each handler captures its own index.
            CategoryButtons = new MirButton[Globals.WardrobeCategories.Length];
            for (int i = 0; i < CategoryButtons.Length; i++)
            {
                int capture = i;
                CategoryButtons[i] = new MirButton
                {
                    Size = new Size(164, 32),
                    Location = new Point(4, 40 + 32 * i),
                    Library = Libraries.CustomUI,
                    Parent = this,
                    Sound = SoundList.ButtonA,
                    CenterText = true,
                    Text = TranslationManager.TranslateIfEnabled(
                        Functions.AddSpacesToSentence(Globals.WardrobeCategories[i].ToString()),
                        Settings.TranslateWardrobe),
                };
                CategoryButtons[i].Click += (o, e) => SelectedCategory = capture;
            }
        }

        private void CreateItemImages()
        {
            // The fixed unequip slot is placed apart from the grid, and its Tag of -1 matches the
            // unequipped state.
            ItemImages[0] = new MirImageControl
            {
                Size = new Size(47, 47),
                Location = new Point(202, 65),
                Library = Libraries.CustomUI,
                Index = 237,
                Parent = this,
                Visible = true,
                Hint = TranslationManager.TranslateIfEnabled("Nothing", Settings.TranslateWardrobe),
                Tag = -1,
            };
            ItemImages[0].Click += (o, e) =>
            {
                MirMessageBox messageBox = new MirMessageBox("Unequip Wardrobe?", MirMessageBoxButtons.YesNo);
                messageBox.YesButton.Click += (o1, e1) =>
                {
                    Network.Enqueue(new C.EquipWardrobe
                    {
                        Slot = Globals.WardrobeCategories[SelectedCategory],
                        ItemIndex = -1
                    });
                    // The message box is disposed after the packet is queued, and the tick moves
                    // immediately without waiting for the server.
                    messageBox.Dispose();
                    currentEquippedIndex = -1;
                    UpdateTickIcons();
                };
                messageBox.Show();
            };
            TickIcons[0] = new MirImageControl
            {
                Library = Libraries.Prguse,
                Index = 3082,
                Location = new Point(-4, -4),
                Parent = ItemImages[0],
                NotControl = true,
                Visible = false
            };

            for (int i = 1; i < ItemImages.Length; i++)
            {
                // Ten slots per row from (200, 70) in 47-pixel steps: slot 1 at (247, 70), slot 10
                // at (200, 117), slot 119 at (623, 587).
                ItemImages[i] = new WardrobeItemSlot(new Size(47, 47))
                {
                    Location = new Point(200 + i % 10 * 47, 70 + i / 10 * 47),
                    Library = Libraries.Items,
                    Parent = this,
                    GrayScale = true,
                    Visible = false,
                };
                ItemImages[i].Click += (o, e) =>
                {
                    MirImageControl image = (MirImageControl)o;

                    // Greyed slots ignore clicks; Tag holds the item index that RefreshItems
                    // stored.
                    if (!image.GrayScale)
                    {
                        int index = image.Tag;

                        ItemInfo item = GameScene.ItemInfoList.FirstOrDefault(x => x.Index == index);

                        if (item == null) return;

                        MirMessageBox messageBox = new MirMessageBox("Use " + item.FriendlyName + "?", MirMessageBoxButtons.YesNo);

                        messageBox.YesButton.Click += (o1, e1) =>
                        {
                            Network.Enqueue(new C.EquipWardrobe
                            {
                                Slot = Globals.WardrobeCategories[SelectedCategory],
                                ItemIndex = index
                            });
                            messageBox.Dispose();
                            currentEquippedIndex = index;
                            UpdateTickIcons();
                        };
                        messageBox.Show();
                    }
                };
                TickIcons[i] = new MirImageControl
                {
                    Library = Libraries.Prguse,
                    Index = 3082, // CheckedBox icon
                    Location = new Point(-2, -9), // align as top-left overlay
                    Parent = ItemImages[i],
                    NotControl = true,
                    Visible = false
                };
            }
        }

        private void RefreshButtons()
        {
            // The selected category's button gets graphic 236 and all others 235.
            for (int i = 0; i < CategoryButtons.Length; i++)
                CategoryButtons[i].Index = SelectedCategory == i ? 236 : 235;
        }

        /// <summary>
        /// Returns false when there is no user, or when the gender is neither male nor female.
        /// </summary>
        private bool HasRequiredGender(ItemInfo i)
        {
            if (GameScene.User == null)
                return false;

            switch (GameScene.User.Gender)
            {
                case MirGender.Male:
                    return i.RequiredGender.HasFlag(RequiredGender.Male);
                case MirGender.Female:
                    return i.RequiredGender.HasFlag(RequiredGender.Female);
            }

            return false;
        }

        public void RefreshItems()
        {
            // Keeps wardrobe items whose type matches the selected category and that the user's
            // gender may wear, in ItemInfoList order.
            var items = GameScene.ItemInfoList.Where(x => x.Wardrobe && x.Type == Functions.ItemTypeByWardrobeCategory(Globals.WardrobeCategories[SelectedCategory]) && HasRequiredGender(x)).ToList();

            // Clears every item slot first so slots left over from a larger category disappear.
            for (int i = 1; i < ItemImages.Length; i++)
            {
                ItemImages[i].Visible = false;
                ItemImages[i].Tag = -1;
                ItemImages[i].Hint = "";
            }
            // Item i goes to slot i + 1; items past the 119th are not shown.
            for (int i = 0; i < items.Count && i + 1 < ItemImages.Length; i++)
            {
                int slot = i + 1;
                ItemImages[slot].Index = items[i].Image;
                ItemImages[slot].Visible = true;
                ItemImages[slot].Hint = TranslationManager.TranslateIfEnabled(
                    items[i].WardrobeToolTip,
                    Settings.TranslateWardrobe);
                // Items not yet unlocked are greyed, which also makes their clicks do nothing.
                ItemImages[slot].GrayScale = !GameScene.WardrobeUnlocks.Contains(items[i].Index);
                ItemImages[slot].Tag = items[i].Index;
            }

            if (GameScene.User?.WardrobeEquipment != null)
            {
                int catIdx = (int)Globals.WardrobeCategories[SelectedCategory];
                // WardrobeEquipment is indexed by the category's enum value, and an empty entry
                // gives -1.
                currentEquippedIndex = GameScene.User.WardrobeEquipment[catIdx]?.Index ?? -1;
            }
            else
            {
                currentEquippedIndex = -1;
            }

            UpdateTickIcons();
        }

        /// <summary>
        /// Shows the tick only on visible slots whose Tag equals currentEquippedIndex and raises
        /// each visible slot's tick above the slot's image.
        /// </summary>
        public void UpdateTickIcons()
        {
            for (int i = 0; i < ItemImages.Length; i++)
            {
                if (TickIcons[i] != null && ItemImages[i] != null)
                {
                    if (ItemImages[i].Visible)
                    {
                        int itemIndex = ItemImages[i].Tag;
                        TickIcons[i].Visible = itemIndex == currentEquippedIndex;
                        TickIcons[i].BringToFront();
                    }
                    else
                    {
                        TickIcons[i].Visible = false;
                    }
                }
            }
        }

        public override void Show()
        {
            // Rebuilds the grid from current game state each time the dialog opens.
            RefreshItems();
            UpdateTickIcons();
            base.Show();
        }

        protected override void Dispose(bool disposing)
        {
            base.Dispose(disposing);
        }
    }
}
