using System.Drawing;
using Client.MirControls;
using Client.MirGraphics;
using Client.MirSounds;

namespace Client.MirScenes.Dialogs
{
    /// <summary>
    /// The friends and blacklist window. The social window embeds it in its first tab and picks which
    /// of the two lists it shows.
    /// </summary>
    public sealed class FriendDialog : MirImageControl
    {
        public MirButton CloseButton;
        public MirLabel TitleLabel, FriendLabel, BlacklistLabel;
        public bool IsBlacklistSelected, EmbeddedInSocialLayout;
        private Point _standaloneLocation;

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
            Update(true);
        }

        public void SetEmbeddedFriendTab(bool blacklist)
        {
            IsBlacklistSelected = blacklist;
            Update(true);
        }

        public void ApplyEmbeddedSocialLayout()
        {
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
        }
    }
}
