using System;
using System.Diagnostics;
using System.IO;
using System.IO.Ports;
using System.Threading;
using System.Windows.Forms;
using Xunit;

// The tests share the serial line's stand-ins, LanguageManager's language and the database file.
[assembly: CollectionBehavior(DisableTestParallelization = true)]

namespace FENDARIA.Tests
{
    /// <summary>
    /// Two linked pseudo-terminals from socat in place of a cable: Near for the library, Far for
    /// the device that the test plays or for DeviceStandIn. Needs the ioctl wrapper preloaded.
    /// </summary>
    public sealed class PtyPair : IDisposable
    {
        private readonly string _dir = Path.Combine(Path.GetTempPath(), "fendaria-" + Guid.NewGuid().ToString("N"));
        private readonly Process _socat;
        private Process _standIn;
        public string Near => Path.Combine(_dir, "near");
        public string Far => Path.Combine(_dir, "far");

        public PtyPair()
        {
            Directory.CreateDirectory(_dir);
            _socat = Process.Start(new ProcessStartInfo("socat", $"pty,raw,echo=0,link={Near} pty,raw,echo=0,link={Far}") { UseShellExecute = false });
            Assert.True(Until(() => File.Exists(Near) && File.Exists(Far), 5000), "socat made no pty pair");
        }

        public SerialPort OpenFar()
        {
            var port = new SerialPort(Far, 9600) { ReadTimeout = 2000 };
            port.Open();
            return port;
        }

        /// <summary>Starts DeviceStandIn on Far and waits until it listens.</summary>
        public void StartStandIn()
        {
            var listening = new ManualResetEventSlim();
            string exe = Path.Combine(AppDomain.CurrentDomain.BaseDirectory, "DeviceStandIn.exe");
            _standIn = new Process { StartInfo = new ProcessStartInfo("mono", $"\"{exe}\" {Far}") { UseShellExecute = false, RedirectStandardOutput = true } };
            _standIn.OutputDataReceived += (s, e) => { if (e.Data != null && e.Data.Contains("listening")) listening.Set(); };
            _standIn.Start();
            _standIn.BeginOutputReadLine();
            Assert.True(listening.Wait(10000), "DeviceStandIn did not start");
        }

        /// <summary>Reads count bytes from the port, however they are split.</summary>
        public static byte[] Read(SerialPort port, int count)
        {
            var data = new byte[count];
            for (int n = 0; n < count; )
                n += port.Read(data, n, count - n);
            return data;
        }

        /// <summary>Waits for the condition, running the forms' messages when pump is set.</summary>
        public static bool Until(Func<bool> condition, int milliseconds, bool pump = false)
        {
            var watch = Stopwatch.StartNew();
            while (!condition())
            {
                if (watch.ElapsedMilliseconds > milliseconds) return false;
                if (pump) Application.DoEvents();
                Thread.Sleep(10);
            }
            return true;
        }

        public void Dispose()
        {
            foreach (var process in new[] { _standIn, _socat })
            {
                if (process == null) continue;
                if (!process.HasExited) process.Kill();
                process.WaitForExit();
            }
            Directory.Delete(_dir, true);
        }
    }
}
