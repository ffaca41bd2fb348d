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
    /// close, and 20 rows of ranks, the player's own in green, paged like the card ranking; a row
    /// click inspects its player.
    /// </summary>
    public abstract class RankListDialog : MirImageControl
    {
        public MirButton CloseButton, NextButton, PrevButton;
        public readonly MirLabel[] Rows = new MirLabel[20];
        private IList<(long Id, string Name, string Text)> _ranks = new (long, string, string)[0];
        private int _rowOffset;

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

            NextButton = new MirButton { Index = 207, HoverIndex = 208, PressedIndex = 209, Library = Libraries.Prguse2, Location = new Point(704, 364), Parent = this, Sound = SoundList.ButtonA };
            NextButton.Click += (o, e) => Move(1);
            PrevButton = new MirButton { Index = 197, HoverIndex = 198, PressedIndex = 199, Library = Libraries.Prguse2, Location = new Point(704, 78), Parent = this, Sound = SoundList.ButtonA };
            PrevButton.Click += (o, e) => Move(-1);
            // The wheel over a row comes up to the window: one notch, one row.
            MouseWheel += (o, e) => Move(-e.Delta / SystemInformation.MouseWheelScrollDelta);

            for (int i = 0; i < Rows.Length; i++)
            {
                int row = i;
                Rows[i] = new MirLabel { Parent = this, Location = new Point(191, 67 + i * 16), Size = new Size(508, 16), Sound = SoundList.ButtonA, Visible = false };
                Rows[i].Click += (o, e) => Inspect(_ranks[_rowOffset + row].Id);
            }
        }

        protected void SetRows(IList<(long Id, string Name, string Text)> ranks)
        {
            _ranks = ranks;
            _rowOffset = 0;
            Move(0);
        }

        // Keeps the offset within 0..count - 20 and fills the rows from it; rows past the list hide.
        public void Move(int distance)
        {
            _rowOffset = Math.Max(0, Math.Min(_ranks.Count - Rows.Length, _rowOffset + distance));
            for (int i = 0; i < Rows.Length; i++)
            {
                Rows[i].Visible = _rowOffset + i < _ranks.Count;
                if (!Rows[i].Visible) continue;
                Rows[i].ForeColour = _ranks[_rowOffset + i].Name == GameScene.User?.Name ? Color.Green : Color.White;
                Rows[i].Text = _ranks[_rowOffset + i].Text;
            }
        }

        // Inspections share the game's throttle of one per 500 time units, as the card ranking's rows do.
        private static void Inspect(long playerId)
        {
            if (CMain.Time <= GameScene.InspectTime) return;

            GameScene.InspectTime = CMain.Time + 500;
            MainDialog.InspectDialog.InspectID = (uint)playerId;
            Network.Enqueue(new ClientPackets.Inspect { ObjectID = (uint)playerId, Ranking = true });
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
            SetRows(ranks.Select((x, i) => (x.PlayerId, x.Name, $"{i + 1,4}   {x.Name,-20} {x.Class,-10} Lv {x.level} ({x.ExperiencePercent}%)")).ToList());
        }
    }
}
