// Stand-in for the devices on the serial line: it is not the real hardware, only enough of it
// for the library to run against. It opens one end of a pty pair and answers as Modbus RTU
// slaves (function 03 and 06, 256 holding registers each, register r starting at address x 100 + r)
// and as the 4G module (dst= and User/Pwd lines, ending CR LF).
// Usage: mono DeviceStandIn.exe PORT [ADDRESS ...]   (addresses default to 1 and 2)
using System;
using System.Collections.Generic;
using System.IO.Ports;
using System.Linq;
using System.Text;

static class Program
{
    static readonly Dictionary<byte, ushort[]> Registers = new Dictionary<byte, ushort[]>();
    static string host = "localhost", port = "5000", minutes = "30", user = "admin", pwd = "admin123";

    static void Main(string[] args)
    {
        var addresses = args.Length > 1 ? args.Skip(1).Select(byte.Parse) : new byte[] { 1, 2 };
        foreach (byte addr in addresses)
            Registers[addr] = Enumerable.Range(0, 256).Select(r => (ushort)(addr * 100 + r)).ToArray();

        var serial = new SerialPort(args[0], 9600) { ReadTimeout = 100 };
        serial.Open();
        Console.WriteLine("[stand-in] listening on " + args[0] + " for " + string.Join(",", Registers.Keys));
        var buffer = new List<byte>();
        var chunk = new byte[256];
        while (true)
        {
            try
            {
                int n = serial.Read(chunk, 0, chunk.Length);
                buffer.AddRange(chunk.Take(n));
            }
            catch (TimeoutException)
            {
                // A silent line ends a frame: what is left unanswered is dropped.
                buffer.Clear();
                continue;
            }
            while (Take(buffer, out byte[] reply))
            {
                if (reply == null) continue;
                Console.WriteLine("[stand-in] answer " + BitConverter.ToString(reply));
                serial.Write(reply, 0, reply.Length);
            }
        }
    }

    // Takes one whole request off the buffer, false when there is none yet; reply is its answer,
    // null for none.
    static bool Take(List<byte> buffer, out byte[] reply)
    {
        reply = null;
        if (buffer.Count == 0) return false;
        if (Registers.ContainsKey(buffer[0]))
        {
            if (buffer.Count < 8) return false;
            byte[] frame = buffer.Take(8).ToArray();
            if (Crc(frame, 6) == (frame[6] | frame[7] << 8))
            {
                buffer.RemoveRange(0, 8);
                reply = Modbus(frame);
                return true;
            }
        }
        int lf = buffer.IndexOf(0x0A);
        if (lf < 0) return false;
        string line = Encoding.UTF8.GetString(buffer.Take(lf + 1).ToArray()).Trim();
        buffer.RemoveRange(0, lf + 1);
        reply = Module(line);
        return true;
    }

    static byte[] Modbus(byte[] frame)
    {
        ushort[] regs = Registers[frame[0]];
        int reg = frame[2] << 8 | frame[3], value = frame[4] << 8 | frame[5];
        if (frame[1] == 0x06 && reg < regs.Length)
        {
            regs[reg] = (ushort)value;
            return frame;
        }
        if (frame[1] != 0x03 || value == 0 || reg + value > regs.Length) return null;
        var reply = new List<byte> { frame[0], 0x03, (byte)(2 * value) };
        for (int r = reg; r < reg + value; r++)
            reply.AddRange(new[] { (byte)(regs[r] >> 8), (byte)regs[r] });
        reply.AddRange(new byte[2]);
        return WithCrc(reply.ToArray());
    }

    static byte[] Module(string line)
    {
        Console.WriteLine("[stand-in] line " + line);
        string answer = null;
        if (line == "get dst=?")
            answer = $"dst=86-99,{host},{port},{minutes}";
        else if (line == "get user=")
            answer = $"User:\"{user}\",Pwd:\"{pwd}\"";
        else if (line.StartsWith("dst=86-99,") && line.Split(',').Length == 4)
        {
            string[] parts = line.Split(',');
            host = parts[1]; port = parts[2]; minutes = parts[3];
            answer = "OK";
        }
        else if (line.StartsWith("User/Pwd:\"") && line.Split('"').Length == 7)
        {
            string[] parts = line.Split('"');
            user = parts[1]; pwd = parts[5];
            answer = "OK";
        }
        return answer == null ? null : Encoding.UTF8.GetBytes(answer + "\r\n");
    }

    static byte[] WithCrc(byte[] frame)
    {
        ushort crc = Crc(frame, frame.Length - 2);
        frame[frame.Length - 2] = (byte)crc;
        frame[frame.Length - 1] = (byte)(crc >> 8);
        return frame;
    }

    static ushort Crc(byte[] data, int length)
    {
        ushort crc = 0xFFFF;
        for (int i = 0; i < length; i++)
        {
            crc ^= data[i];
            for (int j = 0; j < 8; j++)
                crc = (ushort)((crc & 1) != 0 ? (crc >> 1) ^ 0xA001 : crc >> 1);
        }
        return crc;
    }
}
