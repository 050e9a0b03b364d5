/*
 * Locates an edition's devenv.exe and local data folder; VsInfo asks it for both.
 */
namespace ToolboxAnalyzer {
    public interface IVSController {
        string GetStudioPath(VsVersion vsVersion, string id = null);
        string GetVSLocalDataPath(VsVersion version, string id);
    }
}
