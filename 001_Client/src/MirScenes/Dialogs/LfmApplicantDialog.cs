/*
 * Shows pending group applicants one at a time, and only while the first entry of
 * GroupDialog.GroupList matches the user's name. Push feeds a static queue guarded by QueueLock
 * and asks the scene's dialog to refresh, while Remove strips a name from both the shown slot and
 * the queue. RefreshQueue moves the queue head into _current when nothing is shown, then fills the
 * labels and the waiting line. Accept and Decline clear _current, send the applicant's name to the
 * server and refresh, which brings up the next applicant. The position is saved to Settings on
 * each move and restored when the dialog is built.
 */
using System;
using System.Collections.Generic;
using System.Drawing;
using System.Windows.Forms;
using Client.MirControls;
using Client.MirGraphics;
using Client.MirNetwork;
using Client.MirObjects;
using ClientPackets;
using C = ClientPackets;

namespace Client.MirScenes.Dialogs
{
    /// <summary>
    /// Notification-style dialog for group leaders when someone applies via Looking for Group.
    /// Shows one application at a time; queue holds additional applicants.
    /// </summary>
    public sealed class LfmApplicantDialog : MirImageControl
    {
        /// <summary>
        /// Taken around every read or change of ApplicantQueue.
        /// </summary>
        private static readonly object QueueLock = new object();
        /// <summary>
        /// Static, so applicants pushed while no dialog exists wait here until a later RefreshQueue
        /// picks them up.
        /// </summary>
        private static readonly Queue<(string name, ushort level, string guild)> ApplicantQueue = new();

        /// <summary>
        /// The applicant on display; null means none, and only then does RefreshQueue take the next
        /// one from the queue.
        /// </summary>
        private (string name, ushort level, string guild)? _current;
        private MirLabel _nameLabel;
        private MirLabel _detailLabel;
        private MirLabel _queueLabel;
        private MirButton _acceptBtn;
        private MirButton _declineBtn;

        private const int DialogWidth = 248;
        private const int DialogHeight = 100;
        private const int Pad = 8;

        public LfmApplicantDialog()
        {
            Index = 0;
            Library = null;
            DrawControlTexture = true;
            BackColour = Color.FromArgb(220, 25, 25, 28);
            Border = true;
            BorderColour = Color.FromArgb(255, 90, 90, 95);
            Size = new Size(DialogWidth, DialogHeight);
            Movable = true;
            Visible = false;
            Sort = true;
            ApplySavedLocation();

            // Each drag writes the new location to Settings, which ApplySavedLocation reads the
            // next time the dialog is built.
            OnMoving += (_, _) => { Settings.LfmApplicantDialogLocation = Location; };

            var title = new MirLabel
            {
                Parent = this,
                Location = new Point(Pad, Pad),
                Size = new Size(DialogWidth - Pad * 2, 16),
                AutoSize = false,
                Text = "Group Application",
                ForeColour = Color.Gold,
                NotControl = true
            };

            _nameLabel = new MirLabel
            {
                Parent = this,
                Location = new Point(Pad, 26),
                Size = new Size(DialogWidth - Pad * 2, 16),
                AutoSize = false,
                ForeColour = Color.White,
                Font = new Font(Settings.FontName1, 8.5f, FontStyle.Bold),
                NotControl = true
            };

            _detailLabel = new MirLabel
            {
                Parent = this,
                Location = new Point(Pad, 42),
                Size = new Size(DialogWidth - Pad * 2, 14),
                AutoSize = false,
                ForeColour = Color.LightGray,
                Font = new Font(Settings.FontName1, 7.5f),
                NotControl = true
            };

            _queueLabel = new MirLabel
            {
                Parent = this,
                Location = new Point(Pad, 56),
                Size = new Size(DialogWidth - Pad * 2, 14),
                AutoSize = false,
                ForeColour = Color.FromArgb(255, 255, 200, 120),
                Font = new Font(Settings.FontName1, 7.5f),
                NotControl = true
            };

            // With the 76x22 fallback for both textures, btnY = 92 - 22 = 70, total width = 76 + 6
            // + 76 = 158 and start x = (248 - 158) / 2 = 45, so the pair is centred with a 6-pixel
            // gap and ends 8 pixels above the dialog's bottom edge.
            Size acceptSize = GetButtonSize(982);
            Size declineSize = GetButtonSize(988);
            int btnY = 92 - Math.Max(acceptSize.Height, declineSize.Height);
            int btnTotalWidth = acceptSize.Width + 6 + declineSize.Width;
            int btnStartX = (DialogWidth - btnTotalWidth) / 2;

            _acceptBtn = new MirButton
            {
                Parent = this,
                Library = Libraries.Title,
                Index = 982,
                HoverIndex = 983,
                PressedIndex = 984,
                Location = new Point(btnStartX, btnY),
                Size = acceptSize,
                Sound = Client.MirSounds.SoundList.ButtonA,
                Hint = "Accept — send group invite"
            };
            _acceptBtn.Click += (o, e) => AcceptCurrent();

            _declineBtn = new MirButton
            {
                Parent = this,
                Library = Libraries.Title,
                Index = 988,
                HoverIndex = 989,
                PressedIndex = 990,
                Location = new Point(btnStartX + acceptSize.Width + 6, btnY),
                Size = declineSize,
                Sound = Client.MirSounds.SoundList.ButtonA,
                Hint = "Decline this application"
            };
            _declineBtn.Click += (o, e) => DeclineCurrent();
        }

        /// <summary>
        /// The saved point is used only when its top-left corner lies on screen; otherwise the
        /// dialog goes 12 pixels in from the right edge at y=352, e.g. x = 1024 - 248 - 12 = 764 on
        /// a 1024-wide screen.
        /// </summary>
        private void ApplySavedLocation()
        {
            var loc = Settings.LfmApplicantDialogLocation;
            if (loc.X < 0 || loc.Y < 0 || loc.X >= Settings.ScreenWidth || loc.Y >= Settings.ScreenHeight ||
                loc.X + DialogWidth <= 0 || loc.Y + DialogHeight <= 0)
            {
                Location = new Point(Settings.ScreenWidth - DialogWidth - 12, 352);
                return;
            }

            Location = loc;
        }

        /// <summary>True size from client texture.</summary>
        private static Size GetButtonSize(int index)
        {
            try
            {
                // A null Title library or an exception from the lookup both yield 76x22, so layout
                // always gets a size.
                return Libraries.Title?.GetTrueSize(index) ?? new Size(76, 22);
            }
            catch
            {
                return new Size(76, 22);
            }
        }

        /// <summary>
        /// Null packets and empty names are dropped, and a null guild is stored as an empty string
        /// so later code only tests for empty. If the scene or its dialog is missing, the refresh
        /// is skipped and the entry stays queued.
        /// </summary>
        public static void Push(ServerPackets.LFMApplicant p)
        {
            if (p == null || string.IsNullOrEmpty(p.Name))
                return;

            lock (QueueLock)
                ApplicantQueue.Enqueue((p.Name, p.Level, p.Guild ?? ""));

            GameScene.Scene?.LfmApplicantDialog?.RefreshQueue();
        }

        /// <summary>
        /// Names are trimmed and compared case-insensitively; when no dialog exists the call
        /// returns before touching the queue.
        /// </summary>
        public static void Remove(string name)
        {
            if (string.IsNullOrWhiteSpace(name))
                return;

            name = name.Trim();
            var dialog = GameScene.Scene?.LfmApplicantDialog;
            if (dialog == null)
                return;

            lock (QueueLock)
            {
                // Clearing the shown applicant here lets the RefreshQueue call at the end promote
                // the next queued one.
                if (dialog._current.HasValue &&
                    string.Equals(dialog._current.Value.name, name, StringComparison.OrdinalIgnoreCase))
                    dialog._current = null;

                if (ApplicantQueue.Count > 0)
                {
                    // Queue has no remove-by-value, so it is drained into pending keeping
                    // non-matching entries in order, then refilled: with A, B, a, C queued,
                    // removing "A" leaves B, C.
                    var pending = new Queue<(string name, ushort level, string guild)>();
                    while (ApplicantQueue.Count > 0)
                    {
                        var entry = ApplicantQueue.Dequeue();
                        if (!string.Equals(entry.name, name, StringComparison.OrdinalIgnoreCase))
                            pending.Enqueue(entry);
                    }

                    while (pending.Count > 0)
                        ApplicantQueue.Enqueue(pending.Dequeue());
                }
            }

            dialog.RefreshQueue();
        }

        public void RefreshQueue()
        {
            // When the user is not leader the shown applicant is dropped without sending anything,
            // while queued ones stay for later.
            if (!IsGroupLeader())
            {
                Visible = false;
                _current = null;
                return;
            }

            lock (QueueLock)
            {
                // Promotion happens only when nothing is shown, so refreshes triggered by Push
                // keep the current applicant and just update the waiting line.
                if (!_current.HasValue && ApplicantQueue.Count > 0)
                    _current = ApplicantQueue.Dequeue();
            }

            if (!_current.HasValue)
            {
                Visible = false;
                return;
            }

            (string name, ushort level, string guild) = _current.Value;
            string guildSuffix = string.IsNullOrEmpty(guild) ? "" : guild;

            _nameLabel.Text = name;
            // Gives e.g. "Lv.35 — wants to join" without a guild, or "Lv.35 [guild]" with one.
            _detailLabel.Text = string.IsNullOrEmpty(guildSuffix)
                ? $"Lv.{level} — wants to join"
                : $"Lv.{level} [{guildSuffix}]";
            Hint = $"{name} (Lv.{level}) wants to join your group.";

            int queued;
            lock (QueueLock)
                queued = ApplicantQueue.Count;

            // Count is checked again inside the second lock because the lock was released after
            // the first read; the text still uses the first reading.
            if (queued > 0)
            {
                lock (QueueLock)
                {
                    if (ApplicantQueue.Count > 0)
                    {
                        var next = ApplicantQueue.Peek();
                        string nextGuild = string.IsNullOrEmpty(next.guild) ? "" : " [" + next.guild + "]";
                        _queueLabel.Text = queued == 1
                            ? $"1 waiting — Next: {next.name}{nextGuild}"
                            : $"{queued} waiting — Next: {next.name}{nextGuild}";
                        // A line longer than 42 characters is cut to its first 39 plus an
                        // ellipsis, giving 40.
                        if (_queueLabel.Text.Length > 42)
                            _queueLabel.Text = _queueLabel.Text.Substring(0, 39) + "…";
                    }
                }
                _queueLabel.Visible = true;
            }
            else
            {
                _queueLabel.Text = "";
                _queueLabel.Visible = false;
            }

            ClampOnScreen();
            Visible = true;
            BringToFront();
        }

        private void AcceptCurrent()
        {
            if (!_current.HasValue)
                return;

            string name = _current.Value.name;
            // _current is cleared before sending so the following RefreshQueue can bring up the
            // next queued applicant.
            _current = null;

            Network.Enqueue(new LFMAcceptApplicant { ApplicantName = name });
            RefreshQueue();
        }

        private void DeclineCurrent()
        {
            if (!_current.HasValue)
                return;

            string name = _current.Value.name;
            _current = null;

            Network.Enqueue(new LFMDeclineApplicant { ApplicantName = name });
            RefreshQueue();
        }

        private static bool IsGroupLeader()
        {
            // The first entry of the group list is taken as leader; names are compared
            // case-insensitively and an empty list gives false.
            return GroupDialog.GroupList.Count > 0 &&
                   string.Equals(GroupDialog.GroupList[0].PlayerName, MapObject.User?.Name, StringComparison.OrdinalIgnoreCase);
        }

        private void ClampOnScreen()
        {
            try
            {
                // Bounds come from the parent when it has a positive size, else from the screen;
                // e.g. parent 800 wide with the dialog at x=700 gives min(800 - 248, 700) = 552.
                // An exception leaves the location unchanged.
                int maxW = Parent?.Size.Width > 0 ? Parent.Size.Width : Settings.ScreenWidth;
                int maxH = Parent?.Size.Height > 0 ? Parent.Size.Height : Settings.ScreenHeight;
                int x = Math.Max(0, Math.Min(maxW - Size.Width, Location.X));
                int y = Math.Max(0, Math.Min(maxH - Size.Height, Location.Y));
                Location = new Point(x, y);
            }
            catch { }
        }
    }
}
