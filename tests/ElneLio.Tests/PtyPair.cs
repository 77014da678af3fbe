/*
 * Starts socat to make two linked pseudo terminals, exposed as symlinks "port" and "peer" in a
 * fresh temporary folder. The constructor returns only once both links exist. Dispose kills socat
 * if it is still running, waits for it to exit and deletes the folder. The machine needs socat on
 * its PATH.
 */
using System;
using System.Diagnostics;
using System.IO;
using System.Threading;

namespace ElneLio.Tests
{
    /// <summary>
    /// Two linked pseudo terminals made by socat: what is written to one end is read on the other.
    /// </summary>
    public sealed class PtyPair : IDisposable
    {
        private readonly Process _socat;
        private readonly string _directory;

        public string PortName { get; }
        public string PeerName { get; }

        public PtyPair()
        {
            _directory = Path.Combine(Path.GetTempPath(), "elnelio-pty-" + Guid.NewGuid().ToString("N"));
            Directory.CreateDirectory(_directory);
            PortName = Path.Combine(_directory, "port");
            PeerName = Path.Combine(_directory, "peer");

            // raw with echo=0 passes bytes unchanged and sends nothing back to the writer.
            _socat = Process.Start(new ProcessStartInfo("socat",
                $"pty,raw,echo=0,link={PortName} pty,raw,echo=0,link={PeerName}")
            {
                UseShellExecute = false,
                RedirectStandardError = true
            });

            // The loop polls 200 times at 50 ms, giving socat up to about ten seconds to create
            // both links.
            for (int i = 0; i < 200 && !(File.Exists(PortName) && File.Exists(PeerName)); i++)
            {
                Thread.Sleep(50);
            }
            if (!File.Exists(PortName) || !File.Exists(PeerName))
            {
                // The instance never reaches the caller when the constructor throws, so it must
                // clean up socat and the folder itself.
                Dispose();
                throw new InvalidOperationException("socat did not create the pty links");
            }
        }

        public void Dispose()
        {
            if (!_socat.HasExited)
            {
                _socat.Kill();
                _socat.WaitForExit();
            }
            _socat.Dispose();
            // Errors while deleting the folder are ignored so that Dispose does not throw.
            try
            {
                Directory.Delete(_directory, true);
            }
            catch (IOException)
            {
            }
        }
    }
}
