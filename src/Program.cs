/*
 * Starts the Windows Forms message loop with visual styles and GDI+ text rendering, running the
 * Simul window until it closes.
 */
using System;
using System.Windows.Forms;

namespace SimulPad
{
    static class Program
    {
        /// <summary>
        /// アプリケーションのメイン エントリ ポイントです。
        /// </summary>
        [STAThread]
        static void Main()
        {
            Application.EnableVisualStyles();
            Application.SetCompatibleTextRenderingDefault(false);
            Application.Run(new Simul());
        }
    }
}
