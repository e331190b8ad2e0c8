namespace MeterReader
{
    /// <summary>
    /// Klasa określa miejsca pojedynczego odczytu.
    /// </summary>
    public class Measurement
    {
        /// <summary>
        /// Wynik pomiaru ze znakini ponad i jednostkami.
        /// </summary>
        public string WynikPomiaru = "";

        /// <summary>
        /// Wynik pomiaru.
        /// </summary>
        public string MeasureResult = "";

        /// <summary>
        /// Zakres pomiarowy.
        /// </summary>
        public string OFL = "";

        /// <summary>
        /// Zliczana ilość.
        /// </summary>
        public string IloscPomiarow = "";

        /// <summary>
        /// Licznik odczytywanych pomiarów.
        /// </summary>
        public string Count = "";

        /// <summary>
        /// Data pomiaru jako surowy tekst.
        /// </summary>
        public string Data = "";

        /// <summary>
        /// Godzina pomiaru jako surowy tekst..
        /// </summary>
        public string Godzina = "";

        /// <summary>
        /// Data pomiaru po konwersji.
        /// </summary>
        public string Date = "";

        /// <summary>
        /// Godzina pomiaru po konwersji.
        /// </summary>
        public string Time = "";

        /// <summary>
        /// Numer pomiaru, zwykle pierwszy pomiar ma numer 1.
        /// </summary>
        public int Number = 1;

    }
}
