/*
 * Talks to a measuring device over a serial port. It first finds the port where the device answers
 * a short command exchange, then downloads the device's stored records on a background thread and
 * decodes their binary fields into DaneMiernikTelbetor objects in OdczytaneDane. Two pieces of
 * state are shared. The single SerialPort is locked with Monitor on the port object itself by
 * every method that changes it. PortZMiernikiem is written by SearchOnPort and AutoSearch and read
 * by ReadData and DataReadThread. A search must succeed before ReadData starts a download. Replies
 * are classified by FrameType and decoded by the Parse helpers, which rely on each received byte
 * arriving as a char of the same code.
 */
using System;
using System.Collections.Generic;
using System.Text;
using System.Windows.Forms;
using System.IO.Ports; 
using System.Threading; 
using MeterReader.Zendevia;

namespace MeterReader
{      
    public class MiernikZendevia2 : IDisposable
    {
        /// <summary>
        /// Port szeregowy
        /// </summary>
        SerialPort portCom;
        /// <summary>
        /// Dostępne porty
        /// </summary>
        string[] comPortsList; 
        /// <summary>
        /// Thread odczytu danych
        /// </summary>
        Thread thread;
        /// <summary>
        /// Liczba pomiarow w buforze
        /// </summary>
        int numberOfMeasurements = 0;

    

       
        /// <summary>
        /// Liczba dostępnych portów COM
        /// </summary>
        public int LiczbaPortow
        {
            get{ return ComPorts.Length;}
        }
        /// <summary>
        /// Pobierz listę portów COM
        /// </summary>
        public string[] ComPorts
        {
            // The port list is taken once in the constructor, so ports attached later are not
            // listed. The array itself is returned, not a copy.
            get { return comPortsList; }
        }

        /// <summary>
        /// Aktualny port na którym odzywa się miernik
        /// </summary>
        string PortZMiernikiem = "";

        /// <summary>
        /// Rekordy odczytane przez ostatni odczyt danych
        /// </summary>
        List<DaneMiernikTelbetor> odczytaneDane = new List<DaneMiernikTelbetor>();

        /// <summary>
        /// Rekordy odczytane przez ostatni odczyt danych
        /// </summary>
        public List<DaneMiernikTelbetor> OdczytaneDane
        {
            // This is the live list that DataReadThread clears and fills on its own thread, so a
            // reader can see partial contents while a download runs.
            get { return odczytaneDane; }
        }

        public MiernikZendevia2()
        {
            comPortsList = SerialPort.GetPortNames();
            // With no COM ports, portCom stays null: SearchOnPort then returns false and
            // DataReadThread shows a message box and returns.
            if (LiczbaPortow > 0)
            { 
                    portCom = new SerialPort();
                    ConfigurePort();
            }
         }

        /// <summary>
        /// Wyślij do portu szeregowego
        /// </summary>
        public void SendToComPort(string text)
        {
            // Writes one character at a time with a 10 ms pause after each, so an n-character
            // command takes at least n × 10 ms.
            for (int i = 0; i < text.Length;i++)
            {
                portCom.Write(text[i].ToString());
                Thread.Sleep(10);
            }
        }

        /// <summary>
        /// Puts the port back to fixed settings (first listed name, 9600 baud, 8 data bits, no
        /// parity, one stop bit, no handshake, DTR and RTS low). Monitor is reentrant, so
        /// SearchOnPort can call this while it already holds the lock.
        /// </summary>
        private void ConfigurePort()
        {
            // zabezpieczenie dostępu do portu z wielu wątków - blokada
            Monitor.Enter(portCom);

            // jeśli był otwarty to go zamknij
            if (portCom.IsOpen)
            {
                portCom.Close();
            }

            // ustaw parametry
            // nazwa portu to zawsze 0 na indeksie
                portCom.PortName = comPortsList[0];
                portCom.BaudRate = 9600;
                portCom.DataBits = 8;
                portCom.StopBits = StopBits.One;
                portCom.Parity = Parity.None;
                portCom.Handshake = Handshake.None;

                 portCom.DtrEnable = false;
                 portCom.RtsEnable = false;

                // Code page 28591 (ISO-8859-1) maps every byte 0–255 to the char with the same
                // code. FrameType and the Parse helpers depend on this when they read field values
                // with Convert.ToByte(char).
                portCom.Encoding = Encoding.GetEncoding(28591);
                // A 1 MiB driver buffer lets a long record download queue up while DataReadThread
                // parses frames one by one.
                portCom.ReadBufferSize = 1048576;
            // wyjście z blokady
            Monitor.Exit(portCom);
            }


         /// <summary>
         /// Closes and reopens the port, drains stale input, sends the command and collects the
         /// reply until the line goes quiet. A non-negative timeToWait returns the text, or "" if
         /// nothing came, and leaves the port open. A negative value closes the port and returns
         /// null.
         /// </summary>
         private string SendCommandAndReadData(string command, int timeToWait)
        {
            // jeśli był otwarty to go zamknij
            if (portCom.IsOpen)
            {
                portCom.Close();
            }

            portCom.Open();
        
        // Wyczyść BUFOR 
            while (portCom.BytesToRead > 0 && portCom.ReadExisting().Length > 0)
            {
                System.Threading.Thread.Sleep(100);
            }

            // Wyślij polecenie
            
            SendToComPort(command);
           

            // Jeśli pomiar to odczytaj nie czekając na kolejne dane
            if (timeToWait>=0)
            {
                // Only the first read waits the full timeToWait. Example: with 4000 ms, a reply
                // arriving after 300 ms in two chunks is appended chunk by chunk, and the
                // TimeoutException after 100 ms of silence ends the loop.
                portCom.ReadTimeout = timeToWait;

                StringBuilder sb = new StringBuilder();
                int ret = 0;
                try
                {
                    
                        char[] c = new char[100];
                        ret = portCom.Read(c, 0, c.Length);
                        do
                        {
                            if (ret > 0)
                            {
                                for (int i = 0; i < ret; i++)
                                {
                                    sb.Append(c[i]);
                                }
                            }
                           // After the first chunk the timeout drops to 100 ms, so a pause of that
                           // length marks the end of the reply.
                           portCom.ReadTimeout = 100;
                           ret = portCom.Read(c, 0, c.Length);
                        } while (ret > 0);
                   
                }
                catch (TimeoutException)
                {
                  
                }
                return sb.ToString();
            }
            
             
            portCom.Close();
          
            return null;
        }

        /// <summary>
        /// Szuka miernika na podanym porcie
        /// </summary>
        /// <param name="port">port RS na którym szukać</param>
        public bool SearchOnPort(string port, out string odp)
        {
                // Returns true and keeps the port open only when the device answers with a type 3
                // frame whose meter info parses. Every other outcome closes the port, reports
                // "NOFOUND" or "", and releases the lock before returning.
                bool ret = false;
                odp = "";
                // jeśli nie stworzono portu to blad
                if (portCom == null) { return ret; }

            // blokuj dostęp do portu
             Monitor.Enter(portCom);

                // Cleared before the search, so a failed search, including the recheck in
                // ReadData, leaves no known meter port.
                PortZMiernikiem = null;
                if (port == null) { Monitor.Exit(portCom); return ret; } // skoro port to NULL to nie szukaj

                // konfiguruj port (np. czy używa DTR czy RTS)
                ConfigurePort();

                // jeśli był otwarty to go zamknij
                if (portCom.IsOpen)
                    portCom.Close();

                // ustaw port
                portCom.PortName = port;

                // Opening here rejects a port that is missing or busy. SendCommandAndReadData then
                // closes and reopens it for each command.
                try
                {
                    if (!portCom.IsOpen) portCom.Open();
                }
                catch (Exception)
                {
                    // wyjdź z blokady
                     Monitor.Exit(portCom);
                   return ret;
                }

                // The _I command gets a 4 s wait. A reply that is not a valid frame is replaced by
                // "".
                string frameType = FrameType(odp = SendCommandAndReadData(ZendeviaMeterCommandData._I, 4000));
                if (frameType == "") { odp = ""; }
                // A type 2 frame or a '+' frame ("ON") gets a _B command. If the answer is again
                // "ON" or type 2, _B is sent once more, after a 2 s pause only in the "ON" case.
                // At most three commands are sent in all.
                if (frameType == "ON" || frameType == "2") // jakiś miernik
                 frameType = FrameType(odp = SendCommandAndReadData(ZendeviaMeterCommandData._B, 1000));

                // jeśli obudź i zapytaj ponownie
                if (frameType == "ON" || frameType == "2")
                    {
                    if (frameType == "ON")
                        {
                            Thread.Sleep(2000); 
                        }
                        frameType = FrameType(odp = SendCommandAndReadData(ZendeviaMeterCommandData._B, 1000));
                    } 

                if (frameType == "3") // miernik
                {
                    List<string> l = ParseMeterInfo(odp);
                    // udalo sie wyciągnąć informacje o mierniku
                    if (l != null && l.Count >= 3)
                    {
                        // Builds "METERFOUND#<kind> s:<chars 30–46> v:<chars 47–52>#COUNT:<count>"
                        // from the list returned by ParseMeterInfo.
                        odp = "METERFOUND#" + l[0] + " s:" + l[1] + " v:" + l[2] + "#COUNT:" + l[3];
                        ret = true;
                        PortZMiernikiem = port;
                    }
                    else
                    {
                        odp = "NOFOUND";
                    }
                }
                else
                {
                    odp = "NOFOUND";
                }
                // port bez miernika zamknij
                if (!ret) portCom.Close();
                // wyjdź z blokady
                Monitor.Exit(portCom);
            
            return ret;
        }

        /// <summary>
        /// Szukaj na wszytkich portach
        /// </summary>
        private void AutoSearchThread()
        {
            // Ports are tried in listed order, and the loop stops at the first port where
            // SearchOnPort succeeds.
            PortZMiernikiem = null;
            foreach (string item in ComPorts)
            {
                string odp = "";
                if (SearchOnPort(item,out odp))
                {
                    PortZMiernikiem = item;
                    break;
                }
            }
        }

        /// <summary>
        /// Szuka na wszytkich portach
        /// </summary>
        public void AutoSearch()
        {
         
            // Returns at once; the only result is PortZMiernikiem being set later. The thread is
            // not a background thread, so it keeps the process alive until the search ends.
            System.Threading.Thread thr = new System.Threading.Thread(AutoSearchThread);
            thr.Start(); 
        }


        /// <summary>
        /// Odczytaj dane
        /// </summary>
        public void DataReadThread()
        {
            // Holds the lock for the whole download. It first runs the _Q, _P and _K exchanges,
            // expecting frame types 2, 1 and 1, and stops at the first mismatch. It then sends _K
            // again on the open port, reads a 106-char type 3 header, a 2-char "!!" frame, and
            // 63-char record frames until an "!!" frame arrives.
            try
            {
                string stat;
                   
                if (portCom == null)
                {
                    MessageBox.Show("portCom = null");
                    return;
                }

                if (PortZMiernikiem == null)
                {
                    return;
                }
                    // Zablokuj wstęp do opcji szeregowej
                    Monitor.Enter(portCom);
                    // Earlier results are discarded even if the download then fails, leaving the
                    // list empty.
                    odczytaneDane.Clear();

                    // Wyczysc i ustaw port
                    if (portCom.IsOpen)
                        portCom.Close();
                    portCom.PortName = PortZMiernikiem;

                    // Otwórz port
                    if (!portCom.IsOpen)
                         portCom.Open();

                    // poczekaj na otwarcie portu
                    Thread.Sleep(500);
                    
                    // zapytanie o ilość pomiarów w ramach opcji
                    while (portCom.BytesToRead > 0 && portCom.ReadExisting().Length > 0)
                    {
                        System.Threading.Thread.Sleep(100);
                    }
                    string odp = "";
                    stat = FrameType(odp = SendCommandAndReadData(ZendeviaMeterCommandData._Q, 1000));
                    if (stat != "2")
                    {
                        // zamknij port, zdejmij blokadę
                        portCom.Close();
                        Monitor.Exit(portCom);
                        return;
                    }
                    stat = FrameType(odp = SendCommandAndReadData(ZendeviaMeterCommandData._P, 1000));
                    if (stat != "1")
                    {
                        // zamknij port, zdejmij blokadę
                        portCom.Close();
                        Monitor.Exit(portCom);
                        return;
                    }
                    // na tym porcie odzywa się miernik, możemy pobrać dane
                    // zapytanie o ilość pomiarów w ramkach
                    stat = FrameType(odp = SendCommandAndReadData(ZendeviaMeterCommandData._K, 1000));
                    if (stat != "1") // jeśli odpowiedź nie jest typu 1 to błąd
                    {
                        // zamknij port, zdejmij blokadę
                        portCom.Close();
                        Monitor.Exit(portCom);
                        return;
                    }
                    // Chars 14–15 of the _K reply form a 16-bit value divided by 64. For example,
                    // chars 0x80,0x02 give 0x0280 = 640 on a little-endian machine, and 640 / 64 =
                    // 10.
                    numberOfMeasurements = ParseWORD(odp.Substring(14, 2)) / 64;

              
                    
                    // Wyczyść BUFOR
                    while (portCom.BytesToRead > 0 && portCom.ReadExisting().Length > 0)
                    {
                        System.Threading.Thread.Sleep(100);
                    }
                    // Sent directly rather than through SendCommandAndReadData, because that
                    // method would close and reopen the port and read the reply as one block.
                    SendToComPort(ZendeviaMeterCommandData._K);
                  // Each later Read may wait 2 s. A timeout jumps to the TimeoutException handler,
                  // which ends the download.
                  portCom.ReadTimeout = 2000;
                  
                    int ret = 0;
                    
      try
      {
          

         // Ramka typu 3 - dane o mierniku
                    char[] b = new char[106];
                    ret = 0;
                    Thread.Sleep(200);

                    // Partial reads are added up until exactly 106 chars have arrived; a silent
                    // line ends the loop through the TimeoutException.
                    do
                    {
                        ret += portCom.Read(b, ret, b.Length - ret);
                    } while (ret < 106);
                    string frame = new String(b);
                    stat = FrameType(frame);
                    if ((ret != 106) || (stat != "3")) // Ramka typu 3, nagłówek
                    {
                        // zamknij port, zdejmij blokadę
                        portCom.Close();
                        Monitor.Exit(portCom);
                        return;
                    }


                    // Ramka typu 4 - początek wiadomości
                    b = new char[2];
                    // The "!!" frame between the header and the records must arrive whole;
                    // otherwise the download stops with no records.
                    ret = portCom.Read(b, 0, b.Length);
                    
                    frame = new String(b);
                    stat = FrameType(frame);
                    if ((ret != 2) || (stat != "!!")) // Ramka typu 4, nagłówek końca wiadomości
                    {
                        // zamknij port, zdejmij blokadę
                        portCom.Close();
                        Monitor.Exit(portCom);
                        return;
                    }

                    // Petla odczytu danych
                    int k =0;
                    TimeSpan ts = new TimeSpan();
                    DateTime dt = DateTime.Now;

                    do // odczyt ramki typu 4
                    {
                       
                        b = new char[63];
                        dt = DateTime.Now; 
                        // Waits until a full 63-char record is buffered, or at most about 1 s.
                        // Read may still return fewer chars, and the rest of the fresh array stays
                        // '\0'.
                        while (portCom.BytesToRead < b.Length)
                        {
                            Thread.Sleep(10);
                            ts = DateTime.Now - dt;
                            if (ts.TotalMilliseconds > 1000) 
                                break;
                        }
                        ret = portCom.Read(b, 0, b.Length);
                        frame = new String(b);
                        stat = FrameType(frame);
                        // A short "!!" followed only by '\0' padding still counts as "!!" in
                        // FrameType; that is how the loop ends.
                        if ((stat != "!!")) // ramka "!!" sygnalizuje koniec danych
                        {
                       
                        // Records that fail this check are skipped without error, and reading
                        // continues. The info block used by the Parse helpers is chars 2–22 of the
                        // frame.
                        if (ThisIsLightMeasurement(frame.Substring(2, 20)))
                        {
                           DaneMiernikTelbetor m = new DaneMiernikTelbetor();
                           m.OFL = ParseOFL(frame[28]);
                           m.Data = ParseDate(frame.Substring(2, 21));
                           m.Godzina = ParseTime(frame.Substring(2, 21));
                           m.Typ = ParseType(frame.Substring(2, 21));
                           // Frame layout used here: the value is a float at chars 23–26 and the
                           // flag char is at 28. Type 1 adds floats at 30–33 and 34–37. Type 2
                           // adds a count at 29–32 and floats at 33–36, 37–40 and 41–44. The
                           // 16-char comment sits at 45–60.
                           m.WynikPomiaru = ParseFLOAT(frame.Substring(23, 4)).ToString("0.0##");
                           if (m.Typ == 1)
                           {
                                m.WynikWzgledny = ParseFLOAT(frame.Substring(34, 4)).ToString("0.0##");
                                m.WynikOdniesienia = ParseFLOAT(frame.Substring(30, 4)).ToString("0.0##");
                           }
                           else if (m.Typ == 2)
                           {
                               m.IloscPomiarow = ParseDWORD(frame.Substring(29, 4)).ToString();
                               m.Suma = ParseFLOAT(frame.Substring(33, 4)).ToString("0.0#####");
                               m.WartoscMinimalna = ParseFLOAT(frame.Substring(37, 4)).ToString("0.0#####");
                               m.WartoscMaksymalna = ParseFLOAT(frame.Substring(41, 4)).ToString("0.0#####");
                           }

                           m.Komentarz = ParseComment(frame.Substring(45, 16));
                           m.Uwagi = ParseNotes(frame.Substring(2, 21));
                           odczytaneDane.Add(m);
                           k++;
                        }
                    }
                    } while (stat != "!!");
      }
      catch (TimeoutException e)
      {
      }
                  portCom.Close();
                    Monitor.Exit(portCom);  
                
            }
            catch (Exception ex)
            {
                // Any other failure, including the abort from ReadData or Dispose, closes the port
                // and releases the lock so a later search can use it. A ThreadAbortException is
                // raised again by the runtime when this handler ends.
                if (ex.GetType() == typeof(ThreadAbortException))
                {

                 portCom.Close();
                }
                else
                {
                    portCom.Close();
                }
                Monitor.Exit(portCom);
            }
        }

        public void ReadData()
        {
            string result;
            // Rechecks the device on the remembered port. If no search has succeeded,
            // PortZMiernikiem is null and nothing starts. The call blocks the caller for the whole
            // exchange, at least 4 s on a silent port.
            if (SearchOnPort(PortZMiernikiem, out result))
            {
                if (thread != null)
                {
                    // Any previous download is aborted; its catch block closes the port and
                    // releases the lock.
                    thread.Abort();
                    thread = null;
                }
                thread = new Thread(DataReadThread);
                thread.IsBackground = true;
                thread.Start();
            }
        
        }

        public void Dispose()
        {
            if (thread != null)
             {
                 // Join waits for the aborted thread's handler to close the port before it is
                 // disposed.
                 thread.Abort();
                 thread.Join();
                 thread = null;
             }
            if (portCom != null)
            {
                portCom.Dispose();
            }
        }
        /// <summary>
        /// Sprawdz typ ramki
        /// </summary>
        /// <returns>"!!","1".."4", "ON" lub ""</returns>
        private string FrameType(string ramka)
        {
            if (ramka == null) return "";
            if (ramka.Length == 2 && ramka == "!!") return "!!";
            if (ramka.Length > 2 && ramka.Substring(0, 2) == "!!")
            {
                if (ramka.Replace("\0", "") == "!!")
                    return "!!";
            }

            if (ramka.Length < 5) return "";
            if (ramka[0] != '%' ||
               ramka[1] != '%' ||
               ramka[ramka.Length - 2] != '#' ||
               ramka[ramka.Length - 1] != '#') return "";

            short frameNumber = Convert.ToInt16(ramka[2]);
            switch (frameNumber)
            {
                case 1: return "1";
                case 2: return "2";
                case 3: return "3";
                case 4: return "4";
                case 43: return "ON"; // '+'
            }
            return "";
        }
        /// <summary>
        /// The two chars are taken as bytes in machine byte order and read as a signed 16-bit
        /// value. So 0xFF,0xFF gives -1, a wrong length gives -1, and a char above 255 gives 0.
        /// </summary>
        private int ParseWORD(string bajty)
        {
            if (bajty.Length != 2) return -1;
            try
            {
                byte[] b = new byte[2];
                b[0] = Convert.ToByte(bajty[0]);
                b[1] = Convert.ToByte(bajty[1]);
                return BitConverter.ToInt16(b, 0);
            }
            catch
            {
                return 0;
            }
        }

        /// <summary>
        /// Same as ParseWORD for a signed 32-bit value: 0x0A,0,0,0 gives 10 on a little-endian
        /// machine.
        /// </summary>
        private int ParseDWORD(string bajty)
        {
            if (bajty.Length != 4) return -1;
            try
            {
                byte[] b = new byte[4];
                b[0] = Convert.ToByte(bajty[0]);
                b[1] = Convert.ToByte(bajty[1]);
                b[2] = Convert.ToByte(bajty[2]);
                b[3] = Convert.ToByte(bajty[3]);
                return BitConverter.ToInt32(b, 0);
            }
            catch
            {
                return 0;
            }
        }

        /// <summary>
        /// The four bytes are read as an IEEE 754 single. For example, 0x00,0x00,0x80,0x3F gives
        /// 1.0 on a little-endian machine. A wrong length gives -1 and an overflowing char gives 0.
        /// </summary>
        private float ParseFLOAT(string bajty)
        {
            if (bajty.Length != 4) return -1f;
            try
            {
                byte[] b = new byte[4];
                b[0] = Convert.ToByte(bajty[0]);
                b[1] = Convert.ToByte(bajty[1]);
                b[2] = Convert.ToByte(bajty[2]);
                b[3] = Convert.ToByte(bajty[3]);
                return BitConverter.ToSingle(b, 0);
            }
            catch
            {
                return 0;
            }
        }

        private string ParseNotes(string bajtyINFO)
        {
            if (bajtyINFO.Length != 21) return "";
            string result = "";
            // The char code is divided by 10 to pick the first label, so codes 10–19 all select
            // case 1.
            switch (bajtyINFO[2] / 10)
            {
                case 0: result += "prototyp"; break;
                case 1: result += "G.L-100"; break;
                case 2: result += "G.BLH-100"; break;
                case 3: result += "G.RLH-100"; break;
                case 4: result += "G.UVH-100"; break;
                case 5: result += "G.UVA-100"; break;
                case 6: result += "A (0,1 pA)"; break;
                case 7: result += "A (1pA)"; break;
                case 8: result += "G.IR-100"; break;
                case 9: result += "G.PAR-100"; break;
                case 23: result += "G.S-100"; break;
                default: result += ""; break;
            }
            // Bits 7–4 of char 4 pick an angle label: 0x20 gives 2. Both labels are joined with ",
            // " when both are present.
            byte b = Convert.ToByte(bajtyINFO[4]);
            b &= Convert.ToByte("11110000", 2);
            b = (byte)(b >> 4);
            string kat = "";
            switch (b)
            {
                case 0: kat = ""; break;
                case 1: kat = "Lum.1°"; break;
                case 2: kat = "Lum.3°"; break;
                case 3: kat = "Lum.10°"; break;
                default: kat = ""; break;
            }
            if (kat.Length > 0)
            {
                if (result.Length > 0) 
                    result += ", ";
                result += kat;
            }

            return result;
        }
        /// <summary>
        /// Returns four entries: the kind label, chars 30–46, chars 47–52, and the value at chars
        /// 14–15 divided by 64, as in DataReadThread. The frame must also be type 3 with bits 7–5
        /// of char 10 clear; otherwise the result is null.
        /// </summary>
        private List<string> ParseMeterInfo(string ramka)
        {
            if (ramka == null) return null;
            // The version ends at char 52, so a shorter frame holds no meter info.
            if (ramka.Length < 53) return null;
            if (ramka[0] != '%' ||
               ramka[1] != '%' ||
               ramka[ramka.Length - 2] != '#' ||
               ramka[ramka.Length - 1] != '#') return null;
            byte frameNumber = Convert.ToByte(ramka[2]);
            if (frameNumber != 3) return null; // nie ramka 3 (nagłówek o mierniku)

            List<string> result = new List<string>();
            byte typ = Convert.ToByte(ramka[10]);
            typ &= Convert.ToByte("11100000", 2);
            if (typ == 0)
            {
                result.Add("Fotometr");
            }
            else
            {
                return null;
            }
            result.Add(ramka.Substring(30, 17));
            result.Add(ramka.Substring(47, 6));
            int w = ParseWORD(ramka.Substring(14, 2)) / 64;
            result.Add(w.ToString());
            return result;
        }

        private bool ThisIsLightMeasurement(string bajtyINFO)
        {
            // Bits 7–5 of char 5 must all be zero. For example, 0x1F passes and 0x20 fails.
            byte b = Convert.ToByte(bajtyINFO[5]);
            b &= Convert.ToByte("11100000", 2);
            b = (byte)(b >> 5);
            return (b == 0);
        }

        private string ParseComment(string comment)
        {
            // Each char's code becomes one byte, undoing the Latin-1 read, and the bytes are
            // decoded with code page 1250.
            byte[] b = new byte[comment.Length];
            int i = 0;
            for (i = 0; i< comment.Length; i++)
            {
                b[i] = Convert.ToByte(comment[i]);
            }
            return Encoding.GetEncoding(1250).GetString(b);
        }

        private string ParseDateTime(char znak)
        {
            // Treats the byte as two BCD digits: 0x59 gives "59". A nibble above 9 prints as two
            // digits, so 0xA3 gives "103".
            byte znak2 = Convert.ToByte(znak);
            znak2 &= Convert.ToByte("00001111", 2);
              byte znak1 = Convert.ToByte(znak);
            znak1 &= Convert.ToByte("11110000", 2);
            znak1 = (byte)(znak1 >> 4);
            return znak1.ToString() + znak2.ToString();
        }

        private string ParseDate(string bajtyINFO)
        {
            if (bajtyINFO.Length != 21) return "";
            // Uses the last three info chars in reverse order: chars 20, 19, 18 holding
            // 0x24,0x03,0x15 give "24:03:15".
            return ParseDateTime(bajtyINFO[20]) + ":" + ParseDateTime(bajtyINFO[19]) + ":" + ParseDateTime(bajtyINFO[18]);
        }

        private string ParseTime(string bajtyINFO)
        {
            if (bajtyINFO.Length != 21) return "";
            // Same as ParseDate on chars 17, 16 and 15.
            return ParseDateTime(bajtyINFO[17]) + ":" + ParseDateTime(bajtyINFO[16]) + ":" + ParseDateTime(bajtyINFO[15]);
        }

        private string ParseOFL(char p)
        {
            int b = Convert.ToInt16(p);
            // Integer division groups codes: 10–19 give "UFL", 20–29 give "OFL", and anything else
            // gives "".
            if (b / 10 == 1)
            {
                return "UFL";
            }
            else if (b / 10 == 2)
            {
                return "OFL";
            }
            return "";
        }

        private int ParseType(string p)
        {
            int b = Convert.ToInt16(p[0]);
            int type = 0; // 0 - "" 1- typ1 2 - typ2
            // Bit 2 sets type 1 and bit 3 sets type 2. Bit 3 is checked last, so 0x0C gives 2, and
            // neither bit gives 0.
            if ((b & Convert.ToByte("00000100", 2)) > 0)
                type = 1; // typ 1
            if ((b & Convert.ToByte("00001000", 2)) > 0)
                type = 2; // typ 2
            return type;
        }
    }
}
