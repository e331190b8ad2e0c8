using System;
using System.Collections.Generic;
using System.Diagnostics;
using System.Globalization;
using System.IO;
using System.Threading;
using Xunit;

[assembly: CollectionBehavior(DisableTestParallelization = true)]

namespace MeterReader.Tests
{
    /// <summary>
    /// Starts and stops the stand-in meter of stubs/ on a port link, with a readings file (a path
    /// from the repository's root).
    /// </summary>
    public sealed class StandIn : IDisposable
    {
        public const string ZendeviaPort = "/dev/ttyUSB0";
        public const string TelbetorPort = "/dev/ttyUSB1";

        public static readonly string Root = FindRoot();
        readonly string port;

        /// <summary>
        /// The drivers format numbers and dates in the current culture; the tests expect the
        /// invariant one.
        /// </summary>
        static StandIn()
        {
            CultureInfo.DefaultThreadCurrentCulture = CultureInfo.InvariantCulture;
            CultureInfo.CurrentCulture = CultureInfo.InvariantCulture;
        }

        public StandIn(string port, string model, string readings, string option = "")
        {
            this.port = port;
            Script("start " + port + " " + model + " " + Path.Combine(Root, readings) + " " + option);
        }

        public void Dispose()
        {
            Script("stop " + port);
        }

        static void Script(string arguments)
        {
            Process script = Process.Start(new ProcessStartInfo("bash", Path.Combine(Root, "stubs", "standin.sh") + " " + arguments)
            {
                UseShellExecute = false
            });
            script.WaitForExit();
        }

        static string FindRoot()
        {
            string dir = AppDomain.CurrentDomain.BaseDirectory;
            while (!Directory.Exists(Path.Combine(dir, "stubs")))
            {
                dir = Path.GetDirectoryName(dir.TrimEnd('/'));
            }
            return dir;
        }
    }

    /// <summary>
    /// Records a meter's events in order, as text, and waits for the ending ones.
    /// </summary>
    public sealed class Events
    {
        public readonly List<string> Log = new List<string>();

        public Events(Meter meter)
        {
            meter.OnSearchCom += com => Add("SearchCom " + com);
            meter.OnEndSearch += (find, com, info) => Add("EndSearch " + find + "|" + com + "|" + info);
            meter.OnStatusChange += status => Add("Status " + status);
            meter.OnProgresReadData += (number, count, procent) => Add("Progress " + number + "/" + count + (procent ? "%" : ""));
            meter.OnEndReadData += result => Add("EndRead " + result);
        }

        void Add(string entry)
        {
            lock (Log)
            {
                Log.Add(entry);
                Monitor.PulseAll(Log);
            }
        }

        /// <summary>
        /// Waits for the first event that starts with prefix and returns it.
        /// </summary>
        public string WaitFor(string prefix, int seconds = 30)
        {
            DateTime end = DateTime.Now.AddSeconds(seconds);
            lock (Log)
            {
                while (true)
                {
                    string found = Log.Find(entry => entry.StartsWith(prefix));
                    if (found != null || DateTime.Now > end)
                    {
                        return found;
                    }
                    Monitor.Wait(Log, 200);
                }
            }
        }
    }
}
