/*
 * Receives the port name just before that port is probed.
 */
namespace MeterReader
{
    public delegate void EventSearchComHandler(string com);
}
