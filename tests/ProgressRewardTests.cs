using System.Collections.Generic;
using System.Drawing;
using System.Linq;
using System.Windows.Forms;
using Client;
using Client.MirControls;
using Client.MirScenes;
using Shared.Data;
using Xunit;
using S = ServerPackets;

/// <summary>
/// Pity drops, season pass and loot rolls, through GameScene's packet handler and clicks.
/// </summary>
public class ProgressRewardTests : IClassFixture<ClientFixture>
{
    private readonly ClientFixture _client;

    public ProgressRewardTests(ClientFixture client)
    {
        _client = client;
        GameScene.Scene.ProcessPacket(new S.UserInformation { ObjectID = 1, Name = "Tester" });
    }

    private static void Click(MirControl control) => ClientFixture.Click(control);

    private static IEnumerable<MirControl> All(MirControl control)
    {
        return control.Controls.SelectMany(c => new[] { c }.Concat(All(c)));
    }

    private static PityDropEntryData Entry(int index, string name, int progress)
    {
        return new PityDropEntryData { MonsterIndex = index, MonsterName = name, Progress = progress, Threshold = 50 };
    }

    [Fact]
    public void PityMapTabKeepsOnlyItsMonstersAfterUpdates()
    {
        var pity = GameScene.Scene.PityDropDialog;
        GameScene.Scene.ProcessPacket(new S.PityDropDialogData
        {
            CurrentMapTitle = "Bichon",
            AllEntries = { Entry(1, "Hen", 5), Entry(2, "Oma", 0) },
            CurrentMapEntries = { Entry(1, "Hen", 5) },
        });
        Assert.True(pity.Visible);
        Click(pity.MapTabButton);

        GameScene.Scene.ProcessPacket(new S.PityDropProgressUpdate { Entry = Entry(2, "Oma", 3) });
        GameScene.Scene.ProcessPacket(new S.PityDropProgressUpdate { Entry = Entry(1, "Hen", 6) });
        var texts = All(pity).OfType<MirLabel>().Select(l => l.Text).ToList();
        Assert.Contains("Hen", texts);
        Assert.Contains("6/50 (12%)", texts);
        Assert.DoesNotContain("Oma", texts);

        Click(pity.AllTabButton);
        Assert.Contains("Oma", All(pity).OfType<MirLabel>().Select(l => l.Text));
        pity.Hide();
    }

    [Fact]
    public void SeasonRewardsLinkToItemsAndACellClaimsItsLevel()
    {
        var season = GameScene.Scene.SeasonPassDialog;
        GameScene.SeasonPass = null;
        GameScene.Scene.OnKeyDown(new KeyEventArgs(Keys.P));
        Assert.True(season.Visible);
        _client.Receive<ClientPackets.RequestSeasonPassInfo>();

        GameScene.ItemInfoList.Add(new ItemInfo { Index = 501, Name = "Season Sword" });
        GameScene.ItemInfoList.Add(new ItemInfo { Index = 502, Name = "Season Crown" });
        var info = new SeasonPassInfo { Index = 1, Name = "One" };
        info.Items.Add(new SeasonPassItemInfo { Level = 1, ItemIndex = 501, PremiumItemIndex = 502 });
        info.Items.Add(new SeasonPassItemInfo { Level = 2, ItemIndex = 501 });
        GameScene.Scene.ProcessPacket(new S.SeasonPassData { Info = info, Claims = { 1 }, Premium = true, Level = 2, Experience = 40 });

        Assert.Equal("Season Sword", season.RewardItems[0].Info.Name);
        Assert.Equal("Season Crown", season.PremiumRewardItems[0].Info.Name);
        Assert.Null(season.PremiumRewardItems[1]);

        Click(season.PremiumRewardGrid[0]);
        var claim = _client.Receive<ClientPackets.SeasonPassClaim>();
        Assert.Equal(1, claim.Level);
        Assert.True(claim.Premium);
        season.Hide();
    }

    [Fact]
    public void LootRollVoteIsSentOnceAndResultRemovesTheRow()
    {
        var roll = GameScene.Scene.LootRollDialog;
        GameScene.ItemInfoList.Add(new ItemInfo { Index = 601, Name = "Roll Ring" });
        GameScene.Scene.ProcessPacket(new S.LootRollStart { RollId = 7, Item = new UserItem { ItemIndex = 601 }, SecondsTotal = 30 });
        Assert.True(roll.Visible);

        MirButton Button(int index) => All(roll).OfType<MirButton>().Single(b => b.Index == index);
        Click(Button(997));
        var vote = _client.Receive<ClientPackets.LootRollVote>();
        Assert.Equal(7, vote.RollId);
        Assert.True(vote.Roll);

        GameScene.Scene.ProcessPacket(new S.LootRollUpdate { RollId = 7, RolledCount = 1, EligibleCount = 2 });
        Assert.Contains("Roll/Pass: 1/0 (of 2)", All(roll).OfType<MirLabel>().Select(l => l.Text));
        Assert.False(Button(997).Enabled);
        Assert.False(Button(994).Enabled);

        GameScene.Scene.ProcessPacket(new S.LootRollResult { RollId = 7, Message = "Tester won Roll Ring (77)." });
        Assert.False(roll.Visible);
        Assert.Equal("Tester won Roll Ring (77).", GameScene.Scene.ChatDialog.History.Last().Key);
    }
}
