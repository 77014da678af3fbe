// Stand-in for a DLMS/COSEM meter behind an optical probe: console entry point.
// Usage: dotnet run --project stubs/Meter -- [port] [--password <text>] [--ak <hex>] [--ek <hex>] [--title <hex>] ...
// A serial port reaches it through socat: socat -d -d pty,raw,echo=0,link=/tmp/ttyMeter tcp:127.0.0.1:<port>
using System;
using System.Threading;

namespace Meter
{
    public static class Program
    {
        public static int Main(string[] args)
        {
            MeterOptions options;
            try
            {
                options = MeterOptions.Parse(args);
            }
            catch (Exception ex) when (ex is ArgumentException || ex is FormatException)
            {
                Console.Error.WriteLine(ex.Message);
                return 2;
            }
            using (var meter = new MeterServer(options, Console.Out))
            {
                var stop = new ManualResetEventSlim();
                Console.CancelKeyPress += (s, e) => { e.Cancel = true; stop.Set(); };
                AppDomain.CurrentDomain.ProcessExit += (s, e) => stop.Set();
                meter.Start();
                Console.WriteLine("Meter listening on 127.0.0.1:" + meter.Port + " (logical device " + options.LogicalDeviceName
                    + ", system title " + Convert.ToHexString(options.SystemTitle) + "). Ctrl+C stops it.");
                stop.Wait();
            }
            return 0;
        }
    }
}
