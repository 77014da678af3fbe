/*
 * Routes communication log messages from anywhere in the program to one ICommunicationLog per
 * integer key. The logs sit in a static dictionary guarded by a single lock. Each public logging
 * call first checks the LogIsEnabled flag. The private GetLog then picks the key: the current Task
 * id when multi-tasking is enabled and the code runs inside a task, otherwise 0. On first use of a
 * key it creates and stores a log through Creator. Logs can also be registered, replaced or
 * removed by key from outside, and logging stays off until EnableLogging is called.
 */
using System.Collections.Generic;
using System.Threading.Tasks;

namespace ElneLio.Communication.Logging
{
    public static class CommunicationLogManager
    {
        /// <summary>
        /// Factory GetLog uses to build a log for a key that has none yet. While it is null, only
        /// logs added through AddLog receive messages. It is assigned without WritingLock, while
        /// GetLog reads it under the lock.
        /// </summary>
        public static ICommunicationLogCreator Creator;
        /// <summary>
        /// Both flags default to false and change only through the Enable/Disable methods. They are
        /// read without taking WritingLock.
        /// </summary>
        public static bool LogIsEnabled { get; private set; }
        public static bool MultiTaskingIsEnabled { get; private set; }

        private static readonly object WritingLock = new object();
        
        /// <summary>
        /// AddLog, RemoveLog, both GetLog overloads and ClearLogs take WritingLock when touching
        /// this dictionary.
        /// </summary>
        private static readonly Dictionary<int, ICommunicationLog> Logs = new Dictionary<int, ICommunicationLog>();

        /// <summary>
        /// Replaces any log already stored under id. GetLog looks logs up by the current Task id
        /// when multi-tasking is enabled and by 0 otherwise, so a log registered under any other id
        /// is reached only through GetLog(int).
        /// </summary>
        public static void AddLog(int id, ICommunicationLog log)
        {
            lock (WritingLock)
            {
                if (!Logs.ContainsKey(id))
                {
                    Logs.Add(id, log);
                }
                else
                {
                    Logs[id] = log;
                }
            }
        }

        /// <summary>
        /// Removing an unknown id does nothing. After a removal, the next logging call for that key
        /// has GetLog create a fresh log through Creator.
        /// </summary>
        public static void RemoveLog(int id)
        {
            lock (WritingLock)
            {
                if (!Logs.ContainsKey(id))
                {
                    return;
                }

                Logs.Remove(id);
            }
        }

        /// <summary>
        /// Returns null for an unknown id instead of throwing. Unlike the private overload, it
        /// never creates a log.
        /// </summary>
        public static ICommunicationLog GetLog(int id)
        {
            lock (WritingLock)
            {
                return !Logs.ContainsKey(id) ? null : Logs[id];
            }
        }

        public static void ClearLogs()
        {
            lock (WritingLock)
            {
                Logs.Clear();
            }
        }

        /// <summary>
        /// Example: with multi-tasking enabled and a call made from task 5, the key is 5. From a
        /// thread that runs no task, Task.CurrentId is null and the key falls back to 0, as it does
        /// for every call when multi-tasking is disabled.
        /// </summary>
        private static ICommunicationLog GetLog()
        {
            lock (WritingLock)
            {
                int taskId = 0;

                if (MultiTaskingIsEnabled)
                {
                    if (Task.CurrentId.HasValue)
                    {
                        taskId = Task.CurrentId.Value;
                    }
                }

                if (Logs.Count == 0 || !Logs.ContainsKey(taskId))
                {
                    if (Creator == null)
                    {
                        return null;
                    }

                    // Creator.Create runs while WritingLock is held. At most one log is therefore
                    // created per key even when several threads log at once, and other logging
                    // calls wait until the creation finishes.
                    ICommunicationLog newCommunicationLog = Creator.Create();
                    Logs.Add(taskId, newCommunicationLog);
                }

                return Logs[taskId];
            }
        }

        /// <summary>
        /// Write message fo log without checking, whether this message was writen previously inline (in one line).
        /// </summary>
        /// <param name="section">Section name this message belongs to.</param>
        /// <param name="text">Message text.</param>
        /// <param name="finishSectionNow">This message is the last in its section.</param>
        public static void Log(string section, string text, bool finishSectionNow = true)
        {
            // The flag is checked before GetLog, so disabled logging neither takes the lock nor
            // creates a log.
            if (NoLogging())
            {
                return;
            }

            // With no Creator and no registered log, GetLog returns null and nothing is written.
            ICommunicationLog log = GetLog();

            if (log == null)
            {
                return;
            }

            log.WriteLine(section, text);

            // Passing false keeps the section open, so the next call with the same section name
            // adds its line under the same header.
            if (finishSectionNow)
            {
                log.WriteSectionEnd();
            }
        }
        
        /// <summary>
        /// Write message fo log without checking, whether this message was writen previously inline (in one line).
        /// </summary>
        /// <param name="section">Section name this message belongs to.</param>
        /// <param name="text">Message text.</param>
        /// <param name="includeTimeStamp">Add time stamp in this line.</param>
        /// <param name="finishSectionNow">This message is the last in its section.</param>
        public static void Log(string section, string text, bool includeTimeStamp, bool finishSectionNow = true)
        {
            if (NoLogging())
            {
                return;
            }

            ICommunicationLog log = GetLog();

            if (log == null)
            {
                return;
            }

            log.WriteLine(section, text, includeTimeStamp);

            if (finishSectionNow)
            {
                log.WriteSectionEnd();
            }
        }

        /// <summary>
        /// Sends the whole buffer to WriteRawByteBuffer as one hex text, whereas Log(section,
        /// byte[]) splits it into several lines.
        /// </summary>
        public static void LogRaw(string section, byte[] byteBuffer, bool finishSectionNow = true)
        {
            if (NoLogging())
            {
                return;
            }

            ICommunicationLog log = GetLog();

            if (log == null)
            {
                return;
            }

            log.WriteRawByteBuffer(section, byteBuffer);

            if (finishSectionNow)
            {
                log.WriteSectionEnd();
            }
        }

        public static void LogRaw(string section, byte[] byteBuffer, bool includeTimeStamp, bool finishSectionNow = true)
        {
            if (NoLogging())
            {
                return;
            }

            ICommunicationLog log = GetLog();

            if (log == null)
            {
                return;
            }

            log.WriteRawByteBuffer(section, byteBuffer, includeTimeStamp);

            if (finishSectionNow)
            {
                log.WriteSectionEnd();
            }
        }
        
        /// <summary>
        /// Never ends the section; the caller closes it with LogCurrentSectionEnd or a later call
        /// that passes finishSectionNow.
        /// </summary>
        public static void Log(string section, byte[] byteBuffer)
        {
            if (NoLogging())
            {
                return;
            }

            GetLog()?.WriteByteBuffer(section, byteBuffer);
        }
        
        public static void Log(string section, byte[] byteBuffer, bool includeTimeStamp)
        {
            if (NoLogging())
            {
                return;
            }

            GetLog()?.WriteByteBuffer(section, byteBuffer, includeTimeStamp);
        }

        /// <summary>
        /// Takes effect on the next logging call; a call already past its NoLogging check still
        /// writes.
        /// </summary>
        public static void EnableLogging()
        {
            LogIsEnabled = true;
        }
        
        public static void DisableLogging()
        {
            LogIsEnabled = false;
        }

        /// <summary>
        /// Switching this changes which key later calls use. Logs stored under other keys stay in
        /// the dictionary until they are removed or cleared.
        /// </summary>
        public static void EnableMultiTasking()
        {
            MultiTaskingIsEnabled = true;
        }

        public static void DisableMultiTasking()
        {
            MultiTaskingIsEnabled = false;
        }

        public static bool NoLogging()
        {
            return !LogIsEnabled;
        }

        /// <summary>
        /// Both log classes in this document write nothing here when no section is open.
        /// </summary>
        public static void LogCurrentSectionEnd()
        {
            if (NoLogging())
            {
                return;
            }

            GetLog()?.WriteSectionEnd();
        }

        /// <summary>
        /// Opens a section explicitly, so later calls with the same section name write their lines
        /// without a second header.
        /// </summary>
        public static void LogSectionBegin(string section)
        {
            if (NoLogging())
            {
                return;
            }

            GetLog()?.WriteSectionBegin(section);
        }
    }
}
