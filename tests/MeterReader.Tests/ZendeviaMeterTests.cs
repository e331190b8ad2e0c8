/*
 * Tests ZendeviaMeter against a scripted meter opened on a port for the length of each using
 * block, with an optional mode such as "busy" or "locked". Each test runs a search and then reads,
 * aborts, sends commands or stops the meter. An Events object records the meter's events as
 * strings. WaitFor blocks until the named event arrives and returns its line, and Log keeps every
 * line in arrival order. Most tests begin with the Search helper, which also checks that the
 * search succeeded.
 */
using System.Collections.Generic;
using MeterReader.Zendevia;
using Xunit;

namespace MeterReader.Tests
{
    public class ZendeviaMeterTests
    {
        /// <summary>
        /// Found is the exact EndSearch line for a successful search: True, the port, then the
        /// meter's identification text ending in COUNT:4, which matches the four records the read
        /// test expects.
        /// </summary>
        const string Found = "EndSearch True|" + StandIn.ZendeviaPort + "|METERFOUND#Fotometr s:SN-L100-000012345 v:v1.0.3#COUNT:4";

        /// <summary>
        /// The recorder is attached before ManualSearch so that no search event is missed. The
        /// meter is returned for further calls, and the recorder is handed back through out.
        /// </summary>
        static ZendeviaMeter Search(out Events events)
        {
            ZendeviaMeter meter = new ZendeviaMeter();
            events = new Events(meter);
            meter.ManualSearch(StandIn.ZendeviaPort);
            Assert.Equal(Found, events.WaitFor("EndSearch"));
            return meter;
        }

        [Fact]
        public void ManualSearchFindsTheMeterOnTheNamedPort()
        {
            using (new StandIn(StandIn.ZendeviaPort, "zendevia", "example/zendevia.txt"))
            {
                Events events;
                Search(out events);
                // Log must hold exactly the SearchCom line and the EndSearch line, so a successful
                // manual search raises no other events.
                Assert.Equal(new[] { "SearchCom " + StandIn.ZendeviaPort, Found }, events.Log);
            }
        }

        [Fact]
        public void ManualSearchWaitsForABusyMeterAndAsksAgain()
        {
            // In "busy" mode the helper's assertion is the whole check: the search must still end
            // with the same Found line.
            using (new StandIn(StandIn.ZendeviaPort, "zendevia", "example/zendevia.txt", "busy"))
            {
                Events events;
                Search(out events);
            }
        }

        [Fact]
        public void ManualSearchOnAPortWhereNoMeterAnswersFindsNothing()
        {
            // The script on the other port does not answer as a Zendevia meter, so the search ends
            // False with empty port and description fields.
            using (new StandIn(StandIn.TelbetorPort, "telbetor", "example/telbetor.txt"))
            {
                ZendeviaMeter meter = new ZendeviaMeter();
                Events events = new Events(meter);
                meter.ManualSearch(StandIn.TelbetorPort);
                Assert.Equal("EndSearch False||", events.WaitFor("EndSearch"));
            }
        }

        [Fact]
        public void AutoSearchFindsTheMeterOnAnyPort()
        {
            using (new StandIn(StandIn.ZendeviaPort, "zendevia", "example/zendevia.txt"))
            {
                ZendeviaMeter meter = new ZendeviaMeter();
                Events events = new Events(meter);
                // AutoSearch returns false at once, yet EndSearch still arrives later; this is the
                // only call that passes an explicit wait of 300.
                Assert.False(meter.AutoSearch());
                Assert.Equal(Found, events.WaitFor("EndSearch", 300));
            }
        }

        [Fact]
        public void ReadGivesEveryRecordDecoded()
        {
            using (new StandIn(StandIn.ZendeviaPort, "zendevia", "example/zendevia.txt"))
            {
                Events events;
                ZendeviaMeter meter = Search(out events);
                meter.ReadMeasurePointData();
                Assert.Equal("EndRead Ok", events.WaitFor("EndRead"));
                // GetRange(2, 8) skips the two search lines at indexes 0 and 1 and takes the eight
                // read events. Progress runs from 0/4 to 4/4.
                Assert.Equal(new[] { "Status PREPARING", "Status 4", "Progress 0/4", "Progress 1/4", "Progress 2/4", "Progress 3/4", "Progress 4/4", "EndRead Ok" },
                    events.Log.GetRange(2, 8));
                List<Dictionary<string, string>> rows = meter.ExportMeasurePointDataToListDictionary();
                Assert.Equal(4, rows.Count);
                AssertRow(rows[0], "", "24:03:15", "14:07:30", "0", "523.25", "Hala A", "G.L-100");
                // Optional keys appear only when a record carries them: row 0 has none, row 1 adds
                // two and row 2 adds four.
                Assert.False(rows[0].ContainsKey("WynikWzgledny") || rows[0].ContainsKey("IloscPomiarow"));
                AssertRow(rows[1], "", "24:03:15", "14:09:05", "1", "87.5", "Biuro 2", "G.RLH-100, Lum.3°");
                Assert.Equal("0.25", rows[1]["WynikWzgledny"]);
                Assert.Equal("350.0", rows[1]["WynikOdniesienia"]);
                AssertRow(rows[2], "OFL", "24:03:16", "08:00:00", "2", "1250.125", "Magazyn żółty", "G.L-100, Lum.1°");
                Assert.Equal("12", rows[2]["IloscPomiarow"]);
                Assert.Equal("15001.5", rows[2]["Suma"]);
                Assert.Equal("1180.5", rows[2]["WartoscMinimalna"]);
                Assert.Equal("1320.75", rows[2]["WartoscMaksymalna"]);
                AssertRow(rows[3], "UFL", "24:03:16", "21:45:59", "0", "0.05", "Zewnątrz", "G.S-100, Lum.10°");
            }
        }

        /// <summary>
        /// Checks the seven keys every row has in one assertion. Komentarz is trimmed of trailing
        /// NUL characters before it is compared.
        /// </summary>
        static void AssertRow(Dictionary<string, string> row, string ofl, string data, string godzina, string typ, string wynik, string komentarz, string uwagi)
        {
            Assert.Equal(new[] { ofl, data, godzina, typ, wynik, komentarz, uwagi },
                new[] { row["OFL"], row["Data"], row["Godzina"], row["Typ"], row["WynikPomiaru"], row["Komentarz"].TrimEnd('\0'), row["Uwagi"] });
        }

        [Fact]
        public void ReadFromAMeterThatFailsTheHandshakeEndsNoControlingMeter()
        {
            // In "locked" mode the search still succeeds, but the read ends NoControlingMeter and
            // exports no rows.
            using (new StandIn(StandIn.ZendeviaPort, "zendevia", "example/zendevia.txt", "locked"))
            {
                Events events;
                ZendeviaMeter meter = Search(out events);
                meter.ReadMeasurePointData();
                Assert.Equal("EndRead NoControlingMeter", events.WaitFor("EndRead"));
                Assert.Empty(meter.ExportMeasurePointDataToListDictionary());
            }
        }

        [Fact]
        public void AbortEndsTheReadIncompleteAndAllowLetsTheNextSearchRun()
        {
            using (new StandIn(StandIn.ZendeviaPort, "zendevia", "example/zendevia.txt"))
            {
                Events events;
                ZendeviaMeter meter = Search(out events);
                // The handler aborts on the first progress event, so the read ends NoCompleteDatas
                // with exactly one exported row.
                meter.OnProgresReadData += (number, count, procent) => meter.AbortConnection();
                try
                {
                    meter.ReadMeasurePointData();
                    Assert.Equal("EndRead NoCompleteDatas", events.WaitFor("EndRead"));
                    Assert.Single(meter.ExportMeasurePointDataToListDictionary());
                }
                finally
                {
                    // AllowConnection sits in finally so that it runs even when an assertion
                    // fails. The closing Search builds a new meter on the same port and must find
                    // it again.
                    meter.AllowConnection();
                }
                Search(out events);
            }
        }

        [Fact]
        public void DirectCommandsReachTheMeterFound()
        {
            using (new StandIn(StandIn.ZendeviaPort, "zendevia", "example/zendevia.txt"))
            {
                Events events;
                ZendeviaMeter meter = Search(out events);
                // The test checks only the reply's length of 100 characters and its prefix, not
                // its content.
                string reply = meter.SendMessageAndReadDatas("I", 1000);
                Assert.Equal(100, reply.Length);
                Assert.StartsWith("%%\u0003", reply);
                // SendToCom and SendToComChain each report success by returning true.
                Assert.True(meter.SendToCom("49"));
                Assert.True(meter.SendToComChain("B"));
            }
        }

        [Fact]
        public void EndSearchAndDisposeStopTheMeter()
        {
            using (new StandIn(StandIn.ZendeviaPort, "zendevia", "example/zendevia.txt"))
            {
                Events events;
                ZendeviaMeter meter = Search(out events);
                // EndSearch returns true on the first call and false on a repeat call. Dispose
                // follows once the meter is stopped.
                Assert.True(meter.EndSearch());
                Assert.False(meter.EndSearch());
                meter.Dispose();
            }
        }
    }
}
