/*
 * Starts the updater's Windows Forms message loop and passes the command-line arguments straight
 * into the main form.
 */
using System;
using System.Windows.Forms;

namespace Update
{
	/// <summary>
	/// 升级用主模块
	/// </summary>
    static class Program
    {
        [STAThread]
        static void Main(string[] args)
        {
            Application.EnableVisualStyles();
            Application.SetCompatibleTextRenderingDefault(false);
            Application.Run(new Form1(args));
        }
    }
}
