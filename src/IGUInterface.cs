/*
 * The window's side of the analysis: log lines, yes-or-no prompts, notices, and a devenv.exe path
 * chosen by the user.
 */
using System.Collections.Generic;

namespace ToolboxAnalyzer {
    /// <summary>
    /// RegistryController takes a delegate of this type as its user log and writes its hive-loading
    /// error through it.
    /// </summary>
    public delegate void AddToLogEventHandler(string text);

    /// <summary>
    /// What the controllers ask of the main window: its two logs and the user's answers.
    /// </summary>
    public interface IGUInterface {
        void AddToUserLog(string text);
        void AddToInternalLog(string text);
        bool ConfirmToStartVisualStudio(bool isFirstConfirmToStartVisualStudio);
        void ShowConfirmToolboxFixedBeforeTBDDeleted();
        void ShowConfirmToolboxFixedAfterConfigPkgDefCacheTimestampFixed();
        bool ShowFinalMessage();
        void CollectAndSendPackedInfo();
        void SetTopMost(bool isTop);
        void RiseAdminPrivelegesProblem();
        void ShowActivityLogUnuvailable();
        void ShowToolboxReferencesToItemsAbsent();
        void ShowCloseVSInstancess();
        bool IsExitByNotSupportedByVS(List<string> notSupportedByVS2017InstalledVersions, bool hasSupportedVersions, VsVersion vsVersion);
        /// <summary>
        /// VsInfo.DevenvPath calls this only when the controller finds no path; the answer, empty
        /// or not, is kept for that instance.
        /// </summary>
        string GetDevenvPath();
    }
}
