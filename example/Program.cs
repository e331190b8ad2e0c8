/*
 * Example caller of MeterReader: creates the driver named on the command line, prints each event
 * as it comes, searches the named port (or all ports), reads the records and prints each row.
 *   mono Example.exe zendevia|telbetor|zendevia2 [logger] [PORT]
 * zendevia2 is the older Zendevia reader, MiernikZendevia2.
 */
using System;
using System.Collections.Generic;
using System.Reflection;
using System.Threading;
using MeterReader;
using MeterReader.Telbetor;
using MeterReader.Zendevia;

namespace Example
{
    class Program
    {
        static int Main(string[] args)
        {
            // IndexOf must be above 0, so "logger" counts only after the driver name in args[0],
            // at any later position.
            bool logger = Array.IndexOf(args, "logger") > 0;
            // The port is the last argument only if one is left beyond the driver name and the
            // optional "logger". Example: {"telbetor","logger","/dev/ttyUSB1"} has 3 > 2
            // arguments, so the port is "/dev/ttyUSB1"; {"zendevia","logger"} has 2, so port is
            // null and AutoSearch runs.
            string port = args.Length > (logger ? 2 : 1) ? args[args.Length - 1] : null;
            // The older reader is driven by direct calls instead of events, and the logger flag is
            // not passed to it.
            if (args[0] == "zendevia2")
            {
                return ReadZendevia2(port);
            }
            // Any name other than "telbetor" selects ZendeviaMeter.
            Meter meter = args[0] == "telbetor" ? (Meter)new TelbetorMeter() : new ZendeviaMeter();
            meter.ReadFromDataLogger = logger;
            // Both OnEndSearch and OnEndReadData set this event. As an AutoResetEvent it resets
            // after each WaitOne, so the same event serves the search wait and then the read wait.
            AutoResetEvent ended = new AutoResetEvent(false);
            bool found = false;
            meter.OnSearchCom += com => Console.WriteLine("OnSearchCom " + com);
            meter.OnEndSearch += (find, com, info) =>
            {
                Console.WriteLine("OnEndSearch " + find + " " + com + " " + info);
                found = find;
                ended.Set();
            };
            meter.OnStatusChange += status => Console.WriteLine("OnStatusChange " + status);
            meter.OnProgresReadData += (number, count, procent) => Console.WriteLine("OnProgresReadData " + number + "/" + count);
            meter.OnEndReadData += result =>
            {
                Console.WriteLine("OnEndReadData " + result);
                ended.Set();
            };
            Console.WriteLine(((IMeterName)meter).GetMeterName());
            if (port != null)
            {
                meter.ManualSearch(port);
            }
            else
            {
                meter.AutoSearch();
            }
            // Blocks until OnEndSearch has set found, which is read only after this wait.
            ended.WaitOne();
            if (found)
            {
                // This runs only after a successful search, and the second WaitOne waits for
                // OnEndReadData.
                meter.ReadMeasurePointData();
                ended.WaitOne();
                foreach (Dictionary<string, string> row in meter.ExportMeasurePointDataToListDictionary())
                {
                    List<string> fields = new List<string>();
                    foreach (KeyValuePair<string, string> field in row)
                    {
                        fields.Add(field.Key + "=" + field.Value);
                    }
                    Console.WriteLine(string.Join("; ", fields));
                }
                // The driver's read thread closes the port after OnEndReadData; the process waits
                // for it, so that ending does not abort it.
                Thread.Sleep(500);
            }
            return found ? 0 : 1;
        }

        /// <summary>
        /// Tries the given port, or each port of ComPorts in turn, and stops at the first
        /// SearchOnPort that succeeds. odp keeps the answer from the last port tried.
        /// </summary>
        static int ReadZendevia2(string port)
        {
            MiernikZendevia2 miernik = new MiernikZendevia2();
            string odp = "";
            foreach (string com in port != null ? new[] { port } : miernik.ComPorts)
            {
                Console.WriteLine("SearchOnPort " + com);
                if (miernik.SearchOnPort(com, out odp))
                {
                    break;
                }
            }
            Console.WriteLine(odp);
            miernik.DataReadThread();
            foreach (DaneMiernikTelbetor dane in miernik.OdczytaneDane)
            {
                List<string> fields = new List<string>();
                foreach (FieldInfo field in typeof(DaneMiernikTelbetor).GetFields())
                {
                    fields.Add(field.Name + "=" + field.GetValue(dane));
                }
                Console.WriteLine(string.Join("; ", fields));
            }
            // With no port tried, odp stays "" and the exit code is 1.
            return odp.StartsWith("METERFOUND") ? 0 : 1;
        }
    }
}
