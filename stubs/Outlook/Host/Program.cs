// Stand-in for Outlook's executable: mono OutlookHost.exe <mailbox folder> [add-in assembly file]
// shows the mailbox's mails (*.txt, see HostMail) with the add-in loaded (default: Custom.dll beside OutlookHost.exe).
using System;
using System.IO;

namespace OutlookHost
{
    internal static class Program
    {
        [STAThread]
        private static int Main(string[] args)
        {
            if (args.Length < 1)
            {
                Console.Error.WriteLine("usage: mono OutlookHost.exe <mailbox folder> [add-in assembly file]");
                return 2;
            }
            var addIn = args.Length > 1 ? args[1] : Path.Combine(AppDomain.CurrentDomain.BaseDirectory, "Custom.dll");
            var host = new Host(args[0], addIn);
            System.Windows.Forms.Application.Run(host.Window);
            return host.Errors.Count == 0 ? 0 : 1;
        }
    }
}
