/*
 * Writes the same short conversation through CommunicationLogManager and checks the text each
 * creator produces: the file log through LogCapture, and a log4net file appender configured in a
 * temporary folder. Other tests cover logging turned off, logging on with no creator, section
 * changes with time stamps, and one log per task in multitasking mode. The manager is shared by
 * the whole process, so each test sets the state it needs. The log4net, no-creator and
 * multitasking tests switch their settings back in finally blocks.
 */
using System;
using System.IO;
using System.Linq;
using System.Text.RegularExpressions;
using System.Threading.Tasks;
using ElneLio.Communication.Logging;

namespace ElneLio.Tests
{
    /// <summary>
    /// Job: log a communication through CommunicationLogManager with the file and log4net creators.
    /// </summary>
    public sealed class CommunicationLogTests
    {
        /// <summary>
        /// Nine bytes, which a raw log prints on one line as hex.
        /// </summary>
        private static readonly byte[] Frame = { 0x7E, 0xA0, 0x07, 0x03, 0x21, 0x93, 0x0F, 0x01, 0x7E };

        private static void WriteConversation()
        {
            // Text, raw bytes, and a byte array inside an explicit section: the three forms the
            // expected output below is built from.
            CommunicationLogManager.Log("SERIAL.OPEN", "Communication port is opened.");
            CommunicationLogManager.LogRaw("SERIAL.SEND", Frame);
            CommunicationLogManager.LogSectionBegin("SERIAL.RECEIVED");
            CommunicationLogManager.Log("SERIAL.RECEIVED", Enumerable.Range(0, 70).Select(i => (byte)i).ToArray());
            CommunicationLogManager.LogCurrentSectionEnd();
        }

        /// <summary>
        /// The 70-byte array prints as hex in groups of 16 bytes, each followed by a space, four
        /// groups to a line: bytes 0 to 63 on the first line and the 6 bytes 0x40 to 0x45 on the
        /// second. Lines use \n here and become Environment.NewLine before comparison.
        /// </summary>
        private static readonly string Expected =
            "[SERIAL.OPEN]\nCommunication port is opened.\n[/SERIAL.OPEN]\n" +
            "[SERIAL.SEND]\n7EA0070321930F017E\n[/SERIAL.SEND]\n" +
            "[SERIAL.RECEIVED]\n" +
            "000102030405060708090A0B0C0D0E0F 101112131415161718191A1B1C1D1E1F 202122232425262728292A2B2C2D2E2F 303132333435363738393A3B3C3D3E3F \n" +
            "404142434445 \n" +
            "[/SERIAL.RECEIVED]\n";

        [Fact]
        public void File_log_writes_sections_text_and_bytes_as_hex()
        {
            using (var log = new LogCapture())
            {
                WriteConversation();
                Assert.Equal(Expected.Replace("\n", Environment.NewLine), log.Text);
            }
        }

        [Fact]
        public void Log4net_log_writes_sections_text_and_bytes_as_hex()
        {
            // A fresh folder for each run, so no earlier log file can be read as this run's
            // output.
            string directory = Path.Combine(Path.GetTempPath(), "elnelio-log4net-" + Guid.NewGuid().ToString("N"));
            Directory.CreateDirectory(directory);
            string logPath = Path.Combine(directory, "communication.log");
            string configPath = Path.Combine(directory, "log4net.config");
            // Configures one FileAppender that overwrites the file, a minimal lock so the test can
            // read the file while the appender holds it, and a pattern of logger name, level and
            // message.
            File.WriteAllText(configPath,
                "<log4net>" +
                "<appender name=\"file\" type=\"log4net.Appender.FileAppender\">" +
                "<file value=\"" + logPath + "\" /><appendToFile value=\"false\" />" +
                "<lockingModel type=\"log4net.Appender.FileAppender+MinimalLock\" />" +
                "<layout type=\"log4net.Layout.PatternLayout\"><conversionPattern value=\"%logger %level %message%newline\" /></layout>" +
                "</appender>" +
                "<root><level value=\"INFO\" /><appender-ref ref=\"file\" /></root>" +
                "</log4net>");
            try
            {
                // Clears and replaces the creator before enabling, so the conversation goes only
                // through log4net, under the logger name Communication.
                CommunicationLogManager.ClearLogs();
                CommunicationLogManager.Creator = new Log4NetCommunicationLogCreator(configPath, "Communication");
                CommunicationLogManager.EnableLogging();

                WriteConversation();

                // One log4net line per entry; section ends carry a line break of their own.
                string expected = string.Concat(Expected.TrimEnd('\n').Split('\n')
                    .Select(line => "Communication INFO " + line + (line.StartsWith("[/") ? "\n" : "") + "\n"));
                Assert.Equal(expected.Replace("\n", Environment.NewLine), LogCapture.ReadShared(logPath));
            }
            finally
            {
                CommunicationLogManager.DisableLogging();
                CommunicationLogManager.ClearLogs();
                CommunicationLogManager.Creator = null;
                // Stops the appender and the watch on the config file before the folder goes.
                foreach (var repository in log4net.LogManager.GetAllRepositories().Where(r => r.Name.EndsWith("Repository")))
                {
                    repository.Shutdown();
                }
                // Deleting recursively removes the log file and the config file together.
                Directory.Delete(directory, true);
            }
        }

        [Fact]
        public void Logging_off_writes_nothing()
        {
            using (var log = new LogCapture())
            {
                // With logging disabled, no call writes anything, including the overloads with
                // extra flags: the capture folder is never created and no log is kept.
                CommunicationLogManager.DisableLogging();

                WriteConversation();
                CommunicationLogManager.Log("SERIAL.SEND", Frame, true);
                CommunicationLogManager.LogRaw("SERIAL.SEND", Frame, true, true);

                Assert.False(Directory.Exists(log.Directory));
                Assert.Null(CommunicationLogManager.GetLog(0));
            }
        }

        [Fact]
        public void Logging_on_with_no_creator_writes_nothing()
        {
            // With logging on but no creator, no log object is made, so GetLog(0) stays null;
            // finally disables logging again for the tests that follow.
            CommunicationLogManager.ClearLogs();
            CommunicationLogManager.Creator = null;
            CommunicationLogManager.EnableLogging();
            try
            {
                WriteConversation();

                Assert.Null(CommunicationLogManager.GetLog(0));
            }
            finally
            {
                CommunicationLogManager.DisableLogging();
            }
        }

        /// <summary>
        /// Changing from TCP.CONNECT to TCP.SEND closes the first section without an explicit end.
        /// The call passing true puts a millisecond time stamp in the TCP.SEND header, and an empty
        /// line follows request. The entry with an empty section name does not appear.
        /// </summary>
        [Fact]
        public void File_log_closes_a_section_on_change_and_stamps_the_time_when_asked()
        {
            using (var log = new LogCapture())
            {
                CommunicationLogManager.Log("TCP.CONNECT", "connected", false);
                CommunicationLogManager.Log("TCP.SEND", "request", true, false);
                CommunicationLogManager.LogRaw("TCP.SEND", null, false);
                CommunicationLogManager.Log("", "dropped");
                CommunicationLogManager.LogCurrentSectionEnd();

                string text = log.Text.Replace(Environment.NewLine, "\n");
                Assert.Matches(new Regex(@"^\[TCP\.CONNECT\]\nconnected\n\[/TCP\.CONNECT\]\n" +
                                         @"\[TCP\.SEND \(\d{4}-\d\d-\d\d \d\d:\d\d:\d\d\.\d{3}\)\]\nrequest\n\n\[/TCP\.SEND\]\n$"), text);
            }
        }

        [Fact]
        public async Task Each_task_gets_its_own_log_when_multitasking_is_on()
        {
            using (var log = new LogCapture())
            {
                CommunicationLogManager.EnableMultiTasking();
                try
                {
                    await Task.WhenAll(
                        Task.Run(() => CommunicationLogManager.Log("TASK", "first")),
                        Task.Run(() => CommunicationLogManager.Log("TASK", "second")));
                }
                finally
                {
                    // Turned off in finally so that later tests, which share the manager, run
                    // without it.
                    CommunicationLogManager.DisableMultiTasking();
                }

                var files = Directory.GetFiles(log.Directory, "*.log", SearchOption.AllDirectories);
                Assert.Equal(2, files.Length);
                Assert.Equal(new[] { "first", "second" }, files.Select(LogCapture.ReadShared)
                    .Select(t => t.Split(Environment.NewLine)[1]).OrderBy(t => t));
            }
        }
    }
}
