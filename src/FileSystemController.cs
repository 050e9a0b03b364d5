/*
 * Implements IFileSystemController with thin wrappers over System.IO for .tbd toolbox files, file
 * moves and XML loading. Failures in the copy and delete helpers are reported through
 * onAddToInternalLog, which fires only when something has subscribed. ReadXml retries on
 * IOException, and the remaining methods let exceptions reach the caller.
 */
using System;
using System.IO;
using System.Xml;
using System.Threading;

namespace ToolboxAnalyzer {
    public class FileSystemController:IFileSystemController {

        public event AddToLogEventHandler onAddToInternalLog;

        public void CopyTBDFiles(string from, string to) {
            if (!Directory.Exists(from)) {
                return;
            }

            string[] sourceTBDFiles = Directory.GetFiles(from, "*.tbd", SearchOption.TopDirectoryOnly);
            if (!Directory.Exists(to)) {
                Directory.CreateDirectory(to);
            }

            // One try covers the whole loop, so the first failing copy stops the rest. Only files
            // in the top folder are matched, and files of the same name in the destination are
            // overwritten.
            try {
                foreach (string sourceTBDFile in sourceTBDFiles) {
                    string destinationFileName = Path.Combine(to, Path.GetFileName(sourceTBDFile));
                    File.Copy(sourceTBDFile, destinationFileName, true);
                }
            } catch (Exception e) {
                if (onAddToInternalLog != null)
                    onAddToInternalLog(string.Format("Copy file failed: {0}", e.ToString()));
            }
        }

        public bool DeleteTBDFiles(string path) {
            if (!Directory.Exists(path)) {
                return false;
            }

            string[] tbdFiles = Directory.GetFiles(path, "*.tbd", SearchOption.TopDirectoryOnly);
            bool filesDeleted = false;

            foreach (string tbdFile in tbdFiles) {
                // Each deletion has its own try, so one failing file does not stop the others. The
                // result is true if at least one file was deleted, and false if the folder is
                // missing or nothing was deleted.
                try {
                    File.Delete(tbdFile);
                    filesDeleted = true;
                    if (onAddToInternalLog != null)
                        onAddToInternalLog(string.Format("delete {0}", tbdFile));
                } catch (Exception e) {
                    if (onAddToInternalLog != null)
                        onAddToInternalLog(string.Format("Delete file failed: {0}", e.ToString()));
                }
            }

            return filesDeleted;
        }

        public string[] DirectoryGetFiles(string appDataFolderPath, string format) {
            string[] result = Directory.GetFiles(appDataFolderPath, format);
            return result;
        }

        public void FileMove(string oldFile, string newFile) {
            // File.Move throws when the target exists, so an existing target is deleted first to
            // make the move act as an overwrite.
            if (File.Exists(newFile)) {
                File.Delete(newFile);
            }

            File.Move(oldFile, newFile);
        }

        public XmlDocument ReadXml(string filePath) {
            XmlDocument doc = new XmlDocument();
            // With no resolver, external DTDs and entities referenced by the file are not fetched.
            doc.XmlResolver = null;

            var iteration = 0;

            // Up to five attempts are made, 500 ms apart. Only IOException is retried, so
            // malformed XML throws at once. After five failed attempts the document is returned
            // without an exception.
            while (iteration++ < 5) {
                try {
                    doc.Load(filePath);
                } catch (IOException) {
                    // if file is busy at the same moment
                    Thread.Sleep(500);
                    continue;
                }
                break;
            }

            return doc;
        }

        public bool FileExists(string filePath) {
            return File.Exists(filePath);
        }

    }
}
