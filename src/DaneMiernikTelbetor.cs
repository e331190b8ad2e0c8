/*
 * Holds one Telbetor meter reading as a plain record: an integer type and a set of text fields.
 * Every string field starts empty rather than null, and the constructor sets nothing more.
 */
namespace MeterReader
{
    public class DaneMiernikTelbetor
    {
        public int Typ;
        public string WynikPomiaru = "";
        public string OFL = "";
        public string IloscPomiarow = "";
        public string Suma = "";
        public string WartoscMinimalna = "";
        public string WartoscMaksymalna = "";
        public string Komentarz = "";
        public string Uwagi = "";
        public string Data = "";
        public string Godzina = "";
        public string WynikWzgledny = "";
        public string WynikOdniesienia = "";

        public DaneMiernikTelbetor()
        {

        }
    }
}
