/*
 * Outcome codes for OnEndReadData; ZendeviaMeter raises every one except NoDatas.
 */
namespace MeterReader
{
    public enum MeterReadResult
    {
        NotAnswering,
        Ok,
        NoDatas,
        Error,
        NoPortCom,
        NoCompleteDatas,
        NoControlingMeter
    }
}
