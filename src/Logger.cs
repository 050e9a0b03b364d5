using System;
using System.IO;

namespace ToolboxAnalyzer {
    /// <summary>
    /// The analyzer's own log and the log of the exceptions seen in Visual Studio, both in the app
    /// data folder. The helper process writes to the same files, so each write holds the shared
    /// mutex.
    /// </summary>
    public static class Logger {
        public static string SelfLogPath {
            get { return Path.Combine(Helper.GetAppDataFolderPath(), "ToolboxAnalyzer.log"); }
        }

        public static string VsExceptionsLogPath {
            get { return Path.Combine(Helper.GetAppDataFolderPath(), "VisualStudioExceptions.log"); }
        }

        /// <summary>
        /// isNewBlock starts a new block, with an empty line before it.
        /// </summary>
        public static void AddToInternalLog(string text, bool isNewBlock = false) {
            AppendToLog(SelfLogPath, text, isNewBlock);
        }

        public static void AppendVisualStudioLogException(string text, bool isNewBlock) {
            AppendToLog(VsExceptionsLogPath, text, isNewBlock);
        }

        static void AppendToLog(string filePath, string text, bool isNewBlock) {
            Helper.SyncMutex.WaitOne();
            try {
                Directory.CreateDirectory(Path.GetDirectoryName(filePath));
                File.AppendAllText(filePath, string.Format("{0}{1:yyyy-MM-dd HH:mm:ss.fff} {2}{3}", isNewBlock ? Environment.NewLine : string.Empty, DateTime.Now, text, Environment.NewLine));
            }
            finally {
                Helper.SyncMutex.ReleaseMutex();
            }
        }
    }
}
