using System.Collections.Generic;
using System.Linq;
using Client.MirNetwork;

namespace Client.MirScenes.Dialogs
{
    /// <summary>
    /// Achievement point leaderboard: asks for the ranks when shown and lists each rank the server
    /// sends on its own row.
    /// </summary>
    public sealed class AchievementRankingDialog : RankListDialog
    {
        public override void Show()
        {
            if (Visible) return;
            Visible = true;
            Network.Enqueue(new ClientPackets.GetAchievementRanking());
        }

        public void ReceiveRanks(List<AchievementRankCharacterInfo> ranks)
        {
            SetRows(ranks.Select((x, i) => (x.PlayerId, x.Name, $"{i + 1,4}   {x.Name,-20} {x.Points}")).ToList());
        }
    }
}
