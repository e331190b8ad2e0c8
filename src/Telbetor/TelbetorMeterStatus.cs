/*
 * A Telbetor status as a value type; each copy is independent of the others.
 */
namespace MeterReader.Telbetor
{
    public struct TelbetorMeterStatus
    {
        public TelbetorMeterStatusLevel Level;
        public bool MeasurementInLux;
        public TelbetorMeterStatusMeasurement MeasurementType;
        public bool Hold;
        public bool APO;
    }
}
