/*
 * Reads the command-line arguments at startup to switch PhoneInfos.Debug, and writes a message to
 * debug output on exit.
 */
using System;
using System.Diagnostics;
using System.Windows;
using PelsaVia.mySystem;

namespace PelsaVia
{
    /// <summary>
    ///     App.xaml 的交互逻辑
    /// </summary>
    public partial class App : Application
    {
        protected override void OnStartup(StartupEventArgs e)
        {
            base.OnStartup(e);
            if (e.Args.Length > 0)
            {
                // Set only when an argument exists, so it compares the first argument
                // case-insensitively and leaves Debug unchanged when launched without arguments.
                PhoneInfos.Debug = (e.Args[0].ToUpper() == "DEBUG");
            }
        }

        private void Application_Exit(object sender, ExitEventArgs e)
        {
            Debug.WriteLine("程序即将退出");
        }
    }
}
