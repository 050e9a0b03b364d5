using System;
using Logify.Alert;

namespace ToolboxAnalyzer {
    public class LogifyController {
        /// <summary>
        /// Hands the exception to the crash-report client.
        /// </summary>
        public void SendException(Exception ex) {
            new LogifyAlert().Send(ex);
        }
    }
}
