/*
 * Shows two names with their point totals in a small panel centred horizontally, 15 px from the
 * top of the screen. Callers set Name1, Name2, Points1 and Points2 directly, then call
 * RefreshInterface or Show to copy them into the labels.
 */
using System.Drawing;
using System.Windows.Forms;
using Client.MirControls;
using Client.MirGraphics;

namespace Client.MirScenes.Dialogs;

public sealed class ConquestPointsDialog : MirImageControl
{
    /// <summary>
    /// Values for the two rows. Setting them does not change the labels until RefreshInterface or
    /// Show runs.
    /// </summary>
    public string Name1, Name2;

    public int Points1, Points2;

    public MirLabel Name1Label, Name2Label, Points1Label, Points2Label;

    public ConquestPointsDialog()
    {
        Index = 224;
        Library = Libraries.CustomUI;

        Sort = true;

        // Centres horizontally using Size as it stands after Index and Library are set: a 1024 px
        // screen and a 200 px wide panel give x = 412.
        Location = new Point(Settings.ScreenWidth / 2 - Size.Width / 2, 15);

        // Names sit at x 5 and points at x 105; the first row is at y 19 and the second at y 34.
        Name1Label = new MirLabel
        {
            Location = new Point(5, 19),
            AutoSize = true,
            DrawFormat = TextFormatFlags.HorizontalCenter | TextFormatFlags.VerticalCenter,
            Parent = this,
            NotControl = true
        };

        Points1Label = new MirLabel
        {
            Location = new Point(105, 19),
            AutoSize = true,
            DrawFormat = TextFormatFlags.HorizontalCenter | TextFormatFlags.VerticalCenter,
            Parent = this,
            NotControl = true
        };

        Name2Label = new MirLabel
        {
            Location = new Point(5, 34),
            AutoSize = true,
            DrawFormat = TextFormatFlags.HorizontalCenter | TextFormatFlags.VerticalCenter,
            Parent = this,
            NotControl = true
        };

        Points2Label = new MirLabel
        {
            Location = new Point(105, 34),
            AutoSize = true,
            DrawFormat = TextFormatFlags.HorizontalCenter | TextFormatFlags.VerticalCenter,
            Parent = this,
            NotControl = true
        };
    }

    /// <summary>
    /// Shows the dialog and refreshes the labels so values set while hidden appear at once.
    /// </summary>
    public override void Show()
    {
        Visible = true;
        RefreshInterface();
    }

    /// <summary>
    /// Copies the four fields into their labels, showing points as plain integers.
    /// </summary>
    public void RefreshInterface()
    {
        Name1Label.Text = Name1;
        Points1Label.Text = Points1.ToString();

        Name2Label.Text = Name2;
        Points2Label.Text = Points2.ToString();
    }
}
