// Stand-in for the Logify Alert crash-report client: it sends nothing, and writes each report to a
// file in %LOCALAPPDATA%\Logify\Reports instead.
using System;
using System.IO;

namespace Logify.Alert.Core {
    public abstract class LogifyClientBase {
        public static string ReportsFolderPath {
            get { return Path.Combine(Path.Combine(Environment.GetFolderPath(Environment.SpecialFolder.LocalApplicationData), "Logify"), "Reports"); }
        }

        public void Send(Exception ex) {
            Directory.CreateDirectory(ReportsFolderPath);
            string fileName = string.Format("{0:yyyyMMdd_HHmmss_fff}_{1:N}.txt", DateTime.Now, Guid.NewGuid());
            File.WriteAllText(Path.Combine(ReportsFolderPath, fileName), ex.ToString());
        }
    }
}

namespace Logify.Alert {
    public class LogifyAlert : Core.LogifyClientBase {
    }
}
