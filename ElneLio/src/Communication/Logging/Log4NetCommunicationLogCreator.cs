/*
 * Builds a log4net-backed communication log per task. Each task id gets its own log4net
 * repository, configured from one XML file, and the returned log writes to the named logger in
 * that repository.
 */
using log4net;
using log4net.Config;
using log4net.Repository;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Threading.Tasks;

namespace ElneLio.Communication.Logging
{
    public class Log4NetCommunicationLogCreator : ICommunicationLogCreator
    {
        private readonly string _loggerName;
        private readonly string _loggerConfigFileName;

        public Log4NetCommunicationLogCreator(string loggerConfigFileName, string loggerName)
        {
            _loggerName = loggerName;
            _loggerConfigFileName = loggerConfigFileName;
        }

        public ICommunicationLog Create()
        {
            int taskId = 0;

            if (Task.CurrentId.HasValue)
            {
                taskId = Task.CurrentId.Value;
            }

            // Example: outside any task the name is "0Repository"; inside task 12 it is
            // "12Repository".
            string repositoryName = taskId + "Repository";

            List<ILoggerRepository> repositories = LogManager.GetAllRepositories().ToList();
            // log4net refuses to create a repository under an existing name, so a repository is
            // created and configured only the first time its name appears; later calls reuse it.
            // ConfigureAndWatch also reloads the configuration when the file changes.
            if (repositories.Find(r => r.Name == repositoryName) == null)
            {
                ILoggerRepository repository = LogManager.CreateRepository(repositoryName);
                XmlConfigurator.ConfigureAndWatch(repository, new FileInfo(_loggerConfigFileName));
            }

            return new Log4NetCommunicationLog(repositoryName, _loggerName);
        }
    }
}
