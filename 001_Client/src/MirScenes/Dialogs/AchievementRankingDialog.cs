using System.Collections.Generic;
using System.Drawing;
using System.Windows.Forms;
using Client.MirControls;
using Client.MirGraphics;
using Client.MirNetwork;
using Client.MirSounds;

namespace Client.MirScenes.Dialogs
{
    /// <summary>
    /// Achievement point leaderboard: asks for the ranks when shown and lists each rank the server
    /// sends on its own row.
    /// </summary>
    public sealed class AchievementRankingDialog : MirImageControl
    {
        public MirButton CloseButton;
        public readonly List<MirLabel> Rows = new List<MirLabel>();

        public AchievementRankingDialog()
        {
            Index = 13;
            Library = Libraries.AchievementUI;
            Sort = true;
            Location = new Point((Settings.ScreenWidth - 720) / 2, (Settings.ScreenHeight - 420) / 2);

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
        }

        public override void Show()
        {
            if (Visible) return;
            Visible = true;
            Network.Enqueue(new ClientPackets.GetAchievementRanking());
        }

        public void ReceiveRanks(List<AchievementRankCharacterInfo> ranks)
        {
            foreach (MirLabel row in Rows)
                row.Dispose();
            Rows.Clear();

            for (int i = 0; i < ranks.Count; i++)
                Rows.Add(new MirLabel
                {
                    Parent = this,
                    Location = new Point(191, 67 + i * 16),
                    Size = new Size(508, 16),
                    NotControl = true,
                    ForeColour = ranks[i].Name == GameScene.User?.Name ? Color.Green : Color.White,
                    Text = $"{i + 1,4}   {ranks[i].Name,-20} {ranks[i].Points}",
                });
        }

        public override void OnKeyDown(KeyEventArgs e)
        {
            base.OnKeyDown(e);
            if (e.Handled || e.KeyCode != Keys.Escape || !Visible) return;
            e.Handled = true;
            Hide();
        }
    }
}
