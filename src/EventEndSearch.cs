/*
 * Reports whether a search found a meter, with the port and a meter description.
 */
namespace MeterReader
{
    public delegate void EventEndSearchHandler(bool find, string com, string meterString);
}
