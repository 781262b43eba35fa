/*
 * Keeps the command-line arguments given at startup in the Files list.
 */
using System;
using System.Collections.Generic;
using System.Windows;

namespace raldalia
{
    /// <summary>
    /// Interaction logic for App.xaml
    /// </summary>
    public partial class App : Application
    {
        // ファイル指定
        public List<String> Files { get; set; }

        private void OnStartup(object sender, StartupEventArgs e)
        {
            // Files stays null until OnStartup runs, then gets a fresh list holding the arguments
            // in their given order.
            Files = new List<string>();
            foreach (string strFile in e.Args)
            {
                Files.Add(strFile);
            }
        }

    }
}
