/*
 * Checks that both drivers, used through IMeterName, report their model names, return themselves
 * from GetMeter and supply an image 16 pixels wide, with no port or StandIn needed.
 */
using System.Drawing;
using MeterReader;
using MeterReader.Telbetor;
using MeterReader.Zendevia;
using Xunit;

namespace MeterReader.Tests
{
    public class ImageTests
    {
        [Fact]
        public void EachModelGivesItsNameAndEmbeddedImage()
        {
            IMeterName[] meters = { new TelbetorMeter(), new ZendeviaMeter() };
            Assert.Equal("Telbetor LXP-1", meters[0].GetMeterName());
            Assert.Equal("Zendevia L-100", meters[1].GetMeterName());
            foreach (IMeterName meter in meters)
            {
                // Assert.Same compares references, so GetMeter must hand back this very driver
                // object.
                Assert.Same(meter, meter.GetMeter());
                Image image = meter.GetImage();
                Assert.NotNull(image);
                Assert.Equal(16, image.Width);
            }
        }
    }
}
