/*
 * Creates a FileCommunicationLog in a subfolder named after the current task id. By default this
 * gives logs/0/communication.log outside any task and logs/7/communication.log inside task 7.
 */
using System.IO;
using System.Threading.Tasks;

namespace ElneLio.Communication.Logging
{
    public class FileCommunicationLogCreator : ICommunicationLogCreator
    {
        private readonly string _logFileName;
        private readonly string _logDirectoryPath;

        public FileCommunicationLogCreator()
        {
            _logFileName = "communication.log";
            _logDirectoryPath = "logs";
        }

        public FileCommunicationLogCreator(string logDrectoryPath, string logFileName)
        {
            _logFileName = logFileName;
            _logDirectoryPath = logDrectoryPath;
        }

        public ICommunicationLog Create()
        {
            int taskId = 0;

            // The task id is read here whether or not CommunicationLogManager has multi-tasking
            // enabled.
            if (Task.CurrentId.HasValue)
            {
                taskId = Task.CurrentId.Value;
            }

            string taskIdPath = Path.Combine(_logDirectoryPath, taskId.ToString());

            if (!Directory.Exists(taskIdPath))
            {
                // Also creates any missing parent folders, such as logs itself.
                Directory.CreateDirectory(taskIdPath);
            }

            string logFilePath = Path.Combine(taskIdPath, _logFileName);
            // The new log overwrites any file already at this path.
            return new FileCommunicationLog(logFilePath);
        }
    }
}
