using System;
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

internal static class Ui
{
    public static void Click(MirControl c) => ClientFixture.Click(c);

    /// <summary>
    /// Opens the list and clicks the label at that row.
    /// </summary>
    public static void Choose(MirDropDownBox box, int row)
    {
        Click(box);
        Click(box.ItemPanel.Controls.OfType<MirLabel>().ElementAt(row));
    }

    public static T Get<T>(object o, string name)
    {
        // GetField returns null for an unknown name, so a misspelt field fails here with a
        // NullReferenceException.
        return (T)o.GetType().GetField(name, BindingFlags.NonPublic | BindingFlags.Public | BindingFlags.Instance).GetValue(o);
    }

    public static string[] Texts(MirControl parent)
    {
        // Hidden or disposed labels are skipped, because scroll panes keep rows they have reused
        // or removed.
        return parent.Controls.OfType<MirLabel>().Where(l => l.Visible && !l.IsDisposed).Select(l => l.Text).ToArray();
    }
}

public class LottoTests : IClassFixture<ClientFixture>
{
    private readonly ClientFixture _client;
    private static LottoDialog Lotto => GameScene.Scene.LottoDialog;

    /// <summary>
    /// xUnit creates a new instance for each test, so every test starts with the dialog open and
    /// fresh server data.
    /// </summary>
    public LottoTests(ClientFixture client)
    {
        _client = client;
        GameScene.Scene.BingoDialog.Hide();
        if (!Lotto.Visible)
        {
            GameScene.Scene.OnKeyDown(new KeyEventArgs(Keys.L));
            // Opening by key sends a request. It is read off here so later Receive calls do not
            // pick it up.
            _client.Receive<C.OpenLottoDialog>();
        }
        // Sent even when the dialog is already open, to replace whatever an earlier test left.
        GameScene.Scene.ProcessPacket(Data());
    }

    /// <summary>
    /// Ticket 1 has Matches -1 and shows as lost; the rest have 0 and show as pending. The
    /// Wednesday draw allows only two ticket types, while Saturday lists no types and offers all
    /// three.
    /// </summary>
    private static S.LottoDialogData Data()
    {
        return new S.LottoDialogData
        {
            CurrentJackpot = 125000,
            UnclaimedPrizes = 5000,
            NumberRange = new S.LottoNumberRange { Min = 1, Max = 49 },
            TicketTypes =
            {
                new S.LottoTicketTypeData { Name = "Standard", NumbersRequired = 6, Price = 1000, PrizeTiers = { new S.PrizeTierData { Matches = 6, PrizeType = "Jackpot" } } },
                new S.LottoTicketTypeData { Name = "Lucky Three", NumbersRequired = 3, Price = 500, PrizeMultiplier = 20 },
                new S.LottoTicketTypeData { Name = "Custom", NumbersRequired = 5, AllowCustomPrice = true, PrizeMultiplier = 50 }
            },
            AvailableDrawDates =
            {
                new S.LottoDrawDateData { DrawDateTime = new DateTime(2026, 12, 16, 20, 0, 0), DisplayText = "Wednesday", AllowedTicketTypes = { "Lucky Three", "Custom" } },
                new S.LottoDrawDateData { DrawDateTime = new DateTime(2026, 12, 19, 20, 0, 0), DisplayText = "Saturday" }
            },
            Tickets = Enumerable.Range(1, 9).Select(i => new S.LottoTicketData { TicketId = i, Numbers = { i, 40 + i }, DrawDate = new DateTime(2026, 11, i), Matches = i == 1 ? -1 : 0 }).ToList(),
            DrawHistory = Enumerable.Range(1, 3).Select(i => new S.LottoDrawHistoryData { DrawTime = new DateTime(2026, 11, i, 20, 0, 0), DrawType = "Draw" + i, WinningNumbers = { i, 2 * i } }).ToList()
        };
    }

    /// <summary>
    /// Only visible labels count, so a number already picked cannot be matched again.
    /// </summary>
    private static void Pick(params int[] numbers)
    {
        foreach (int n in numbers)
            Ui.Click(Lotto.AvailableNumbersScroll.Controls.OfType<MirLabel>().First(l => l.Visible && l.Text == n.ToString()));
    }

    [Fact]
    public void KeyOpensWithRequestEscapeHidesAndBaseShowStillAsks()
    {
        GameScene.Scene.OnKeyDown(new KeyEventArgs(Keys.Escape));
        Assert.False(Lotto.Visible);

        ((MirControl)Lotto).Show();
        Assert.True(Lotto.Visible);
        _client.Receive<C.OpenLottoDialog>();
    }

    [Fact]
    public void ServerStateShowsLabelsTicketsHistoryAndPagesThem()
    {
        Assert.Equal("Jackpot: 125,000 gold", Lotto.JackpotLabel.Text);
        Assert.Equal("Unclaimed Prizes: 5,000 gold", Lotto.UnclaimedPrizesLabel.Text);
        string[] tickets = Ui.Texts(Lotto.TicketsScroll);
        // Nine tickets with seven rows visible, newest first, so ticket 9 is on top.
        Assert.Equal(7, tickets.Length);
        Assert.StartsWith("[09/11/2026] 9, 49 - Pending", tickets[0]);
        Assert.Equal("Draw3", Ui.Texts(Lotto.DrawHistoryScroll)[0].Split(' ').Last());

        // Each click scrolls one row. After two, ticket 7 is on top and ticket 1, the lost one, is
        // last.
        Ui.Click(Ui.Get<MirButton>(Lotto, "_ticketsDownButton"));
        Ui.Click(Ui.Get<MirButton>(Lotto, "_ticketsDownButton"));
        Assert.StartsWith("[07/11/2026]", Ui.Texts(Lotto.TicketsScroll)[0]);
        Assert.Equal("[01/11/2026] 1, 41 - ❌ Lost", Ui.Texts(Lotto.TicketsScroll).Last());
        Ui.Click(Ui.Get<MirButton>(Lotto, "_drawHistoryDownButton"));
        // A history entry spans several rows. One click leaves draw 3's numbers line on top (i and
        // 2i, so 3 and 6).
        Assert.StartsWith("  Numbers: 3, 6", Ui.Texts(Lotto.DrawHistoryScroll)[0]);
    }

    [Fact]
    public void FilteredDrawBuysTheChosenTypeWithThePicks()
    {
        Ui.Choose(Lotto.DrawTypeCombo, 0);
        Ui.Choose(Lotto.TicketTypeCombo, 0);
        // The Wednesday filter leaves two types. Row 0 is Lucky Three at 500 gold.
        Assert.Equal(2, Lotto.TicketTypeCombo.Items.Count);
        Assert.StartsWith("Price: 500 gold", Lotto.PriceLabel.Text);

        // Only three numbers are required, so the fourth pick is not taken.
        Pick(7, 2, 5, 6);
        Ui.Click(Lotto.BuyTicketButton);
        var buy = _client.Receive<C.BuyLottoTicket>();
        Assert.Equal(3, buy.NumbersRequired);
        // The numbers are sent in pick order, not sorted.
        Assert.Equal(new[] { 7, 2, 5 }, buy.Numbers);
        // The draw is sent as its date in year-month-day form, not as its display text.
        Assert.Equal("2026-12-16", buy.DrawType);
        // A fixed-price type sends no custom price.
        Assert.Equal(0ul, buy.CustomPrice);
        // Buying empties the selection.
        Assert.Empty(Ui.Texts(Lotto.SelectedNumbersScroll));
    }

    [Fact]
    public void CustomPriceIsSentForTheCustomType()
    {
        Ui.Choose(Lotto.DrawTypeCombo, 1);
        // Row 2 under Saturday is Custom, which shows the price box. The price label adds
        // thousands separators.
        Ui.Choose(Lotto.TicketTypeCombo, 2);
        Assert.True(Lotto.CustomPriceInput.Visible);
        Lotto.CustomPriceInput.Text = "2500";
        Assert.StartsWith("Price: 2,500 gold", Lotto.PriceLabel.Text);

        Ui.Click(Lotto.QuickPickButton);
        // Quick pick fills exactly NumbersRequired numbers, all distinct.
        Assert.Equal(5, Ui.Texts(Lotto.SelectedNumbersScroll).Length);
        Ui.Click(Lotto.BuyTicketButton);
        var buy = _client.Receive<C.BuyLottoTicket>();
        Assert.Equal(5, buy.Numbers.Distinct().Count());
        Assert.Equal(2500ul, buy.CustomPrice);
        Assert.Equal("2026-12-19", buy.DrawType);
    }

    [Fact]
    public void AddAndRemoveMoveTheTopNumberAndARefreshKeepsThePicks()
    {
        Ui.Choose(Lotto.DrawTypeCombo, 1);
        Ui.Choose(Lotto.TicketTypeCombo, 0);
        Ui.Click(Ui.Get<MirButton>(Lotto, "_availableNumbersDownButton"));
        Ui.Click(Lotto.AddNumberButton);
        Ui.Click(Lotto.AddNumberButton);
        Assert.Equal(new[] { "1", "2" }, Ui.Texts(Lotto.SelectedNumbersScroll));
        Ui.Click(Lotto.RemoveNumberButton);
        Assert.Equal(new[] { "2" }, Ui.Texts(Lotto.SelectedNumbersScroll));

        // A refresh keeps the picks and both combo selections, and a picked number stays out of
        // the available list.
        GameScene.Scene.ProcessPacket(Data());
        Assert.Equal(new[] { "2" }, Ui.Texts(Lotto.SelectedNumbersScroll));
        Assert.Equal(1, Lotto.DrawTypeCombo.SelectedIndex);
        Assert.Equal(0, Lotto.TicketTypeCombo.SelectedIndex);
        Assert.DoesNotContain("2", Ui.Texts(Lotto.AvailableNumbersScroll));
    }

    [Fact]
    public void ClaimClearAndRefreshSendTheirRequests()
    {
        Ui.Click(Lotto.ClaimPrizesButton);
        _client.Receive<C.ClaimLottoPrize>();
        Ui.Click(Lotto.ClearLostTicketsButton);
        Assert.Equal("Lost", _client.Receive<C.ClearLottoTickets>().ClearType);
        Ui.Click(Lotto.ClearWonTicketsButton);
        Assert.Equal("Won", _client.Receive<C.ClearLottoTickets>().ClearType);
        Ui.Click(Lotto.RefreshButton);
        _client.Receive<C.OpenLottoDialog>();
    }

    [Fact]
    public void LiveDrawRevealsSixBallsThenOffersCloseAndHides()
    {
        var bar = GameScene.Scene.LottoDrawLiveDialog;
        // Eight numbers arrive, but only the six lowest are shown, ascending: 1, 3, 8, 12, 27, 33.
        GameScene.Scene.ProcessPacket(new S.LottoDrawLive { WinningNumbers = { 40, 3, 27, 12, 33, 8, 45, 1 }, DrawType = "Saturday" });
        Assert.True(bar.Visible);
        for (int i = 0; i < 8; i++)
        {
            // CMain.Time is advanced by hand, one second per step, so the reveal does not depend
            // on the clock.
            CMain.Time += 1000;
            GameScene.Scene.Process();
        }
        Assert.Equal(new[] { "1", "3", "8", "12", "27", "33" }, bar.NumberLabels.Select(l => l.Text));
        Assert.True(bar.CloseButton.Visible);

        // Three more seconds after the last ball hides the bar.
        CMain.Time += 3000;
        GameScene.Scene.Process();
        Assert.False(bar.Visible);
    }

    [Fact]
    public void DrawResultReachesTheChat()
    {
        GameScene.Scene.ProcessPacket(new S.LottoDrawResult { WinningNumbers = { 3, 8 }, WinnerCount = 2 });
        Assert.Equal("Lotto draw: 3, 8 - 2 winner(s).", GameScene.Scene.ChatDialog.History.Last().Key);
    }
}

public class BingoTests : IClassFixture<ClientFixture>
{
    private readonly ClientFixture _client;
    private static BingoDialog Bingo => GameScene.Scene.BingoDialog;

    public BingoTests(ClientFixture client)
    {
        _client = client;
        GameScene.Scene.LottoDialog.Hide();
        if (!Bingo.Visible)
        {
            GameScene.Scene.OnKeyDown(new KeyEventArgs(Keys.B));
            _client.Receive<C.OpenBingoDialog>();
        }
        // Ticket 11 carries a win; ticket 12 has none.
        GameScene.Scene.ProcessPacket(Data(Ticket(11, "SingleLine"), Ticket(12, "")));
    }

    private static S.BingoTicketData Ticket(int id, string winType)
    {
        // 27 entries with zeros for empty cells. Ticket 12's grid holds 5, 21, 42 and 89, which
        // the later tests use.
        var grid = new List<int> { 1, 0, 21, 0, 42, 0, 63, 0, 84, 0, 12, 0, 34, 0, 55, 0, 76, 0, 5, 0, 26, 37, 0, 58, 0, 0, 89 };
        return new S.BingoTicketData { TicketId = id, Grid = grid, MarkedNumbers = { 1 }, WinType = winType, PrizeAmount = winType == "" ? 0ul : 2000 };
    }

    private static S.BingoDialogData Data(params S.BingoTicketData[] tickets)
    {
        return new S.BingoDialogData
        {
            Tickets = tickets.ToList(), TicketPrice = 500, MaxTicketsPerPlayer = 4, MinimumPlayers = 2, CurrentPlayerCount = 3,
            GameStartTime = DateTime.Now.AddSeconds(90), GameHistory = { new S.BingoGameHistoryData { GameTime = new DateTime(2026, 12, 13, 21, 0, 0), TotalPlayers = 4 } }
        };
    }

    /// <summary>
    /// Controls follow the ticket order: index 0 is ticket 11, index 1 is ticket 12.
    /// </summary>
    private static BingoTicketControl TicketControl(int i) => Ui.Get<List<BingoTicketControl>>(Bingo, "_ticketControls")[i];

    private static S.BingoDrawLive Live(params int[] numbers)
    {
        return new S.BingoDrawLive { GameStarted = true, DrawnNumbers = numbers.ToList() };
    }

    [Fact]
    public void ServerStateShowsCountdownTicketsAndHistoryAndDropsTheNoTicketsLine()
    {
        Assert.StartsWith("Game Status: Starting in 89 seconds", Bingo.GameStatusLabel.Text);
        Assert.Equal("Ticket Price: 500 gold (Max 4 per player)", Bingo.TicketPriceLabel.Text);
        Assert.Equal("12/13 21:00 - 4 players, 0 winners", Ui.Texts(Bingo.GameHistoryScroll).Single());
        Assert.Equal("Ticket #11 - 💰 SingleLine - 2,000 gold", Ui.Get<MirLabel>(TicketControl(0), "_statusLabel").Text);

        GameScene.Scene.ProcessPacket(Data());
        // An empty ticket list shows a single placeholder line.
        Assert.Equal(new[] { "No tickets purchased yet." }, Ui.Texts(Bingo.TicketsScroll));
        GameScene.Scene.ProcessPacket(Data(Ticket(13, "")));
        // A later list with tickets removes that placeholder.
        Assert.Empty(Ui.Texts(Bingo.TicketsScroll));
    }

    [Fact]
    public void BuyClaimClearAndRefreshSendTheirRequests()
    {
        Ui.Click(Bingo.BuyTicketsButton);
        Assert.Equal(1, _client.Receive<C.BuyBingoTickets>().TicketCount);
        Ui.Click(Bingo.ClaimPrizesButton);
        _client.Receive<C.ClaimBingoPrize>();
        Ui.Click(Bingo.ClearClaimedButton);
        Assert.Equal("Claimed", _client.Receive<C.ClearBingoTickets>().ClearType);
        Ui.Click(Bingo.ClearLostButton);
        Assert.Equal("Lost", _client.Receive<C.ClearBingoTickets>().ClearType);
        Ui.Click(Bingo.RefreshButton);
        _client.Receive<C.OpenBingoDialog>();
    }

    [Fact]
    public void LiveDrawFillsTheBarAndTheCalledNumbers()
    {
        var bar = GameScene.Scene.BingoDrawLiveDialog;
        var live = Live(1, 2, 3, 4, 5, 6, 7, 42);
        live.Winners.Add(new S.BingoWinnerInfo { CharacterName = "Ann", PrizeAmount = 2000, WinType = "SingleLine" });
        live.CountdownSeconds = 10;
        GameScene.Scene.ProcessPacket(live);

        Assert.True(bar.Visible);
        // The last six drawn numbers are shown in draw order, unsorted: of 1 to 7 and 42, that is
        // 3, 4, 5, 6, 7, 42.
        Assert.Equal(new[] { "3", "4", "5", "6", "7", "42" }, bar.NumberLabels.Select(l => l.Text));
        // A win type of SingleLine is shown as "Single Line".
        Assert.Equal("Ann won 2,000 gold (Single Line)", bar.WinnerMessageLabel.Text);
        // Cell 41 counted from zero holds 42, which was drawn.
        Assert.Equal(Color.DarkGreen, Bingo.NumberGridScroll.Controls.OfType<MirLabel>().ElementAt(41).BackColour);
        Assert.Equal("Game Status: IN PROGRESS - 8 numbers drawn", Bingo.GameStatusLabel.Text);
        // Once the game has started, the countdown stops and buying is disabled.
        Assert.False(Ui.Get<Timer>(Bingo, "_countdownTimer").Enabled);
        Assert.False(Bingo.BuyTicketsButton.Enabled);
        // Ticket 12, with no win type, shows as active during play.
        Assert.EndsWith("Active", Ui.Get<MirLabel>(TicketControl(1), "_statusLabel").Text);

        // A packet without GameStarted hides the bar.
        GameScene.Scene.ProcessPacket(new S.BingoDrawLive());
        Assert.False(bar.Visible);
    }

    [Fact]
    public void AutoMarkFollowsTheDrawManualMarkingKeepsTheServersMarks()
    {
        GameScene.Scene.ProcessPacket(Live(42, 5));
        // With auto-mark on, the marks become the drawn numbers found on the ticket, in draw
        // order. Mark 1 was not drawn and is dropped.
        Assert.Equal(new[] { 42, 5 }, TicketControl(1).TicketData.MarkedNumbers);

        Ui.Click(Bingo.AutoMarkToggleButton);
        // It was on, so the first toggle sends false.
        Assert.False(_client.Receive<C.ToggleBingoAutoMark>().AutoMark);
        GameScene.Scene.ProcessPacket(Live(42, 5, 89));
        // 89 is on the ticket but stays unmarked while auto-mark is off.
        Assert.Equal(new[] { 42, 5 }, TicketControl(1).TicketData.MarkedNumbers);

        MirLabel cell = TicketControl(1).Controls.OfType<MirLabel>().First(l => l.Text == "21");
        Ui.Click(cell);
        // A click is recorded as a local manual mark; the server's marks are left unchanged.
        Assert.Contains(21, Ui.Get<HashSet<int>>(TicketControl(1), "_manualMarks"));

        // Turned back on so the following tests start with auto-mark as before.
        Ui.Click(Bingo.AutoMarkToggleButton);
        Assert.True(_client.Receive<C.ToggleBingoAutoMark>().AutoMark);
    }

    [Fact]
    public void DabberStyleIsSavedAndDrawsTheMarks()
    {
        Settings.BingoDabberStyle = 0;
        // The click moves style 0 to style 1, Red X.
        Ui.Click(Bingo.DabberStyleButton);
        Assert.Equal("Dabber: Red X", Bingo.DabberStyleButton.Text);
        // The first cell holds 1, which is marked, so it draws the ✕.
        Assert.Equal("✕", TicketControl(1).Controls.OfType<MirLabel>().First().Text);

        Settings.BingoDabberStyle = 3;
        // Load returns 1, not the 3 set just before, so the click must have saved the style.
        Settings.Load();
        Assert.Equal(1, Settings.BingoDabberStyle);
    }

    [Fact]
    public void WinPopupShowsAfterTheWinningDraw()
    {
        // The second draw adds a number whatever an earlier test drew.
        GameScene.Scene.ProcessPacket(Live(9));
        GameScene.Scene.ProcessPacket(Live(9, 1));
        // Ticket 11, already a single-line winner, gets the popup after the draw.
        Assert.Equal("You Won 1 Line!", Ui.Get<MirLabel>(TicketControl(0), "_winPopupLabel").Text);
        // The popup label exists only for a winning ticket; ticket 12's stays null.
        Assert.Null(Ui.Get<MirLabel>(TicketControl(1), "_winPopupLabel"));
    }
}
