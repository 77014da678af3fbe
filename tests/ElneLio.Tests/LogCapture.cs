/*
 * Sends the static CommunicationLogManager's output to a file log in a fresh temporary folder for
 * as long as one instance lives, and reads back whatever log files appear there. The constructor
 * clears earlier logs, installs a file creator and then enables logging. Dispose undoes this in
 * reverse: it disables logging, clears the logs, drops the creator and deletes the folder. All
 * captures share the one static manager, so the last capture constructed holds the creator.
 */
using System;
using System.IO;
using System.Linq;
using ElneLio.Communication.Logging;

namespace ElneLio.Tests
{
    /// <summary>
    /// Turns communication logging on into a file log under a temporary folder for one test.
    /// </summary>
    public sealed class LogCapture : IDisposable
    {
        /// <summary>
        /// The "N" format gives 32 hex digits with no dashes, so each capture gets its own folder
        /// name.
        /// </summary>
        public string Directory { get; } = Path.Combine(Path.GetTempPath(), "elnelio-log-" + Guid.NewGuid().ToString("N"));

        public LogCapture()
        {
            CommunicationLogManager.ClearLogs();
            CommunicationLogManager.Creator = new FileCommunicationLogCreator(Directory, "communication.log");
            CommunicationLogManager.EnableLogging();
        }

        /// <summary>
        /// Everything written to the log files so far.
        /// </summary>
        public string Text
        {
            get
            {
                // Nothing here creates the folder. Until something writes a log, it does not exist
                // and the text is empty.
                if (!System.IO.Directory.Exists(Directory))
                {
                    return "";
                }
                // Every *.log file in the folder and its subfolders is read and joined in the
                // order GetFiles returns them.
                return string.Concat(System.IO.Directory.GetFiles(Directory, "*.log", SearchOption.AllDirectories)
                    .Select(ReadShared));
            }
        }

        public static string ReadShared(string path)
        {
            // Sharing ReadWrite and Delete lets the file be read while the log writer still holds
            // it open.
            using (var stream = new FileStream(path, FileMode.Open, FileAccess.Read, FileShare.ReadWrite | FileShare.Delete))
            using (var reader = new StreamReader(stream))
            {
                return reader.ReadToEnd();
            }
        }

        public void Dispose()
        {
            CommunicationLogManager.DisableLogging();
            CommunicationLogManager.ClearLogs();
            CommunicationLogManager.Creator = null;
            // DirectoryNotFoundException derives from IOException, so a folder that was never
            // created is ignored here too, as is a file still held open.
            try
            {
                System.IO.Directory.Delete(Directory, true);
            }
            catch (IOException)
            {
            }
        }
    }
}
