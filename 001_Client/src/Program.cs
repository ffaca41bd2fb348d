/*
 * Loads the Mir2Config.ini settings, then runs CMain as Program.Form on a
 * single-threaded-apartment Windows Forms message loop.
 */
using System;
using System.Windows.Forms;

namespace Client
{
    public static class Program
    {
        public static CMain Form;

        [STAThread]
        private static void Main()
        {
            Settings.Load();

            Application.EnableVisualStyles();
            Application.SetCompatibleTextRenderingDefault(false);
            Application.Run(Form = new CMain());
        }
    }
}
