// Stands in for the amplifier: a plain stand-in so the program and its tests have something
// to talk to. It is not the real device and knows only the few commands the program sends.
//
// Usage: AmpStandIn [port]   (default 49152; listens on 127.0.0.1, one client at a time)
//
// Framing (see src/Device/ConnectionManager.cs and Commands/DeviceCommandBase.cs): the program
// ends every command with a single LF ("\n", no CR) and splits what it receives on LF only, so
// every reply here is one line ending in "\n". A stray CR before the LF is ignored on input.
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Net;
using System.Net.Sockets;
using System.Text;

namespace AmpStandIn
{
    public static class Program
    {
        // Values kept across connections for as long as the stand-in runs.
        static readonly Dictionary<string, string> HmiValues = new Dictionary<string, string>();
        static string Levels = "FCFCFCFCFCFCFCFC";   // eight channels at 0 dB (level 207 = 0xCF, nibble-swapped)
        static string IpAddress = "127.0.0.1";
        static string MacAddress = "00:1A:2B:3C:4D:5E";

        public static int Main(string[] args)
        {
            int port = 49152;
            if (args.Length > 0 && !int.TryParse(args[0], out port))
            {
                Console.Error.WriteLine("usage: AmpStandIn [port]");
                return 2;
            }

            var listener = new TcpListener(IPAddress.Loopback, port);
            listener.Start();
            Console.WriteLine("AmpStandIn listening on 127.0.0.1:{0}", port);

            while (true)
            {
                using (var client = listener.AcceptTcpClient())
                {
                    Console.WriteLine("client connected");
                    try { Serve(client); }
                    catch (IOException) { }
                    catch (SocketException) { }
                    Console.WriteLine("client disconnected");
                }
            }
        }

        static void Serve(TcpClient client)
        {
            var stream = client.GetStream();
            var reader = new StreamReader(stream, new UTF8Encoding(false));
            string line;
            // ReadLine splits on LF (and CR/CRLF), which covers the program's "\n" framing.
            while ((line = reader.ReadLine()) != null)
            {
                line = line.Replace("\0", "");
                Console.WriteLine("< {0}", line);
                if (line == "7") return;    // disconnect command

                foreach (var reply in Answer(line))
                {
                    Console.WriteLine("> {0}", reply);
                    var bytes = Encoding.ASCII.GetBytes(reply + "\n");
                    stream.Write(bytes, 0, bytes.Length);
                }
            }
        }

        static IEnumerable<string> Answer(string line)
        {
            if (line.StartsWith("10") && line.Length > 2)            // HMI read: 10<name>[ <args>]
            {
                var words = Words(line.Substring(2));
                string value;
                if (!HmiValues.TryGetValue(string.Join(" ", words), out value)) value = "0";
                return new[] { HmiLine(words[0], words.Skip(1).ToArray(), value) };
            }
            if (line.StartsWith("11") && line.Length > 2)            // HMI set: 11<name>[ <args>] <value>
            {
                var words = Words(line.Substring(2));
                if (words.Length >= 2)
                    HmiValues[string.Join(" ", words.Take(words.Length - 1))] = words[words.Length - 1];
                return Array.Empty<string>();
            }
            if (line.StartsWith("2 1 80 "))                          // levels: 2 1 80 018 0F<16 hex>
            {
                var data = Words(line).Last();
                if (data.Length == 18 && data.StartsWith("0F") && IsHex(data))
                    Levels = data.Substring(2).ToUpperInvariant();
                return Array.Empty<string>();
            }
            switch (line)
            {
                case "9004": return new[] { StatusLine(), SignalLine(), "8 30F" + Levels };
                case "9001": return new[] { "9001" + IpAddress };
                case "9002": return new[] { "9002" + MacAddress };
            }
            if (line.StartsWith("9003"))                             // set ip: 9003a b c d
            {
                var parts = Words(line.Substring(4));
                if (parts.Length == 4) IpAddress = string.Join(".", parts);
            }
            return Array.Empty<string>();
        }

        // HmiResponse columns: 0 '1' | 1-24 name | 25 argument count | 26-35 argument 1 |
        // 36-45 argument 2 | 46-48 length | 49 blank | 50.. data. "Length" is where the data
        // ends in the line, i.e. 50 + data length (the parser takes Length - 50 characters).
        static string HmiLine(string name, string[] args, string value)
        {
            if (value.Length > 150) value = value.Substring(0, 150);    // parser ignores Length > 200
            var sb = new StringBuilder("1");
            sb.Append(Fit(name, 24));
            sb.Append(Math.Min(args.Length, 9));
            sb.Append(Fit(args.Length > 0 ? args[0] : "", 10));
            sb.Append(Fit(args.Length > 1 ? args[1] : "", 10));
            sb.Append((50 + value.Length).ToString("000"));
            sb.Append(' ');
            sb.Append(value);
            return sb.ToString();
        }

        // DeviceStatusResponse reads the text after "8 2": [0] active-module nibble ("F" -> 0xF0,
        // all four), [1..12] six power bytes stored pair-swapped, [13] and [14] fault nibbles,
        // then per module two pair-swapped temperature characters and four status digits.
        static string StatusLine()
        {
            // After unswapping: 5 V, 15 V, Vcc, model option, unused, amplifier temperature + 10.
            string power = "8F" + "8F" + "64" + "01" + "00" + "2D";   // 5.0 V, 15.0 V, 27.05 V (option 1), 35 C
            var sb = new StringBuilder("8 2F");
            sb.Append(Swap(power));
            sb.Append('0');          // no over-voltage, over-current, local/remote or RS-485 faults
            sb.Append('1');          // standby bit 1: the program shows the standby lamp off
            for (int i = 0; i < 4; i++)
            {
                sb.Append(Swap((40 + i + 10).ToString("X2")));         // module temperature 40..43 C
                sb.Append("0000");                                     // no DC/clip/short/HPF/mute/bridge
            }
            return sb.ToString();
        }

        // SignalResponse: "8 1", two hex length characters, then that many characters that the
        // parser pair-swaps. In the swapped text: the active-module mask (F0), then for module i
        // 16 hex characters at 2 + 16*i: input 1 pre, input 1 post, output 1 current, output 1
        // voltage, input 2 pre, input 2 post, output 2 current, output 2 voltage (one byte each).
        static string SignalLine()
        {
            var plain = new StringBuilder("F0");
            byte[] channel = { 0xA0, 0x80, 0x20, 0x40, 0x90, 0x70, 0x18, 0x38 };
            for (int i = 0; i < 4; i++)
                foreach (var b in channel) plain.Append((b + i).ToString("X2"));
            var data = Swap(plain.ToString());
            return "8 1" + data.Length.ToString("X2") + data;
        }

        static string[] Words(string s) =>
            s.Split(new[] { ' ' }, StringSplitOptions.RemoveEmptyEntries);

        static string Fit(string s, int width) =>
            s.Length > width ? s.Substring(0, width) : s.PadRight(width);

        static bool IsHex(string s) =>
            s.All(c => Uri.IsHexDigit(c));

        // Swaps each adjacent character pair ("ABCD" -> "BADC"), the inverse of the parsers' SwapBytes.
        static string Swap(string s)
        {
            var c = s.ToCharArray();
            for (int i = 0; i + 1 < c.Length; i += 2) { var t = c[i]; c[i] = c[i + 1]; c[i + 1] = t; }
            return new string(c);
        }
    }
}
