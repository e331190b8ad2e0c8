/*
 * Finds a photometer on a serial port and downloads its stored records. SearchMeterOnPort probes
 * one port with _I, retrying with _B when the meter is busy. It accepts the port only if a type
 * "3" info frame comes back, and then stores the port in MeterPort. ReadMeasurePointDataThred
 * reopens MeterPort and checks the meter with _Q, _P and _K. It then sends _K again and parses the
 * 63-char records that follow into _ObrazPamieci. Both paths hold the Monitor lock on
 * SerialPortCom while they use the port and report through the four events. Replies are classified
 * by TypRamki and decoded by the Parsuj helpers, which treat each char as one byte.
 */
using System;
using System.Collections.Generic;
using System.Drawing;
using System.IO.Ports;
using System.Text;
using System.Threading;
using System.Windows.Forms;

namespace MeterReader.Zendevia
{
    public class ZendeviaMeter : Meter, IMeterName
    {
        /// <summary>
        /// Holds the result of the last download, one dictionary per record keyed by field name. It
        /// is cleared at the start of each read and again on timeout or thread abort. After a
        /// failed read it is empty or holds only the records read so far.
        /// </summary>
        private List<Dictionary<string, string>> _ObrazPamieci = new List<Dictionary<string, string>>();

        /// <summary>
        /// Sets the name and model that GetMeterName joins ("Zendevia L-100") and that GetImage
        /// uses to build a resource name.
        /// </summary>
        public ZendeviaMeter()
        {
            _meterName = "Zendevia";
            _meterModel = "L-100";
            _hasDataLogger = false;
        }

        /// <summary>
        /// Each event is raised synchronously on the thread running the read or search, and only
        /// after a null check, so having no subscribers is allowed.
        /// </summary>
        public override event EventEndReadDataHandler OnEndReadData;
        public override event EventProgresReadDataHandler OnProgresReadData;
        public override event EventSearchComHandler OnSearchCom;
        public override event EventStatusChangeHandler OnStatusChange;

        /// <summary>
        /// Returns the field itself rather than a copy, so a later read that clears or fills it
        /// changes what the caller holds.
        /// </summary>
        public override List<Dictionary<string, string>> ExportMeasurePointDataToListDictionary()
        {
            return _ObrazPamieci;
        }

        /// <summary>
        /// Needs MeterPort to be set by a successful SearchMeterOnPort. If MeterPort is null the
        /// method does nothing and raises no event. Every early exit below closes the port, raises
        /// OnEndReadData with its reason and releases the lock before returning.
        /// </summary>
        protected override void ReadMeasurePointDataThred()
        {
            try
            {
                if (SerialPortCom == null)
                {
                    MessageBox.Show("SerialPort = null");
                    if (OnEndReadData != null)
                    {
                        OnEndReadData(MeterReadResult.NoPortCom);
                    }
                    return;
                }
                if (MeterPort != null)
                {
                    // Keeps the port locked for the whole download, so a search on another thread
                    // cannot rename or close it midway. Each return path below pairs this with
                    // Monitor.Exit.
                    Monitor.Enter(SerialPortCom);
                    //Podaj szablon obrazu pamiêci jako pusty.                   
                    _ObrazPamieci.Clear();

                    // The port is closed before PortName is set because SerialPort does not allow
                    // the name to change while the port is open.
                    if (SerialPortCom.IsOpen)
                    {
                        SerialPortCom.Close();
                    }
                    SerialPortCom.PortName = MeterPort;
                    if (SerialPortCom.IsOpen == false)
                    {
                        SerialPortCom.Open();
                    }
                    //przygotowanie do przesy³ania danych 

                    Thread.Sleep(500);

                    // After the 500 ms pause, discards anything the meter already sent, polling
                    // every 100 ms until a read returns nothing. This makes the handshake replies
                    // below start at a frame boundary.
                    while (true)
                    {
                        string str = SerialPortCom.BytesToRead > 0 ? SerialPortCom.ReadExisting() : "";
                        if (str.Length == 0)
                        {
                            break;
                        }
                        Thread.Sleep(100);
                    }
                    if (OnStatusChange != null)
                    {
                        OnStatusChange("PREPARING");
                    }

                    // Handshake: _Q must get a type "2" reply, then _P and _K must each get a type
                    // "1" reply. Any other reply, including an empty one, ends the read with
                    // NoControlingMeter.
                    string ramka = SendMessageAndReadDatas(ZendeviaMeterCommandData._Q, 1000);
                    string typRamki = TypRamki(ramka);
                    if (typRamki != "2")
                    {
                        SerialPortCom.Close();
                        if (OnEndReadData != null)
                        {
                            OnEndReadData(MeterReadResult.NoControlingMeter);
                        }
                        Monitor.Exit(SerialPortCom);
                        return;
                    }

                    ramka = SendMessageAndReadDatas(ZendeviaMeterCommandData._P, 1000);
                    typRamki = TypRamki(ramka);
                    if (typRamki != "1")
                    {
                        SerialPortCom.Close();
                        if (OnEndReadData != null)
                        {
                            OnEndReadData(MeterReadResult.NoControlingMeter);
                        }
                        Monitor.Exit(SerialPortCom);
                        return;
                    }

                    ramka = SendMessageAndReadDatas(ZendeviaMeterCommandData._K, 1000);
                    typRamki = TypRamki(ramka);
                    if (typRamki != "1")
                    {
                        SerialPortCom.Close();
                        if (OnEndReadData != null)
                        {
                            OnEndReadData(MeterReadResult.NoControlingMeter);
                        }
                        Monitor.Exit(SerialPortCom);
                        return;
                    }

                    // Reads chars 14–15 of the _K reply as a little-endian signed word and divides
                    // it by 64. For example, bytes 0x80 0x0C give 3200 and a count of 50. A reply
                    // shorter than 16 chars makes Substring throw, and the outer catch reports
                    // Error. The count is only the progress total and does not limit how many
                    // records are read.
                    int pamiec = (ParsujWORD(ramka.Substring(14, 2))) / 64;
                    if (OnStatusChange != null)
                    {
                        OnStatusChange(pamiec.ToString());
                    }

                    _meterInfo.MeasurementCount = pamiec;
                    if (OnProgresReadData != null)
                    {
                        OnProgresReadData(0, _meterInfo.MeasurementCount, false);
                    }

                    //Je¿eli ostatnie zapytanie transmisji zakoñczy³o siê prawid³owo wys³aj komband 'K'

                    while (SerialPortCom.BytesToRead > 0 && SerialPortCom.ReadExisting().Length > 0)
                    {
                        Thread.Sleep(100);
                    }

                    // After the input is drained again, _K is written directly instead of through
                    // SendMessageAndReadDatas. This lets the reply be read here in fixed blocks: a
                    // 106-char header, a 2-char "!!" frame, then 63-char records up to a closing
                    // "!!".
                    WyslijDoCOM(ZendeviaMeterCommandData._K);
                    // Every Read below may block up to 2 s. A TimeoutException skips to the catch,
                    // which discards the records and reports NotAnswering.
                    SerialPortCom.ReadTimeout = 2000;
                    int ileOdebralo = 0;
                    try
                    {
                        // Read can return fewer chars than requested, so the loop keeps filling
                        // the rest of the buffer until all 106 have arrived.
                        char[] bufor = new char[106];
                        ileOdebralo = 0;
                        Thread.Sleep(200);
                        do
                        {
                            ileOdebralo += SerialPortCom.Read(bufor, ileOdebralo, bufor.Length - ileOdebralo);
                        }
                        while (ileOdebralo < 106);
                        string ramka1 = new string(bufor);
                        typRamki = TypRamki(ramka1);
                        if ((ileOdebralo != 106) || (typRamki != "3"))
                        {
                            SerialPortCom.Close();
                            if (OnEndReadData != null)
                            {
                                OnEndReadData(MeterReadResult.NoCompleteDatas);
                            }
                            Monitor.Exit(SerialPortCom);
                            return;
                        }

                        //Oczekiwanie na 2-bajtow¹ ramkê sterownicz¹ o zawartoœci 0x21 0x21 - ramka "!!".

                        bufor = new char[2];
                        ileOdebralo = SerialPortCom.Read(bufor, 0, bufor.Length);
                        ramka1 = new string(bufor);
                        typRamki = TypRamki(ramka1);
                        if ((ileOdebralo != 2) || (typRamki != "!!"))
                        {
                            SerialPortCom.Close();
                            if (OnEndReadData != null)
                            {
                                OnEndReadData(MeterReadResult.NoCompleteDatas);
                            }
                            Monitor.Exit(SerialPortCom);
                            return;
                        }

                        // Counts only records that were stored, for the progress event. Skipped
                        // frames do not advance it.
                        int iloscPomiarow = 0;
                        TimeSpan odczekanyCzas = new TimeSpan();
                        DateTime startOdczekiwania = DateTime.Now;
                        // Each pass reads one record. It polls every 10 ms until 63 chars are
                        // buffered or about 1 s has passed. It then reads whatever is available,
                        // blocking up to ReadTimeout only when nothing is.
                        do
                        {
                            // A new buffer on each pass keeps leftovers from the previous record
                            // out of this one. A short read leaves the tail as '\0', so ramka1 is
                            // always 63 chars long and the Substring calls below never go out of
                            // range.
                            bufor = new char[63];

                            startOdczekiwania = DateTime.Now;

                            while (SerialPortCom.BytesToRead < bufor.Length)
                            {
                                Thread.Sleep(10);
                                odczekanyCzas = DateTime.Now - startOdczekiwania;
                                if (odczekanyCzas.TotalMilliseconds > 1000)
                                {
                                    break;
                                }
                            }

                            ileOdebralo = SerialPortCom.Read(bufor, 0, bufor.Length);
                            ramka1 = new string(bufor);
                            // A short read of just "!!" still counts as the end frame, because
                            // TypRamki strips the '\0' padding before comparing.
                            typRamki = TypRamki(ramka1);

                            //Odczytanie grupy bajtów zwi¹zanych z pojedynczym pomiarem oœwietlenia
                            if ((typRamki != "!!") && (CzyToPomiarOswietlenia(ramka1.Substring(2, 20))))
                            {
                                // Only frames that pass CzyToPomiarOswietlenia are stored. Offsets
                                // are char positions in the 63-char record: the 21-char info block
                                // starts at 2, the main result is the float at 23–26, the flag
                                // char is at 28 and the comment covers 45–60.
                                Dictionary<string, string> daneEwidencyjne = new Dictionary<string, string>();
                                string wartosc = ParsujOFL(ramka1[28]);
                                daneEwidencyjne.Add("OFL", wartosc);


                                wartosc = ParsujDate(ramka1.Substring(2, 21));
                                daneEwidencyjne.Add("Data", wartosc);
                                wartosc = ParsujGodzine(ramka1.Substring(2, 21));
                                daneEwidencyjne.Add("Godzina", wartosc);
                                // Typ comes from bits of record char 2. A value of 1 adds the
                                // relative and reference floats (offsets 34 and 30). A value of 2
                                // adds a count and three floats at 29–44. A value of 0 adds
                                // neither.
                                int typ = ParsujTyp(ramka1.Substring(2, 21));
                                daneEwidencyjne.Add("Typ", typ.ToString());
                                // The format "0.0##" keeps one to three decimals, so 12.34567
                                // becomes "12.346". ToString uses the current culture, so the
                                // decimal separator follows the machine's settings.
                                wartosc = ParsujFLOAT(ramka1.Substring(23, 4)).ToString("0.0##");
                                daneEwidencyjne.Add("WynikPomiaru", wartosc);

                                if (typ == 1)
                                {
                                    wartosc = ParsujFLOAT(ramka1.Substring(34, 4)).ToString("0.0##");
                                    daneEwidencyjne.Add("WynikWzgledny", wartosc);
                                    wartosc = ParsujFLOAT(ramka1.Substring(30, 4)).ToString("0.0##");
                                    daneEwidencyjne.Add("WynikOdniesienia", wartosc);
                                }
                                else if (typ == 2)
                                {
                                    wartosc = ParsujDWORD(ramka1.Substring(29, 4)).ToString();
                                    daneEwidencyjne.Add("IloscPomiarow", wartosc);
                                    // The statistics use "0.0#####", which keeps up to six
                                    // decimals.
                                    wartosc = ParsujFLOAT(ramka1.Substring(33, 4)).ToString("0.0#####");
                                    daneEwidencyjne.Add("Suma", wartosc);
                                    wartosc = ParsujFLOAT(ramka1.Substring(37, 4)).ToString("0.0#####");
                                    daneEwidencyjne.Add("WartoscMinimalna", wartosc);
                                    wartosc = ParsujFLOAT(ramka1.Substring(41, 4)).ToString("0.0#####");
                                    daneEwidencyjne.Add("WartoscMaksymalna", wartosc);
                                }

                                wartosc = ParsujKomentarz(ramka1.Substring(45, 16));
                                daneEwidencyjne.Add("Komentarz", wartosc);
                                wartosc = ParsujUwagi(ramka1.Substring(2, 21));
                                daneEwidencyjne.Add("Uwagi", wartosc);

                                // The record is stored only after all its keys are added, so a
                                // parse exception never leaves a half-filled dictionary in the
                                // list.
                                _ObrazPamieci.Add(daneEwidencyjne);

                                iloscPomiarow++;
                                if (OnProgresReadData != null)
                                {
                                    OnProgresReadData(iloscPomiarow, _meterInfo.MeasurementCount, false);
                                }
                            }
                        }
                        while ((_AbortThread == false) && (typRamki != "!!"));

                        // The loop ends on a "!!" frame or when _AbortThread is set. An abort is
                        // reported as NoCompleteDatas, and the records read so far are kept.
                        if (OnEndReadData != null)
                        {
                            if (_AbortThread)
                            {
                                OnEndReadData(MeterReadResult.NoCompleteDatas);
                            }
                            else
                            {
                                OnEndReadData(MeterReadResult.Ok);
                            }
                        }
                    }
                    catch (TimeoutException)
                    {
                        // A timeout discards every record read so far, so a partial download is
                        // never exported.
                        _ObrazPamieci.Clear();
                        if (OnEndReadData != null)
                        {
                            OnEndReadData(MeterReadResult.NotAnswering);
                        }
                    }
                    // On the normal and timeout paths, the port is closed and the lock released
                    // here, after OnEndReadData has already run.
                    SerialPortCom.Close();
                    Monitor.Exit(SerialPortCom);
                }
            }
            catch (Exception e)
            {
                // A thread abort clears the records and raises no end event. Any other exception
                // is reported as Error. Both paths then close the port, release the lock and show
                // the message and stack trace in a message box.
                if (e.GetType() == typeof(ThreadAbortException))
                {
                    _ObrazPamieci.Clear();
                    SerialPortCom.Close();
                }
                else
                {
                    if (OnEndReadData != null)
                    {
                        OnEndReadData(MeterReadResult.Error);
                    }
                    SerialPortCom.Close();
                }
                Monitor.Exit(SerialPortCom);
                MessageBox.Show(e.Message + e.StackTrace);
            }
        }

        /// <summary>
        /// Does nothing for this meter.
        /// </summary>
        public override void FillData(string flameType, string flameData)
        {
        }

        /// <summary>
        /// Probes one port. OnSearchCom fires first, and MeterPort is reset to null so that only a
        /// successful probe leaves a port selected. Returns true only when a type "3" info frame
        /// parses. In that case odp becomes "METERFOUND#Fotometr s:&lt;17-char field&gt;
        /// v:&lt;6-char field&gt;#COUNT:&lt;count&gt;". Otherwise odp is "NOFOUND", or "" when the
        /// port could not be opened.
        /// </summary>
        public override bool SearchMeterOnPort(string port, out string odp)
        {
            bool find = false;
            odp = "";
            if (OnSearchCom != null)
            {
                OnSearchCom(port);
            }

            MeterPort = null;

            if (SerialPortCom == null)
            {
                return find;
            }
            if (port == null)
            {
                return find;
            }
            // If the port is missing or already in use, Open throws. The probe then closes the
            // port, releases the lock and returns false.
            try
            {
                Monitor.Enter(SerialPortCom);
                if (SerialPortCom.IsOpen)
                {
                    SerialPortCom.Close();
                }
                SerialPortCom.PortName = port;
                if (SerialPortCom.IsOpen == false)
                {
                    SerialPortCom.Open();
                }
            }
            catch
            {
                ClosePort();
                Monitor.Exit(SerialPortCom);
                return find;
            }

            string typRamki;
            List<string> daneRamki;
            try
            {
                // Waits up to 4 s for the first reply, since the meter may be slow to answer after
                // the port opens.
                odp = SendMessageAndReadDatas(ZendeviaMeterCommandData._I, 4000);
                typRamki = TypRamki(odp);
                if (typRamki == "")
                {
                    odp = "";
                }
                // An "ON" reply (third char '+') waits 3 s before asking again with _B. A "2"
                // reply asks again at once. The block repeats once with a 2 s wait, so the reply
                // after at most two retries must be type "3".
                if ((typRamki == "ON") || (typRamki == "2"))
                {//jak jest w³¹czony jakiœ programik (ON) to czeka a¿ siê skoñczy i dopiero wtedy odczytuje dane
                    if (typRamki == "ON")
                    {
                        Thread.Sleep(3000);
                    }
                    odp = SendMessageAndReadDatas(ZendeviaMeterCommandData._B, 1000);
                    typRamki = TypRamki(odp);
                }
                if ((typRamki == "ON") || (typRamki == "2"))
                {
                    if (typRamki == "ON")
                    {
                        Thread.Sleep(2000);
                    }
                    odp = SendMessageAndReadDatas(ZendeviaMeterCommandData._B, 1000);
                    typRamki = TypRamki(odp);
                }
                if (typRamki == "3")
                {
                    daneRamki = ParsujInfoMiernika(odp);
                    if (daneRamki != null && daneRamki.Count >= 3)
                    {
                        odp = "METERFOUND#" + daneRamki[0] + " s:" + daneRamki[1] + " v:" + daneRamki[2] + "#COUNT:" + daneRamki[3];
                        find = true;
                        MeterPort = port;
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
                ClosePort();
                Monitor.Exit(SerialPortCom);
            }
            catch (Exception)
            {
                odp = "NOFOUND";
                ClosePort();
                Monitor.Exit(SerialPortCom);
            }            
                       
            return find;
        }

        /// <summary>
        /// Reopens the port, drains old input and sends command. The first Read waits up to
        /// timeToWait ms; later reads wait 100 ms each. Collection stops at the first timeout, so
        /// the reply ends once the meter pauses for about 100 ms. An empty string means nothing
        /// arrived. A negative timeToWait sends without reading, closes the port and returns null.
        /// </summary>
        public override string SendMessageAndReadDatas(string command, int timeToWait, bool progresBar)
        {
            if (SerialPortCom.IsOpen)
            {
                SerialPortCom.Close();
            }
            SerialPortCom.Open();
            // Draining before sending keeps earlier unread output from being mistaken for this
            // command's reply.
            while (SerialPortCom.BytesToRead > 0 && SerialPortCom.ReadExisting().Length > 0)
            {
                Thread.Sleep(100);
            }
            WyslijDoCOM(command);
            if (timeToWait >= 0)
            {
                SerialPortCom.ReadTimeout = timeToWait;
                StringBuilder pomiary = new StringBuilder();
                int readInt = 0;
                try
                {
                    char[] tablica = new char[100];
                    readInt = SerialPortCom.Read(tablica, 0, tablica.Length);
                    do
                    {
                        if (readInt > 0)
                        {
                            for (int i = 0; i < readInt; i++)
                            {
                                pomiary.Append(tablica[i]);
                            }
                        }
                        // ReadTimeout stays at 100 ms after the method returns, so callers that
                        // read afterwards must set it again, as the download does before its block
                        // reads.
                        SerialPortCom.ReadTimeout = 100;
                        readInt = SerialPortCom.Read(tablica, 0, tablica.Length);
                    }
                    while ((readInt > 0) && (_AbortThread == false));
                }
                catch (TimeoutException)
                {
                }
                return pomiary.ToString();
            }
            else
            {
                SerialPortCom.Close();
                return null;
            }
        }

        /// <summary>
        /// Writes one char at a time with a 10 ms gap between them, so a 3-char command takes about
        /// 30 ms to send.
        /// </summary>
        public void WyslijDoCOM(string text)
        {
            for (int i = 0; i < text.Length; i++)
            {
                SerialPortCom.Write(text[i].ToString());
                Thread.Sleep(10);
            }
        }

        /// <summary>
        /// Returns "" for null, short or unframed input. Returns "!!" for the end marker, including
        /// when it is padded with '\0'. Any other input must start with "%%" and end with "##". Its
        /// third char then decides the result: codes 1–4 give "1"–"4" and '+' gives "ON". For
        /// example, "%%" + (char)3 + "xx##" gives "3".
        /// </summary>
        private string TypRamki(string ramka)
        {
            if (ramka == null)
            {
                return "";
            }

            if (ramka == "!!")
            {
                return "!!";
            }

            if (ramka.Length > 2)
            {
                if (ramka.Substring(0, 2) == "!!")
                {//przyszed³ jakiœ ³¹cznik który podaje œwiat³o
                    if (ramka.Replace("\0", "") == "!!")
                    {//przyszed³ ca³y ³¹cznik
                        return "!!";
                    }
                }
            }
            if (ramka.Length < 5)
            {
                return "";
            }
            if (ramka[0] != '%' || ramka[1] != '%' || ramka[ramka.Length - 2] != '#' || ramka[ramka.Length - 1] != '#')
            {
                return "";
            }
            // Convert.ToInt16 on a char gives its numeric code, not a parsed digit.
            int NrTypRamki = Convert.ToInt16(ramka[2]);
            switch (NrTypRamki)
            {
                case 1:
                    return "1";
                case 2:
                    return "2";
                case 3:
                    return "3";
                case 4:
                    return "4";
                case 43: // '+'
                    return "ON";
            }
            return "";
        }

        /// <summary>
        /// Reads two chars as bytes, low byte first, into a signed 16-bit value on a little-endian
        /// machine. For example, 0x34 then 0x12 gives 0x1234 = 4660, and a high byte of 0x80 or
        /// more gives a negative number. A wrong length returns -1. A char above 255 makes
        /// Convert.ToByte throw, and the method returns 0.
        /// </summary>
        private int ParsujWORD(string bajty)
        {
            if (bajty.Length != 2)
            {
                return -1;
            }
            try
            {
                byte[] dane = new byte[2];
                dane[0] = Convert.ToByte(bajty[0]);
                dane[1] = Convert.ToByte(bajty[1]);
                return BitConverter.ToInt16(dane, 0);
            }
            catch
            {
                return 0;
            }
        }

        /// <summary>
        /// Works like ParsujWORD but over four bytes into a signed 32-bit value. For example, 0x10
        /// 0x00 0x00 0x00 gives 16.
        /// </summary>
        private int ParsujDWORD(string bajty)
        {
            if (bajty.Length != 4)
            {
                return -1;
            }
            try
            {
                byte[] dane = new byte[4];
                dane[0] = Convert.ToByte(bajty[0]);
                dane[1] = Convert.ToByte(bajty[1]);
                dane[2] = Convert.ToByte(bajty[2]);
                dane[3] = Convert.ToByte(bajty[3]);
                return BitConverter.ToInt32(dane, 0);
            }
            catch
            {
                return 0;
            }
        }

        /// <summary>
        /// Reads four bytes, low byte first, as an IEEE 754 single. For example, 0x00 0x00 0x80
        /// 0x3F gives 1.0. Wrong length returns -1 and a char above 255 returns 0, so both values
        /// can also mean bad input.
        /// </summary>
        private float ParsujFLOAT(string bajty)
        {
            if (bajty.Length != 4)
            {
                return -1;
            }
            try
            {
                byte[] dane = new byte[4];
                dane[0] = Convert.ToByte(bajty[0]);
                dane[1] = Convert.ToByte(bajty[1]);
                dane[2] = Convert.ToByte(bajty[2]);
                dane[3] = Convert.ToByte(bajty[3]);
                return BitConverter.ToSingle(dane, 0);
            }
            catch
            {
                return 0;
            }
        }

        /// <summary>
        /// Builds the probe text from the 21-char info block. Char 2 divided by 10 picks a name;
        /// for example, code 35 gives 3 and "G.RLH-100", and codes 230–239 give "G.S-100". The high
        /// nibble of char 4 can add a "Lum." label, joined with ", ". Unknown codes add nothing,
        /// and a wrong length returns "".
        /// </summary>
        private string ParsujUwagi(string bajtyINFO)
        {
            if (bajtyINFO.Length != 21)
            {
                return "";
            }
            string uwagi = "";
            #region model miernika
            switch (bajtyINFO[2] / 10)
            {
                case 0:
                    uwagi = uwagi + "prototyp";
                    break;
                case 1:
                    uwagi = uwagi + "G.L-100";
                    break;
                case 2:
                    uwagi = uwagi + "G.BLH-100";
                    break;
                case 3:
                    uwagi = uwagi + "G.RLH-100";
                    break;
                case 4:
                    uwagi = uwagi + "G.UVH-100";
                    break;
                case 5:
                    uwagi = uwagi + "G.UVA-100";
                    break;
                case 6:
                    uwagi = uwagi + "A (0,1 pA)";
                    break;
                case 7:
                    uwagi = uwagi + "A (1pA)";
                    break;
                case 8:
                    uwagi = uwagi + "G.IR-100";
                    break;
                case 9:
                    uwagi = uwagi + "G.PAR-100";
                    break;
                case 23:
                    uwagi = uwagi + "G.S-100";
                    break;
                default:
                    uwagi = "";
                    break;
            }
            #endregion
            #region kat widzenia
            // For example, char 0x25 is masked to 0x20 and shifted to 2, which gives "Lum.3°".
            // Values 0 and 4–15 add no label.
            byte B5 = Convert.ToByte(bajtyINFO[4]);
            B5 = (byte)(B5 & Convert.ToByte("11110000", 2));
            B5 = (byte)(B5 >> 4);
            string kat;
            switch (B5)
            {
                case 1:
                    kat = "Lum.1°";
                    break;
                case 2:
                    kat = "Lum.3°";
                    break;
                case 3:
                    kat = "Lum.10°";
                    break;
                default:
                    kat = "";
                    break;
            }
            if (kat.Length > 0)
            {

                if (uwagi.Length > 0)
                {
                    uwagi += ", ";
                }
                uwagi = uwagi + kat;
            }
            #endregion
            return uwagi;
        }

        /// <summary>
        /// Returns null unless the reply is a framed type 3 whose char 10 has its top three bits
        /// clear. Otherwise returns "Fotometr", the 17 chars at 30, the 6 chars at 47 and the count
        /// (word at 14–15 divided by 64). A frame shorter than 53 chars makes Substring throw.
        /// </summary>
        private List<string> ParsujInfoMiernika(string ramka)
        {
            if (ramka == null)
            {
                return null;
            }
            if (ramka.Length < 5)
            {
                return null;
            }
            if (ramka[0] != '%' || ramka[1] != '%' || ramka[ramka.Length - 2] != '#' || ramka[ramka.Length - 1] != '#')
            {
                return null;
            }
            int NrTypRamki = Convert.ToByte(ramka[2]);
            if (NrTypRamki != 3)
            {
                return null;
            }
            List<string> odp = new List<string>();
            byte B1 = Convert.ToByte(ramka[10]);
            if ((B1 & Convert.ToByte("11100000", 2)) == 0)
            {
                odp.Add("Fotometr");
            }
            else
            {
                return null;
            }
            odp.Add(ramka.Substring(30, 17));
            odp.Add(ramka.Substring(47, 6));
            int pamiec = (ParsujWORD(ramka.Substring(14, 2))) / 64;
            odp.Add(pamiec.ToString());
            return odp;
        }

        /// <summary>
        /// The argument is the info block, so index 5 is record char 7. Returns true when its top
        /// three bits are clear. For example, 0x1F gives true and 0x20 gives false.
        /// </summary>
        private bool CzyToPomiarOswietlenia(string bajtyINFO)
        {
            byte B3 = Convert.ToByte(bajtyINFO[5]);
            B3 = (byte)(B3 & Convert.ToByte("11100000", 2));
            B3 = (byte)(B3 >> 5);
            if (B3 == 0)
            {
                return true;
            }
            return false;
        }

        /// <summary>
        /// Treats each char as one byte and decodes the bytes with code page 1250. '\0' padding
        /// bytes stay in the result as '\0' chars.
        /// </summary>
        private string ParsujKomentarz(string komentarz)
        {
            byte[] dane = new byte[komentarz.Length];
            int i;
            for (i = 0; i < komentarz.Length; i++)
            {
                dane[i] = Convert.ToByte(komentarz[i]);
            }
            return Encoding.GetEncoding(1250).GetString(dane);
        }

        /// <summary>
        /// Prints the high nibble and then the low nibble as decimal numbers, so 0x59 gives "59".
        /// Nibbles above 9 print as two digits, so 0x1A gives "110".
        /// </summary>
        private string ParseDataCzas(char znak)
        {
            byte dolnaCyfra = Convert.ToByte(znak);
            dolnaCyfra = (byte)(dolnaCyfra & Convert.ToByte("00001111", 2));
            byte goraCyfra = Convert.ToByte(znak);
            goraCyfra = (byte)(goraCyfra & Convert.ToByte("11110000", 2));
            goraCyfra = (byte)(goraCyfra >> 4);
            return goraCyfra.ToString() + dolnaCyfra.ToString();
        }

        /// <summary>
        /// Joins info chars 20, 19 and 18, in that order, with ':'. For example, 0x24, 0x03, 0x15
        /// give "24:03:15".
        /// </summary>
        private string ParsujDate(string bajtyINFO)
        {
            if (bajtyINFO.Length != 21)
            {
                return "";
            }
            return ParseDataCzas(bajtyINFO[20]) + ":" + ParseDataCzas(bajtyINFO[19]) + ":" + ParseDataCzas(bajtyINFO[18]);
        }

        /// <summary>
        /// Joins info chars 17, 16 and 15 the same way as ParsujDate.
        /// </summary>
        private string ParsujGodzine(string bajtyINFO)
        {
            if (bajtyINFO.Length != 21)
            {
                return "";
            }
            return ParseDataCzas(bajtyINFO[17]) + ":" + ParseDataCzas(bajtyINFO[16]) + ":" + ParseDataCzas(bajtyINFO[15]);
        }

        /// <summary>
        /// Char codes 10–19 give "UFL", 20–29 give "OFL" and anything else gives "".
        /// </summary>
        private string ParsujOFL(char p)
        {
            int wartosc = System.Convert.ToInt16(p);
            if ((wartosc / 10) == 1)
            {
                return "UFL";
            }
            else if ((wartosc / 10) == 2)
            {
                return "OFL";
            }
            return "";
        }

        /// <summary>
        /// Bit 0x04 gives 1 and bit 0x08 gives 2. The 0x08 check runs last, so 0x0C gives 2, and
        /// neither bit gives 0.
        /// </summary>
        private int ParsujTyp(string p)
        {
            int bitMask = Convert.ToInt16(p[0]);
            int Typ = 0;
            if ((bitMask & Convert.ToByte("00000100", 2)) > 0)
            {
                Typ = 1;
            }
            if ((bitMask & Convert.ToByte("00001000", 2)) > 0)
            {
                Typ = 2;
            }

            return Typ;
        }

        string IMeterName.GetMeterName()
        {
            return _meterName + " " + _meterModel;
        }

        Meter IMeterName.GetMeter()
        {
            return this;
        }

        /// <summary>
        /// Builds the resource name from the lower-cased meter name, which gives
        /// "MeterReader.Zendevia.zendevia.png".
        /// </summary>
        public Image GetImage()
        {
            return GetBitmapFromAssemby("MeterReader.Zendevia." + _meterName.ToLower() + ".png");
        }
    }
}
