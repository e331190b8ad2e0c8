/*
 * Stand-in meter, not a real one: socat runs it on a pseudo-terminal (stubs/standin.sh), so the
 * library talks to it through SerialPort. It reads command bytes on stdin and writes the replies
 * that the drivers decode on stdout, built from the readings file it is given.
 *   zendevia FILE: a Zendevia L-100, lines "yy-mm-dd;hh:mm:ss;value;OFL|UFL|;type 0/1/2;
 *     type values (1: reference relative, 2: count sum min max);probe code;angle code;comment".
 *   telbetor FILE: a Telbetor LXP-1, lines "M;yy-mm-dd;hh:mm:ss;value;range level[;alarm byte]"
 *     for the memory, "L;yy-mm-dd;hh:mm:ss;step in s" opening a logger series and
 *     "V;value;range level" in it.
 * Mono's SerialPort.Read(char[]) waits for its whole count, so each short Zendevia reply is one
 * 100-char frame and the closing "!!" of a download is padded with NULs to a record's 63 chars.
 * An optional third argument changes the Zendevia's answers: "busy" answers the first I with an
 * "ON" frame, "locked" answers Q with an "ON" frame, "other" answers I and B as a device that
 * is no photometer.
 */
using System;
using System.Collections.Generic;
using System.Globalization;
using System.IO;
using System.Text;

namespace StandInMeter
{
    class Program
    {
        static Stream output;
        static string option;
        static readonly Encoding Latin1 = Encoding.GetEncoding(28591);

        static void Main(string[] args)
        {
            option = args.Length > 2 ? args[2] : "";
            string[] lines = File.ReadAllLines(args[1]);
            Stream input = Console.OpenStandardInput();
            output = Console.OpenStandardOutput();
            bool zendevia = args[0] == "zendevia";
            List<string[]> records = Readings(lines, null);
            bool afterT = false;
            bool downloadNext = false;
            int command;
            while ((command = input.ReadByte()) >= 0)
            {
                if (zendevia)
                {
                    switch ((char)command)
                    {
                        case 'I':
                        case 'B':
                            if (option == "busy" && command == 'I')
                            {
                                Send(Frame(100, '+', 0));
                            }
                            else
                            {
                                byte[] info = Frame(100, (char)3, records.Count);
                                info[10] = (byte)(option == "other" ? 0x20 : 0);
                                Send(info);
                            }
                            break;
                        case 'Q':
                            Send(Frame(100, option == "locked" ? '+' : (char)2, 0));
                            break;
                        case 'T':
                            Send(Frame(100, (char)1, 0));
                            break;
                        case 'K':
                            if (downloadNext)
                            {
                                Send(Download(records));
                            }
                            else
                            {
                                Send(Frame(100, (char)1, records.Count));
                            }
                            downloadNext = afterT;
                            break;
                    }
                    afterT = command == 'T';
                }
                else if (command == 0x11)
                {
                    Send(Timing(lines));
                }
                else if (command == 0x12)
                {
                    Send(Memory(Readings(lines, "M")));
                }
                else if (command == 0x13)
                {
                    Send(Logger(lines));
                }
            }
        }

        /// <summary>
        /// Splits the file's lines into fields, keeping those of one kind (or all when null).
        /// </summary>
        static List<string[]> Readings(string[] lines, string kind)
        {
            List<string[]> readings = new List<string[]>();
            foreach (string line in lines)
            {
                string[] fields = line.Split(';');
                if (line.Trim() != "" && !line.StartsWith("#") && (kind == null || fields[0] == kind))
                {
                    readings.Add(fields);
                }
            }
            return readings;
        }

        static void Send(byte[] reply)
        {
            output.Write(reply, 0, reply.Length);
            output.Flush();
        }

        #region Zendevia

        /// <summary>
        /// A "%%" frame of the given length and type ending in "##": a photometer with the serial
        /// at 30, the version at 47 and the record count x 64 as a little-endian word at 14-15.
        /// </summary>
        static byte[] Frame(int length, char type, int count)
        {
            byte[] frame = new byte[length];
            Latin1.GetBytes("%%" + type).CopyTo(frame, 0);
            BitConverter.GetBytes((short)(count * 64)).CopyTo(frame, 14);
            Latin1.GetBytes("SN-L100-000012345").CopyTo(frame, 30);
            Latin1.GetBytes("v1.0.3").CopyTo(frame, 47);
            Latin1.GetBytes("##").CopyTo(frame, length - 2);
            return frame;
        }

        /// <summary>
        /// The download: a 106-char type-3 header, "!!", one 63-char record a reading, "!!".
        /// </summary>
        static byte[] Download(List<string[]> records)
        {
            MemoryStream download = new MemoryStream();
            download.Write(Frame(106, (char)3, records.Count), 0, 106);
            download.Write(Latin1.GetBytes("!!"), 0, 2);
            foreach (string[] fields in records)
            {
                download.Write(Record(fields), 0, 63);
            }
            byte[] end = new byte[63];
            end[0] = end[1] = (byte)'!';
            download.Write(end, 0, end.Length);
            return download.ToArray();
        }

        /// <summary>
        /// One record: type bits at 2, probe code at 4, angle in the high nibble of 6, BCD time at
        /// 17-19 and date at 20-22 (seconds and days first), the value at 23, the OFL code at 28,
        /// the type's values at 29-44 and the comment in code page 1250 at 45.
        /// </summary>
        static byte[] Record(string[] fields)
        {
            byte[] record = new byte[63];
            record[0] = record[1] = (byte)'%';
            int type = int.Parse(fields[4]);
            record[2] = (byte)(type == 1 ? 0x04 : type == 2 ? 0x08 : 0);
            record[4] = byte.Parse(fields[6]);
            record[6] = (byte)(byte.Parse(fields[7]) << 4);
            string[] time = fields[1].Split(':');
            string[] date = fields[0].Split('-');
            for (int i = 0; i < 3; i++)
            {
                record[19 - i] = Bcd(time[i]);
                record[22 - i] = Bcd(date[i]);
            }
            Single(fields[2]).CopyTo(record, 23);
            record[28] = (byte)(fields[3] == "UFL" ? 10 : fields[3] == "OFL" ? 20 : 0);
            string[] values = fields[5].Split(new char[] { ' ' }, StringSplitOptions.RemoveEmptyEntries);
            if (type == 1)
            {
                Single(values[0]).CopyTo(record, 30);
                Single(values[1]).CopyTo(record, 34);
            }
            else if (type == 2)
            {
                BitConverter.GetBytes(int.Parse(values[0])).CopyTo(record, 29);
                for (int i = 1; i < 4; i++)
                {
                    Single(values[i]).CopyTo(record, 29 + 4 * i);
                }
            }
            byte[] comment = Encoding.GetEncoding(1250).GetBytes(fields[8]);
            Array.Copy(comment, 0, record, 45, Math.Min(comment.Length, 16));
            record[61] = record[62] = (byte)'#';
            return record;
        }

        static byte[] Single(string value)
        {
            return BitConverter.GetBytes(float.Parse(value, CultureInfo.InvariantCulture));
        }

        #endregion

        #region Telbetor

        /// <summary>
        /// A decimal number of two digits written as a BCD byte, as the meter keeps its dates.
        /// </summary>
        static byte Bcd(string digits)
        {
            int value = int.Parse(digits);
            return (byte)((value / 10) * 16 + value % 10);
        }

        /// <summary>
        /// A value scaled by its range level (0 and 1: x10, 2: x1, 3: x100) as two base-100 bytes.
        /// </summary>
        static byte[] Value(string value, int level)
        {
            int scale = level == 2 ? 1 : level == 3 ? 100 : 10;
            int raw = (int)Math.Round(decimal.Parse(value, CultureInfo.InvariantCulture) * scale);
            return new byte[] { (byte)(raw / 100), (byte)(raw % 100) };
        }

        /// <summary>
        /// Year, a spare byte, month, day, hour, minute and second, all BCD.
        /// </summary>
        static byte[] DateTimeBytes(string date, string time)
        {
            string[] d = date.Split('-');
            string[] t = time.Split(':');
            return new byte[] { Bcd(d[0]), 0, Bcd(d[1]), Bcd(d[2]), Bcd(t[0]), Bcd(t[1]), Bcd(t[2]) };
        }

        /// <summary>
        /// The timing frame: aa dd, a spare byte, the clock, the day's counter, the last value with
        /// its status bytes, then the memory count at 16 and the logger's read count at 17.
        /// </summary>
        static byte[] Timing(string[] lines)
        {
            List<string[]> memory = Readings(lines, "M");
            MemoryStream frame = new MemoryStream();
            frame.Write(new byte[] { 0xaa, 0xdd, 0 }, 0, 3);
            frame.Write(DateTimeBytes(DateTime.Now.ToString("yy-MM-dd"), DateTime.Now.ToString("HH:mm:ss")), 0, 7);
            frame.Write(new byte[] { 0, (byte)memory.Count }, 0, 2);
            string[] last = memory.Count > 0 ? memory[memory.Count - 1] : new string[] { "M", "", "", "0", "1" };
            frame.Write(Value(last[3], int.Parse(last[4])), 0, 2);
            frame.Write(new byte[] { Status(last[4]), 0x01, (byte)memory.Count, (byte)Readings(lines, "V").Count, 0 }, 0, 5);
            return frame.ToArray();
        }

        /// <summary>
        /// The status byte: the range level in bits 0-1, bit 7 set (auto power-off disabled).
        /// </summary>
        static byte Status(string level)
        {
            return (byte)(0x80 | int.Parse(level));
        }

        /// <summary>
        /// The memory dump: 1352 bytes of 13-byte slots starting bb 88 00. A slot holds the
        /// sequence pair, the alarm byte, the date and time, a counter and the value; the status
        /// pair that TelbetorMeter reads with it is the next slot's first two bytes. The slots
        /// after the last record stay empty.
        /// </summary>
        static byte[] Memory(List<string[]> memory)
        {
            byte[] frame = new byte[1352];
            frame[0] = 0xbb;
            frame[1] = 0x88;
            for (int n = 0; n < memory.Count && n < 103; n++)
            {
                int slot = 13 * n;
                frame[slot + 2] = (byte)(memory[n].Length > 5 ? int.Parse(memory[n][5]) : 0);
                DateTimeBytes(memory[n][1], memory[n][2]).CopyTo(frame, slot + 3);
                frame[slot + 10] = (byte)(n + 1);
                Value(memory[n][3], int.Parse(memory[n][4])).CopyTo(frame, slot + 11);
                frame[slot + 13] = Status(memory[n][4]);
                frame[slot + 14] = 0x01;
            }
            return frame;
        }

        /// <summary>
        /// The logger frame: aa cc, a header with its size word (length + 1100, base 100), then
        /// each series: aa 56, a spare byte, the step (BCD seconds), two spare bytes, the start
        /// date and time, and value, value, status for each reading.
        /// </summary>
        static byte[] Logger(string[] lines)
        {
            MemoryStream series = new MemoryStream();
            foreach (string[] fields in Readings(lines, null))
            {
                if (fields[0] == "L")
                {
                    series.Write(new byte[] { 0xaa, 0x56, 0, Bcd(fields[3]), 0, 0 }, 0, 6);
                    series.Write(DateTimeBytes(fields[1], fields[2]), 0, 7);
                }
                else if (fields[0] == "V")
                {
                    series.Write(Value(fields[1], int.Parse(fields[2])), 0, 2);
                    series.WriteByte(Status(fields[2]));
                }
            }
            int size = (int)series.Length + 7 + 1100;
            byte[] header = new byte[] { 0xaa, 0xcc, 0, (byte)(size / 100), (byte)(size % 100), 0, 0 };
            MemoryStream frame = new MemoryStream();
            frame.Write(header, 0, header.Length);
            series.WriteTo(frame);
            return frame.ToArray();
        }

        #endregion
    }
}
