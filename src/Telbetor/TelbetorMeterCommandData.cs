/*
 * Command strings for Telbetor meters, stored as text such as "0X11"; None is empty.
 */
namespace MeterReader.Telbetor
{
    public struct TelbetorMeterCommandData
    {
        public const string None = "";
        public const string Timing = "0X11";
        public const string IIC_MEM_99 = "0X12";
        public const string DataLogger = "0X13";
    }
}
