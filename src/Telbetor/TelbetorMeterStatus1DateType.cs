/*
 * Date kinds for TelbetorMeterStatus1, numbered 0 to 3 in order.
 */
namespace MeterReader.Telbetor
{
    public enum TelbetorMeterStatus1DateType
    {
        Time,
        Day,
        Rate,
        Year,
    }
}
