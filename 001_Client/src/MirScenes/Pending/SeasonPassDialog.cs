// Placeholder until issue 8's branch lands; the merge deletes this file.
using Client.MirControls;

namespace Client.MirScenes.Dialogs
{
    public sealed class SeasonPassDialog : MirImageControl
    {
        public UserItem[] RewardItems, PremiumRewardItems;
    }
}
