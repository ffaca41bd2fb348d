/*
 * Friends and blacklist window. Friends holds every entry; Update filters it by Blocked to match
 * the selected list, clamps the scroll and fills the ten rows. Clicking a row selects its name,
 * and Remove queues a RemoveFriend for that name. ApplyEmbeddedSocialLayout saves the standalone
 * location and moves the window to (0, 0); RestoreStandaloneLayout puts the saved location back.
 */
using System;
using System.Collections.Generic;
using System.Drawing;
using System.Linq;
using Client.MirControls;
using Client.MirGraphics;
using Client.MirNetwork;
using Client.MirSounds;
using ServerPackets;

namespace Client.MirScenes.Dialogs
{
    /// <summary>
    /// The friends and blacklist window. The social window embeds it in its first tab and picks which
    /// of the two lists it shows. Online players are green; a clicked row can be removed.
    /// </summary>
    public sealed class FriendDialog : MirImageControl
    {
        public MirButton CloseButton, RemoveButton;
        public MirLabel TitleLabel, FriendLabel, BlacklistLabel;
        public MirLabel[] Rows = new MirLabel[10];
        public bool IsBlacklistSelected, EmbeddedInSocialLayout;
        public List<FriendEntry> Friends = new List<FriendEntry>();
        private Point _standaloneLocation;
        /// <summary>
        /// Selection is kept by name, so it survives scrolling and refreshes unless Update is asked
        /// to clear it.
        /// </summary>
        private string _selectedName;
        private int _scroll;

        public FriendDialog()
        {
            Size = new Size(260, 380);
            Location = new Point(Settings.ScreenWidth - 280, 80);
            Movable = true;
            Sort = true;
            TitleLabel = new MirLabel { Parent = this, Location = new Point(10, 8), Size = new Size(200, 16), AutoSize = false, NotControl = true };
            FriendLabel = new MirLabel { Parent = this, Location = new Point(10, 30), Size = new Size(80, 16), AutoSize = false, Text = "Friends", NotControl = true };
            BlacklistLabel = new MirLabel { Parent = this, Location = new Point(100, 30), Size = new Size(80, 16), AutoSize = false, Text = "Blacklist", NotControl = true };
            CloseButton = new MirButton { Index = 360, HoverIndex = 361, PressedIndex = 362, Library = Libraries.Prguse2, Parent = this, Location = new Point(Size.Width - 24, 6), Sound = SoundList.ButtonA };
            CloseButton.Click += (o, e) => Hide();
            for (int i = 0; i < Rows.Length; i++)
            {
                MirLabel row = Rows[i] = new MirLabel { Parent = this, Location = new Point(30, 50 + i * 20), Size = new Size(204, 18), AutoSize = false };
                // Selects the row's text and redraws, keeping the selection.
                row.Click += (o, e) => { _selectedName = row.Text; Update(false); };
            }
            // The wheel scrolls a list longer than the rows.
            MouseWheel += (o, e) => { _scroll = Math.Max(0, _scroll - Math.Sign(e.Delta)); Update(false); };
            RemoveButton = new MirButton { Index = 105, HoverIndex = 106, PressedIndex = 104, Library = Libraries.GUIGame, Parent = this, Location = new Point(205, 266), Hint = "Remove", Sound = SoundList.ButtonA };
            RemoveButton.Click += (o, e) =>
            {
                // Sends the selected name whichever list is showing; with no selection nothing is
                // sent.
                if (_selectedName != null) Network.Enqueue(new ClientPackets.RemoveFriend { Name = _selectedName });
            };
            Update(true);
        }

        public void SetEmbeddedFriendTab(bool blacklist)
        {
            IsBlacklistSelected = blacklist;
            // Switching lists resets the scroll and clears the selection.
            _scroll = 0;
            Update(true);
        }

        public void ApplyEmbeddedSocialLayout()
        {
            // If RestoreStandaloneLayout runs before any save, it moves the window to (0, 0).
            _standaloneLocation = Location;
            Location = Point.Empty;
        }

        public void RestoreStandaloneLayout()
        {
            Location = _standaloneLocation;
        }

        public void Update(bool clearSelection)
        {
            TitleLabel.Text = IsBlacklistSelected ? "Blacklist" : "Friends";
            FriendLabel.ForeColour = IsBlacklistSelected ? Color.Gray : Color.Gold;
            BlacklistLabel.ForeColour = IsBlacklistSelected ? Color.Gold : Color.Gray;
            if (clearSelection) _selectedName = null;
            List<FriendEntry> shown = Friends.Where(f => f.Blocked == IsBlacklistSelected).ToList();
            // The scroll can reach at most the list length minus the rows: 14 entries allow up to
            // 4, and shorter lists force 0.
            _scroll = Math.Min(_scroll, Math.Max(0, shown.Count - Rows.Length));
            for (int i = 0; i < Rows.Length; i++)
            {
                // Past the end this is null, which hides the row.
                FriendEntry f = shown.ElementAtOrDefault(_scroll + i);
                Rows[i].Visible = f != null;
                if (f == null) continue;
                Rows[i].Text = f.Name;
                Rows[i].ForeColour = f.Online ? Color.LimeGreen : Color.DarkGray;
                Rows[i].BackColour = f.Name == _selectedName ? Color.FromArgb(255, 60, 60, 90) : Color.Empty;
            }
        }
    }
}
