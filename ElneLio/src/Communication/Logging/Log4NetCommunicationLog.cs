/*
 * Writes the same sectioned communication log as the file version, but sends each header, closing
 * marker and text line as a separate Info event to a log4net logger. The configured appenders and
 * layout therefore decide where and how each piece appears. Section tracking through _lastSection
 * and the splitting of byte buffers into hex lines work as in the file log. No lock is taken here,
 * and a null section is not mapped to an empty one.
 */
using log4net;
using System;
using System.Collections.Generic;
using System.Linq;
using System.Reflection;

namespace ElneLio.Communication.Logging
{
    public class Log4NetCommunicationLog : ICommunicationLog
    {
        private readonly ILog _logger;

        /// <summary>
        /// Bytes per line and bytes per space-separated group, as in the file log.
        /// </summary>
        private const int Inline = 64;
        private const int Inspace = 16;

        private string _lastSection = "";

        /// <summary>
        /// The three constructors fetch the logger by name from the default repository, from an
        /// assembly's repository, or from a named repository. Log4NetCommunicationLogCreator uses
        /// the named-repository form.
        /// </summary>
        public Log4NetCommunicationLog(string loggerName)
        {
            _logger = LogManager.GetLogger(loggerName);
        }

        public Log4NetCommunicationLog(Assembly loggerRepository, string loggerName)
        {
            _logger = LogManager.GetLogger(loggerRepository, loggerName);
        }

        public Log4NetCommunicationLog(string loggerRepositoryName, string loggerName)
        {
            _logger = LogManager.GetLogger(loggerRepositoryName, loggerName);
        }

        /// <summary>
        /// Write message fo log without checking, whether this message was writen previously inline (in one line).
        /// </summary>
        /// <param name="section">Section name this message belongs to.</param>
        /// <param name="text">Message text.</param>
        public void WriteLine(string section, string text)
        {
            WriteLine(section, text, false);
        }

        /// <summary>
        /// Write message fo log without checking, whether this message was writen previously inline (in one line).
        /// </summary>
        /// <param name="section">Section name this message belongs to.</param>
        /// <param name="text">Message text.</param>
        /// <param name="includeTimeStamp">Add time stamp in this line.</param>
        public void WriteLine(string section, string text, bool includeTimeStamp)
        {
            // Unlike the file log, an empty section still writes its text. With a null section, a
            // "[]" header is written once, and later null-section lines follow it without another
            // header.
            if (_lastSection != section)
            {
                if (_lastSection != "")
                {
                    // The closing marker and the new header are separate events, so each becomes
                    // its own log entry.
                    _logger.Info("[/" + _lastSection + "]" + Environment.NewLine);
                }

                string timeStamp = "";
                if (includeTimeStamp)
                {
                    timeStamp = " " + GetTimeStamp();
                }

                _logger.Info("[" + section + timeStamp + "]");

                _lastSection = section;
            }

            _logger.Info(text);
        }

        public void WriteByteBuffer(string section, byte[] byteBuffer)
        {
            WriteByteBuffer(section, byteBuffer, false);
        }

        /// <summary>
        /// Example: a 70-byte buffer yields one line of four 16-byte groups and one line holding a
        /// single 6-byte group. An empty buffer logs nothing, and a null buffer makes ToList throw.
        /// </summary>
        public void WriteByteBuffer(string section, byte[] byteBuffer, bool includeTimeStamp)
        {
            List<byte> byteBufferList = byteBuffer.ToList();

            for (int i = 0; i < byteBufferList.Count; i += Inline)
            {
                string lineBuffer = "";
                int rest = byteBufferList.Count - i;
                if (rest > Inline)
                {
                    rest = Inline;
                }

                List<byte> bufferLine = byteBufferList.GetRange(i, rest);

                for (int j = 0; j < bufferLine.Count; j += Inspace)
                {
                    int restInLine = bufferLine.Count - j;
                    if (restInLine > Inspace)
                    {
                        restInLine = Inspace;
                    }

                    string hexFrame = TypeConverter.ConvertBytesToHexString(bufferLine.GetRange(j, restInLine).ToArray());
                    lineBuffer += hexFrame + " ";
                }

                WriteLine(section, lineBuffer, includeTimeStamp);
            }
        }

        public void WriteRawByteBuffer(string section, byte[] byteBuffer)
        {
            WriteRawByteBuffer(section, byteBuffer, false);
        }

        public void WriteRawByteBuffer(string section, byte[] byteBuffer, bool includeTimeStamp)
        {
            string hexFrame = byteBuffer == null ? "" : TypeConverter.ConvertBytesToHexString(byteBuffer);
            WriteLine(section, hexFrame, includeTimeStamp);
        }

        private static string GetTimeStamp()
        {
            return "(" + DateTime.Now.ToString("yyyy-MM-dd HH:mm:ss.fff") + ")";
        }

        /// <summary>
        /// Does nothing when no section is open. Afterwards, the next WriteLine with the same
        /// section name logs a fresh header.
        /// </summary>
        public void WriteSectionEnd()
        {
            if (_lastSection != "")
            {
                _logger.Info("[/" + _lastSection + "]\n");
                _lastSection = "";
            }
        }

        /// <summary>
        /// Does not close a section that is already open.
        /// </summary>
        public void WriteSectionBegin(string section)
        {
            _logger.Info("[" + section + "]");
            _lastSection = section;
        }
    }
}
