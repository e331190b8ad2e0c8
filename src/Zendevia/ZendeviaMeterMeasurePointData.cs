/*
 * Holds one record's extra fields on top of Measurement. Apart from Typ, the values are already
 * formatted strings and default to empty.
 */
namespace MeterReader.Zendevia
{
    public class ZendeviaMeterMeasurePointData : Measurement
    {
        public int Typ;
        public string Suma = "";
        public string WartoscMinimalna = "";
        public string WartoscMaksymalna = "";
        public string Komentarz = "";
        public string Uwagi = "";
        public string WynikWzgledny = "";
        public string WynikOdniesienia = "";
    }
}
