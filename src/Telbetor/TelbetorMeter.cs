/*
 * Drives a Telbetor LXP-1 light meter over a serial port and turns its replies into
 * TelbetorMeasurement records. A port search sends the Timing command to one port, and any reply
 * there stores the meter's reading count in _meterInfo. A full read runs on a worker thread that
 * locks SerialPortCom, asks for the memory dump and then, if ReadFromDataLogger is set, the
 * data-logger dump. Each reply becomes a string of underscore-separated byte tokens. GetFrameType
 * names it by its first two bytes, and FillData parses it into the shared Measurements list.
 * Progress, status strings and the final result reach callers only through the four events.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using System.Text;
using System.IO.Ports;
using System.Threading;
using System.Windows.Forms;
using System.Drawing;

namespace MeterReader.Telbetor
{
    public class TelbetorMeter : Meter, IMeterName
    {

        /// <summary>
        /// Names the meter and sets MemoryFlameSize, the total that percentage progress reports are
        /// measured against.
        /// </summary>
        public TelbetorMeter()
        {
            _meterName = "Telbetor";
            _meterModel = "LXP-1";
            _meterInfo.MemoryFlameSize = 1352;
            _hasDataLogger = true;
        }

        /// <summary>
        /// Filled by the memory and data-logger parsers, cleared when each full read starts and
        /// when the read thread is aborted, and read by ExportMeasurePointDataToListDictionary.
        /// </summary>
        List<TelbetorMeasurement> Measurements = new List<TelbetorMeasurement>();
        
        /// <summary>
        /// Each public event below forwards add and remove to a private event so this class can
        /// raise it; every raising helper first checks that there is a subscriber.
        /// </summary>
        private event EventEndReadDataHandler endReadData;
        public override event EventEndReadDataHandler OnEndReadData
        {
            add
            {
                endReadData += value;
            }
            remove
            {
                endReadData -= value;
            }
        }

        private event EventProgresReadDataHandler progresReadData;
        public override event EventProgresReadDataHandler OnProgresReadData
        {
            add
            {
                progresReadData += value;
            }
            remove
            {
                progresReadData -= value;
            }
        }

        private event EventSearchComHandler searchCom;
        public override event EventSearchComHandler OnSearchCom
        {
            add
            {
                searchCom += value;
            }
            remove
            {
                searchCom -= value;
            }
        }

        private event EventStatusChangeHandler statusChange;
        public override event EventStatusChangeHandler OnStatusChange
        {
            add
            {
                statusChange += value;
            }
            remove
            {
                statusChange -= value;
            }
        }

        /// <summary>
        /// Turns each measurement into a dictionary with the keys OFL, Data, Godzina, WynikPomiaru
        /// and IloscPomiarow; separator rows also get Uwagi set to SEPARATOR. With no measurements
        /// the list comes back empty.
        /// </summary>
        public override List<Dictionary<string, string>> ExportMeasurePointDataToListDictionary()
        {
            List<Dictionary<string, string>> ls = new List<Dictionary<string, string>>();

            if (Measurements != null && Measurements.Count > 0)
            {
                Dictionary<string, string> dict;
                
                foreach (TelbetorMeasurement ml in this.Measurements)
                {
                    dict = new Dictionary<string, string>();
                    dict.Add("OFL", ml.OFL);
                    dict.Add("Data", ml.Date);
                    dict.Add("Godzina", ml.Time);
                    dict.Add("WynikPomiaru", ml.MeasureResult);
                    dict.Add("IloscPomiarow", ml.Count);
                    if (ml.Separator) dict.Add("Uwagi", "SEPARATOR");
                    ls.Add(dict); 
                }
            }
            return ls;
        }

        /// <summary>
        /// Sends a reply to its parser by the type GetFrameType found, and an empty or unknown type
        /// is ignored. Memory frames are parsed with progress off, logger frames with progress on.
        /// </summary>
        public override void FillData(string flameType, string flameData)
        {
            if (flameType != null && flameType != "")
            {
                if (flameType == TelbetorMeterCommandData.Timing)
                {
                    GetDataTiming(flameData);
                }
                else
                if (flameType == TelbetorMeterCommandData.IIC_MEM_99)
                {
                    GetDataIicMem(flameData, false);

                }
                else
                if (flameType == TelbetorMeterCommandData.DataLogger)
                {
                    GetDataDataLogger(flameData, true);
                }
            }
        }

        /// <summary>
        /// Probes one port: opens it, sends the Timing command and waits up to 4 s for a reply. Any
        /// non-empty reply counts as a meter found, once FillData has taken the reading count from
        /// it, and odp then carries _meterInfo.GetFormatMeterInfo(). A set abort flag, null port
        /// object, empty port name or failed open returns false with odp empty.
        /// </summary>
        public override bool SearchMeterOnPort(string port, out string odp)
        {
            // The lock is taken before the null check below, so a null SerialPortCom throws here.
            // It is released in finally, also when the search thread is aborted during the probe.
            Monitor.Enter(SerialPortCom);
            
            bool result = false;
            odp = "";
            try
            {
                if (_AbortThread) { return result; }
                if (SerialPortCom == null) return result;
                if (port == null || port == "") { return result; }

                string theFrameData = "";
                string theFrameType = "";

                if (_AbortThread == false)
                {
                    // Tells subscribers which port is being tried before it is opened.
                    SearchComByEvent(port);

                    MeterPort = null;

                    // SerialPort does not allow PortName to change while the port is open, so it
                    // is closed first.
                    if (SerialPortCom.IsOpen) SerialPortCom.Close();
                    SerialPortCom.PortName = port;
                    try
                    {
                        if (SerialPortCom.IsOpen == false) SerialPortCom.Open();
                    }
                    catch
                    {
                        SerialPortCom.Close();
                        return result;
                    }
                }

                if (_AbortThread == false)
                {
                    theFrameData = SendMessageAndReadDatas(TelbetorMeterCommandData.Timing, 4000);
                    if (theFrameData != "" && theFrameData != null && _AbortThread == false)
                    {
                        theFrameType = GetFrameType(theFrameData);
                        FillData(theFrameType, theFrameData);

                        result = true;
                        odp = _meterInfo.GetFormatMeterInfo();
                    }
                }
            }
            finally
            {
                Monitor.Exit(SerialPortCom);
            }
            return result;
        }

        /// <summary>
        /// Sends a command and collects the reply as byte tokens, each followed by '_', so three
        /// bytes give three tokens. The first byte may take up to timeToWait ms, and after any data
        /// the timeout drops to 500 ms. SerialPort.Read throws TimeoutException when nothing
        /// arrives in time, so a normal reply ends with that exception after half a second of
        /// silence. Whatever arrived is returned, which may be empty.
        /// </summary>
        public override string SendMessageAndReadDatas(string command, int timeToWait, bool progresBar)
        {
           
            StringBuilder odp = new StringBuilder();
            int loopcounter = 0;
            bool isMeterFrameSizeSetted = false;

            try
            {
                ClosePort();

                bool result = SendToCom(command);
                if (result == true && timeToWait > 0)
                {
                    serialPort.ReadTimeout = timeToWait;

                    int bytesReaded = 0;
                    int bytesReadedAll = 0;
                    int wholeCounter = 0;
                    bool isAnyData = false;

                    UInt32 bufferSize = 100;
                    int charCounter = 0;
                    int lengthWhileReadChar = 0;

                    try
                    {
                        byte[] buffer = new byte[bufferSize];
                        do
                        {
                            bytesReaded = serialPort.Read(buffer, 0, buffer.Length);
                            if (bytesReaded > 0)
                            {
                                for (int i = 0; i < bytesReaded; i++)
                                {
                                    string oneChar = GetStringFromByte(buffer[i]);
                                    oneChar += "_";
                                    charCounter++;

                                    odp.Append(oneChar);
                                }
                                serialPort.ReadTimeout = 500;

                                bytesReadedAll += bytesReaded;
                                wholeCounter += bytesReaded;
                                isAnyData = true;

                                // Progress fires at most once per Read call and takes 100 off the
                                // running count each time. With reads of 60 and 60 bytes it fires
                                // once and leaves 20.
                                if (bytesReadedAll >= bufferSize)
                                {
                                    // Only the first check on a logger reply looks at its header:
                                    // SetMeterFrameSize returns true on every path, so later calls
                                    // skip the check.
                                    isMeterFrameSizeSetted = SetMeterFrameSize(isMeterFrameSizeSetted, odp.ToString(), command);
                                    loopcounter++;

                                    // Worked value: after 100 bytes charCounter is 100, so (100 -
                                    // 21) / 3 = 26 goes to the logger progress.
                                    lengthWhileReadChar = (charCounter - 7*3) / 3;
                                    SetVisualizeProgres(command, progresBar, wholeCounter, lengthWhileReadChar);
                                    bytesReadedAll -= (int)bufferSize;
                                }
                            }
                        } while (bytesReaded > 0 && _AbortThread == false);
                        ClosePort();
                    }
                    catch (TimeoutException)
                    {
                        ClosePort();
                    }
                    catch (System.IO.IOException e)
                    {
                        // Unlike the other catches this one does not call ClosePort; setting
                        // _AbortThread suppresses the final progress call and makes the callers
                        // treat the read as stopped.
                        ConnectionError(e);
                        _AbortThread = true;
                    }
                    catch (Exception) { ClosePort(); }

                    // A last progress update covers the bytes after the final 100-byte step; 30
                    // bytes in total give (30 - 21) / 3 = 3, and fewer than 21 bytes give zero or
                    // less.
                    if (isAnyData == true && _AbortThread == false)
                    {
                        lengthWhileReadChar = (charCounter - 7*3) / 3;
                        SetVisualizeProgres(command, progresBar, wholeCounter, lengthWhileReadChar);
                    }
                }
            }
            catch (Exception) { ClosePort(); }

            return odp.ToString();
        }

        protected override void EndReadDataByEvent(MeterReadResult result)
        {
            if (endReadData != null) { endReadData(result); }
        }

        /// <summary>
        /// Runs a full read while holding the SerialPortCom lock, which SearchMeterOnPort also
        /// takes, so a search and a read cannot use the port at once. An aborted thread discards
        /// the partly read measurements without raising OnEndReadData, and any other failure raises
        /// it with Error. In both cases the port is closed and the lock released.
        /// </summary>
        protected override void ReadMeasurePointDataThred() 
        {
            try
            {
                Monitor.Enter(SerialPortCom);

                MeterPort = null;

                if (SerialPortCom.IsOpen) SerialPortCom.Close();

                // If opening fails, the error goes on to the catch below, which reports Error and
                // releases the lock once.
                if (SerialPortCom.IsOpen == false) SerialPortCom.Open();

                SetStatusByEvent("PREPARING");

                GetDatas();
                Monitor.Exit(SerialPortCom);
            }
            catch (Exception e)
            {
                // The runtime raises ThreadAbortException again when this catch ends, so this
                // cleanup is the thread's last work.
                if (e.GetType() == typeof(System.Threading.ThreadAbortException))
                {
                    Measurements.Clear();
                    SerialPortCom.Close();
                }
                else
                {
                    if (endReadData != null) { endReadData(MeterReadResult.Error); }
                    SerialPortCom.Close();
                }

                Monitor.Exit(SerialPortCom);
            }
        }

        protected override void SearchComByEvent(string port)
        {
            if (searchCom != null) { searchCom(port); }
        }

        /// <summary>
        /// With procent true the total is MemoryFlameSize (1352 from the constructor); with false
        /// it is the reading count taken from the Timing frame.
        /// </summary>
        protected override void VisualizeProgresReadDataByEvent(int readMesurments, bool procent)
        {
            if (progresReadData != null)
            {
                if (procent == true) { progresReadData(readMesurments, this._meterInfo.MemoryFlameSize, true); }
                else
                    progresReadData(readMesurments, this._meterInfo.MeasurementCount, false);
            }
        }

        /// <summary>
        /// Closes a full read with NoCompleteDatas when it was aborted and with Ok otherwise, even
        /// if no measurement was parsed.
        /// </summary>
        private void EndReadDatasByEvent()
        {
            if (endReadData != null)
            {
                if (_AbortThread == true) { endReadData(MeterReadResult.NoCompleteDatas); }
                else
                    endReadData(MeterReadResult.Ok);
            }
        }

        /// <summary>
        /// Returns the larger argument, and secondInt when the two are equal.
        /// </summary>
        private  int GetBiggerInt(int firstInt, int secondInt)
        {
            if (firstInt > secondInt) return firstInt;
            return secondInt;
        }

        /// <summary>
        /// Sends one command with a 4 s first-byte wait and progress on, then parses the reply
        /// through GetFrameType and FillData. Returns true only when a non-empty reply arrived and
        /// no abort is flagged; the reply's type is not checked against the command.
        /// </summary>
        private bool GetData(string meterCommandData)
        {
            string theFrameData = "";
            bool result = false;
            string theFrameType = "";

            theFrameData = SendMessageAndReadDatas(meterCommandData, 4000, true);
            if (_AbortThread == false && theFrameData != "" && theFrameData != null)
            {
                theFrameType = GetFrameType(theFrameData);
                FillData(theFrameType, theFrameData);

                result = true;
            }

            return result;
        }

        /// <summary>
        /// Parses a logger dump. The text is cut at every aa 56 token pair and the part before the
        /// first pair is skipped. Each later block gets a separator row and then its samples. In a
        /// block, token 1 is the number of seconds between samples, the start time is read from
        /// token 4 on, and samples of three tokens each start at token 11. Any exception silently
        /// stops the parse and keeps the rows already added.
        /// </summary>
        private void GetDataDataLogger(string frameData, bool UpdateProgressBar)
        {
            try
            {
                SetStatusByEvent("StartDataLoggerOperation");

                string[] ss = frameData.Split(new string[] { "_aa_56_" }, StringSplitOptions.None);
                for (int i = 1; i < ss.Length; i++)
                {
                    string[] ss1 = ss[i].Split('_');
                    string time_stamp = ss1[1];

                    DateTime dt = GetLoggerMeasurementDateTime(4 /*start index for datas in datalogger frame*/, ss1);

                    Measurements.Add(CreateDataSeperator(i));

                    int offset = 11; /* offset of the first data in the frame */

                    int counter = 1;
                    // A sample at j uses tokens 11+j to 13+j. In a block of 17 tokens, j = 0 and j
                    // = 3 give samples, but j = 6 needs token 17, so GetDataLoggerOneData returns
                    // null and the block ends.
                    for (int j = 0; j < ss1.Length-2; j += 3)
                    {
                        TelbetorMeasurement mes = GetDataLoggerOneData(j, ss1, dt, counter++, offset);
                        if (mes == null) break;

                        Measurements.Add(mes);

                        // A sample is stamped before the interval is added, so the first sample of
                        // a block carries the block's start time.
                        dt = dt.AddSeconds(ConvertToDouble(time_stamp));
                        if (UpdateProgressBar == true)
                        {
                            if (_AbortThread == false)
                            {
                                // counter was already incremented in the call above, so the first
                                // sample reports 2.
                                VisualizeProgresReadDataByEvent(counter, true);
                            }
                        }
                    }
                }

                SetStatusByEvent("EndDataLoggerOperation");
            }
            catch (Exception)
            {

            }
        }

        /// <summary>
        /// Reads the date fields from the token at dataStartIndex and from offsets 2 to 6; the
        /// token at offset 1 is not read.
        /// </summary>
        private DateTime GetLoggerMeasurementDateTime(int dataStartIndex, string[] datas)
        {
            string YYYY = datas[dataStartIndex];
            string DD = datas[dataStartIndex + 2];
            string h = datas[dataStartIndex + 3];
            string mn = datas[dataStartIndex + 4];
            string s = datas[dataStartIndex + 5];
            string ms = datas[dataStartIndex + 6];

            return GetFormatDateTime(YYYY, DD, h, mn, s, ms);
        }

        /// <summary>
        /// Builds one logger sample from three tokens at offset + i: a high value token, a low
        /// value token and a status token whose range bits set the scaling in GetValuePoint. Any
        /// failure, including a token past the end, returns null, which the caller takes as the end
        /// of the block.
        /// </summary>
        private TelbetorMeasurement GetDataLoggerOneData(int i, string[] datas, DateTime dt, int counter, int offset)
        {
            try
            {
                TelbetorMeasurement newMeasurement;
                TelbetorMeterStatus status;

                string val_H = datas[offset + i];
                string val_L = datas[offset + 1 + i];
                int val = GetInteger(val_H, val_L);

                string stats = datas[offset + 2 + i];

                //pomiar
                status = GetStatus(stats);

                decimal decpoint = GetValuePoint(val, status);

                newMeasurement = new TelbetorMeasurement();
                newMeasurement.Date = dt.ToShortDateString();
                newMeasurement.Time = dt.ToLongTimeString();
                newMeasurement.Number = counter;
                newMeasurement.MeasureResult = decpoint.ToString();

                return newMeasurement;
            }
            catch (Exception) { return null; }
        }

        /// <summary>
        /// Builds the marker row that starts each logger block: Date is Logger, Time is the block
        /// number padded to four digits (block 3 gives 0003), Number is 0 and the result is ----.
        /// </summary>
        private TelbetorMeasurement CreateDataSeperator(int sequenseNo)
        {
            try
            {
               
                TelbetorMeasurement newMeasurement = new TelbetorMeasurement();
                newMeasurement.Separator = true;
                newMeasurement.Date = "Logger";
                newMeasurement.Time = string.Format("{0:0000}", sequenseNo);
                newMeasurement.Number = 0;
                newMeasurement.MeasureResult = "----";

                return newMeasurement;
            }
            catch (Exception) { return null; }
        }

        /// <summary>
        /// Parses a memory dump of 13-token records. Nothing is parsed unless the reply has more
        /// than 1350 tokens, but DoneDataIticMem is still sent. The walk stops at the first
        /// rejected record, when _AbortThread is set, or when fewer than 15 tokens remain from the
        /// record start. Progress is reported only for accepted records.
        /// </summary>
        private void GetDataIicMem(string frameData, bool UpdateProgressBar)
        {
            try
            {
                string[] ss = frameData.Split('_');
                if (ss.Length > 1350)
                {
                    int counter = 0;

                    // Example: with 1353 tokens, i takes 0, 13, 26 and so on; at i = 1339, i + 14
                    // = 1353 is out of range, so the loop ends.
                    for (int i = 0; i < ss.Length; )
                    {
                        // Records are 13 tokens wide, but each one also reads tokens i+13 and
                        // i+14. This check keeps the read of i+14 in range.
                        if (i + 14 >= ss.Length) break;

                        bool result = GetDataIicMemOneData(i, ss);
     
                        i += 13;
                        counter++;

                        if (UpdateProgressBar == true)
                        {
                            if (_AbortThread == false)
                            {
                                if (result == true)
                                {
                                    VisualizeProgresReadDataByEvent(counter, true);
                                }
                            }
                        }
                        if (_AbortThread == true)
                            break;
                        if (result == false)
                            break;
                    }
                }

                SetStatusByEvent("DoneDataIticMem");

            }
            catch (TimeoutException)
            {
                Measurements.Clear();
                if (endReadData != null) endReadData(MeterReadResult.NotAnswering);
            }
            catch (Exception)
            {

            }

        }

        /// <summary>
        /// Adds the record that starts at i and returns true only when its alarm token is 00,
        /// neither sequence token is 00, and its date is not 1 January 2000. A false result ends
        /// the whole walk in GetDataIicMem, so records after a blank or alarmed one are never read.
        /// </summary>
        private bool GetDataIicMemOneData(int i, string[] datas)
        {
            TelbetorMeasurement newMeasurement = new TelbetorMeasurement();
            
            string sequense_H = datas[i];
            string sequense_L = datas[i + 1];
            string alarm = datas[i + 2];

            if (alarm == "00" && sequense_H.ToLower() != "00" && sequense_L != "00")
            {
                string YYYY = datas[i + 3];
                // The date fields skip the token at i + 4, as in the Timing frame.
                string DD = datas[i + 5];
                string h = datas[i + 6];
                string mn = datas[i + 7];
                string s = datas[i + 8];
                string ms = datas[i + 9];
                // The stored record number comes from this one token, not from the two sequence
                // tokens that decide whether the record counts.
                string counter = datas[i + 10];
                string val_H = datas[i + 11];
                string val_L = datas[i + 12];
                string status_S = datas[i + 13];
                string status_S1 = datas[i + 14];

                int sequense = GetInteger(counter);
                int val = GetInteger(val_H, val_L);

                TelbetorMeterStatus status = GetStatus(status_S);
                TelbetorMeterStatus1 status1 = GetStatus1(status_S1);

                decimal danepomiaru = GetValuePoint(val, status);
                DateTime dt = GetFormatDateTime(YYYY, DD, h, mn, s, ms);

                newMeasurement.Date = dt.ToShortDateString();
                newMeasurement.Time = dt.ToLongTimeString();
                newMeasurement.Number = sequense;
                newMeasurement.MeasureResult = danepomiaru.ToString();

                if (dt != new DateTime(2000, 1, 1))
                {
                    Measurements.Add(newMeasurement);

                    return true;
                }

                return false;
            }

            return false;
        }

        /// <summary>
        /// Reads a two-token size and returns how far it exceeds 1100, or -1 when it does not: 1500
        /// gives 400 and 1100 gives -1.
        /// </summary>
        private int GetDataLoggerFrameSize(string buffer_H, string buffer_L)
        {
            int theFrameSize = GetInteger(buffer_H, buffer_L);

            int decFrameSize = 1100;

            if (theFrameSize > decFrameSize)
            {
                return (theFrameSize - decFrameSize);
            }

            return -1;
        }

        /// <summary>
        /// Order of a full read: clear the list; read the memory dump only when
        /// NumberOfMeasurementsInMemory is non-zero; read the logger only if the read was not
        /// aborted and ReadFromDataLogger is set; then raise the end event once.
        /// </summary>
        private void GetDatas() 
        {
            Measurements.Clear();

            if (NumberOfMeasurementsInMemory != 0)
            {
                GetData(TelbetorMeterCommandData.IIC_MEM_99);
            }

            if (_AbortThread == false)
            { 
                if(ReadFromDataLogger)
                  GetData(TelbetorMeterCommandData.DataLogger);
            }

            EndReadDatasByEvent();

        }

        /// <summary>
        /// Parses the Timing reply, which needs more than 19 tokens; shorter replies or parse
        /// errors leave _meterInfo as it was. The stored reading count comes from tokens 16 and 17
        /// through GetMeterCounter.
        /// </summary>
        private void GetDataTiming(string frameData) 
        {
            try
            {
                string[] ss = frameData.Split('_');
                if (ss.Length > 19)
                {
                    string YYYY = ss[3];
                    string DD = ss[5];
                    string h = ss[6];
                    string mn = ss[7];
                    string s = ss[8];
                    string ms = ss[9];

                    string counter_H = ss[10];
                    string counter_L = ss[11];
                    string val_data_H = ss[12];
                    string val_data_L = ss[13];

                    string status_S = ss[14];
                    string status_S1 = ss[15];
                    string Mem_no = ss[16];
                    string Read_no = ss[17];

                    DateTime dt = GetFormatDateTime(YYYY, DD, h, mn, s, ms);
                    int sequenseToday = GetInteger(counter_H, counter_L);
                    int val = GetInteger(val_data_H, val_data_L);

                    TelbetorMeterStatus status = GetStatus(status_S);
                    TelbetorMeterStatus1 status1 = GetStatus1(status_S1);

                    _meterInfo.MeasurementCount = GetMeterCounter(Mem_no, Read_no);
                }
            }
            catch (Exception)
            {

            }

        }
        
        /// <summary>
        /// Names a reply by its first two bytes with the underscores removed, ignoring case: aa dd
        /// is Timing, bb 88 the memory dump and aa cc the logger dump. Anything else, or fewer than
        /// four characters, gives an empty string.
        /// </summary>
        private string GetFrameType(string odp)
        {
            string result = "";
            try
            {
                if (odp != null && odp != "")
                {
                    string started_frame = odp.Replace("_", "").Substring(0, 4).ToLower();
                    switch (started_frame)
                    {
                        case "aadd": result = TelbetorMeterCommandData.Timing; break;
                        case "bb88": result = TelbetorMeterCommandData.IIC_MEM_99; break;
                        case "aacc": result = TelbetorMeterCommandData.DataLogger; break;
                    }
                }
            }
            catch (Exception)
            {
                return "";
            }

            return result;
        }

        /// <summary>
        /// Example: ("a", "b", "c", "5") gives METERFOUND#a s:b v:c#COUNT:5.
        /// </summary>
        private string GetFormatMeterInfoFrame(string fotometer, string dateTime, string version, string count)
        {
            return "METERFOUND#" + fotometer + " s:" + dateTime + " v:" + version + "#COUNT:" + count;
        }

        /// <summary>
        /// Uses Mem_no unless it is 0 and Read_no is above 1, in which case Read_no is used. Mem 3
        /// with Read 9 gives 3, Mem 0 with Read 5 gives 5, and Mem 0 with Read 1 gives 0.
        /// </summary>
        private int GetMeterCounter(string Mem_no, string Read_no)
        {
            int result = 0;

            int intMem_no = GetInteger(Mem_no);
            result = intMem_no;
            int intRead_no = GetInteger(Read_no);

            if (intRead_no > 1 && intMem_no == 0)
            {
                result = intRead_no;
            }

            return result;
        }

        /// <summary>
        /// Decodes one hex status token; BitArray puts the least significant bit at index 0. Bits
        /// 0–1 pick the range level, a set bit 2 means not lux, bits 5–4–3 pick the measurement
        /// type, bit 6 is hold, and a clear bit 7 sets APO. Example: 05 has bits 0 and 2 set,
        /// giving LEVEL1, MeasurementInLux false, GEN, Hold false and APO true. A token that is not
        /// hex leaves the status as constructed.
        /// </summary>
        private TelbetorMeterStatus GetStatus(string statusString)
        {
            TelbetorMeterStatus result = new TelbetorMeterStatus();
            try
            {
                byte b = Convert.ToByte(statusString, 16);
                BitArray bit = new BitArray(new byte[] { b });

                if (bit[0] == false && bit[1] == false) result.Level = TelbetorMeterStatusLevel.LEVEL0;
                else
                if (bit[0] == true && bit[1] == false) result.Level = TelbetorMeterStatusLevel.LEVEL1;
                else
                if (bit[0] == false && bit[1] == true) result.Level = TelbetorMeterStatusLevel.LEVEL2;
                else
                if (bit[0] == true && bit[1] == true) result.Level = TelbetorMeterStatusLevel.LEVEL3;

                if (bit[2] == true) result.MeasurementInLux = false;
                else result.MeasurementInLux = true;

                // The patterns 001 and 111 (bits 5, 4, 3) match no branch and leave
                // MeasurementType as constructed.
                if (bit[5] == false && bit[4] == false && bit[3] == false) result.MeasurementType = TelbetorMeterStatusMeasurement.GEN;
                else
                if (bit[5] == false && bit[4] == true && bit[3] == false) result.MeasurementType = TelbetorMeterStatusMeasurement.PMIN;
                else
                if (bit[5] == false && bit[4] == true && bit[3] == true) result.MeasurementType = TelbetorMeterStatusMeasurement.PMAX;
                else
                if (bit[5] == true && bit[4] == false && bit[3] == false) result.MeasurementType = TelbetorMeterStatusMeasurement.MAX;
                else
                if (bit[5] == true && bit[4] == false && bit[3] == true) result.MeasurementType = TelbetorMeterStatusMeasurement.MIN;
                else
                if (bit[5] == true && bit[4] == true && bit[3] == false) result.MeasurementType = TelbetorMeterStatusMeasurement.REL;

                if (bit[6] == true) result.Hold = true;
                else result.Hold = false;

                if (bit[7] == true) result.APO = false;
                else result.APO = true;



            }
            catch (Exception)
            {

            }

            return result;
        }

        /// <summary>
        /// Decodes the second status token. In bits 1–0, 01 sets Mem and 10 sets Load, while 00 and
        /// 11 set neither; bits 3–2 pick the date type; bit 4 is Minus and bit 5 LowPower. Example:
        /// 14 has bits 2 and 4 set, giving Day and Minus true and leaving Mem and Load as
        /// constructed.
        /// </summary>
        private TelbetorMeterStatus1 GetStatus1(string statusString)
        {
            TelbetorMeterStatus1 result = new TelbetorMeterStatus1();
            try
            {
                byte b = Convert.ToByte(statusString, 16);
                BitArray bit = new BitArray(new byte[] { b });

                if (bit[1] == false && bit[0] == true) result.Mem = true;
                else
                    if (bit[1] == true && bit[0] == false) result.Load = true;

                if (bit[3] == false && bit[2] == false) result.DateType = TelbetorMeterStatus1DateType.Time;
                else
                if (bit[3] == false && bit[2] == true) result.DateType = TelbetorMeterStatus1DateType.Day;
                else
                if (bit[3] == true && bit[2] == false) result.DateType = TelbetorMeterStatus1DateType.Rate;
                else
                if (bit[3] == true && bit[2] == true) result.DateType = TelbetorMeterStatus1DateType.Year;

                if (bit[4] == false) result.Minus = false;
                else
                    result.Minus = true;

                if (bit[5] == false) result.LowPower = false;
                else
                    result.LowPower = true;

            }
            catch (Exception)
            {

            }

            return result;
        }

        /// <summary>
        /// Scales the raw reading by range level: LEVEL0 and LEVEL1 divide by 10, LEVEL2 keeps the
        /// value and LEVEL3 divides by 100. So 1234 gives 123.4, 1234 or 12.34, and any other level
        /// gives 0.
        /// </summary>
        private decimal GetValuePoint(int value, TelbetorMeterStatus status)
        {
            decimal result = new decimal(0);

            if (status.Level == TelbetorMeterStatusLevel.LEVEL0)
            {
                result = (decimal)value / 10;
            }
            else
            if (status.Level == TelbetorMeterStatusLevel.LEVEL1)
            {
                result = (decimal)value / 10;
            }
            else
            if (status.Level == TelbetorMeterStatusLevel.LEVEL2)
            {
                result = value;
            }
            else
            if (status.Level == TelbetorMeterStatusLevel.LEVEL3)
            {
                result = (decimal)value / 100;
            }

            return result;
        }

        /// <summary>
        /// On a logger reply, looks at the first 16 characters for an aa cc header and reads the
        /// size tokens 3 and 4. It returns true on every path, so the caller's flag is set after
        /// the first call whatever the command.
        /// </summary>
        private bool SetMeterFrameSize(bool isMeterFrameSizeSetted, string str, string command)
        {
            if (isMeterFrameSizeSetted == false && command == TelbetorMeterCommandData.DataLogger)
            {
                string head = str.Remove(16);
                string[] headSplit = head.Split('_');
                if (headSplit.Length > 5)
                {
                    string started_frame = headSplit[0];
                    string started_frame1 = headSplit[1];
                    string buffer_size_H = headSplit[3];
                    string buffer_size_L = headSplit[4];

                    if (started_frame.ToLower() == "aa" && started_frame1.ToLower() == "cc")
                    {
                        GetDataLoggerFrameSize(buffer_size_H, buffer_size_L);

                        return true;
                    }
                }
            }

            return true;
        }

        private void SetStatusByEvent(string statusString)
        {
            if (statusChange != null) { statusChange(statusString); }
        }

        /// <summary>
        /// Logger reads report the value derived from the byte count, memory reads report the raw
        /// byte total, and other commands report nothing. Both use percentage mode, so a memory
        /// read compares the bytes received with MemoryFlameSize.
        /// </summary>
        private void SetVisualizeProgres(string command, bool progresBar, int wholeLenght, int charCounter)
        {
            if (progresBar == true)
            {
                if (command == TelbetorMeterCommandData.DataLogger) //logger
                {
                    VisualizeProgresReadDataByEvent(charCounter, true);
                }
                else
                if (command == TelbetorMeterCommandData.IIC_MEM_99) //iicmem
                {
                    VisualizeProgresReadDataByEvent(wholeLenght, true);
                }
            }
        }

        /// <summary>
        /// With the constructor's values this gives Telbetor LXP-1.
        /// </summary>
        public string GetMeterName()
        {
            return this._meterName + " " + this._meterModel;
        }

        public Meter GetMeter()
        {
            return this;
        }

        /// <summary>
        /// The resource name uses the lower-cased meter name: MeterReader.Telbetor.telbetor.png.
        /// </summary>
        public Image GetImage()
        {
           return GetBitmapFromAssemby("MeterReader.Telbetor." + this._meterName.ToLower() + ".png");
        }
    }
}
