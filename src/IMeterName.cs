/*
 * Lets a caller get a meter's display name, its Meter object and an image.
 */
using System.Drawing;

namespace MeterReader
{
    public interface IMeterName
    {
        string GetMeterName();

        Meter GetMeter();

        Image GetImage();
    }
}
