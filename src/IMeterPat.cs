/*
 * Extends IMeterName with two read-only strings, ObrazPamieci and ObrazPamieciMOC.
 */
namespace MeterReader
{
    public interface IMeterPat : IMeterName
    {
        string ObrazPamieci { get; }
        string ObrazPamieciMOC { get; }
    }
}
