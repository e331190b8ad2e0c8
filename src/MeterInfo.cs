using System;
using System.Globalization;

namespace MeterReader
{
    /// <summary>
    /// Klasa przechowuje dane o mierniku.
    /// </summary>
    public class MeterInfo
    {
        /// <summary>
        /// Nazwa portu COM.
        /// </summary>        
        internal string _port = "";
        /// <summary>
        /// Nazwa portu COM.
        /// </summary>
        public string Port
        {
            get
            {
                return _port;
            }
        }
        /// <summary>
        /// Wersja oprogramowania miernika.
        /// </summary>        
        public string SoftwareVersion;


        /// <summary>
        /// Data skompylowania oprogramowania miernika.
        /// </summary>
        public DateTime SoftwareCompilationDate;

        /// <summary>
        /// Liczba przechowywanych rekordów pomiarowych.
        /// </summary>
        public int MeasurementCount;

        public int MemoryFlameSize = 1;

        /// <summary>
        /// Zwraca sformatowane informacje miernika do postaci komunikatu: 
        /// METERFOUND# s:data v:wersja#COUNT:liczba
        /// </summary>
        /// <returns>Komunikat</returns>
        public string GetFormatMeterInfo()
        {
            // The pl-PL culture keeps the date text the same on every machine, day before month.
            // Example: "METERFOUND# s:05.03.2021 14:07:00 v:1.2#COUNT:12". The COUNT part is read
            // back in Meter by splitting on '#' and ':', so its layout must stay as it is.
            return "METERFOUND# s:" + SoftwareCompilationDate.ToString(new CultureInfo("pl-PL")) +
                " v:" + SoftwareVersion + "#COUNT:" + MeasurementCount;
        }


    }


}
