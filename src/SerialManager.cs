/*
 * Wraps one SerialPort and reads it on a background thread of its own, passing each chunk it reads
 * to DataReceived on that thread, not the UI thread. Open opens the port, starts the loop, then
 * raises PortStatusChanged(true). Close clears the flag, waits for the loop, closes the port and
 * raises false.
 */
using System;
using System.IO.Ports;
using System.Threading;

namespace FENDARIA
{
    /// <summary>
    /// 串口管理：打开、关闭串口，并在自己的读线程上读取数据，每读到一块数据触发 DataReceived。
    /// Mono 的 SerialPort 不触发它自己的 DataReceived 事件，所以这里自己读。
    /// </summary>
    public class SerialManager
    {
        public SerialPort Port { get; }
        public bool IsOpen => Port.IsOpen;

        // 收到的数据块
        public event Action<byte[]> DataReceived;
        // 串口打开为 true，关闭为 false
        public event Action<bool> PortStatusChanged;

        private Thread _readThread;
        /// <summary>
        /// Volatile so the read thread sees Close clearing the flag without a lock.
        /// </summary>
        private volatile bool _reading;

        public SerialManager(string portName, int baudRate)
        {
            // The 50 ms read timeout bounds each blocking Read, so ReadLoop rechecks _reading
            // about every 50 ms on a quiet line.
            Port = new SerialPort(portName, baudRate) { ReadTimeout = 50 };
        }

        public void Open()
        {
            Port.Open();
            _reading = true;
            _readThread = new Thread(ReadLoop) { IsBackground = true };
            _readThread.Start();
            PortStatusChanged?.Invoke(true);
        }

        public void Close()
        {
            _reading = false;
            // 读线程在 ReadTimeout 内退出；限时等待，以免它正等待界面线程时互相等待
            if (_readThread != null && _readThread != Thread.CurrentThread)
                _readThread.Join(1000);
            _readThread = null;
            Port.Close();
            PortStatusChanged?.Invoke(false);
        }

        private void ReadLoop()
        {
            byte[] buffer = new byte[1024];
            while (_reading)
            {
                int count;
                try
                {
                    count = Port.Read(buffer, 0, buffer.Length);
                }
                catch (TimeoutException)
                {
                    // A timeout only means no data arrived; loop to recheck _reading.
                    continue;
                }
                catch (Exception ex)
                {
                    Console.WriteLine("串口读取异常：" + ex.Message);
                    // Any other error ends the thread for good; reading only resumes when Open
                    // starts a new thread.
                    return;
                }
                if (count <= 0) continue;
                byte[] chunk = new byte[count];
                // Copies only the bytes read, so each subscriber gets an array the next Read
                // cannot overwrite.
                Array.Copy(buffer, chunk, count);
                DataReceived?.Invoke(chunk);
            }
        }
    }
}
