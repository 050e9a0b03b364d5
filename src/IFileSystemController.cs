/*
 * File-system operations of the analysis behind one interface: copying and deleting TBD files,
 * listing a folder by pattern, moving and checking files, and loading XML documents.
 */
using System.Xml;

namespace ToolboxAnalyzer {
    public interface IFileSystemController {
        void CopyTBDFiles(string from, string to);
        bool DeleteTBDFiles(string path);
        string[] DirectoryGetFiles(string appDataFolderPath, string format);
        void FileMove(string oldFile, string newFile);
        XmlDocument ReadXml(string filePath);
        bool FileExists(string filePath);
    }
}
