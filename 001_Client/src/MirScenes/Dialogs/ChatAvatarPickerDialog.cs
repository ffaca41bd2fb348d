/*
 * Shows a movable, centred dialog with sixteen click zones in a four-by-four grid, and paints the
 * chat-bubble avatar for each occupied zone on the current page. The avatar list is fetched once
 * when the dialog is built, and _page chooses which run of sixteen entries is shown.
 * GetAvatarAtSlot maps a zone to an entry and returns 0 past the end of the list. Paging by button
 * or by the Left and Right keys goes through ChangePage, which updates the arrows and the green
 * ring around the saved avatar. Clicking a valid face saves it, queues a packet to the server,
 * updates the chat dialog, raises AvatarSelected and hides the dialog.
 */
using System;
using System.Drawing;
using System.Windows.Forms;
using Client.MirControls;
using Client.MirGraphics;
using Client.MirNetwork;
using Client.MirSounds;

namespace Client.MirScenes.Dialogs
{
    /// <summary>
    /// Paged 4×4 grid of chat-bubble avatar faces drawn from Prguse.
    /// Clicking a face updates Settings.ChatBubbleAvatar and sends ChangeChatBubbleAvatar to the server.
    /// Indices come from Globals.GetChatBubbleAvatarIndices.
    /// </summary>
    public sealed class ChatAvatarPickerDialog : MirImageControl
    {
        private const int FrameIndex = 1072;
        private const int Columns = 4;
        private const int Rows = 4;
        /// <summary>
        /// Slot i sits at column i % 4 and row i / 4.
        /// </summary>
        private const int PageSize = Columns * Rows; // 16

        /// <summary>
        /// Each step is one pixel more than the slot size, leaving a one-pixel gap between slots;
        /// slot 5 (column 1, row 1) lands at (16+35, 16+33) = (51, 49).
        /// </summary>
        private const int SlotX0 = 16;
        private const int SlotY0 = 16;
        private const int SlotWidth = 34;
        private const int SlotHeight = 32;
        private const int SlotStepX = 35;
        private const int SlotStepY = 33;

        /// <summary>
        /// Read once in the constructor and not refreshed while the dialog lives.
        /// </summary>
        private readonly int[] _avatars;
        private MirButton _prevButton;
        private MirButton _nextButton;
        private MirButton _closeButton;
        /// <summary>
        /// Zero-based page number; Show clamps it and ChangePage rejects moves outside
        /// 0..PageCount-1.
        /// </summary>
        private int _page;

        private int PageCount
        {
            get
            {
                // Ceiling division with a floor of one page: 17 avatars give (17+15)/16 = 2 pages,
                // and an empty list gives 0, raised to 1.
                return Math.Max(1, (_avatars.Length + PageSize - 1) / PageSize);
            }
        }

        /// <summary>
        /// Fires after the local player confirms an avatar selection.
        /// </summary>
        public event Action<int> AvatarSelected;

        /// <summary>
        /// Click zones — invisible MirControl overlaid per slot so clicks route correctly.
        /// </summary>
        private readonly MirControl[] _slots = new MirControl[PageSize];

        public ChatAvatarPickerDialog()
        {
            _avatars = Globals.GetChatBubbleAvatarIndices();

            Library = Libraries.Title;
            Index = FrameIndex;

            var sz = Libraries.Title.GetSize(FrameIndex);
            // Falls back to 170×180 when the frame reports an empty size; the centring and the
            // close button's position both use this Size.
            Size = sz.IsEmpty ? new Size(170, 180) : sz;
            Location = new Point(
                (Settings.ScreenWidth - Size.Width) / 2,
                (Settings.ScreenHeight - Size.Height) / 2);
            Movable = true;
            Sort = true;
            Visible = false;

            // The zones are built once; what each one shows depends on _page when it is drawn.
            for (int i = 0; i < PageSize; i++)
            {
                int col = i % Columns;
                int row = i / Columns;
                // Each lambda captures this per-iteration copy; capturing the loop variable i
                // would leave every handler seeing its final value.
                int slotIndex = i;

                var slot = new MirControl
                {
                    Parent = this,
                    Location = new Point(SlotX0 + col * SlotStepX, SlotY0 + row * SlotStepY),
                    Size = new Size(SlotWidth, SlotHeight),
                    NotControl = false,
                };

                slot.AfterDraw += (o, e) =>
                {
                    var s = o as MirControl;
                    if (s == null) return;
                    // The lookup runs on every draw, so a page change shows new faces without
                    // rebuilding the zones.
                    int avatar = GetAvatarAtSlot(slotIndex);
                    // Nothing is drawn unless the value passes IsValidChatBubbleAvatar; zones past
                    // the end of the list yield 0.
                    if (!Globals.IsValidChatBubbleAvatar(avatar))
                        return;
                    // Draw directly from Prguse at avatar index.
                    Libraries.Prguse.Draw(avatar, s.DisplayLocation, new Size(SlotWidth, SlotHeight), Color.White);
                };

                slot.Click += (o, e) => ClickSlot(slotIndex);

                _slots[i] = slot;
            }

            _prevButton = new MirButton
            {
                Parent = this,
                Library = Libraries.Title,
                Index = 926,
                HoverIndex = 927,
                PressedIndex = 928,
                Location = new Point(62, 149),
                Sound = SoundList.ButtonA,
            };
            _prevButton.Click += (_, __) => ChangePage(-1);

            _nextButton = new MirButton
            {
                Parent = this,
                Library = Libraries.Title,
                Index = 929,
                HoverIndex = 930,
                PressedIndex = 931,
                Location = new Point(91, 149),
                Sound = SoundList.ButtonA,
            };
            _nextButton.Click += (_, __) => ChangePage(1);

            _closeButton = new MirButton
            {
                Parent = this,
                Library = Libraries.Prguse2,
                Index = 360,
                HoverIndex = 361,
                PressedIndex = 362,
                Location = new Point(Math.Max(0, Size.Width - 20), 2),
                Sound = SoundList.ButtonA,
            };
            _closeButton.Click += (_, __) => Hide();

            // Runs after both arrow buttons exist, so their initial visibility matches the page
            // count.
            UpdateArrowState();
        }

        private void ClickSlot(int slotIndex)
        {
            int avatar = GetAvatarAtSlot(slotIndex);
            if (!Globals.IsValidChatBubbleAvatar(avatar))
                return;
            SelectAvatar(avatar);
        }

        private int GetAvatarAtSlot(int slotIndex)
        {
            if (slotIndex < 0 || slotIndex >= PageSize)
                return 0;

            // Page 1, slot 3 gives offset 16 + 3 = 19.
            int avatarOffset = (_page * PageSize) + slotIndex;
            if (avatarOffset < 0 || avatarOffset >= _avatars.Length)
                return 0;

            return _avatars[avatarOffset];
        }

        private void ChangePage(int delta)
        {
            int next = _page + delta;
            // Moves off either end are ignored, so pressing Right on the last page does nothing.
            if (next < 0 || next >= PageCount)
                return;

            _page = next;
            UpdateArrowState();
            // The saved avatar may move onto or off the visible page, so the rings are recomputed.
            RefreshSelectionBorders();
        }

        private void UpdateArrowState()
        {
            if (_prevButton != null)
            {
                // With a single page both arrows are hidden; otherwise each is disabled at its own
                // end.
                _prevButton.Visible = PageCount > 1;
                _prevButton.Enabled = _page > 0;
            }

            if (_nextButton != null)
            {
                _nextButton.Visible = PageCount > 1;
                _nextButton.Enabled = _page < PageCount - 1;
            }
        }

        /// <summary>Apply avatar index (Prguse), persist in settings, notify server + chat preview.</summary>
        private void SelectAvatar(int avatarIndex)
        {
            if (!Globals.IsValidChatBubbleAvatar(avatarIndex))
                return;

            // Saved to settings before the packet is queued, the chat preview is updated and
            // listeners are notified.
            Settings.ChatBubbleAvatar = avatarIndex;
            Settings.Save();
            Network.Enqueue(new ClientPackets.ChangeChatBubbleAvatar { AvatarIndex = avatarIndex });
            GameScene.Scene?.ChatDialog?.UpdateOwnAppearance(Settings.ChatBubbleColour, avatarIndex);
            AvatarSelected?.Invoke(avatarIndex);
            RefreshSelectionBorders();
            Hide();
        }

        /// <summary>Refresh green border rings around the currently selected avatar slot.</summary>
        public void RefreshSelectionBorders()
        {
            if (_slots == null) return;
            for (int i = 0; i < _slots.Length; i++)
            {
                if (_slots[i] == null) continue;
                int avatar = GetAvatarAtSlot(i);
                // A slot is ringed only when its value is valid and equals the saved avatar.
                bool isSelected = Globals.IsValidChatBubbleAvatar(avatar) && avatar == Settings.ChatBubbleAvatar;
                _slots[i].Border = isSelected;
                _slots[i].BorderColour = Color.LimeGreen;
            }
        }

        public override void Show()
        {
            // Showing an already open dialog leaves the current page unchanged.
            if (Visible) return;
            int pos = Array.IndexOf(_avatars, Settings.ChatBubbleAvatar);
            // Opens on the page that holds the saved avatar: position 20 gives page 1, and an
            // avatar not in the list gives page 0.
            _page = pos >= 0 ? pos / PageSize : 0;
            // The clamps keep _page within 0..PageCount-1.
            if (_page >= PageCount)
                _page = PageCount - 1;
            if (_page < 0)
                _page = 0;
            UpdateArrowState();
            RefreshSelectionBorders();
            // Opened from the options dialog, which a click has just brought to the front.
            BringToFront();
            Visible = true;
        }

        public override void Hide()
        {
            if (!Visible) return;
            Visible = false;
        }

        public void Toggle()
        {
            if (Visible) Hide(); else Show();
        }

        public override void OnKeyDown(KeyEventArgs e)
        {
            // The base handler gets the key first; a key it marks handled is not used here.
            base.OnKeyDown(e);
            if (e.Handled) return;

            // Escape, Left and Right act only while the dialog is visible, and each marks the key
            // handled.
            if (e.KeyCode == Keys.Escape && Visible)
            {
                e.Handled = true;
                Hide();
                return;
            }

            if (e.KeyCode == Keys.Left && Visible)
            {
                e.Handled = true;
                ChangePage(-1);
                return;
            }

            if (e.KeyCode == Keys.Right && Visible)
            {
                e.Handled = true;
                ChangePage(1);
                return;
            }
        }
    }
}
