using System;
using System.Windows.Forms;

namespace ethernetipconfigtool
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
            // Blocks in the message loop until Form1 is closed, for example by Exit.
            Application.Run(new Form1());
        }
    }
}
