/*
 * Tests the roulette window against the client's network and page layers: server packets sent
 * through GameScene are turned into JSON messages for the embedded page, and lines the page writes
 * are turned into client packets. The client's messages to the page are read back by swapping
 * Console.Out inside Posted. The constructor opens the table only when the dialog is not already
 * visible, and the show/hide test ends by showing it again, so every test finds one open page
 * window.
 */
using System;
using System.Collections.Generic;
using System.Diagnostics;
using System.IO;
using System.Linq;
using System.Reflection;
using System.Threading;
using System.Windows.Forms;
using Client.MirControls;
using Client.MirScenes;
using Client.MirScenes.Dialogs;
using Newtonsoft.Json.Linq;
using ServerPackets;
using Xunit;

/// <summary>
/// One ClientFixture is shared by all tests in the class, so GameScene state and the open page
/// window carry over from test to test.
/// </summary>
public class RouletteTests : IClassFixture<ClientFixture>
{
    // The WebView2 stand-in raises each line appended here as a message from the page.
    private static readonly string PageMessages = Path.Combine(Path.GetTempPath(), "roulette-page-messages.txt");
    /// <summary>
    /// The same comma-joined list is sent as a bet's Numbers in both directions and compared
    /// verbatim, so its order and spacing matter.
    /// </summary>
    private static readonly string Red = "1,3,5,7,9,12,14,16,18,19,21,23,25,27,30,32,34,36";
    private readonly ClientFixture _client;
    /// <summary>
    /// Read once when the instance is built, so the scene must already exist from the fixture.
    /// </summary>
    private readonly RouletteDialog _dialog = GameScene.Scene.RouletteDialog;

    public RouletteTests(ClientFixture client)
    {
        _client = client;
        // Set on every run, ahead of the first R press that creates the page window.
        Environment.SetEnvironmentVariable("WEBVIEW2_STANDIN_MESSAGES", PageMessages);
        // As under Application.Run, the page window's awaits come back to the UI thread.
        SynchronizationContext.SetSynchronizationContext(new WindowsFormsSynchronizationContext());
        // Gold 12345 is what later shows up as the bank, 12345 in JSON and "12,345" in the
        // rendered page.
        GameScene.Scene.ProcessPacket(new UserInformation { Name = "Tester", Gold = 12345 });
        if (_dialog.Visible) return;

        // The key opens the table; the page gets the state once it has loaded.
        GameScene.Scene.ProcessPacket(Table());
        // Frames keeps running until the captured output holds a gameState message, which means
        // the page loaded and was sent the table queued just above.
        Posted(() =>
        {
            GameScene.Scene.OnKeyDown(new KeyEventArgs(Keys.R));
            ClientFixture.Frames(() => Output.ToString().Contains("gameState"));
        });
    }

    /// <summary>
    /// Single throws when there is no such form or more than one, which would show the one-time
    /// opening in the constructor went wrong.
    /// </summary>
    private Form PageWindow => Application.OpenForms.Cast<Form>().Single(f => f.GetType().Name == "WebView2Window");

    // What the client posts to the page: the stand-in prints each message.
    private static StringWriter Output;

    /// <summary>
    /// Runs the action with Console.Out redirected, restores the old writer even if the action
    /// throws, then returns the last captured line that holds a brace, cut from its first brace,
    /// e.g. "post: {\"type\":...}" gives "{\"type\":...}". With no such line, Last throws.
    /// </summary>
    private static string Posted(Action action)
    {
        TextWriter console = Console.Out;
        Console.SetOut(Output = new StringWriter());
        try { action(); }
        finally { Console.SetOut(console); }
        string line = Output.ToString().Split('\n').Last(l => l.Contains("{"));
        return line.Substring(line.IndexOf('{'));
    }

    /// <summary>
    /// Of the three bets, only the two placed by "Tester" add up to 6000; "Other"'s 1000 is left
    /// out, which is the currentBet the state test expects.
    /// </summary>
    private static RouletteDialogData Table(int gameType = 1, bool tournament = false) => new RouletteDialogData
    {
        Bets =
        {
            new RouletteBetData { BetType = "outside_red", Numbers = Red, Amount = 5000, CharacterName = "Tester" },
            new RouletteBetData { BetType = "outside_low", Numbers = string.Join(",", Enumerable.Range(1, 18)), Amount = 1000, CharacterName = "Tester" },
            new RouletteBetData { BetType = "inside_whole", Numbers = "17", Amount = 1000, CharacterName = "Other" }
        },
        WheelSpinning = true,
        History = { new RouletteHistoryData { Number = 5 } },
        CurrentGameType = gameType,
        TournamentActive = tournament,
        PlayerChips = 900,
        BettingWindowOpen = true,
        BetWaitTimeSeconds = 30
    };

    [Fact]
    public void ServerStateReachesThePage()
    {
        JObject state = JObject.Parse(Posted(() => GameScene.Scene.ProcessPacket(Table())));
        Assert.Equal("gameState", (string)state["type"]);
        Assert.Equal("Tester", (string)state["currentPlayerName"]);
        Assert.Equal(12345, (long)state["bank"]);
        // 5000 + 1000 from Tester's own bets; the 1000 bet by Other is not counted.
        Assert.Equal(6000, (long)state["currentBet"]);
        Assert.True((bool)state["wheelSpinning"]);
        // Bet types keep the packet's order.
        Assert.Equal(new[] { "outside_red", "outside_low", "inside_whole" }, state["bets"].Select(b => (string)b["type"]));
        Assert.Equal(5, (int)state["history"][0]["number"]);

        // At a tournament table the bank is the player's chips.
        state = JObject.Parse(Posted(() => GameScene.Scene.ProcessPacket(Table(3, true))));
        // With game type 3 and a tournament running, the bank is PlayerChips (900) rather than the
        // 12345 gold.
        Assert.Equal(900, (long)state["bank"]);
    }

    [Fact]
    public void SpinResultReachesThePage()
    {
        var spin = new RouletteSpinResult { Spinning = true, WinningNumber = 17, DurationSeconds = 8, Winners = { new RouletteWinnerData { CharacterName = "Other", PrizeAmount = 36000 } } };
        JObject result = JObject.Parse(Posted(() => GameScene.Scene.ProcessPacket(spin)));
        Assert.Equal("spinResult", (string)result["type"]);
        Assert.True((bool)result["spinning"]);
        Assert.Equal(17, (int)result["winningNumber"]);
        Assert.Equal(8, (int)result["durationSeconds"]);
        // The prize is posted under the key "amount", not PrizeAmount.
        Assert.Equal(36000, (long)result["winners"][0]["amount"]);

        result = JObject.Parse(Posted(() => GameScene.Scene.ProcessPacket(new RouletteSpinResult { Spinning = false })));
        // A result with Spinning false and no winning number posts winningNumber as JSON null, not
        // 0.
        Assert.Equal(JTokenType.Null, result["winningNumber"].Type);
    }

    [Fact]
    public void PageMessagesSendTheirPackets()
    {
        string lowNumbers = string.Join(",", Enumerable.Range(1, 18));
        // Each line is "command|type|numbers|amount". Page names are mapped to server bet types
        // (low to outside_low, Dozen2 to outside_dozen2, a bare number to inside_whole), and a
        // range such as "1-18" is expanded to a comma list.
        File.AppendAllText(PageMessages, "placeBet|low|1-18|1000\nplaceBet|red|" + Red + "|5000\nplaceBet|Dozen2|13,14,15,16,17,18,19,20,21,22,23,24|1000\n"
            + "placeBet|17|17|1000\nremoveBet|low|1-18|1000\nclearBets|\nrepeatBets|\njoinTournament|\njoinGroupBuyIn|\n");
        // The stand-in reads the file on a 100 ms timer.
        int frames = 0;
        // The frame counter guarantees at least 31 frames pass before DataAvailable is even
        // checked, because && stops at the first false.
        ClientFixture.Frames(() => ++frames > 30 && _client.Server.DataAvailable);

        // Packets are read in the order the lines were appended: four bets, then remove, clear,
        // repeat and the two join chats.
        var bets = Enumerable.Range(0, 4).Select(i => _client.Receive<ClientPackets.PlaceRouletteBet>()).ToList();
        Assert.Equal(new[] { "outside_low", "outside_red", "outside_dozen2", "inside_whole" }, bets.Select(b => b.BetType));
        // "1-18" from the page arrives as the expanded list 1,2,…,18.
        Assert.Equal(new[] { lowNumbers, Red, "13,14,15,16,17,18,19,20,21,22,23,24", "17" }, bets.Select(b => b.Numbers));
        Assert.Equal(new ulong[] { 1000, 5000, 1000, 1000 }, bets.Select(b => b.Amount));

        var remove = _client.Receive<ClientPackets.RemoveRouletteBet>();
        Assert.Equal(("outside_low", lowNumbers, 1000ul), (remove.BetType, remove.Numbers, remove.Amount));
        _client.Receive<ClientPackets.ClearRouletteBets>();
        _client.Receive<ClientPackets.RepeatRouletteBets>();
        // The join commands are not packets of their own; they are sent as chat commands.
        Assert.Equal("@joinroulette", _client.Receive<ClientPackets.Chat>().Message);
        Assert.Equal("@joingrouproulette", _client.Receive<ClientPackets.Chat>().Message);
    }

    [Fact]
    public void KeyServerAndBaseShowAndHideMoveThePageWindow()
    {
        Form page = PageWindow;
        // The constructor left the dialog open, so R closes it, and the page window hides with it.
        GameScene.Scene.OnKeyDown(new KeyEventArgs(Keys.R));
        Assert.False(_dialog.Visible);
        Assert.False(page.Visible);

        // Show and Hide are called through the MirControl base type, and they still move the page
        // window.
        MirControl control = _dialog;
        control.Show();
        Assert.True(page.Visible);
        control.Hide();
        Assert.False(page.Visible);

        // The server opens and closes the table with its state.
        GameScene.Scene.ProcessPacket(new RouletteDialogData { ShowDialog = true });
        Assert.True(_dialog.Visible && page.Visible);
        GameScene.Scene.ProcessPacket(new RouletteDialogData { CloseDialog = true });
        Assert.False(_dialog.Visible || page.Visible);
        // Leaves the dialog open so the next test's constructor returns early instead of pressing
        // R, which would toggle the table shut.
        control.Show();
    }

    [Fact]
    public void PageShowsTheTableInChromium()
    {
        // The page HTML comes from a private method, so it is reached by reflection.
        string html = (string)PageWindow.GetType().GetMethod("GenerateHtmlContent", BindingFlags.NonPublic | BindingFlags.Instance).Invoke(PageWindow, null);
        // Captures the exact JSON the client would post for this table, to be replayed in the
        // browser.
        string state = Posted(() => _dialog.UpdateData(Table()));
        // A fake chrome.webview delivers the client's state, then a number cell is clicked.
        string fake = "<script>var posted = [], deliver; window.chrome = { webview: { postMessage: function (m) { posted.push(m); }, addEventListener: function (t, f) { deliver = f; } } };</script>";
        // On load it delivers the state, clicks the cell for 17, then writes the results as JSON
        // into document.title so the dumped DOM carries them out.
        string drive = "<script>window.addEventListener('load', function () { deliver({ data: JSON.stringify(" + state + ") });"
            + " document.querySelector('#betting_board [data-numbers=\"17\"]').click();"
            + " document.title = JSON.stringify({ posted: posted, bank: document.getElementById('bankSpan').innerText, cells: document.querySelectorAll('#betting_board [data-numbers]').length,"
            + " chips: Array.from(document.querySelectorAll('#betting_board .chip')).map(function (c) { return c.parentNode.getAttribute('data-bet-type'); }) }); });</script>";
        string file = Path.Combine(Path.GetTempPath(), "roulette-page.html");
        // The scripted chrome.webview goes first in head so it exists before any page script runs;
        // the driver goes last in body.
        File.WriteAllText(file, html.Replace("<head>", "<head>" + fake).Replace("</body>", drive + "</body>"));

        // Needs a chromium executable on PATH. --virtual-time-budget lets load handlers and timers
        // run before --dump-dom prints the final DOM to standard output.
        var chromium = Process.Start(new ProcessStartInfo("chromium", "--headless --no-sandbox --disable-gpu --virtual-time-budget=1000 --dump-dom file://" + file) { RedirectStandardOutput = true, UseShellExecute = false });
        string dom = chromium.StandardOutput.ReadToEnd();
        chromium.WaitForExit();
        // 7 is the length of "<title>", so the substring starts right after the tag.
        int start = dom.IndexOf("<title>") + 7;
        JObject page = JObject.Parse(dom.Substring(start, dom.IndexOf("</title>") - start));

        Assert.Equal(49, (int)page["cells"]);
        // The page formats the bank with a thousands separator.
        Assert.Equal("12,345", (string)page["bank"]);
        // The server names its bets (outside_red, outside_low with its numbers spelled out); their chips land on the page's cells.
        Assert.Equal(new[] { "17", "low", "red" }, page["chips"].Select(c => (string)c).OrderBy(c => c, StringComparer.Ordinal));
        // The click sends the same pipe format that the page-message file feeds in
        // PageMessagesSendTheirPackets.
        Assert.Contains("placeBet|17|17|1000", page["posted"].Select(p => (string)p));
    }
}
