/*
 * Handles the end of a download and receives a MeterReadResult.
 */
namespace MeterReader
{
    public delegate void EventEndReadDataHandler(MeterReadResult result);
}
