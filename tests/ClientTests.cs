using System;
using System.Drawing;
using System.IO;
using System.Linq;
using System.Net;
using System.Net.Sockets;
using System.Reflection;
using System.Windows.Forms;
using Client;
using Client.MirScenes;
using MirNetwork;
using Xunit;

[assembly: CollectionBehavior(DisableTestParallelization = true)]

/// <summary>
/// Starts the client as Program does, against a listener on this machine that stands for the server.
/// </summary>
public sealed class ClientFixture : IDisposable
{
    /// <summary>
    /// Port 0 lets the system pick a free port; Settings.Port below takes whichever it chose.
    /// </summary>
    public readonly TcpListener Listener = new TcpListener(IPAddress.Loopback, 0);
    public readonly CMain Form;
    public readonly NetworkStream Server;
    private byte[] _pending = new byte[0];

    public ClientFixture()
    {
        Listener.Start();
        // Load runs before the overrides, because loading afterwards would replace the address and
        // port with the saved ones.
        Settings.Load();
        Settings.IPAddress = "127.0.0.1";
        Settings.Port = ((IPEndPoint)Listener.LocalEndpoint).Port;

        // Program.Form is assigned before Show so client code that reaches the form through
        // Program finds this one.
        Program.Form = Form = new CMain();
        Form.Show();
        Listener.Server.ReceiveTimeout = 5000;
        // Show comes first: Accept blocks this thread, which is also the thread that runs the
        // client.
        Server = Listener.AcceptTcpClient().GetStream();
        // A read that gets nothing for 5 seconds throws, so a packet that never arrives fails the
        // test instead of hanging it.
        Server.ReadTimeout = 5000;
        Frames(() => Client.MirNetwork.Network.Connected);
    }

    /// <summary>
    /// Runs at most 200 rounds of a frame, pending window messages and a 10 ms sleep, so roughly 2
    /// seconds. The final assert fails the test if the condition never held.
    /// </summary>
    public static void Frames(Func<bool> until)
    {
        for (int i = 0; i < 200 && !until(); i++)
        {
            CMain.Frame();
            Application.DoEvents();
            System.Threading.Thread.Sleep(10);
        }
        Assert.True(until());
    }

    /// <summary>
    /// A left click just inside the control's top-left corner, through the scene as the window hands it on.
    /// </summary>
    public static void Click(Client.MirControls.MirControl control)
    {
        // One pixel in from the corner so the point lands inside the control rather than on its
        // edge.
        Point at = new Point(control.DisplayLocation.X + 1, control.DisplayLocation.Y + 1);
        var e = new MouseEventArgs(MouseButtons.Left, 1, at.X, at.Y, 0);
        // The cursor position is set to the same point the events carry.
        CMain.MPoint = at;
        // Move, down, up, click is the order the window raises them, so hover state is set before
        // the press.
        GameScene.Scene.OnMouseMove(e);
        GameScene.Scene.OnMouseDown(e);
        GameScene.Scene.OnMouseUp(e);
        GameScene.Scene.OnMouseClick(e);
    }

    public void Send(Packet p)
    {
        byte[] bytes = p.GetPacketBytes();
        Server.Write(bytes, 0, bytes.Length);
    }

    /// <summary>
    /// Packets of other types are skipped until one of type T arrives. The socket is read only when
    /// no whole packet is buffered.
    /// </summary>
    public T Receive<T>() where T : Packet
    {
        byte[] buffer = new byte[4096];
        while (true)
        {
            // Leftover bytes stay in _pending, so a packet split across reads, or several packets
            // in one read, are not lost between calls.
            Packet p = Packet.ReceivePacket(_pending, PacketFactory.GetClientPacket, out _pending);
            if (p is T found) return found;
            if (p != null) continue;
            // A frame runs first so the client sends anything it has queued before this thread
            // blocks on the read.
            CMain.Frame();
            int read = Server.Read(buffer, 0, buffer.Length);
            _pending = _pending.Concat(buffer.Take(read)).ToArray();
        }
    }

    public void Dispose()
    {
        Form.Close();
        Listener.Stop();
    }
}

public class ClientTests : IClassFixture<ClientFixture>
{
    private readonly ClientFixture _client;

    public ClientTests(ClientFixture client)
    {
        _client = client;
    }

    [Fact]
    public void StartShowsUserAndMapFromServer()
    {
        _client.Send(new ServerPackets.UserInformation { ObjectID = 3, Name = "Tester", Level = 12, Class = MirClass.Taoist, Gold = 500 });
        _client.Send(new ServerPackets.MapInformation { MapIndex = 4, Title = "Serpent Valley" });
        ClientFixture.Frames(() => GameScene.Scene.MapControl.MapIndex == 4);

        Assert.Same(GameScene.Scene, MirScene.ActiveScene);
        Assert.Equal("Tester", GameScene.User.Name);
        Assert.Equal(MirClass.Taoist, GameScene.User.Class);
        Assert.Equal(500u, GameScene.Gold);
        Assert.Equal("Serpent Valley", GameScene.Scene.MapNameDisplay.MapNameLabel.Text);
        Assert.True(GameScene.Scene.MapNameDisplay.Visible);
    }

    [Fact]
    public void ChatGoesBothWays()
    {
        _client.Send(new ServerPackets.Chat { Message = "Hello from the server", Type = ChatType.Hint });
        var chat = GameScene.Scene.ChatDialog;
        ClientFixture.Frames(() => chat.History.Count > 0 && chat.History.Last().Key == "Hello from the server");

        chat.ChatTextBox.Text = "@joinroulette";
        // OnKeyPress is protected, so reflection delivers Enter to the text box's own handler as
        // if it were typed.
        typeof(Control).GetMethod("OnKeyPress", BindingFlags.NonPublic | BindingFlags.Instance)
            .Invoke(chat.ChatTextBox.TextBox, new object[] { new KeyPressEventArgs((char)Keys.Enter) });

        Assert.Equal("@joinroulette", _client.Receive<ClientPackets.Chat>().Message);
        Assert.Equal(string.Empty, chat.ChatTextBox.Text);
    }

    [Fact]
    public void KeyOpensTestScrollerAndItsCloseButtonHidesIt()
    {
        var scroller = GameScene.Scene.TestScroller;
        GameScene.Scene.OnKeyDown(new KeyEventArgs(Keys.F12));
        Assert.True(scroller.Visible);

        ClientFixture.Click(scroller.Controls.OfType<Client.MirControls.MirButton>().Single());
        Assert.False(scroller.Visible);
    }

    [Fact]
    public void ChestCountsDownThenAsksToOpen()
    {
        var chest = GameScene.Scene.ChestDialog;
        // Time is in milliseconds: 65000 shows as "(65 seconds)" once the scene has processed a
        // frame.
        GameScene.Scene.ProcessPacket(new ServerPackets.ChestOpening { Time = 65000, ChestID = 9 });
        Assert.True(chest.Visible);
        GameScene.Scene.Process();
        Assert.Contains("(65 seconds)", chest.Controls.OfType<Client.MirControls.MirLabel>().Single().Text);

        GameScene.Scene.ProcessPacket(new ServerPackets.ChestOpening { Time = 1, ChestID = 9 });
        // A 1 ms countdown has expired by the next frame, which sends the open request for chest
        // 9.
        System.Threading.Thread.Sleep(20);
        CMain.Frame();
        Assert.Equal(9u, _client.Receive<ClientPackets.OpenChest>().ObjectID);

        GameScene.Scene.ProcessPacket(new ServerPackets.ChestOpening { Time = 0, ChestID = 9 });
        Assert.False(chest.Visible);
    }

    [Fact]
    public void TextBoxHiddenWithTheKeysGivesThemBackToTheGame()
    {
        var scene = GameScene.Scene;
        scene.ProcessPacket(new ServerPackets.UserInformation { ObjectID = 3, Name = "Tester", AutoPot = true });
        var box = scene.AutoDialog.HpDelayTextBox;
        scene.OnKeyDown(new KeyEventArgs(Keys.A));
        box.SetFocus();
        // Focus only moves once the message loop runs.
        ClientFixture.Frames(() => box.TextBox.Focused);

        ClientFixture.Click(scene.AutoDialog.CloseButton);
        _client.Receive<ClientPackets.SaveAutoOptions>();
        // With its dialog closed, the box must no longer take the keys: F12 has to reach the game.
        scene.OnKeyDown(new KeyEventArgs(Keys.F12));
        Assert.True(scene.TestScroller.Visible);
        scene.TestScroller.Hide();
    }

    [Fact]
    public void WindowShownFromAnotherComesToTheFront()
    {
        var scene = GameScene.Scene;
        scene.ProcessPacket(new ServerPackets.UserInformation { ObjectID = 3, Name = "Tester" });
        scene.CharacterDialog.Show();
        ClientFixture.Click(scene.CharacterDialog.StatusButton2);
        ClientFixture.Click(scene.CharacterDialog.ResetAbilityButton);

        Assert.True(scene.AbilityPointDialog.Visible);
        // The last control is the one drawn on top.
        Assert.Same(scene.AbilityPointDialog, scene.Controls.Last());
        scene.AbilityPointDialog.Hide();
        scene.CharacterDialog.Hide();
    }
}

/// <summary>
/// This class shares the static Settings with the fixture classes; the assembly-wide switch keeps
/// them from running in parallel.
/// </summary>
public class SettingsTests
{
    [Fact]
    public void SettingsAreSavedAndReadBack()
    {
        // With no file, Load falls back to defaults, including the loopback address.
        File.Delete(@"./Mir2Config.ini");
        Settings.Load();
        Assert.Equal("127.0.0.1", Settings.IPAddress);

        Settings.Port = 7123;
        Settings.MainForeColor = Color.FromArgb(255, 10, 20, 30);
        Settings.TranslateMapNames = true;
        Settings.Save();
        // The values are overwritten after saving, so the asserts can only pass if Load reads the
        // file back.
        Settings.Port = 1;
        Settings.MainForeColor = Color.Empty;
        Settings.TranslateMapNames = false;

        Settings.Load();
        Assert.Equal(7123, Settings.Port);
        Assert.Equal(Color.FromArgb(255, 10, 20, 30).ToArgb(), Settings.MainForeColor.ToArgb());
        Assert.True(Settings.TranslateMapNames);
        File.Delete(@"./Mir2Config.ini");
    }
}
