// Stand-in for the phone's owner: starts the app's MainLauncher activity on the stand-in phone, shows the screen
// after each step and takes typed commands standing for a finger.
using System;
using System.IO;
using System.Linq;
using AndroidStandIn;

namespace AndroidHost
{
    public static class Program
    {
        private const string Help =
            "commands: tap <id> | longtap <id> | touch <id> <offset> | item <n> [listId] | choose <n> | ok | cancel | clip [text] | back | quit" +
            "   (empty line: show the screen again)";

        private static TextWriter Screen = Console.Out;

        public static int Main(string[] args)
        {
            string resources = null;
            string devices = null;
            for (int i = 0; i < args.Length; i++)
            {
                if (args[i] == "--resources" && i + 1 < args.Length)
                {
                    resources = args[++i];
                }
                else if (args[i] == "--devices" && i + 1 < args.Length)
                {
                    devices = args[++i];
                }
                else
                {
                    Console.Error.WriteLine("usage: AndroidHost [--resources DIR] [--devices FILE]");
                    return 2;
                }
            }

            // What the app writes to the console goes to the log (logcat on a phone); the screen keeps the console.
            string logFile = System.Environment.GetEnvironmentVariable("ANDROID_LOGCAT") ?? Path.Combine(Path.GetTempPath(), "androidhost-logcat.txt");
            var screen = Console.Out;
            var log = TextWriter.Synchronized(new StreamWriter(logFile, false) { AutoFlush = true });
            Console.SetOut(log);
            Console.SetError(log);
            Screen = screen;

            // The app's assembly, where the phone looks for the MainLauncher activity.
            Phone.Start(resources, devices, typeof(QuaviRix.Resource).Assembly);
            Screen.WriteLine("app log: " + logFile);
            Screen.WriteLine("devices file: " + (Neighbourhood.File ?? "(none: nothing near the phone)"));
            Screen.WriteLine(Help);
            Screen.Write(Phone.Screen());

            string line;
            while (!Phone.Closed && (line = Prompt()) != null)
            {
                string[] words = line.Trim().Split(' ', 2, StringSplitOptions.RemoveEmptyEntries);
                string command = words.Length > 0 ? words[0].ToLowerInvariant() : "";
                string rest = words.Length > 1 ? words[1].Trim() : "";
                try
                {
                    switch (command)
                    {
                        case "":
                            break;
                        case "tap":
                            Phone.Tap(rest);
                            break;
                        case "longtap":
                            Phone.LongTap(rest);
                            break;
                        case "touch":
                            string[] touch = rest.Split(' ', StringSplitOptions.RemoveEmptyEntries);
                            if (touch.Length != 2)
                            {
                                throw new FormatException("touch <id> <offset>");
                            }
                            Phone.Touch(touch[0], int.Parse(touch[1]));
                            break;
                        case "item":
                            string[] item = rest.Split(' ', StringSplitOptions.RemoveEmptyEntries);
                            if (item.Length < 1)
                            {
                                throw new FormatException("item <n> [listId]");
                            }
                            Phone.Item(int.Parse(item[0]), item.Length > 1 ? item[1] : null);
                            break;
                        case "choose":
                            Phone.Choose(int.Parse(rest));
                            break;
                        case "ok":
                            Phone.Ok();
                            break;
                        case "cancel":
                            Phone.Cancel();
                            break;
                        case "clip":
                            Phone.Clip(rest.Length == 0 ? null : rest);
                            Screen.WriteLine(rest.Length == 0 ? "(clipboard emptied)" : "(clipboard: " + rest + ")");
                            break;
                        case "back":
                            Phone.Back();
                            break;
                        case "quit":
                            Phone.Stop();
                            return 0;
                        default:
                            Screen.WriteLine(Help);
                            continue;
                    }
                }
                catch (Exception e) when (e is FingerException || e is FormatException || e is OverflowException)
                {
                    Screen.WriteLine("? " + e.Message);
                    continue;
                }
                catch (Exception e) when (Phone.Crashes.Contains(e))
                {
                    // The screen below shows the crash; its stack trace is in the log.
                }
                Screen.Write(Phone.Screen());
            }
            Phone.Stop();
            return 0;
        }

        private static string Prompt()
        {
            Screen.Write("> ");
            string line = Console.ReadLine();
            if (line != null && Console.IsInputRedirected)
            {
                Screen.WriteLine(line);
            }
            return line;
        }
    }
}
