// The library's one short example: a caller that polls devices 1, 2 and 3 on the serial port
// named by its argument, keeps and exports their readings, writes one register, then opens the
// 4G dialog on the same port. `bash run-example.sh` runs it against the stand-in in stubs/.
using System;
using System.Collections.Generic;
using System.Linq;
using System.Threading;
using System.Windows.Forms;
using FENDARIA;

static class Program
{
    [STAThread]
    static void Main(string[] args)
    {
        var serial = new SerialManager(args[0], 9600);
        serial.Open();
        var history = new HistoryManager();
        var devices = new List<Device>();
        foreach (byte address in new byte[] { 1, 2, 3 })
            devices.Add(new Device { Address = address, Commands = { new DeviceCommand { Name = "read", FunctionCode = 0x01, TimeoutMs = 500 } } });

        var polling = new PollingManager(serial, devices);
        polling.PutDataReceived += frame =>
        {
            // The stand-in's first three registers: resistance, current and unit.
            var record = new DeviceHistoryRecord
            {
                Timestamp = DateTime.Now,
                Address = frame[0],
                RValue = frame[3] << 8 | frame[4],
                IValue = frame[5] << 8 | frame[6],
                Unit = frame[7] << 8 | frame[8]
            };
            history.Save(record);
            Console.WriteLine($"reply from device {record.Address}: R={record.RValue} I={record.IValue} Unit={record.Unit}");
        };
        polling.StartPolling();
        Thread.Sleep(5000);
        polling.StopPolling();
        foreach (var device in devices)
            Console.WriteLine($"device {device.Address}: {(device.isTimeOut ? "timed out" : "answered")}");

        bool written = polling.SendSettingCommandAsync(1, 0x0A, new byte[] { 0x00, 0x01 }).Result;
        Console.WriteLine("write register 0x0A of device 1: " + written);

        var start = DateTime.Now.AddHours(-1);
        var end = DateTime.Now;
        foreach (var r in history.GetTop100Records(start, end).Take(5))
            Console.WriteLine($"saved {r.Timestamp:HH:mm:ss.fff} device {r.Address} R={r.RValue} I={r.IValue} Unit={r.Unit}");
        history.ExportToCsv("history.csv", start, end);
        history.ExportToExcelWithConditions("history.xlsx", start, end);
        Console.WriteLine("exported history.csv and history.xlsx");

        Application.Run(new Form6(serial));
        serial.Close();
    }
}
