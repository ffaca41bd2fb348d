using System;
using System.Drawing;
using System.IO;
using System.Linq;
using System.Net;
using System.Net.Sockets;
using System.Text;
using System.Threading;
using System.Windows.Forms;
using Client;
using Client.MirControls;
using Client.MirScenes;
using Client.MirScenes.Dialogs;
using Xunit;

public class ChatOptionTests : IClassFixture<ClientFixture>
{
    private readonly ClientFixture _client;

    public ChatOptionTests(ClientFixture client)
    {
        _client = client;
    }

    /// <summary>
    /// Clicks go through the scene exactly as the shared fixture sends them, so focus and hover
    /// state match real input.
    /// </summary>
    private static void Click(MirControl control) => ClientFixture.Click(control);

    // Presses OK on the next colour dialog, which keeps the colour it was opened with.
    private static void AcceptColorDialog()
    {
        // This is a Windows Forms timer, so Tick runs on the UI thread. That thread keeps pumping
        // messages while the modal colour dialog blocks Click.
        var timer = new System.Windows.Forms.Timer { Interval = 50 };
        timer.Tick += (o, e) =>
        {
            Form dialog = Application.OpenForms.Cast<Form>().FirstOrDefault(f => f.Text == "Color");
            // Ticks before the dialog opens find nothing and wait for the next one.
            if (dialog == null) return;
            // Disposed before pressing OK so each call answers exactly one dialog. A later dialog
            // needs another call made before its Click.
            timer.Dispose();
            dialog.Controls.OfType<Button>().First(b => b.Text == "OK").PerformClick();
        };
        timer.Start();
    }

    [Fact]
    public void ColoursAreSavedRedrawnAndTheBubbleColourSent()
    {
        var options = GameScene.Scene.ChatOptionDialog;
        var chat = GameScene.Scene.ChatDialog;
        GameScene.Scene.OnKeyDown(new KeyEventArgs(Keys.O));
        Assert.True(options.Visible);

        // A line is received first so there is a newest label whose colour the redraw must change.
        chat.ReceiveChat("From the Discord channel", ChatType.Mentor);
        // The dialog opens with the current setting and OK keeps it, so this value is what gets
        // saved.
        Settings.MentorForeColor = Color.FromArgb(255, 1, 2, 3);
        AcceptColorDialog();
        Click(options.MentorForeColorButton);
        // The label at LineCount - 1 is the newest line, the mentor message just received.
        Assert.Equal(Settings.MentorForeColor, chat.Controls.OfType<MirLabel>().ElementAt(ChatDialog.LineCount - 1).ForeColour);
        Assert.Equal(Settings.MentorForeColor.ToArgb(), new InIReader(Settings.ConfigPath).ReadColor("ChatColour", "MentorForeColor", Color.Empty).ToArgb());

        Settings.ChatBubbleColour = Color.FromArgb(128, 200, 10, 10);
        AcceptColorDialog();
        Click(options.OwnBubbleColorButton);
        // The bubble colour is forced opaque before it is sent, drawn and saved. For example,
        // (128, 200, 10, 10) becomes (255, 200, 10, 10).
        int opaque = Color.FromArgb(255, 200, 10, 10).ToArgb();
        Assert.Equal(opaque, _client.Receive<ClientPackets.ChangeChatBubbleColour>().ColourArgb);
        Assert.Equal(opaque, chat.OwnBubble.BackColour.ToArgb());
        Assert.Equal(opaque, new InIReader(Settings.ConfigPath).ReadColor("ChatColour", "ChatBubbleColour", Color.Empty).ToArgb());

        // Shown again through the base class, the previews reload from the settings.
        GameScene.Scene.OnKeyDown(new KeyEventArgs(Keys.Escape));
        Assert.False(options.Visible);
        // This is changed while the dialog is hidden, so the preview can only match if showing
        // reloads it.
        Settings.MainForeColor = Color.FromArgb(255, 4, 5, 6);
        ((MirControl)options).Show();
        Assert.Equal(Settings.MainForeColor, options.MainForeColorPreview.ForeColour);
        options.Hide();
    }

    [Fact]
    public void AvatarPickerPagesAndTheChoiceIsSavedAndSent()
    {
        var options = GameScene.Scene.ChatOptionDialog;
        var picker = GameScene.Scene.ChatAvatarPickerDialog;
        // Starting from avatar 0 makes the picker open on its first page.
        Settings.ChatBubbleAvatar = 0;
        options.Show();
        Click(options.OwnBubbleAvatarPreview);
        Assert.True(picker.Visible);

        // Right turns to the next page of 16.
        GameScene.Scene.OnKeyDown(new KeyEventArgs(Keys.Right));
        // The first 16 children are the avatar slots, reused on every page.
        MirControl[] slots = picker.Controls.Take(16).ToArray();
        Click(slots[5]);
        // Slot 5 on the second page is entry 16 + 5 = 21 of the avatar list.
        int avatar = Globals.GetChatBubbleAvatarIndices()[16 + 5];
        Assert.Equal(avatar, _client.Receive<ClientPackets.ChangeChatBubbleAvatar>().AvatarIndex);
        Assert.Equal(avatar, new InIReader(Settings.ConfigPath).ReadInt32("Chat", "ChatBubbleAvatar", 0));
        Assert.False(picker.Visible);

        // Reopened, it shows the page holding the chosen avatar.
        GameScene.Scene.OnKeyDown(new KeyEventArgs(Keys.Left));
        ((MirControl)picker).Show();
        Assert.True(slots[5].Border);
        picker.Hide();
        options.Hide();
    }

    [Fact]
    public void MapNameComesBackTranslatedFromTheServiceReply()
    {
        // Port 0 lets the system pick a free port. It is released at once so HttpListener can take
        // it.
        var port = new TcpListener(IPAddress.Loopback, 0);
        port.Start();
        string url = $"http://127.0.0.1:{((IPEndPoint)port.LocalEndpoint).Port}/";
        port.Stop();
        var service = new HttpListener();
        service.Prefixes.Add(url);
        service.Start();
        string query = null;
        // It answers one request only.
        new Thread(() =>
        {
            HttpListenerContext context = service.GetContext();
            query = context.Request.Url.Query;
            // Each segment holds the translation first and the source text second. The
            // translations are joined as they stand, so the first one's trailing space separates
            // them. Escaped quotes must reach the label as plain quotes.
            byte[] body = Encoding.UTF8.GetBytes("[[[\"En la ciudad dijo \\\"hola\\\". \",\"In town he said \\\"hello\\\". \",null,null,1]," +
                "[\"Geschwindigkeitsbegrenzung válida.\",\"Speed limit applies.\",null,null,1]],null,\"en\"]");
            context.Response.OutputStream.Write(body, 0, body.Length);
            context.Response.Close();
        }) { IsBackground = true }.Start();

        Settings.TranslationUrl = url;
        // Only the part before the dash becomes the target language: "es-ES" gives tl=es.
        Settings.TTSLanguage = "es-ES";
        Settings.TranslateMapNames = true;
        try
        {
            GameScene.Scene.ProcessPacket(new ServerPackets.MapInformation { MapIndex = 6, Title = "In town he said \"hello\". Speed limit applies." });
            // No frames run, so the label is set before ProcessPacket returns.
            Assert.Equal("En la ciudad dijo \"hola\". Geschwindigkeitsbegrenzung válida.", GameScene.Scene.MapNameDisplay.MapNameLabel.Text);
            Assert.Contains("tl=es", query);
        }
        finally
        {
            // Settings are static and shared by every test, so they are put back even when an
            // assert fails.
            Settings.TTSLanguage = "en-US";
            Settings.TranslateMapNames = false;
            service.Close();
        }
    }

    [Fact]
    public void QuestFromTheServerIsSpokenRepeatedAndStopped()
    {
        // Speech is reported as "[speech] ..." lines on the console, so the output is captured
        // here.
        TextWriter console = Console.Out;
        var output = new StringWriter();
        Console.SetOut(output);
        Settings.QuestTextToSpeech = true;
        Settings.QuestStopSpeechOnClose = false;
        Settings.TTSVolume = 40;
        Settings.TTSLanguage = "fr-FR";
        try
        {
            var quest = new ClientQuestProgress { Taken = true, TaskList = { "Bandits: 2/5" } };
            quest.QuestInfo.Name = "The Camp";
            // Braced text with a slash is reduced to the part before the slash: {Bandit/Red} is
            // spoken as "Bandit". {Guard} is spoken as written.
            quest.QuestInfo.Description.Add("Talk to {Guard} then kill {Bandit/Red}");
            _client.Send(new ServerPackets.ChangeQuest { Quest = quest, NPCIndex = 3 });
            ClientFixture.Frames(() => output.ToString().Contains("[speech] say"));
            // The spoken text is the name, the description and the tasks joined with ". ". Volume
            // 40 passes through, and fr-FR selects the French voice.
            Assert.StartsWith("[speech] say \"The Camp. Talk to {Guard} then kill Bandit. Bandits: 2/5\" volume 40 voice \"Stand-in French", output.ToString());

            // A set voice overrides the one the language would choose.
            NPCDialog.CurrentTtsVoice = "German (Germany)";
            GameScene.Scene.OnKeyDown(new KeyEventArgs(Keys.Q));
            string[] lines = output.ToString().Split(new[] { Environment.NewLine }, StringSplitOptions.RemoveEmptyEntries);
            Assert.Equal("[speech] stop", lines[1]);
            Assert.EndsWith("Bandits: 2/5\" volume 40 voice \"Stand-in German (Germany)\"", lines[2]);

            // Quest speech outlasts the NPC page's closing unless the setting says otherwise.
            var page = new ServerPackets.NPCResponse { ObjectID = 50, Name = "Guard", Page = { "Go on." } };
            GameScene.Scene.ProcessPacket(page);
            Click(GameScene.Scene.NPCDialog.CloseButton);
            Assert.False(GameScene.Scene.NPCDialog.Visible);
            // Still three lines: with the setting off, closing the page neither stops nor speaks.
            Assert.Equal(3, output.ToString().Split(new[] { Environment.NewLine }, StringSplitOptions.RemoveEmptyEntries).Length);
            Settings.QuestStopSpeechOnClose = true;
            GameScene.Scene.ProcessPacket(page);
            Click(GameScene.Scene.NPCDialog.CloseButton);
            Assert.EndsWith("[speech] stop" + Environment.NewLine, output.ToString());
        }
        finally
        {
            // The console is restored first so later cleanup failures still report normally.
            Console.SetOut(console);
            NPCDialog.CurrentTtsVoice = null;
            Settings.QuestTextToSpeech = Settings.QuestStopSpeechOnClose = false;
            Settings.TTSVolume = 100;
            Settings.TTSLanguage = "en-US";
        }
    }
}
