/*
 * Modes with explicit codes; 1 has no name, so casting 1 gives an unnamed value.
 */
namespace MeterReader.Telbetor
{
    public enum TelbetorMeterStatusMeasurement
    {
        GEN = 0, PMIN = 2, PMAX = 3, MAX = 4, MIN = 5, REL = 6
    }
}
