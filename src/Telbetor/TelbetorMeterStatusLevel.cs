/*
 * Levels with explicit numbers, so LEVEL0 is 0 even though it is declared last.
 */
namespace MeterReader.Telbetor
{
    public enum TelbetorMeterStatusLevel
    {
        LEVEL1 = 1,
        LEVEL2 = 2,
        LEVEL3 = 3,
        LEVEL0 = 0
    }
}
