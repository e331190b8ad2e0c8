/*
 * Meter categories, numbered from 0 in declaration order.
 */
namespace MeterReader
{
    public enum MeterType
    {
        Photometer,
        Radiometer,
        Ammeters,
        QuantumFluxDensityMeter,
        PortableApplianceTesting
    }
}
