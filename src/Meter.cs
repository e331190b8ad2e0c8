using System;
using System.Collections.Generic;
using System.Drawing;
using System.IO.Ports;
using System.Text;
using System.IO;
using System.Threading;
using System.Reflection;
using System.Windows.Forms;


namespace MeterReader
{
    public abstract class Meter : IDisposable
    {

       
        List<string> Ports = new List<string>();
        protected SerialPort serialPort = new SerialPort();
        /// <summary>
        /// This flag is static, so it is shared by all Meter instances. AbortConnection on one
        /// meter stops the loops of every instance until AllowConnection is called.
        /// </summary>
        protected static bool _AbortThread = false;

        protected internal MeterInfo _meterInfo = new MeterInfo();
        protected string _meterModel = "";
        protected string _meterName = "";

        protected bool _hasDataLogger;
        protected bool _hasPassiveMode = false;
        private bool _readFromDataLogger = false;
        private string meterPort = "";
        protected string _assemblyPath = typeof(Meter).Assembly.Location;

        /// <summary>
        /// -1 means the count is not known. It is set only after a successful search whose answer
        /// holds a readable COUNT field.
        /// </summary>
        int _numberOfMeasurementsInMemory = -1;
        internal int NumberOfMeasurementsInMemory
        {
            get { return _numberOfMeasurementsInMemory; }
            set { _numberOfMeasurementsInMemory = value; }
        }
        /// <summary>
        /// Czy miernik posiada funkcję rejestrowania pomiarów w pamięci.
        /// </summary>
        public bool HasDataLogger
        {
            get
            {
                return _hasDataLogger;
            }
        }

        /// <summary>
        /// Czy miernik posiada funkcję MIN / MAX / LOG ?
        /// </summary>
        public bool HasPassiveMode
        {
            get
            {
                return _hasPassiveMode;
            }
        }

        /// <summary>
        /// Model miernika.
        /// </summary>
        protected string MeterModel
        {
            get
            {
                return _meterModel;
            }
        }

        /// <summary>
        /// Nazwa miernika.
        /// </summary>
        public string MeterName
        {
            get
            {
                return _meterName;
            }
        }
        /// <summary>
        /// Port na którym znajdziono miernik.
        /// </summary>
        protected string MeterPort
        {
            get
            {
                return meterPort;
            }
            set
            {
                meterPort = value;
            }
        }

        /// <summary>
        /// Czy odczyty mają byc czytane z pamięci miernika
        /// </summary>
        public bool ReadFromDataLogger
        {
            get
            {
                return _readFromDataLogger;
            }
            set
            {
                // The value can be true only for meters with a data logger. On any other meter,
                // setting true stores false.
                if (_hasDataLogger)
                {
                    _readFromDataLogger = value;
                }
                else
                {
                    _readFromDataLogger = false;
                }
            }
        }

        /// <summary>
        /// Port COM w którym miernik jest zainstalowany.
        /// </summary>
        protected SerialPort SerialPortCom
        {
            get
            {
                return serialPort;
            }
            set
            {
                serialPort = value;
            }
        }



        /// <summary>
        /// konstruktor konfiguruje porty komunikacyjne.
        /// </summary>
        public Meter()
        {
            // The port list is read first. The link settings are applied only when the system
            // reports at least one port. With no ports, the SerialPort keeps its default settings.
            ReloadPorts();
            if (Ports != null && Ports.Count > 0)
            {
                serialPort = new SerialPort();
                ConfigSerialport();
            }

        }

        /// <summary>
        /// Uzupełnia dane pomiarowe na podstawie odczytanej ramki.
        /// </summary>
        /// <param name="flameType">Typ ramki</param>
        /// <param name="flameData">Dane ramki</param>
        public abstract void FillData(string flameType, string flameData);

        /// <summary>
        /// Wysyła polecenie do miernika i odczytuje ramkę odpowiedzi.
        /// </summary>
        /// <param name="command">ciąg polecenia</param>
        /// <param name="timeToWait">przewidywany timeout w odczycie</param>
        /// <param name="progresBar">czy pokazywać postęp odczytu</param>
        public abstract string SendMessageAndReadDatas(string command, int timeToWait, bool progresBar);

        /// <summary>
        /// Przerywa komunikację.
        /// </summary>
        public virtual void AbortConnection()
        {
            _AbortThread = true;
        }

        /// <summary>
        /// Ustawia szybkość transmisji przez port COM.
        /// </summary>
        /// <param name="rate">Szybkość transmisji</param>
        protected void SetBaudRate(int rate)
        {
            serialPort.BaudRate = rate;
        }

        /// <summary>
        /// Włącza możliwość komunikacji.
        /// </summary>
        public void AllowConnection()
        {
            _AbortThread = false;
        }

        /// <summary>
        /// Inicjuje automatyczne wyszukiwanie miernika na wszystkich numerów COM systemu.
        /// </summary>
        public virtual bool AutoSearch()
        {
            // This returns false at once. The real result arrives later through OnEndSearch,
            // raised on the search thread.
            SearchThread = new Thread(AutoSearchThread);
            SearchThread.Name = "SearchThread";
            SearchThread.Start();
            return false;
        }

        /// <summary>
        /// Konwertuje tekst na licze podwójnej precyzji. Znormalizowane wartości
        /// Wartość domyślna to 1.
        /// </summary>
        public double ConvertToDouble(string stringValue)
        {
            // wartość domyślna 1, jest mnożna przez jakieś pomiary tak uniknięcie
            // dzielenia przez zero
            double result;
            if (Double.TryParse(stringValue, out result))
            {
                return result;
            }
            return 1;
        }

        /// <summary>
        /// Zakończ wyszukiwanie miernika. 
        /// </summary>
        public bool EndSearch()
        {
            try
            {
                if (SearchThread != null)
                {
                    // Abort followed by Join waits until the search thread has ended. When this is
                    // called from the search thread itself, Abort raises ThreadAbortException in
                    // that thread, and the catch below returns false.
                    SearchThread.Abort();
                    SearchThread.Join();
                    SearchThread = null;
                    return true;
                }
                else
                {
                    return false;
                }
            }
            catch (ThreadAbortException)
            {
                return false;
            }
        }
        /// <summary>
        /// Eksportuje dane z listy odczytanych pomiarów do tablicy haszującej.
        /// </summary>
        /// <returns>Lista zawierajaca słownki</returns>
        public virtual List<Dictionary<string, string>> ExportMeasurePointDataToListDictionary()
        {
            List<Dictionary<string, string>> returnsList = new List<Dictionary<string, string>>();
            return returnsList;
        }

        /// <summary>
        /// Konwertuje kod ASCI na tekst szestnastkowy.
        /// </summary>
        /// <param name="b">Bajt do konwersji</param>
        /// <returns>tekst</returns>
        public virtual string GetStringFromByte(byte b)
        {
            try
            {
                // The hex text is lowercase and padded to two digits. Examples: 10 gives "0a", 255
                // gives "ff".
                string byteValue = System.Convert.ToString(b, 16);
                if (byteValue != null && byteValue.Length < 2)
                    byteValue = "0" + byteValue;
                return byteValue;
            }
            catch (Exception)
            {
                return "00";
            }

        }

        /// <summary>
        /// Sprawdza, czy wskazany port szeregowy daje się otworzyć.
        /// </summary>
        /// <param name="port">Port szeregowy</param>
        public bool IsMeterOnPort(string port)
        {
            Monitor.Enter(serialPort);
            bool portOpens = false;
            // The lock is released in finally, so an aborted probe or a throwing listener does not
            // leave the shared port locked.
            try
            {
                if (!_AbortThread)
                {
                    // The event is raised before the port is tested, so listeners can show which
                    // port is being checked.
                    SearchComByEvent(port);
                    if (serialPort == null) return portOpens;
                    if (port == null)
                    {
                        return portOpens;
                    }

                    // zamknij port po rozpoczęciu procesu wykrywania
                    if (serialPort.IsOpen) serialPort.Close();

                    serialPort.PortName = port;
                    // A separate SerialPort instance with default settings tests the port, so the
                    // shared port's configuration is left untouched. Success only means the port
                    // opens; it does not mean a meter answered.
                    SerialPort threadSerialPort = new SerialPort(port);

                    try
                    {
                        threadSerialPort.Open();
                        if (threadSerialPort.IsOpen)
                        {
                            threadSerialPort.Close();
                            // True here means only that the port could be opened and closed.
                            portOpens = true;
                        }
                    }
                    catch (Exception)
                    {
                        portOpens = false;

                        threadSerialPort.Close();
                        DisposeReadThread(threadSerialPort);

                        serialPort.Close();
                        return portOpens;
                    }
                }
                serialPort.Close();
            }
            finally
            {
                Monitor.Exit(serialPort);
            }
            return portOpens;
        }

        /// <summary>
        ///  Uruchamia proces wyszukiwania na wskazannym porcie szeregowym
        /// </summary>
        /// <param name="com">Port szeregowy, na którym ma być wyszukany miernik</param>
        /// <returns>Zawsze false, wynik jest zgłaszany zdarzeniem OnEndSearch</returns>
        public bool ManualSearch(string com)
        {
            SearchThread = new Thread(ManualSearchThread);
            SearchThread.Name = "ManualSearchThread";
            SearchThread.Start(com);
            return false;
        }

        /// <summary>
        /// Uruchamia proces wyszukiwania na wskazannym porcie szeregowym, oczekując
        /// na przychodzące dane na porcie szeregowym
        ///  </summary>
        /// <param name="com">Port szeregowy, na którym ma być wyszukany miernik</param>
        /// <returns>Zawsze false, wynik jest zgłaszany zdarzeniem OnEndSearch</returns>
        public bool WaitAutoSearch(string com)
        {
            SearchThread = new Thread(WaitSearchThread);
            SearchThread.Start(com);
            return false;
        }

        /// <summary>
        /// Uruchamia proces odczytu danych.
        /// </summary>
        public void ReadMeasurePointData()
        {
            try
            {
                if (!_AbortThread)
                {
                    // Reading starts only if the remembered port still opens. DisposeReadThread
                    // closes the shared port and stops any earlier read thread before a new one
                    // starts.
                    if (IsMeterOnPort(meterPort))
                    {
                        DisposeReadThread();
                        ReadMesurePointDataStartThread();
                    }
                }
            }
            catch (Exception)
            {
            }
        }

        /// <summary>
        /// Wysyła polecenie do miernika i odczytuje ramkę odpowiedzi.
        /// </summary>
        /// <param name="command">ciąg polecenia</param>
        /// <param name="timeToWait">przewidywany timeout w odczycie</param>
        public virtual string SendMessageAndReadDatas(string command, int timeToWait)
        {
            return SendMessageAndReadDatas(command, timeToWait, false);
        }

        /// <summary>
        /// Wysyła do miernika polecenie.
        /// </summary>
        /// <param name="text">Polecenia w postaci szestnastkowej.</param>
        /// <returns>True jeżeli komunikat wysłano.</returns>
        public bool SendToCom(string text)
        {
            try
            {
                byte b;
                // The text is parsed as one hex byte, so "1B" sends 27. Text that is not valid
                // hex, or is above FF, returns false and sends nothing.
                b = System.Convert.ToByte(text, 16);
                return SendToCom(b);
            }
            catch (Exception)
            {
                return false;
            }
        }

        /// <summary>
        /// Wysyła do miernika łańcuch poleceń
        /// ( nie jest to bajt i dodatkowe czekania zostały wbudowane )
        /// </summary>
        /// <param name="textChan">Łańcuch poleceń.</param>
        /// <returns>True jeżeli udało się wysłać komunikat</returns>
        public bool SendToComChain(string textChan)
        {
            try
            {
                OpenPort();

                // Characters are sent one at a time, with a 20 ms pause after each. A 5-character
                // chain takes at least 100 ms. After an abort the remaining characters are
                // skipped, but the method still returns true.
                for (int i = 0; i < textChan.Length; i++)
                {
                    if (!_AbortThread)
                    {
                        serialPort.Write(textChan[i].ToString());
                        Thread.Sleep(20);
                    }
                }
                return true;
            }
            catch (TimeoutException)
            {
                // After a timeout the port is closed. The next send reopens it through OpenPort.
                serialPort.Close();
                return false;
            }
            catch (Exception)
            {
                return false;
            }
        }

        /// <summary>
        /// Wysyła bajt danych do miernika.
        /// </summary>
        /// <param name="pByte">Bajt o wartości od 0x00 do 0xFF</param>
        /// <returns>True jeżeli komunikat wysłano.</returns>
        public bool SendToCom(byte pByte)
        {
            try
            {
                OpenPort();
                serialPort.Write(new byte[1] { pByte }, 0, 1);
                // Every single byte is followed by a 10 ms pause.
                Thread.Sleep(10);
                return true;
            }
            catch (Exception)
            {
                return false;
            }
        }

        /// <summary>
        /// Tworzy zdarzenie informujące o zmianie statusu funkcji.
        /// </summary>
        /// <param name="status">Opis statusu</param>
        public virtual void StatusChangeByEvent(string status)
        {
            if (OnStatusChange != null) OnStatusChange(status);
        }

        /// <summary>
        /// Zamknij port komunikacyjny.
        /// </summary>
        protected void ClosePort()
        {
            if ((serialPort != null))
            { // jeżeli port jest otwarty, zamknij go			
                if (serialPort.IsOpen) serialPort.Close();
            }
        }

        /// <summary>
        /// Connection error.
        /// </summary>
        /// <param name="ex">IO Exception</param>
        protected void ConnectionError(IOException ex)
        {
            ClosePort();
            // Any IO error on the link is reported to listeners as NotAnswering.
            EndReadDataByEvent(MeterReadResult.NotAnswering);
        }

        /// <summary>
        /// Konwertuje tekst na licze całkowite. Wartość domyślna to zero.
        /// </summary>
        protected int ConvertToInteger(string stringValue)
        {
            return ConvertToInteger(stringValue, 0,false);
        }

        /// <summary>
        /// Konwertuje tekst na licze całkowite.
        /// </summary>
        /// <param name="defaultValue">Wartość domyślna.</param>
        protected int ConvertToInteger(string stringValue, int defaultValue)
        {
            return ConvertToInteger(stringValue, defaultValue,false);
        }

        /// <summary>
        /// Konwertuje tekst na licze całkowite.
        /// noZero - bez zera - trzeba zwrócić różną od "0" liczbę by uniknać dzielenia przez zero
        /// </summary>
        /// <param name="defaultValue">Wartość domyślna.</param>
        protected int ConvertToInteger(string stringValue, int defaultValue, bool noZero)
        {
            int result = defaultValue;

            try
            {
                int parsed;
                // When parsing fails, the default value is kept.
                if (Int32.TryParse(stringValue, out parsed))
                {
                    result = parsed;
                }

                // With noZero set, a zero result is replaced by the default, or by 1 when the
                // default is also 0. Examples: "0" with default 5 gives 5; "abc" with default 0
                // gives 1.
                if (noZero && result == 0)
                {
                    if (defaultValue == 0)
                    {
                        result = 1;
                    }
                    else
                    {
                        result = defaultValue;
                    }
                }

            }
            catch
            {
            }

            return result;
        }

        /// <summary>
        /// Robi zdarzenie zakończenia odczytu zapisanych pomiarów
        /// </summary>
        /// <param name="result">wynik odczytu</param>
        protected virtual void EndReadDataByEvent(MeterReadResult result)
        {
            if (OnEndReadData != null) OnEndReadData(result);
        }

        /// <summary>
        /// Wczytuje obraz z zasobów zestawu
        /// </summary>
        /// <param name="objectName">nazwa zasobu</param>
        protected Image GetBitmapFromAssemby(string objectName)
        {
            Image image = null;
            Stream str = null;
            try
            {
                if (_assemblyPath != null)
                {
                    // The assembly is loaded from _assemblyPath. When the path is null, no image
                    // is loaded and null is returned.
                    Assembly a = Assembly.LoadFile(_assemblyPath);
                    string[] names = a.GetManifestResourceNames();
                    str = a.GetManifestResourceStream(objectName);
                    if (str != null)
                    {
                        // The image is copied, as one read from a stream needs that stream open
                        // for as long as it is used.
                        using (Image obraz = Image.FromStream(str))
                        {
                            image = new Bitmap(obraz);
                        }
                        str.Close();
                        str.Dispose();
                        str = null;
                    }
                }
            }
            catch (Exception)
            {
                if (str != null)
                {
                    str.Close();
                    str.Dispose();
                }
            }
            return image;
        }

        protected DateTime GetFormatDateTime(string year, string month, string day, string hour, string minut, string second)
        {

            int formatYear = ConvertToInteger(year, 0);

            // Two-digit years use a pivot. Values 0 to 89 become 2000 to 2089, and 90 to 99 become
            // 1990 to 1999. Examples: "24" gives 2024, "95" gives 1995. An unreadable year gives
            // 0, which becomes 2000.
            if (formatYear < 90)
            {
                formatYear += 2000;
            }
            else
            {
                formatYear += 1900;
            }

            // With noZero and a default of 1, a month of 0 or an unreadable month becomes 1. The
            // day is treated the same way. An unreadable hour, minute or second becomes 1.
            int formatMonth = ConvertToInteger(month, 1, true);

            int formatDay = ConvertToInteger(day, 1, true);

            int formatHour = ConvertToInteger(hour, 1);

            int formatMinut = ConvertToInteger(minut, 1);

            int formatSecond = ConvertToInteger(second, 1);


            // If the parts do not form a valid date, for example day 31 in month 2, the
            // constructor throws. The returned value then stays the default DateTime: year 1,
            // 00:00:00.
            DateTime d = new DateTime();

            // gdy zmienił się stulecie, wtedy data jest zła jest format 00-00-00
            try
            {
                d = new DateTime(formatYear, formatMonth, formatDay,
                     formatHour, formatMinut, formatSecond);

            }
            catch (Exception)
            {
            }
            return d;
        }

        /// <summary>
        ///  konwersja bajtu danych na typ int
        /// </summary>       
        protected int GetInteger(string byteValue)
        {
            try
            {
                // One hex byte becomes an int, so "FF" gives 255. Invalid text gives 0.
                return System.Convert.ToByte(byteValue, 16);
            }
            catch (Exception)
            {
                return 0;
            }
        }

        /// <summary>
        ///  konwersja dwóch bajtów danych na typ int
        ///  podaje od razu pomnożone przez 100
        /// </summary>        
        protected int GetInteger(string byteValueHigh, string byteValueLow)
        {
            try
            {
                byte readByte = System.Convert.ToByte(byteValueHigh, 16);
                int readDataHigh = System.Convert.ToInt32(readByte);
                readByte = System.Convert.ToByte(byteValueLow, 16);
                int readDataLow = System.Convert.ToInt32(readByte);
                // The bytes are combined in base 100, not shifted by 256. Example: "12" and "34"
                // give 18*100 + 52 = 1852. A low byte of 100 or more overlaps the high part.
                return (readDataHigh * 100) + readDataLow;
            }
            catch (Exception)
            {
                return 0;
            }

        }

        /// <summary>
        /// Uruchamia proces odczytu danych z miernika,
        /// </summary>
        protected virtual void ReadMeasurePointDataThred()
        {
        }

        /// <summary>
        /// Uruchamia wątek odczytu danych
        /// </summary>
        protected void ReadMesurePointDataStartThread()
        {
            thread = new Thread(ReadMeasurePointDataThred);
            thread.Name = "ReadMeasurePointDataThred";
            // As a background thread it does not keep the process alive when the application
            // closes.
            thread.IsBackground = true;
            thread.Start();
        }

        /// <summary>
        /// Tworzy zdarzenie informujące o wykrywaniu wybranego portu.
        /// </summary>
        /// <param name="port">Port szeregowy</param>
        protected virtual void SearchComByEvent(string port)
        {
            if (OnSearchCom != null) OnSearchCom(port);
        }

        /// <summary>
        /// Robi zdarzenie postępu odczytu zapisanych pomiarów
        /// </summary>
        /// <param name="readMesurments">liczba odczytanych pomiarów</param>
        /// <param name="procent">sposób wyświetlania w procentach lub ilościowo</param>
        protected virtual void VisualizeProgresReadDataByEvent(int readMesurments, bool procent)
        {
            // The total passed to listeners is MeterInfo.MeasurementCount, so percentages depend
            // on that field being filled in.
            if (OnProgresReadData != null) OnProgresReadData(readMesurments, _meterInfo.MeasurementCount, procent);
        }
        /// <summary>
        ///  Procedura przeprowadza procesu auto wyszukiwanie 
        /// </summary>
        protected void AutoSearchThread()
        {
            // The port is cleared first, so a failed search leaves no remembered port.
            meterPort = null;

            bool foundMeter = false;

            if ((Ports != null))
            {
                foreach (string COM in Ports)
                {
                    if (_AbortThread) break;

                    string msg = "";

                    // Detection has two stages. First the port must open, then the derived class
                    // checks the protocol. A found meter also needs a non-empty answer.
                    if (IsMeterOnPort(COM))
                    {
                        bool foundMeterOnCom = SearchMeterOnPort(COM, out msg);
                        if (foundMeterOnCom && msg != "")
                        {
                            meterPort = COM;
                            foundMeter = true;
                            // The answer is expected in the GetFormatMeterInfo layout, with a
                            // COUNT part after the second '#'.
                            NumberOfMeasurementsInMemory = GetNumberOfMeasurementsInMemory(msg);
                            if (OnEndSearch != null) OnEndSearch(true, COM, msg);
                            return;
                        }
                    }
                }
            }
            if (!_AbortThread && !foundMeter)
            {
                // After a search that finds nothing and is not aborted, the port list is read
                // again from the system, ready for the next attempt.
                ReloadPorts();
            }

            if (OnEndSearch != null) OnEndSearch(false, "", "");
        }

        protected void WaitSearchThread(object comObj)
        {
           
            // The port arrives as an object because a parameterized thread start passes one.
            meterPort = comObj.ToString();
            bool foundMeter = false;
            if (!_AbortThread)
            {
                string msg="";
                
                if (IsMeterOnPort(meterPort))
                {
                    bool foundMeterOnCom = WaitForMeterOnPort(meterPort, out msg);
                    if (foundMeterOnCom && msg != "")
                    {
                        foundMeter = true;
                        if (OnEndSearch != null) OnEndSearch(true, meterPort, msg);
                        return;
                    }
                }
            }

            if (!_AbortThread && !foundMeter)
            {
                ReloadPorts();
            }

            if (OnEndSearch != null) OnEndSearch(false, "", "");

           EndSearch();    

        }

        public abstract bool SearchMeterOnPort(string port, out string odp);        


        
        protected virtual bool WaitForMeterOnPort(string meterPort, out string odp)
        {
            Monitor.Enter(SerialPortCom);

            bool foundMeter = false;
            odp = "";
            if (_AbortThread)
            {
                Monitor.Exit(SerialPortCom);
                return foundMeter;
            }
            if (SerialPortCom == null)
            {
              
                return foundMeter;
            }
            if (meterPort == null || meterPort == "")
            {
                Monitor.Exit(SerialPortCom);
                return foundMeter;
            }
            string msg = "";
            if (!_AbortThread)
            {
                SearchComByEvent(meterPort);

                this.MeterPort = null;
                // zamknij port po rozpoczęciu procesu wykrywania
                if (SerialPortCom.IsOpen) SerialPortCom.Close();
                // Wyszukaj miernik na porcie next
                SerialPortCom.PortName = meterPort;
                try
                {
                    // Otwórz port.
                    if (!SerialPortCom.IsOpen) SerialPortCom.Open();
                   
                }
                catch
                {
                     SerialPortCom.Close();

                     Monitor.Exit(SerialPortCom);
                    return foundMeter;
                }
            }
            if (!_AbortThread)
            {
 
                // The value 10000 is passed to WaitForMessage. The base version returns an empty
                // string, so only a derived class that overrides it can report a meter.
                msg = WaitForMessage(10000);
                if (msg != null && msg != "" && !_AbortThread)
                {
                    foundMeter = true;
                    // The caller receives the formatted meter info, not the raw message.
                    odp = _meterInfo.GetFormatMeterInfo();
                }
            }


            Monitor.Exit(SerialPortCom);
            return foundMeter;

        }

        protected virtual string WaitForMessage(int counter)
        {
            string rec = "";

            return rec;
        }


        #region config serialport

        /// <summary>
        /// Konfiguruje port szeregowy.
        /// </summary>
        private void ConfigSerialport()
        {
            Monitor.Enter(serialPort);

            if (serialPort.IsOpen) serialPort.Close();
            // Link settings: 9600 baud, 8 data bits, no parity, 1 stop bit, no handshake, DTR and
            // RTS off.
            serialPort.BaudRate = 9600;
            serialPort.DataBits = 8;
            serialPort.StopBits = StopBits.One;
            serialPort.Parity = Parity.None;
            serialPort.Handshake = Handshake.None;
            serialPort.DtrEnable = false;
            serialPort.RtsEnable = false;
            // Code page 28591 (ISO-8859-1) maps bytes 0 to 255 one to one onto characters, so byte
            // values survive being read and written as strings.
            serialPort.Encoding = Encoding.GetEncoding(28591);
            // The read buffer is 1 MiB (1048576 bytes).
            serialPort.ReadBufferSize = 1048576;
            // Both write and read time out after 2 seconds.
            serialPort.WriteTimeout = 2000;
            serialPort.ReadTimeout = 2000;

            Monitor.Exit(serialPort);

        }


        #endregion
        private int GetNumberOfMeasurementsInMemory(string tekst)
        {
            int numberOfMeasurements = -1;
            try
            {
                // Example: "METERFOUND# s:... v:...#COUNT:12" splits on '#' into a third part
                // "COUNT:12", which gives 12. If a part is missing or cannot be parsed the result
                // is -1.
                string[] texts = tekst.Split('#');
                string[] count = texts[2].Split(':');
                if (Int32.TryParse(count[1], out numberOfMeasurements))
                {
                    NumberOfMeasurementsInMemory = numberOfMeasurements;
                }
                else
                {
                    numberOfMeasurements = -1;
                }
            }
            catch
            {
                
                numberOfMeasurements = -1;
            }
            return numberOfMeasurements;
        }

        /// <summary>
        /// Procedura wykrywania miernika na wskazanym porcie
        ///  </summary>
        /// <param name="comObj">Port szeregowy, na którym ma być wyszukany miernik</param>
        private void ManualSearchThread(object comObj)
        {
            string com = comObj.ToString();

            meterPort = null;

            if (!_AbortThread)
            {
                string msg = "";



                if (!_AbortThread && IsMeterOnPort(com))
                {
                    bool foundMeterOnCom = SearchMeterOnPort(com, out msg);
                    if (foundMeterOnCom && msg != "")
                    {
                        meterPort = com;
                        NumberOfMeasurementsInMemory = GetNumberOfMeasurementsInMemory(msg);
                        if (OnEndSearch != null) OnEndSearch(true, com, msg);
                        return;
                    }
                }
            }


            if (OnEndSearch != null) OnEndSearch(false, "", "");
            EndSearch();
        }

        #region implementacja


        private void OpenPort()
        {
            // The port is opened only when it is closed, so repeated sends reuse the open link.
            if (serialPort != null && serialPort.IsOpen == false)
            {
                serialPort.Open();
            }
        }

        /// <summary>
        /// Wyszukuje dostępne porty komunikacyjne naszego systemu .
        /// </summary>
        private void ReloadPorts()
        {
            // The list is rebuilt from the ports the system reports at the moment of the call.
            Ports = new List<string>(SerialPort.GetPortNames());
        }

        Thread SearchThread;
        Thread thread;

        


        #endregion

        /// <summary>
        ///  Zdarzenie uruchamiane wjeżeli w trakcie wyszukiwania zmienimy port komunikacyjny.
        /// </summary>
		public virtual event EventSearchComHandler OnSearchCom;

        /// <summary>
        /// Zdarzenie zakończenia procesu wyszukiwania miernika.
        /// </summary>
        public virtual event EventEndSearchHandler OnEndSearch;

        /// <summary>
        /// Zdarzenie okreslająca zmianę statusu odbywającego się procesu.
        /// </summary>
        public virtual event EventStatusChangeHandler OnStatusChange;

        /// <summary>
        /// Zdarzenie definiujące zakończenie procesu odczytu informacji.
        /// </summary>
        public virtual event EventEndReadDataHandler OnEndReadData;

        /// <summary>
        /// Zdarzenie informujące o postępie odczytu danych.
        /// </summary>
        public virtual event EventProgresReadDataHandler OnProgresReadData;



        /// <summary>
        /// Zwalnia wątek odczytu danych.
        /// </summary>
        public void Dispose()
        {
            DisposeReadThread();
        }

        private void DisposeReadThread()
        {
            DisposeReadThread(serialPort);
        }

        /// <summary>
        /// ClosePort always closes the shared serialPort, whatever port is passed in. Setting port
        /// to null changes only the local parameter. The read thread is then aborted and joined,
        /// and any error is shown in a message box.
        /// </summary>
        private void DisposeReadThread(SerialPort port)
        {
            try
            {
                if (port != null)
                {
                    ClosePort();
                    port = null;
                }

                if (thread != null)
                {
                    thread.Abort();
                    thread.Join();
                    thread = null;
                }
            }
            catch (Exception ex)
            {
                MessageBox.Show(ex.Message);
            }
        }
    }

    #region Delegaty
    /// <summary>
    /// EventHandler
    /// </summary>
    public delegate void EventHandler();

    /// <summary>
    /// Delegate określa duże zdarzenie w klasach miernika
    /// </summary>
    public delegate void EventSearchComHandler(string port);

    /// <summary>
    /// Delegate określająca zakończenie procesu wyszukiwania miernika,
    ///  argumenty informuje jeżeli miernik został użyty lub nie
    /// </summary>
    public delegate void EventEndSearchHandler(bool foundMeter, string port, string info);

    /// <summary>
    /// Deceleracja Delegaty określająca zakończenie operacji zmiany parametru .
    /// </summary>
    public delegate void EventEndChangeOnOffParameterHandler(bool foundMeter, string statusText);

    /// <summary>
    /// Zdarzenie opisujące zmianę statusu komunikacji z miernikiem
    /// </summary>
    /// <param name="status">opis informacji o statusie</param>
    public delegate void EventStatusChangeHandler(string status);

    /// <summary>
    /// Delegata definiująca zakończenie procesu odczytu danych
    /// </summary>
    public delegate void EventEndReadDataHandler(MeterReadResult result);

    /// <summary>
    /// Delegata definiująca postęp procesu odczytu danych
    /// </summary>
    public delegate void EventProgresReadDataHandler(int iloscOdczytanych, int vrLiczbaPomiarow, bool procentowe);
    #endregion
}
