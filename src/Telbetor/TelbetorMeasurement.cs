/*
 * Adds a single Separator flag to each Measurement.
 */
namespace MeterReader.Telbetor
{
    public class TelbetorMeasurement : Measurement
    {
        public bool Separator;
    }
}
