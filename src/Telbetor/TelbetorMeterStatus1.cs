/*
 * A second Telbetor status value: four flags plus a TelbetorMeterStatus1DateType.
 */
namespace MeterReader.Telbetor
{
    public struct TelbetorMeterStatus1
    {
        public bool Mem;
        public bool Load;
        public TelbetorMeterStatus1DateType DateType;
        public bool Minus;
        public bool LowPower;
    }
}
