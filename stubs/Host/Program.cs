// Host example: stands in for the CAD host program (a main frame window, a message loop on the main
// thread, log4net to the console); commands typed on standard input run one at a time on the UI thread.
using System;
using System.Threading;
using System.Windows.Forms;

namespace T4IHost
{
    public static class Program
    {
        [STAThread]
        public static int Main(string[] args)
        {
            log4net.Config.BasicConfigurator.Configure();
            System.Windows.Forms.Application.EnableVisualStyles();
            var application = new Inventor.Application();
            var mainFrame = new Form { Text = "CAD host example", Name = "MainFrame" };
            application.MainFrameHWND = (int)mainFrame.Handle;
            var shell = new HostShell(application, Array.IndexOf(args, "--module") >= 0, Console.Out);

            mainFrame.Shown += (sender, e) =>
            {
                shell.Load();
                new Thread(() =>
                {
                    string line;
                    var running = true;
                    while (running && (line = Console.ReadLine()) != null)
                    {
                        mainFrame.Invoke((Action)(() => running = shell.Run(line)));
                    }

                    mainFrame.Invoke((Action)(() =>
                    {
                        shell.Unload();
                        mainFrame.Close();
                    }));
                }) { IsBackground = true }.Start();
            };
            System.Windows.Forms.Application.Run(mainFrame);
            return 0;
        }
    }
}
