using System;
using System.Windows.Forms;

namespace Crystal_Reports_Updater_Test
{
    static class Program
    {
        /// <summary>
        /// The main entry point for the application.
        /// </summary>
        [STAThread]
        static void Main()
        {
            Application.EnableVisualStyles();
            Application.SetCompatibleTextRenderingDefault(false);
            // The update starts as soon as this form is shown, and closing it ends the process.
            Application.Run(new Form1());
        }
    }
}
