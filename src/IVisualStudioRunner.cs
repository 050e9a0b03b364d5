/*
 * Starts a given devenv.exe with logging, or to update its configuration, reporting a privilege
 * problem through an out flag.
 */
namespace ToolboxAnalyzer {
    public interface IVisualStudioRunner {
        bool RunVisualStudioWithLog(string devenvPath, bool runWithDebugger, VsVersion vsVersion);
        void UpdateConfiguration(string devenvPath, out bool hasPrivelegesProblem);
    }
}
