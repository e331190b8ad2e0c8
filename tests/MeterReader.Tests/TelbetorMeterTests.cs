/*
 * Tests TelbetorMeter against the stubs/ meter on TelbetorPort through the events that Events
 * records. Search runs ManualSearch and checks the EndSearch text with its record count, and Read
 * runs one read and returns the exported rows. The tests cover the memory count when only logger
 * readings exist, parsing that ends at an alarm, a memory full to the end of its frame, a port
 * that cannot be opened, a throwing listener, auto search past a Zendevia, row values and keys,
 * logger rows, abort and a direct command.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using MeterReader.Telbetor;
using MeterReader.Zendevia;
using Xunit;

namespace MeterReader.Tests
{
    public class TelbetorMeterTests
    {
        /// <summary>
        /// Each test appends the count it expects after COUNT:.
        /// </summary>
        const string Found = "EndSearch True|" + StandIn.TelbetorPort + "|METERFOUND# s:01.01.0001 00:00:00 v:#COUNT:";

        /// <summary>
        /// The default of "4" is the number of memory rows the tests read from
        /// example/telbetor.txt.
        /// </summary>
        static TelbetorMeter Search(out Events events, string count = "4")
        {
            TelbetorMeter meter = new TelbetorMeter();
            events = new Events(meter);
            meter.ManualSearch(StandIn.TelbetorPort);
            Assert.Equal(Found + count, events.WaitFor("EndSearch"));
            return meter;
        }

        /// <summary>
        /// Reads the meter found, expects the read to end Ok and returns the exported rows.
        /// </summary>
        static List<Dictionary<string, string>> Read(TelbetorMeter meter, Events events)
        {
            meter.ReadMeasurePointData();
            // WaitFor returns the first EndRead entry, so each Events object should see one read
            // ending before this point.
            Assert.Equal("EndRead Ok", events.WaitFor("EndRead"));
            return meter.ExportMeasurePointDataToListDictionary();
        }

        static string Date(int year, int month, int day)
        {
            // The date is formatted in the current culture, the same way the driver's Data values
            // are expected to be.
            return new DateTime(year, month, day).ToShortDateString();
        }

        [Fact]
        public void ManualSearchFindsTheMeterOnTheNamedPort()
        {
            using (new StandIn(StandIn.TelbetorPort, "telbetor", "example/telbetor.txt"))
            {
                Events events;
                Search(out events);
                // SearchCom for the named port is the first event logged, ahead of EndSearch.
                Assert.Equal("SearchCom " + StandIn.TelbetorPort, events.Log[0]);
            }
        }

        [Fact]
        public void CountIsTheLoggerReadCountWhenTheMemoryIsEmpty()
        {
            using (new StandIn(StandIn.TelbetorPort, "telbetor", "tests/MeterReader.Tests/logger-only.txt"))
            {
                Events events;
                // With no memory records, the count comes from the stub's Timing byte 17, the
                // number of logger readings, which here is 3.
                TelbetorMeter meter = Search(out events, "3");
                // With ReadFromDataLogger off and an empty memory, the read yields no rows.
                Assert.Empty(Read(meter, events));
            }
        }

        [Fact]
        public void MemoryParseEndsAtARecordWithAnAlarm()
        {
            using (new StandIn(StandIn.TelbetorPort, "telbetor", "tests/MeterReader.Tests/memory-alarm.txt"))
            {
                Events events;
                TelbetorMeter meter = Search(out events, "3");
                // The count is 3, but parsing ends at the record with an alarm byte, so only the
                // 123.4 row comes out.
                Assert.Equal("123.4", Assert.Single(Read(meter, events))["WynikPomiaru"]);
            }
        }

        [Fact]
        public void AMemoryFullToTheEndOfItsFrameIsReadWhole()
        {
            string readings = Path.Combine(Path.GetTempPath(), "telbetor-full.txt");
            // 103 records fill the stub's slots up to its limit. Record 102 uses bytes 1328 to
            // 1340 of the 1352-byte dump, and its status pair is in the next slot.
            File.WriteAllLines(readings, Enumerable.Repeat("M;24-03-15;14:07:30;1.5;1", 103));
            using (new StandIn(StandIn.TelbetorPort, "telbetor", readings))
            {
                Events events;
                TelbetorMeter meter = Search(out events, "103");
                Assert.Equal(103, Read(meter, events).Count);
                // This status shows that the full memory dump was taken as done.
                Assert.Contains("Status DoneDataIticMem", events.Log);
            }
        }

        /// <summary>
        /// Reads from a port that cannot be opened.
        /// </summary>
        class MissingPortMeter : TelbetorMeter
        {
            public void Read()
            {
                // No StandIn links this device, so opening the port fails. The read method then
                // runs directly on the test thread, and the log is complete when it returns.
                SerialPortCom.PortName = "/dev/ttyUSB9";
                ReadMeasurePointDataThred();
            }
        }

        [Fact]
        public void AReadWhosePortDoesNotOpenEndsInError()
        {
            MissingPortMeter meter = new MissingPortMeter();
            Events events = new Events(meter);
            meter.Read();
            // A failed open gives only EndRead Error, with no status or progress events before it.
            Assert.Equal(new[] { "EndRead Error" }, events.Log);
        }

        [Fact]
        public void AThrowingSearchComListenerLeavesThePortFree()
        {
            using (new StandIn(StandIn.TelbetorPort, "telbetor", "example/telbetor.txt"))
            {
                Events events;
                TelbetorMeter meter = Search(out events);
                bool throwOnce = true;
                // This listener is added after the search, so it throws on the first SearchCom of
                // the next read.
                meter.OnSearchCom += com =>
                {
                    if (throwOnce)
                    {
                        throwOnce = false;
                        throw new InvalidOperationException();
                    }
                };
                meter.ReadMeasurePointData();
                // The first read meets the throwing listener. The second read, in Read, must still
                // open the port and get all four rows.
                Assert.Equal(4, Read(meter, events).Count);
            }
        }

        [Fact]
        public void AutoSearchPassesOtherMetersAndFindsTheTelbetor()
        {
            using (new StandIn(StandIn.ZendeviaPort, "zendevia", "example/zendevia.txt"))
            {
                TelbetorMeter meter = new TelbetorMeter();
                Events events = new Events(meter);
                meter.AutoSearch();
                // With only the Zendevia stub running, the Telbetor search must go past it and end
                // unfound. Up to 300 seconds are allowed because the auto search tries each port.
                Assert.Equal("EndSearch False||", events.WaitFor("EndSearch", 300));
                using (new StandIn(StandIn.TelbetorPort, "telbetor", "example/telbetor.txt"))
                {
                    meter = new TelbetorMeter();
                    events = new Events(meter);
                    meter.AutoSearch();
                    Assert.Equal(Found + "4", events.WaitFor("EndSearch", 300));
                }
            }
        }

        [Fact]
        public void ReadGivesTheMemoryRecordsScaledAndDated()
        {
            using (new StandIn(StandIn.TelbetorPort, "telbetor", "example/telbetor.txt"))
            {
                Events events;
                TelbetorMeter meter = Search(out events);
                List<Dictionary<string, string>> rows = Read(meter, events);
                int start = events.Log.IndexOf("Status PREPARING");
                // After PREPARING, progress counts the bytes of the 1352-byte memory dump in steps
                // of 100, with the percent flag set.
                Assert.Equal(new[] { "Progress 100/1352%", "Progress 200/1352%" }, events.Log.GetRange(start + 1, 2));
                Assert.Contains("Progress 1352/1352%", events.Log);
                Assert.Equal(4, rows.Count);
                // The values follow the stub's range scaling: 123.4 at level 1 is sent as raw 1234
                // in the bytes 12 and 34, and 12.34 at level 3 also gives raw 1234. The 1995 row
                // checks a two-digit BCD year.
                string[][] expected =
                {
                    new[] { Date(2024, 3, 15), "14:07:30", "123.4" },
                    new[] { Date(2024, 3, 15), "14:08:00", "512" },
                    new[] { Date(2024, 3, 15), "14:09:10", "12.34" },
                    new[] { Date(1995, 12, 31), "23:59:58", "0.5" }
                };
                for (int i = 0; i < rows.Count; i++)
                {
                    Assert.Equal(expected[i], new[] { rows[i]["Data"], rows[i]["Godzina"], rows[i]["WynikPomiaru"] });
                    // Every memory row has exactly these five keys, in this order.
                    Assert.Equal(new[] { "OFL", "Data", "Godzina", "WynikPomiaru", "IloscPomiarow" }, rows[i].Keys);
                }
            }
        }

        [Fact]
        public void LoggerSeriesFollowTheMemoryRowsAfterASeparator()
        {
            using (new StandIn(StandIn.TelbetorPort, "telbetor", "example/telbetor.txt"))
            {
                Events events;
                TelbetorMeter meter = Search(out events);
                meter.ReadFromDataLogger = true;
                List<Dictionary<string, string>> rows = Read(meter, events);
                // Nine rows: the four memory rows, then two logger series, each a separator row
                // followed by its readings, three readings in all.
                Assert.Equal(9, rows.Count);
                string[][] expected =
                {
                    new[] { "Logger", "0001", "----" },
                    new[] { Date(2024, 3, 16), "08:10:15", "45.6" },
                    new[] { Date(2024, 3, 16), "08:10:45", "47.1" },
                    new[] { "Logger", "0002", "----" },
                    new[] { Date(2024, 3, 17), "09:15:20", "1020" }
                };
                for (int i = 0; i < expected.Length; i++)
                {
                    Dictionary<string, string> row = rows[4 + i];
                    Assert.Equal(expected[i], new[] { row["Data"], row["Godzina"], row["WynikPomiaru"] });
                    // Only separator rows carry Uwagi set to SEPARATOR; reading rows don't.
                    Assert.Equal(expected[i][0] == "Logger", row.ContainsKey("Uwagi") && row["Uwagi"] == "SEPARATOR");
                }
            }
            ZendeviaMeter zendevia = new ZendeviaMeter();
            zendevia.ReadFromDataLogger = true;
            // The Zendevia driver keeps ReadFromDataLogger false whatever is assigned to it.
            Assert.False(zendevia.ReadFromDataLogger);
        }

        [Fact]
        public void AbortEndsTheReadIncomplete()
        {
            using (new StandIn(StandIn.TelbetorPort, "telbetor", "example/telbetor.txt"))
            {
                Events events;
                TelbetorMeter meter = Search(out events);
                // The first status change aborts the connection, so the read must end as
                // NoCompleteDatas.
                meter.OnStatusChange += status => meter.AbortConnection();
                try
                {
                    meter.ReadMeasurePointData();
                    Assert.Equal("EndRead NoCompleteDatas", events.WaitFor("EndRead"));
                }
                finally
                {
                    // AllowConnection runs even when the assertion fails, so the abort does not
                    // outlast the test.
                    meter.AllowConnection();
                }
            }
        }

        [Fact]
        public void DirectCommandGivesTheReplyBytesAsText()
        {
            using (new StandIn(StandIn.TelbetorPort, "telbetor", "example/telbetor.txt"))
            {
                Events events;
                TelbetorMeter meter = Search(out events);
                // The Timing reply is printed as hex bytes, each followed by "_". The stub sends 3
                // + 7 + 2 + 2 + 5 = 19 bytes, so splitting on "_" gives 20 parts.
                string reply = meter.SendMessageAndReadDatas(TelbetorMeterCommandData.Timing, 2000);
                Assert.StartsWith("aa_dd_", reply);
                Assert.Equal(19, reply.Split('_').Length - 1);
                // 0x11 is the timing command byte that the stub answers, written as one hex byte.
                Assert.True(meter.SendToCom("11"));
            }
        }
    }
}
