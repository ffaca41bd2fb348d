// Stand-in for Microsoft.Web.WebView2.Core where the real WebView2 can't run: no browser, no page is shown.
// It keeps the HTML it is given, answers every script with null, prints each message posted to the page, and
// raises WebMessageReceived for each line appended to the file that WEBVIEW2_STANDIN_MESSAGES names (the
// player's clicks in the page).
using System;
using System.IO;
using System.Text;
using System.Threading;
using System.Threading.Tasks;

namespace Microsoft.Web.WebView2.Core
{
    public class CoreWebView2Environment
    {
        public static Task<CoreWebView2Environment> CreateAsync(string browserExecutableFolder = null, string userDataFolder = null)
        {
            return Task.FromResult(new CoreWebView2Environment());
        }
    }

    public class CoreWebView2Settings
    {
        public bool IsWebMessageEnabled { get; set; } = true;
        public bool AreDefaultScriptDialogsEnabled { get; set; } = true;
        public bool IsStatusBarEnabled { get; set; } = true;
        public bool AreBrowserAcceleratorKeysEnabled { get; set; } = true;
        public bool IsZoomControlEnabled { get; set; } = true;
    }

    public class CoreWebView2WebMessageReceivedEventArgs : EventArgs
    {
        private readonly string _message;

        internal CoreWebView2WebMessageReceivedEventArgs(string message)
        {
            _message = message;
        }

        public string TryGetWebMessageAsString()
        {
            return _message;
        }
    }

    public class CoreWebView2DOMContentLoadedEventArgs : EventArgs
    {
    }

    public class CoreWebView2
    {
        private readonly System.Windows.Forms.Timer _messageTimer;
        private readonly string _messageFile = Environment.GetEnvironmentVariable("WEBVIEW2_STANDIN_MESSAGES");
        private long _messageFileRead;
        internal string Html;

        public CoreWebView2Settings Settings { get; } = new CoreWebView2Settings();

        public event EventHandler<CoreWebView2WebMessageReceivedEventArgs> WebMessageReceived;
        public event EventHandler<CoreWebView2DOMContentLoadedEventArgs> DOMContentLoaded;

        internal CoreWebView2()
        {
            if (string.IsNullOrEmpty(_messageFile)) return;

            // Only lines appended from now on stand for clicks.
            _messageFileRead = File.Exists(_messageFile) ? new FileInfo(_messageFile).Length : 0;
            _messageTimer = new System.Windows.Forms.Timer { Interval = 100 };
            _messageTimer.Tick += (o, e) => ReadMessageFile();
            _messageTimer.Start();
        }

        public Task<string> ExecuteScriptAsync(string javaScript)
        {
            return Task.FromResult("null");
        }

        public void PostWebMessageAsString(string webMessageAsString)
        {
            Console.WriteLine("WebView2 stand-in, posted to the page: " + webMessageAsString);
        }

        internal void NavigateToString(string htmlContent)
        {
            Html = htmlContent;
            SynchronizationContext.Current?.Post(o => DOMContentLoaded?.Invoke(this, new CoreWebView2DOMContentLoadedEventArgs()), null);
        }

        internal void Close()
        {
            _messageTimer?.Dispose();
        }

        private void ReadMessageFile()
        {
            if (!File.Exists(_messageFile)) return;

            string text;
            using (var stream = new FileStream(_messageFile, FileMode.Open, FileAccess.Read, FileShare.ReadWrite | FileShare.Delete))
            {
                if (stream.Length <= _messageFileRead) return;
                stream.Position = _messageFileRead;
                var bytes = new byte[stream.Length - _messageFileRead];
                int read = stream.Read(bytes, 0, bytes.Length);
                // Only whole lines; a line still being written waits for the next tick.
                int end = Array.LastIndexOf(bytes, (byte)'\n', read - 1);
                if (end < 0) return;
                _messageFileRead += end + 1;
                text = Encoding.UTF8.GetString(bytes, 0, end);
            }

            foreach (string line in text.Split('\n'))
            {
                string message = line.TrimEnd('\r');
                if (message.Length > 0)
                    WebMessageReceived?.Invoke(this, new CoreWebView2WebMessageReceivedEventArgs(message));
            }
        }
    }
}
