/*
 * Runs a chest-opening countdown bar. Show(time, chestID) records the end time and the chest, and
 * makes the dialog visible, or hides it when time is zero. Process then refreshes the bar share
 * and the seconds label and asks for a redraw. Each draw paints the bar cropped to that share.
 * Once the end time has passed, each draw can also send an OpenChest request for the stored chest,
 * at most once per 1000 ms while drawing continues.
 */
using Client.MirControls;
using Client.MirGraphics;
using Client.MirNetwork;
using ClientPackets;
using System;
using System.Drawing;
using System.Windows.Forms;

namespace Client.MirScenes.Dialogs
{
    public sealed class ChestDialog : MirImageControl
    {
        private MirLabel RemainingTimeLabel;
        /// <summary>
        /// EndTime is the CMain.Time value at which the countdown ends. NextOpenTime is the
        /// earliest time the next OpenChest request may be sent.
        /// </summary>
        private long EndTime, NextOpenTime;
        private uint ChestID;
        private float Percent;

        public ChestDialog()
        {
            Index = 250;
            Library = Libraries.ChestLib;

            Movable = false;
            Sort = true;

            Location = Center;

            // The bar is drawn after the background image so it lies on top of it, and the label
            // is raised afterwards so the bar does not hide it.
            AfterDraw += (o, e) =>
            {
                DrawProgress();
                RemainingTimeLabel.BringToFront();
            };

            //Remaining time Dialog
            RemainingTimeLabel = new MirLabel
            {
                AutoSize = true,
                Size = TrueSize,
                Location = new Point(0, -TrueSize.Height),
                ForeColour = Color.Yellow,
                Font = new Font(Settings.FontName, 10F),
                DrawFormat = TextFormatFlags.HorizontalCenter | TextFormatFlags.VerticalCenter,
                Parent = this,
                NotControl = true
            };
        }

        public void Show(long time, uint chestID)
        {
            // A zero duration closes the dialog rather than starting a countdown.
            if (time == 0)
            {
                Hide();
                return;
            }

            // time is in CMain.Time units, which Process reads as milliseconds: Show(5000, id) at
            // time 20000 ends at 25000.
            EndTime = CMain.Time + time;
            ChestID = chestID;
            // Percent is a share from 0 to 1, so a new countdown starts with a full bar.
            Percent = 1f;

            Show();
        }

        public void Process()
        {
            if (!Visible) return;

            // Clamped at zero, so after the end the bar is empty and the label shows 0 seconds
            // rather than a negative count.
            long remainingTime = Math.Max(0, EndTime - CMain.Time);
            // A full bar stands for 5000 ms: 2500 ms left gives 0.5, so the bar is drawn half as
            // wide as the dialog.
            Percent = remainingTime / 5000F;

            // Whole seconds left, minutes included, so 65000 ms reads as 65 seconds.
            RemainingTimeLabel.Text = $"Opening Chest...\n \n({(int)TimeSpan.FromMilliseconds(remainingTime).TotalSeconds} seconds)";

            Redraw();
        }

        /// <summary>
        /// Draws image Index + 1, cropped to Percent of the dialog width, at the dialog's screen
        /// position.
        /// </summary>
        private void DrawProgress()
        {
            //Progress

            Libraries.ChestLib.Draw(Index + 1, new Rectangle(0, 0, (int)(TrueSize.Width * Percent), TrueSize.Height), new Point(DisplayRectangle.X, DisplayRectangle.Y), Color.White, false);

            //End
            if (CMain.Time > EndTime && CMain.Time > NextOpenTime)
            {
                // This runs only while the dialog is drawn. After EndTime, each draw that finds
                // NextOpenTime passed sends one request, so repeats come at most once per second.
                Network.Enqueue(new OpenChest { ObjectID = ChestID });
                NextOpenTime = CMain.Time + 1000;
            }
        }
    }
}
