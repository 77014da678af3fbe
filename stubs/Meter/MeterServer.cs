// Stand-in for a DLMS/COSEM meter behind an optical probe (device side): listens on 127.0.0.1 and
// serves each TCP connection (a serial line reaches it through socat) as one optical link.
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Net;
using System.Net.Sockets;
using System.Threading;

namespace Meter
{
    public sealed class MeterServer : IDisposable
    {
        private readonly TcpListener _listener;
        private readonly TextWriter _console;
        private readonly List<string> _journal = new List<string>();
        private readonly List<TcpClient> _clients = new List<TcpClient>();
        private Thread _acceptThread;
        private volatile bool _stopping;

        public MeterServer(MeterOptions options, TextWriter console = null)
        {
            Options = options;
            _console = console;
            Model = new MeterModel(options) { Log = Log };
            Probe = new OpticalProbe(options, Log);
            _listener = new TcpListener(IPAddress.Loopback, options.Port);
        }

        public MeterOptions Options { get; }
        public MeterModel Model { get; }
        public OpticalProbe Probe { get; }

        /// <summary>The TCP port it listens on (the one asked for, or the one given for port 0).</summary>
        public int Port => ((IPEndPoint)_listener.LocalEndpoint).Port;

        /// <summary>What the meter has done, one line per event, oldest first.</summary>
        public string[] Journal
        {
            get { lock (_journal) return _journal.ToArray(); }
        }

        public void Start()
        {
            _listener.Start();
            _acceptThread = new Thread(Accept) { IsBackground = true, Name = "meter-accept" };
            _acceptThread.Start();
        }

        private void Log(string line)
        {
            lock (_journal)
            {
                _journal.Add(line);
                if (_journal.Count > 2000) _journal.RemoveRange(0, 1000);
            }
            _console?.WriteLine(DateTime.Now.ToString("HH:mm:ss.fff") + " " + line);
        }

        private void Accept()
        {
            while (!_stopping)
            {
                TcpClient client;
                try
                {
                    client = _listener.AcceptTcpClient();
                }
                catch (Exception) when (_stopping)
                {
                    return;
                }
                catch (SocketException)
                {
                    continue;
                }
                lock (_clients) _clients.Add(client);
                // A real meter's optical port is one physical line, but here any number of
                // connections are served at once. Each gets its own thread, CosemSession and
                // HdlcLink, and all of them share one MeterModel and one OpticalProbe.
                new Thread(() => Serve(client)) { IsBackground = true, Name = "meter-link" }.Start();
            }
        }

        /// <summary>Splits the byte stream into HDLC frames and probe commands and answers each.</summary>
        private void Serve(TcpClient client)
        {
            Log("line connected");
            var session = new CosemSession(Model, Log);
            var link = new HdlcLink(session, Log);
            var pending = new List<byte>();
            var buffer = new byte[4096];
            try
            {
                NetworkStream stream = client.GetStream();
                int n;
                while ((n = stream.Read(buffer, 0, buffer.Length)) > 0)
                {
                    pending.AddRange(buffer.Take(n));
                    while (pending.Count > 0)
                    {
                        if (pending[0] == 0x7E)
                        {
                            // A flag not followed by a frame format byte (0xA_) only separates frames.
                            if (pending.Count > 1 && (pending[1] >> 4) != 0x0A) { pending.RemoveAt(0); continue; }
                            int length = HdlcLink.FrameLength(pending);
                            if (length == 0 || pending.Count < length) break;
                            byte[] frame = pending.Take(length).ToArray();
                            pending.RemoveRange(0, length);
                            List<byte[]> replies;
                            try
                            {
                                replies = link.Handle(frame);
                            }
                            catch (Exception ex) when (!(ex is IOException))
                            {
                                Log("frame not handled (" + ex.Message + "), dropped");
                                continue;
                            }
                            foreach (byte[] reply in replies) stream.Write(reply, 0, reply.Length);
                        }
                        else if (OpticalProbe.MayBeCommand(pending))
                        {
                            if (pending.Count < OpticalProbe.CommandLength) break;
                            byte[] answer = Probe.Handle(pending.Take(OpticalProbe.CommandLength).ToArray());
                            pending.RemoveRange(0, OpticalProbe.CommandLength);
                            if (answer != null) stream.Write(answer, 0, answer.Length);
                        }
                        else
                        {
                            pending.RemoveAt(0);
                        }
                    }
                }
            }
            catch (IOException)
            {
            }
            catch (ObjectDisposedException)
            {
            }
            finally
            {
                session.Drop();
                client.Dispose();
                lock (_clients) _clients.Remove(client);
                Log("line disconnected");
            }
        }

        public void Dispose()
        {
            _stopping = true;
            _listener.Stop();
            lock (_clients)
            {
                foreach (TcpClient c in _clients) c.Dispose();
            }
        }
    }
}
