/*
 * Tests the older Zendevia reader MiernikZendevia2 against the stubs/ meter on ZendeviaPort.
 * Search checks that the port is listed and that SearchOnPort answers METERFOUND with the serial,
 * version and count. Reading is tried three ways: DataReadThread called directly, ReadData, and
 * AutoSearch. Because the last two return before the records arrive, WaitForRecords polls for
 * them.
 */
using System;
using System.Threading;
using Xunit;

namespace MeterReader.Tests
{
    public class MiernikZendevia2Tests
    {
        /// <summary>
        /// The serial and version are the texts the stub's Frame writes at offsets 30 and 47.
        /// COUNT:4 matches the four records that the tests expect, which the stub sends as 4 x 64 =
        /// 256 in its count word.
        /// </summary>
        const string Found = "METERFOUND#Fotometr s:SN-L100-000012345 v:v1.0.3#COUNT:4";

        static MiernikZendevia2 Search()
        {
            MiernikZendevia2 miernik = new MiernikZendevia2();
            // The StandIn's port link must appear in ComPorts before SearchOnPort is tried on it.
            Assert.Contains(StandIn.ZendeviaPort, miernik.ComPorts);
            string odp;
            Assert.True(miernik.SearchOnPort(StandIn.ZendeviaPort, out odp));
            Assert.Equal(Found, odp);
            return miernik;
        }

        /// <summary>
        /// Calls read until the records of the stand-in's file are there, or five minutes have passed.
        /// </summary>
        static void WaitForRecords(MiernikZendevia2 miernik, Action read)
        {
            DateTime end = DateTime.Now.AddMinutes(5);
            // Polls every 200 ms until four records are held or five minutes pass; the assert
            // after the loop fails on a timeout.
            while (miernik.OdczytaneDane.Count < 4 && DateTime.Now < end)
            {
                // An empty action only waits, while DataReadThread as the action reads again on
                // each pass.
                read();
                Thread.Sleep(200);
            }
            Assert.Equal(4, miernik.OdczytaneDane.Count);
        }

        [Fact]
        public void SearchOnPortWithoutAMeterFindsNothing()
        {
            using (new StandIn(StandIn.TelbetorPort, "telbetor", "example/telbetor.txt"))
            {
                string odp;
                // The Telbetor stub answers only bytes 0x11 to 0x13, so the Zendevia reader's
                // letters get no reply and the result is NOFOUND.
                Assert.False(new MiernikZendevia2().SearchOnPort(StandIn.TelbetorPort, out odp));
                Assert.Equal("NOFOUND", odp);
            }
            using (new StandIn(StandIn.ZendeviaPort, "zendevia", "example/zendevia.txt", "other"))
            {
                string odp;
                Assert.False(new MiernikZendevia2().SearchOnPort(StandIn.ZendeviaPort, out odp));
                Assert.Equal("NOFOUND", odp);
            }
        }

        [Fact]
        public void DataReadThreadKeepsEachReadsRecords()
        {
            using (new StandIn(StandIn.ZendeviaPort, "zendevia", "example/zendevia.txt"))
            {
                MiernikZendevia2 miernik = Search();
                miernik.DataReadThread();
                // A second read still leaves four records, not eight, so each read's records
                // replace the earlier ones.
                miernik.DataReadThread();
                Assert.Equal(4, miernik.OdczytaneDane.Count);
                DaneMiernikTelbetor typ1 = miernik.OdczytaneDane[1];
                // Record 1 is of type 1, so it has relative and reference values. The comment is
                // trimmed of NULs because the stub copies it into a zeroed 16-byte field.
                Assert.Equal(new[] { "24:03:15", "14:09:05", "87.5", "0.25", "350.0", "Biuro 2", "G.RLH-100, Lum.3°" },
                    new[] { typ1.Data, typ1.Godzina, typ1.WynikPomiaru, typ1.WynikWzgledny, typ1.WynikOdniesienia, typ1.Komentarz.TrimEnd('\0'), typ1.Uwagi });
                DaneMiernikTelbetor typ2 = miernik.OdczytaneDane[2];
                // Record 2 is of type 2, with count, sum, minimum and maximum. Its comment checks
                // that the code page 1250 letters come back whole.
                Assert.Equal(new[] { "OFL", "12", "15001.5", "1180.5", "1320.75", "Magazyn żółty" },
                    new[] { typ2.OFL, typ2.IloscPomiarow, typ2.Suma, typ2.WartoscMinimalna, typ2.WartoscMaksymalna, typ2.Komentarz.TrimEnd('\0') });
                // Typ follows the type bits the stub sets in record byte 2: 0x04 gives 1 and 0x08
                // gives 2.
                Assert.Equal(new[] { 0, 1, 2, 0 }, miernik.OdczytaneDane.ConvertAll(dane => dane.Typ));
                Assert.Equal("UFL", miernik.OdczytaneDane[3].OFL);
            }
        }

        [Fact]
        public void ReadDataReadsOnItsOwnThread()
        {
            using (new StandIn(StandIn.ZendeviaPort, "zendevia", "example/zendevia.txt"))
            {
                MiernikZendevia2 miernik = Search();
                // ReadData returns before the records arrive, so the wait only polls.
                miernik.ReadData();
                WaitForRecords(miernik, () => { });
            }
        }

        [Fact]
        public void AutoSearchFindsThePortThatReadsThen()
        {
            using (new StandIn(StandIn.ZendeviaPort, "zendevia", "example/zendevia.txt"))
            {
                MiernikZendevia2 miernik = new MiernikZendevia2();
                // AutoSearch finds the port itself. DataReadThread is then called on each poll
                // until the records are there.
                miernik.AutoSearch();
                WaitForRecords(miernik, miernik.DataReadThread);
            }
        }
    }
}
