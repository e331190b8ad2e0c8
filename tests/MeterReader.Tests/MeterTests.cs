/*
 * Driver checks that need no found meter: a WaitAutoSearch that ends unfound on each driver, how
 * command bytes are parsed and printed, and the number parser.
 */
using MeterReader.Telbetor;
using MeterReader.Zendevia;
using Xunit;

namespace MeterReader.Tests
{
    public class MeterTests
    {
        [Fact]
        public void WaitAutoSearchReportsNoMeterOnEitherDriver()
        {
            using (new StandIn(StandIn.ZendeviaPort, "zendevia", "example/zendevia.txt"))
            using (new StandIn(StandIn.TelbetorPort, "telbetor", "example/telbetor.txt"))
            {
                Meter[] meters = { new ZendeviaMeter(), new TelbetorMeter() };
                string[] ports = { StandIn.ZendeviaPort, StandIn.TelbetorPort };
                for (int i = 0; i < meters.Length; i++)
                {
                    Events events = new Events(meters[i]);
                    // Each model's StandIn runs on the port passed, yet WaitAutoSearch must return
                    // false and the EndSearch event must carry False with an empty port and info.
                    Assert.False(meters[i].WaitAutoSearch(ports[i]));
                    Assert.Equal("EndSearch False||", events.WaitFor("EndSearch"));
                }
            }
        }

        [Fact]
        public void CommandBytesAreOneHexByte()
        {
            Meter meter = new TelbetorMeter();
            // SendToCom takes one hex byte only: three digits such as "1FF" and non-hex text such
            // as "zz" both give false.
            Assert.False(meter.SendToCom("1FF"));
            Assert.False(meter.SendToCom("zz"));
            // GetStringFromByte writes two lowercase hex digits, padding with zero, so 10 becomes
            // "0a".
            Assert.Equal("0a", meter.GetStringFromByte(10));
            Assert.Equal("ff", meter.GetStringFromByte(255));
            Assert.False(meter.EndSearch());
        }

        [Fact]
        public void ConvertToDoubleKeepsTheFraction()
        {
            // The text comes from the current culture's ToString, so ConvertToDouble must read
            // back that culture's decimal separator and keep .5.
            Assert.Equal(2.5, new TelbetorMeter().ConvertToDouble(2.5.ToString()));
        }
    }
}
