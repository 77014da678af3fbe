/*
 * Writes the communication log to a text file as named sections: a "[name]" header line, the
 * message lines, then a "[/name]" closing line. The open section is tracked in _lastSection, so
 * consecutive writes to one section share a header, and a write to another section closes the old
 * one first. Byte buffers are turned into hex text and go through the same WriteLine path. Each
 * write flushes the file right away.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;

namespace ElneLio.Communication.Logging
{
    public sealed class FileCommunicationLog : ICommunicationLog
    {
        /// <summary>
        /// Static, so every instance shares one lock, and writes to different files are serialized
        /// too.
        /// </summary>
        private static readonly object WritingLock = new object();

        /// <summary>
        /// Number of bytes per output line in WriteByteBuffer; Inspace is the number of bytes per
        /// space-separated group within a line.
        /// </summary>
        private const int Inline = 64;
        private const int Inspace = 16;

        private StreamWriter _streamWriter;

        public string LogFilePath { get; private set; }


        /// <summary>
        /// Section whose header was written last and not yet closed; an empty string means no
        /// section is open.
        /// </summary>
        private string _lastSection = "";

        /// <summary>
        /// The default path is relative, so the file lands in the process's current directory.
        /// </summary>
        public FileCommunicationLog()
        {
            LogFilePath = "log.log";
            InitializeLogFile(LogFilePath);
        }

        public FileCommunicationLog(string logFilePath)
        {
            LogFilePath = logFilePath;
            InitializeLogFile(LogFilePath);
        }

        private void InitializeLogFile(string logFilePath)
        {
            if (_streamWriter != null)
            {
                return;
            }

            // The StreamWriter(string) constructor creates the file or overwrites an existing one,
            // so each new instance starts with an empty file.
            _streamWriter = new StreamWriter(logFilePath);
            _streamWriter.Flush();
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
            lock (WritingLock)
            {
                // Example: WriteLine("TX", "A1") followed by WriteLine("RX", "B2") gives the lines
                // [TX], A1, [/TX], [RX], B2. A further WriteLine("RX", ...) adds only its text.
                if (_lastSection != section)
                {
                    if (_lastSection != "")
                    {
                        _streamWriter.Write("[/" + _lastSection + "]");
                        _streamWriter.WriteLine("");
                    }

                    if (section == null)
                    {
                        section = "";
                    }
                    if (section != "")
                    {
                        // The time stamp goes only on the header line, so lines added to a section
                        // that is already open carry none.
                        if (includeTimeStamp)
                        {
                            string timeStamp = GetTimeStamp();
                            _streamWriter.WriteLine("[" + section + " " + timeStamp + "]");
                        }
                        else
                        {
                            _streamWriter.WriteLine("[" + section + "]");
                        }
                    }
                    _lastSection = section;
                }
                // With a null or empty section, the text is dropped; only the closing of a
                // previously open section is written.
                if (section != "")
                {
                    _streamWriter.WriteLine(text);
                }
                _streamWriter.Flush();
            }
        }

        public void WriteByteBuffer(string section, byte[] byteBuffer)
        {
            WriteByteBuffer(section, byteBuffer, false);
        }

        /// <summary>
        /// Example: 100 bytes give two lines. Bytes 0–63 form four groups of 16, and bytes 64–99
        /// form groups of 16, 16 and 4, each group followed by a space. An empty buffer writes
        /// nothing, not even a header, and a null buffer makes ToList throw.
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

                // Every line uses the same section, so only the first one can open a header and
                // carry the time stamp.
                WriteLine(section, lineBuffer, includeTimeStamp);
            }
        }

        public void WriteRawByteBuffer(string section, byte[] byteBuffer)
        {
            WriteRawByteBuffer(section, byteBuffer, false);
        }

        public void WriteRawByteBuffer(string section, byte[] byteBuffer, bool includeTimeStamp)
        {
            // A null buffer still opens the section and writes an empty text line.
            string hexFrame = byteBuffer == null ? "" : TypeConverter.ConvertBytesToHexString(byteBuffer);
            WriteLine(section, hexFrame, includeTimeStamp);
        }

        private string GetTimeStamp()
        {
            // Local time with milliseconds, wrapped in parentheses.
            return "(" + DateTime.Now.ToString("yyyy-MM-dd HH:mm:ss.fff") + ")";
        }

        public void WriteSectionEnd()
        {
            lock (WritingLock)
            {
                if (_lastSection != "")
                {
                    _streamWriter.Write("[/" + _lastSection + "]");
                    _streamWriter.WriteLine("");
                    // Clearing the section means the next WriteLine with the same name writes a
                    // new header.
                    _lastSection = "";
                }
                _streamWriter.Flush();
            }
        }

        public void WriteSectionBegin(string section)
        {
            lock (WritingLock)
            {
                // Does not close a section that is already open. A null section prints "[]" and
                // leaves no section recorded as open.
                _streamWriter.WriteLine("[" + section + "]");
                _lastSection = section ?? "";
                _streamWriter.Flush();
            }
        }
    }
}
