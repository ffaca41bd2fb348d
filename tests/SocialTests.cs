/*
 * Tests the social window and the dialogs it drives (friends, group roster and summary,
 * looking-for-members listings, run history, peer ratings, applicant popup). Each test feeds
 * server packets through GameScene.ProcessPacket, clicks controls through the fixture, reads
 * private fields by reflection, and checks what is visible and which client packets the fixture's
 * server receives, in the order they were sent. Because the scene is shared across tests, the
 * constructor resets the player, sets a two-member group and reopens the window on tab 0.
 */
using System.Collections.Generic;
using System.Drawing;
using System.Linq;
using System.Reflection;
using System.Windows.Forms;
using Client;
using Client.MirControls;
using Client.MirScenes;
using Client.MirScenes.Dialogs;
using Xunit;
using C = ClientPackets;
using S = ServerPackets;

/// <summary>
/// One ClientFixture, and with it one GameScene, serves every test here, so any state a test leaves
/// behind is seen by the next.
/// </summary>
public class SocialTests : IClassFixture<ClientFixture>
{
    private readonly ClientFixture _client;
    /// <summary>
    /// Read from the scene on every access instead of being cached.
    /// </summary>
    private static SocialDialog Social => GameScene.Scene.SocialDialog;

    public SocialTests(ClientFixture client)
    {
        _client = client;
        GameScene.Scene.ProcessPacket(new S.UserInformation { ObjectID = 1, Name = "Tester", Level = 10 });
        Group("Tester", "Mira");
        // Hiding first makes Show(0) run its full opening path even when the window was left open,
        // and puts it on the first tab.
        Social.Hide();
        Social.Show(0);
    }

    /// <summary>
    /// Finds an instance field by name whether it is public or not. Private fields declared on a
    /// base class are not found, and a missing name gives null from GetField, so GetValue then
    /// throws NullReferenceException.
    /// </summary>
    private static T Get<T>(object o, string name)
    {
        return (T)o.GetType().GetField(name, BindingFlags.NonPublic | BindingFlags.Public | BindingFlags.Instance).GetValue(o);
    }

    /// <summary>
    /// Member i gets level 10 + i and class i, so the third name has level 12 and class 2, which
    /// the summary shows as Taoist. No names sends an empty member list. The frame that follows
    /// lets the roster and summary refresh.
    /// </summary>
    private static void Group(params string[] names)
    {
        GameScene.Scene.ProcessPacket(new S.GroupMemberList
        {
            Members = names.Select((n, i) => new GroupMember { PlayerName = n, Level = (ushort)(10 + i), Class = (byte)i }).ToList(),
            Maps = names.Select(n => "Map of " + n).ToList()
        });
        CMain.Frame();
    }

    private static void Click(MirControl c) => ClientFixture.Click(c);

    /// <summary>
    /// Looks only at direct children and throws when no button has that hint.
    /// </summary>
    private static MirButton Button(MirControl parent, string hint)
    {
        return parent.Controls.OfType<MirButton>().First(b => b.Hint == hint);
    }

    /// <summary>
    /// Takes the last input box in the scene's controls, which is the prompt the previous click
    /// opened.
    /// </summary>
    private static void Answer(string text)
    {
        MirInputBox box = GameScene.Scene.Controls.OfType<MirInputBox>().Last();
        box.InputTextBox.Text = text;
        Click(box.OKButton);
    }

    /// <summary>
    /// PasswordProtected decides whether joining prompts for a password.
    /// </summary>
    private static S.LFMListingEntry Listing(string leader, bool password = false)
    {
        return new S.LFMListingEntry { LeaderName = leader, Name = leader + "'s run", Description = "Come", Activity = 1, LootMode = 2, WizardSlots = 2, MinLevel = 5, MaxLevel = 40, MaxMembers = 6, PasswordProtected = password, MeetingMapIndex = 4, MeetingX = 30, MeetingY = 40, MeetingPointVisibility = 1 };
    }

    [Fact]
    public void KeyOpensWindowTabsSwitchAndEscapeOrCloseHideIt()
    {
        // Hidden first so that G opens the window instead of closing it.
        Social.Hide();
        GameScene.Scene.OnKeyDown(new KeyEventArgs(Keys.G));
        Assert.True(Social.Visible && Social.FriendsAndGroupPanel.Visible);

        Click(Social.FindGroupsTabButton);
        Assert.True(Social.FindGroupsPanel.Visible);
        Assert.False(Social.FriendsAndGroupPanel.Visible);
        // Switching to Find Groups asks for the listings; 255 is what both filters send before
        // anything is picked.
        C.RequestLFMList filter = _client.Receive<C.RequestLFMList>();
        Assert.Equal(255, filter.ActivityFilter);
        Assert.Equal(255, filter.ClassFilter);

        Get<MirDropDownBox>(Social, "FindGroupsClassDropDown").SelectedIndex = 1;
        Click(Button(Social.FindGroupsPanel, "Refresh"));
        // Picking index 1 in the class box sends 0, one less than the index.
        Assert.Equal(0, _client.Receive<C.RequestLFMList>().ClassFilter);

        Social.Show(2);
        Assert.True(Social.GroupHistoryPanel.Visible);
        Assert.False(Social.FindGroupsPanel.Visible);
        // The history search box only shows on the history tab.
        Assert.True(Get<MirTextBox>(Social, "_historySearchBox").Visible);

        Social.OnKeyDown(new KeyEventArgs(Keys.Escape));
        Assert.False(Social.Visible);
        GameScene.Scene.OnKeyDown(new KeyEventArgs(Keys.G));
        Click(Social.CloseButton);
        Assert.False(Social.Visible);
    }

    [Fact]
    public void FriendListShowsChosenListAndRemovesSelectedRow()
    {
        // Opening tab 0 in the constructor sent RefreshFriends, so it is read off first.
        _client.Receive<C.RefreshFriends>();
        GameScene.Scene.ProcessPacket(new S.FriendList { Friends = new List<S.FriendEntry> { new S.FriendEntry { Name = "Mira", Online = true }, new S.FriendEntry { Name = "Borin" }, new S.FriendEntry { Name = "Grim", Blocked = true } } });
        var friends = GameScene.Scene.FriendDialog;
        string Shown() => string.Join(",", friends.Rows.Where(r => r.Visible).Select(r => r.Text));
        // Blocked entries are left off the friends list, and online and offline names get
        // different colours.
        Assert.Equal("Mira,Borin", Shown());
        Assert.NotEqual(friends.Rows[0].ForeColour, friends.Rows[1].ForeColour);

        // The hit areas for the list tabs are private fields, so they are reached by reflection.
        Click(Get<MirControl>(Social, "_blacklistTabHit"));
        Assert.Equal("Grim", Shown());
        Click(Get<MirControl>(Social, "_friendTabHit"));
        // Row 1 is Borin, so removing the selected row names him.
        Click(friends.Rows[1]);
        Click(friends.RemoveButton);
        Assert.Equal("Borin", _client.Receive<C.RemoveFriend>().Name);
    }

    [Fact]
    public void GroupPacketsFillRosterAndSummaryOptionsChangeIt()
    {
        Group("Tester", "Mira", "Dell");
        Assert.Equal("Dell", Social.GroupMembers[2].Text);
        Assert.StartsWith("3 / ", Social.GroupCount.Text);
        Assert.Contains("Map: Map of Dell", Social.GroupMembers[2].Hint);
        var summary = GameScene.Scene.GroupSummaryDialog;
        // Each summary line reads name, "Lv" level, class and map, taken from Group's numbering.
        Assert.Contains("Dell Lv 12 Taoist Map of Dell", summary.SummaryLabel.Text);

        // Every option is clicked twice to put it back, because the summary dialog outlives this
        // test.
        Click(Get<MirCheckBox>(Social, "_summaryShowClass"));
        Assert.DoesNotContain("Taoist", summary.SummaryLabel.Text);
        Click(Get<MirCheckBox>(Social, "_summaryShowClass"));
        // Hide check 2 belongs to the third roster member, Dell.
        Click(Get<MirCheckBox[]>(Social, "_groupSummaryHideChecks")[2]);
        Assert.DoesNotContain("Dell", summary.SummaryLabel.Text);
        Click(Get<MirCheckBox[]>(Social, "_groupSummaryHideChecks")[2]);
        Click(Social.HideSummaryCheckBox);
        Assert.False(summary.Visible);
        Click(Social.HideSummaryCheckBox);
        Assert.True(summary.Visible);
    }

    [Fact]
    public void GroupButtonsSendSwitchInviteRemoveAndVote()
    {
        GameScene.Scene.ProcessPacket(new S.GroupAllowed { AllowGroup = true });
        Click(Social.SwitchButton);
        // The switch sends the opposite of the state the server last reported, true in, false out.
        Assert.False(_client.Receive<C.SwitchGroup>().AllowGroup);

        Click(Social.AddButton);
        // Add and Del each open an input prompt, and the typed name is what gets sent.
        Answer("Dell");
        Assert.Equal("Dell", _client.Receive<C.AddMember>().Name);
        Click(Social.DelButton);
        Answer("Mira");
        Assert.Equal("Mira", _client.Receive<C.DelMember>().Name);

        Click(Get<MirButton>(Social, "_voteNewLeaderBtn"));
        _client.Receive<C.RequestGroupLeaderVote>();
    }

    [Fact]
    public void MeetingPointAndRollRankingsShowAndClear()
    {
        // The map list comes first so that map index 4 in the meeting point can be shown by its
        // title.
        GameScene.Scene.ProcessPacket(new S.LFMMapList { Maps = new List<S.LFMMapListEntry> { new S.LFMMapListEntry { MapIndex = 4, Title = "Serpent Valley" } } });
        GameScene.Scene.ProcessPacket(new S.GroupMeetingPoint { MapIndex = 4, X = 30, Y = 40 });
        GameScene.Scene.ProcessPacket(new S.LiveGroupRollRankings { Active = true, TotalRolls = 3, Summary = "Mira 2" });
        // The labels only update on the next frame.
        CMain.Frame();
        Assert.True(Social.MeetingPointLabel.Visible);
        Assert.Equal("Meet at: Serpent Valley (30, 40)", Social.MeetingPointLabel.Text);
        // The roll rankings show as the count of resolved rolls followed by the server's summary
        // text.
        Assert.Contains("3 roll(s) resolved — wins by player: Mira 2", Get<MirLabel>(Social, "_rollRankingsBody").Text);

        Click(Get<MirButton>(Social, "_removeMeetingPointBtn"));
        _client.Receive<C.ClearLFMMeetingPoint>();
        // A map index of -1 clears the meeting point, and the label hides on the next frame.
        GameScene.Scene.ProcessPacket(new S.GroupMeetingPoint { MapIndex = -1 });
        CMain.Frame();
        Assert.False(Social.MeetingPointLabel.Visible);
    }

    [Fact]
    public void JoinAppliesWithPasswordAndCancelWithdraws()
    {
        // An empty member list leaves the player out of any group before the join is tried.
        Group();
        Social.Show(1);
        _client.Receive<C.RequestLFMList>();
        GameScene.Scene.ProcessPacket(new S.LFMListings { Listings = new List<S.LFMListingEntry> { Listing("Borin", true) } });
        // Single also checks that the one listing makes exactly one row.
        var row = Get<MirControl>(Social, "FindGroupsListPanel").Controls.Single();
        Assert.Contains("Borin's run", row.Hint);

        Click(Button(row, "Request to join this group"));
        // The listing is password protected, so the join click opens a prompt, and its text is
        // sent as Password.
        Answer("secret");
        C.ApplyToGroup apply = _client.Receive<C.ApplyToGroup>();
        Assert.Equal("Borin", apply.LeaderName);
        Assert.Equal("secret", apply.Password);

        Click(Get<MirButton>(Social, "_cancelGroupApplicationBtn"));
        Assert.Equal("Borin", _client.Receive<C.CancelGroupApplication>().LeaderName);

        GameScene.Scene.ProcessPacket(new S.LFMApplicationResult { Message = "Borin declined." });
        // The server's reply is added to chat, and the newest history entry holds it as Key.
        Assert.Equal("Borin declined.", GameScene.Scene.ChatDialog.History.Last().Key);
    }

    [Fact]
    public void CreateFormSendsListingFillsMapsFromReplyAndRestoresTab()
    {
        Social.Show(1);
        _client.Receive<C.RequestLFMList>();
        Click(Button(Social.FindGroupsPanel, "Create Group / Advertise (LFM)"));
        // While the create form is open it replaces the Find Groups panel.
        var form = Get<MirControl>(Social, "_activeCreateGroupDialog");
        Assert.False(Social.FindGroupsPanel.Visible);
        GameScene.Scene.ProcessPacket(new S.LFMMapList { Maps = new List<S.LFMMapListEntry> { new S.LFMMapListEntry { MapIndex = 4, Title = "Serpent Valley" }, new S.LFMMapListEntry { MapIndex = 7, Title = "Woomyon Woods" } } });

        // Text boxes and drop-downs are picked by their position among the form's children, so
        // changing the form's layout order changes which field each index hits.
        var boxes = form.Controls.OfType<MirTextBox>().ToList();
        var drops = form.Controls.OfType<MirDropDownBox>().ToList();
        // Map entries come from the LFMMapList reply and read as title then "(Map #index)".
        Assert.Equal(new[] { "Serpent Valley (Map #4)", "Woomyon Woods (Map #7)" }, drops[7].Items);
        boxes[0].Text = " Night raid ";
        boxes[6].Text = "pw";
        boxes[7].Text = "12";
        boxes[8].Text = "34";
        drops[4].SelectedIndex = 1;
        drops[5].SelectedIndex = 3;
        drops[7].SelectedIndex = 1;
        // The submit button is found by its image Index, 961.
        Click(form.Controls.OfType<MirButton>().First(b => b.Index == 961));

        C.CreateLFMListing sent = _client.Receive<C.CreateLFMListing>();
        // The name is trimmed, so " Night raid " goes out as "Night raid".
        Assert.Equal("Night raid", sent.Name);
        Assert.Equal(new[] { 0, 255, 2, 0 }, new[] { sent.WarriorSlots, sent.WizardSlots, sent.TaoistSlots, sent.Activity }.Select(b => (int)b));
        // Map choice 1 sends map index 7, the second map in the reply; 12 and 34 come from boxes 7
        // and 8.
        Assert.Equal(new[] { 7, 12, 34, 8 }, new[] { sent.MeetingMapIndex, sent.MeetingX, sent.MeetingY, sent.MaxMembers });
        // The password box's text goes into PasswordHash just as it was typed.
        Assert.Equal("pw", sent.PasswordHash);
        _client.Receive<C.RequestLFMList>();
        Assert.True(form.IsDisposed);
        // Submitting asks for the listings again, disposes the form and brings the Find Groups
        // panel back.
        Assert.True(Social.FindGroupsPanel.Visible);
    }

    [Fact]
    public void EditButtonOnOwnListingSendsUpdate()
    {
        Social.Show(1);
        _client.Receive<C.RequestLFMList>();
        GameScene.Scene.ProcessPacket(new S.LFMListings { Listings = new List<S.LFMListingEntry> { Listing("Tester") } });
        // The listing's leader is the player's own name, so its row offers Edit instead of Join.
        Click(Button(Get<MirControl>(Social, "FindGroupsListPanel").Controls.Single(), "Edit your listing"));

        var form = Get<MirControl>(Social, "_activeCreateGroupDialog");
        var boxes = form.Controls.OfType<MirTextBox>().ToList();
        // The edit form opens filled from the listing, which is why only MaxMembers changes below.
        Assert.Equal("Tester's run", boxes[0].Text);
        boxes[4].Text = "5";
        // The update button has image Index 973.
        Click(form.Controls.OfType<MirButton>().First(b => b.Index == 973));

        C.UpdateLFMListing sent = _client.Receive<C.UpdateLFMListing>();
        // Activity 1, loot mode 2, two wizard slots and max level 40 come back from Listing
        // unchanged; 5 is the value typed into box 4.
        Assert.Equal(new[] { 1, 2, 2, 5, 40 }, new[] { sent.Activity, sent.LootMode, sent.WizardSlots, sent.MaxMembers, sent.MaxLevel }.Select(b => (int)b));
        _client.Receive<C.RequestLFMList>();
    }

    [Fact]
    public void NearbyPlayerRowInvitesOnClick()
    {
        Social.Show(1);
        _client.Receive<C.RequestLFMList>();
        GameScene.Scene.ProcessPacket(new S.NearbyPlayerList { Players = new List<S.NearbyPlayerEntry> { new S.NearbyPlayerEntry { Name = "Esme", Class = 1, Level = 9 } } });
        var row = Get<MirControl>(Social, "NearbyPlayersListPanel").Controls.Single();
        // Class 1 shows as Wizard in the row text.
        Assert.Equal("Esme [Wizard] Lv.9", row.Controls.OfType<MirLabel>().Single().Text);

        Click(row);
        Assert.Equal("Esme", _client.Receive<C.AddMember>().Name);
    }

    [Fact]
    public void HistoryRowsFilterBySearchAndOpenDetail()
    {
        Social.Show(2);
        var run = new S.GroupRunHistoryEntry { RunId = 1, LeaderName = "Tester", GroupName = "Boss night", EndReason = "Disbanded", DurationSeconds = 60 };
        var cave = new S.GroupRunHistoryEntry { RunId = 2, LeaderName = "Tester", GroupName = "Cave crawl", EndReason = "Disbanded", DurationSeconds = 90 };
        GameScene.Scene.ProcessPacket(new S.GroupRunHistory { TotalCount = 2, Runs = new List<S.GroupRunHistoryEntry> { run, cave } });
        var list = Get<MirControl>(Social, "GroupHistoryListPanel");
        // Two runs make three child controls, one more than the run count.
        Assert.Equal(3, list.Controls.Count);

        Get<MirTextBox>(Social, "_historySearchBox").Text = "cave";
        // The search filters as it is typed and ignores case, so "cave" matches "Cave crawl" and
        // leaves two controls.
        Assert.Equal(2, list.Controls.Count);
        Assert.Equal("Tester (Cave crawl)", list.Controls[1].Controls.OfType<MirLabel>().First().Text);

        Click(list.Controls[1]);
        Assert.True(Get<MirImageControl>(Social, "_groupRunDetailDialog").Visible);
        // Opening a run's detail hides the search box.
        Assert.False(Get<MirTextBox>(Social, "_historySearchBox").Visible);
        // Cleared because the shared window would otherwise keep the filter for later tests.
        Get<MirTextBox>(Social, "_historySearchBox").Text = "";
    }

    [Fact]
    public void PeerNotesSortPickAndSaveRating()
    {
        Social.Show(3);
        GameScene.Scene.ProcessPacket(new S.MyGroupPeerRatings
        {
            EligibleNames = new List<string> { "Borin" },
            Entries = new List<S.MyGroupPeerRatingEntry>
            {
                new S.MyGroupPeerRatingEntry { TargetName = "Mira", Honesty = 2, Note = "late", RatedTimeTicks = 2 },
                new S.MyGroupPeerRatingEntry { TargetName = "Cass", Honesty = 5, Note = "kind", RatedTimeTicks = 1 }
            }
        });
        var table = Get<MirControl>(Social, "_peerTablePanel");
        // Child 0 is the header row, so it is skipped.
        string Names() => string.Join(",", table.Controls.Skip(1).Select(r => r.Controls.OfType<MirLabel>().First().Text));
        // The default order puts Mira (ticks 2) before Cass (ticks 1), and the eligible but
        // unrated Borin comes last.
        Assert.Equal("Mira,Cass,Borin", Names());

        Click(table.Controls[0].Controls.OfType<MirLabel>().Single(l => l.Text == "Honesty"));
        // The first Honesty click sorts highest first, Cass (5) before Mira (2). The second click
        // turns the order back, and Borin stays last both times.
        Assert.Equal("Cass,Mira,Borin", Names());
        Click(table.Controls[0].Controls.OfType<MirLabel>().Single(l => l.Text == "Honesty"));
        Assert.Equal("Mira,Cass,Borin", Names());

        // After the second click, row 2 is Cass, and picking her fills the form from her saved
        // entry.
        Click(table.Controls[2]);
        Assert.Equal("kind", Get<MirTextBox>(Social, "_peerRateComment").Text);
        Get<MirDropDownBox>(Social, "_peerRateUseful").SelectedIndex = 3;
        Click(Get<MirButton>(Social, "_peerRateSaveBtn"));
        C.SubmitGroupPeerRating rating = _client.Receive<C.SubmitGroupPeerRating>();
        Assert.Equal("Cass", rating.TargetName);
        Assert.Equal(5, rating.Honesty);
        // Usefulness choice 3 is sent as 4, one more than the index, while honesty 5 carries over
        // from the saved entry.
        Assert.Equal(4, rating.Useful);
        Assert.Equal("kind", rating.Note);
    }

    [Fact]
    public void LeaderSeesApplicantsAcceptsAndWithdrawnOnesLeave()
    {
        // A group of only the player makes the player leader, and applicants go to the leader.
        Group("Tester");
        var popup = GameScene.Scene.LfmApplicantDialog;
        GameScene.Scene.ProcessPacket(new S.LFMApplicant { Name = "Fenn", Level = 15, Guild = "Wolves" });
        GameScene.Scene.ProcessPacket(new S.LFMApplicant { Name = "Gale", Level = 11 });
        GameScene.Scene.ProcessPacket(new S.LFMApplicantWithdrawn { Name = "Gale" });
        Assert.True(popup.Visible);
        Assert.Equal("Fenn", Get<MirLabel>(popup, "_nameLabel").Text);
        // After Gale withdraws, only Fenn is left, so the queue label hides.
        Assert.False(Get<MirLabel>(popup, "_queueLabel").Visible);

        Click(Get<MirButton>(popup, "_acceptBtn"));
        Assert.Equal("Fenn", _client.Receive<C.LFMAcceptApplicant>().ApplicantName);
        // Accepting sends the applicant's name and closes the popup.
        Assert.False(popup.Visible);
    }
}
