/*
 * ZendeviaMeter passes records read so far and the expected total, with procent false.
 */
namespace MeterReader
{
    public delegate void EventProgresReadDataHandler(int number, int countNumber, bool procent);
}
