using System;
using System.Windows.Forms;

namespace Metin2Patcher
{
    static class Program
    {
        [STAThread]
        static void Main(string[] args)
        {
            // The first argument, when given, points the launcher at another patch server.
            if (args.Length > 0)
                PatcherConfig.ServerUrl = args[0];

            Application.EnableVisualStyles();
            Application.SetCompatibleTextRenderingDefault(false);
            Application.Run(new MainForm());
        }
    }
}
