/*
 * Receives status text; ZendeviaMeter sends "PREPARING" and then the record count.
 */
namespace MeterReader
{
    public delegate void EventStatusChangeHandler(string status);
}
