using System;
using System.Diagnostics;
using System.Threading;
using System.Windows.Forms;

namespace ToolboxAnalyzer {
    static class Program {
        /// <summary>
        /// Set remotely through ServiceAdmin.Finish to end the helper process.
        /// </summary>
        public static bool Finish;

        /// <summary>
        /// "/launcher &lt;pid&gt;" starts the administrator helper for the process &lt;pid&gt;;
        /// anything else opens the main window.
        /// </summary>
        [STAThread]
        static void Main(string[] args) {
            if (args.Length == 2 && args[0] == "/launcher") {
                RunAdminProcess(int.Parse(args[1]));
                return;
            }
            ServiceManager.RegisterClientChannel();
            Application.EnableVisualStyles();
            Application.SetCompatibleTextRenderingDefault(false);
            Application.Run(new FormMain());
        }

        static void RunAdminProcess(int parentProcessId) {
            ServiceManager.RegisterServiceAdmin();
            while (!Finish && IsProcessRunning(parentProcessId)) {
                Thread.Sleep((int)Helper.PingInterval);
            }
        }

        static bool IsProcessRunning(int processId) {
            try {
                return !Process.GetProcessById(processId).HasExited;
            }
            catch (ArgumentException) {
                return false;
            }
        }
    }
}
