using System;
using System.Collections.Generic;
using System.Drawing;
using System.Linq;
using System.Windows.Forms;
using Client.MirControls;
using Client.MirGraphics;
using Client.MirNetwork;
using Client.MirSounds;

namespace Client.MirScenes.Dialogs
{
    /// <summary>
    /// The leaderboard window that the level and achievement rankings share: a close button, Esc to
    /// close, and one row a rank, the player's own in green.
    /// </summary>
    public abstract class RankListDialog : MirImageControl
    {
        public MirButton CloseButton;
        public readonly List<MirLabel> Rows = new List<MirLabel>();

        protected RankListDialog()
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

        protected void SetRows(IList<string> names, Func<int, string> text)
        {
            foreach (MirLabel row in Rows)
                row.Dispose();
            Rows.Clear();

            for (int i = 0; i < names.Count; i++)
                Rows.Add(new MirLabel
                {
                    Parent = this,
                    Location = new Point(191, 67 + i * 16),
                    Size = new Size(508, 16),
                    NotControl = true,
                    ForeColour = names[i] == GameScene.User?.Name ? Color.Green : Color.White,
                    Text = text(i),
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

    /// <summary>
    /// Level leaderboard: asks for the ranks when shown, lists each rank the server sends on its own
    /// row, and switches to the card, achievement and statistics rankings like its siblings.
    /// </summary>
    public sealed class RankingDialog : RankListDialog
    {
        public MirButton CardRankButton, AchievementRankButton, StatisticsRankButton;

        public RankingDialog()
        {
            AchievementRankButton = new MirButton { Index = 900, HoverIndex = 898, Library = Libraries.Title, Hint = "Achievement Ranking", Location = new Point(11, 165), Parent = this, Sound = SoundList.ButtonA };
            AchievementRankButton.Click += (o, e) => { Hide(); GameScene.Scene.AchievementRankingDialog.Show(); };

            CardRankButton = new MirButton { Index = 903, HoverIndex = 901, Library = Libraries.Title, Hint = "Card Ranking", Location = new Point(11, 226), Parent = this, Sound = SoundList.ButtonA };
            CardRankButton.Click += (o, e) => { Hide(); GameScene.Scene.CardRankingDialog.Show(); };

            StatisticsRankButton = new MirButton { Index = 908, HoverIndex = 909, Library = Libraries.Title, Hint = "Statistics Ranking", Location = new Point(11, 287), Parent = this, Sound = SoundList.ButtonA };
            StatisticsRankButton.Click += (o, e) => { Hide(); GameScene.Scene.StatisticsRankingDialog.Show(); };
        }

        public override void Show()
        {
            if (Visible) return;
            Visible = true;
            Network.Enqueue(new ClientPackets.GetRanking());
        }

        public void ReceiveRanks(List<RankCharacterInfo> ranks)
        {
            SetRows(ranks.Select(x => x.Name).ToList(),
                i => $"{i + 1,4}   {ranks[i].Name,-20} {ranks[i].Class,-10} Lv {ranks[i].level} ({ranks[i].ExperiencePercent}%)");
        }
    }
}
