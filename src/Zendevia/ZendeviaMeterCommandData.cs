namespace MeterReader.Zendevia
{
    /// <summary>
    /// Single-letter command codes sent to the meter; note that _P holds "T", not "P".
    /// </summary>
    class ZendeviaMeterCommandData
    {
        /// <summary>
        /// OPCJE POMIAROWE
        /// </summary>
        public static string _I = "I";
        /// <summary>
        /// LICZBA POMIARÓW 
        /// </summary>
        public static string _B = "B";
        /// <summary>
        /// ODCZYT 
        /// </summary>
        public static string _Q = "Q";
        
        /// <summary>
        /// POMIAR
        /// </summary>
        public static string _P = "T";
        /// <summary>
        /// KASOWANIE 
        /// </summary>
        public static string _K = "K";
    }
}
