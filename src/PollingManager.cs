/*
 * Runs a round-robin Modbus poll over a serial port. A background task sends a read frame for the
 * current command to each device in turn, waits for OnSerialDataReceived to flag a reply from that
 * device, then advances to the next device, and after each full round to the next command, padding
 * a round to at least one second. Incoming bytes go into a per-address buffer, are cut into
 * CRC-checked frames and raised through PutDataReceived; during a setting command they complete a
 * TaskCompletionSource instead. SendSettingCommandAsync stops polling, sends one frame, waits for
 * its reply or a timeout, and leaves polling stopped.
 */
using System;
using System.Collections.Generic;
using System.IO.Ports;
using System.Linq;
using System.Threading;
using System.Threading.Tasks;


namespace FENDARIA
{
    public class PollingManager
    {
        private SerialManager _serial;
        private List<Device> _devices;
        private bool _running = false;
        /// <summary>
        /// Set by OnSerialDataReceived when a frame from the polled device arrives; consumed and
        /// cleared by WaitForResponseAsync.
        /// </summary>
        private bool _lastResponseReceived = false;
        /// <summary>
        /// While true, the poll loop idles in 50 ms steps and received frames are routed to the
        /// setting-response path.
        /// </summary>
        private bool _isSetting = false;
        /// <summary>
        /// Index into _devices; OnSerialDataReceived also uses it to pick which buffer incoming
        /// bytes go to.
        /// </summary>
        private int _deviceIndex = 0; // 当前轮询设备
        private int _commandIndex = 0; // 当前轮询命令

        private Task _pollingTask = null;
        private CancellationTokenSource _cts = null;

        /// <summary>
        /// Unix milliseconds at the start and end of a full device round, used by MoveNextAsync for
        /// pacing.
        /// </summary>
        private long start = 0;
        private long end = 0;

        /// <summary>
        /// Completed by OnSerialDataReceived with true or false when a matching setting reply
        /// arrives.
        /// </summary>
        private TaskCompletionSource<bool> _settingResponseTcs;

        // 设置命令发送的地址、功能码、寄存器
        private byte[] sendTypeBytes;

        // 下位机轮询过程回调数据
        public event Action<byte[]> PutDataReceived;

        /// <summary>
        /// Raised with the device's Address, not its list index, right after a poll frame is
        /// written.
        /// </summary>
        public event Action<int> putCurrentDeviceIndex;

        // 全局锁对象
        private readonly object _lock = new object();

        // 增加每个设备的接收缓冲区
        private Dictionary<byte, List<byte>> _deviceBuffers = new Dictionary<byte, List<byte>>();

        /// <summary>
        /// Tracks whether OnSerialDataReceived is attached to the serial port, so the attach and
        /// detach paths here never add it twice.
        /// </summary>
        private bool _isDataReceivedHandlerBound = false;

        /// <summary>
        /// 供界面显示
        /// </summary>
        public int CurrentDeviceIndex => _deviceIndex;
        public int CurrentCommandIndex => _commandIndex;
        public bool IsRunning => _running;

        /// <summary>
        /// Each device Address gets its own empty buffer; devices sharing an address share one
        /// buffer.
        /// </summary>
        public PollingManager(SerialManager serial, List<Device> devices)
        {
            _serial = serial;
            _devices = devices;

            foreach(Device dev in _devices)
            {
                _deviceBuffers[dev.Address] = new List<byte>();
            }       
        }

        /// <summary>
        /// 开启轮询方法
        /// </summary>
        public void StartPolling()
        {
            lock (_lock)
            {
                // A second start is ignored while polling runs or while the previous task has not
                // finished.
                if (_running || (_pollingTask != null && !_pollingTask.IsCompleted))
                    return;
                _running = true;
                _lastResponseReceived = false;
                _cts = new CancellationTokenSource();
                // Every start begins with the first device and the first command.
                _deviceIndex = 0;
                _commandIndex = 0;

                _pollingTask = Task.Run(async () =>
                {
                    try
                    {
                        // The handler is attached inside the task.
                        if (!_isDataReceivedHandlerBound)
                        {
                            // 使用全局方法统一绑定数据接收事件
                            _serial.DataReceived += OnSerialDataReceived;
                            _isDataReceivedHandlerBound = true;
                        }
                        // The loop ends when _running is cleared, the port closes or the token is
                        // cancelled.
                        while (_running && _serial.IsOpen && !_cts.Token.IsCancellationRequested)
                        {
                            if (_isSetting)
                            {
                                // 如果正在设置，暂停轮询
                                await Task.Delay(50);
                                continue;
                            }
                            // 记录开始轮询的时间
                            if (_deviceIndex == 0) start = DateTimeOffset.UtcNow.ToUnixTimeMilliseconds();

                            // Commands is indexed by _commandIndex, which MoveNextAsync wraps by
                            // the first device's command count, so every device needs at least
                            // that many commands.
                            Device device = _devices[_deviceIndex];
                            DeviceCommand command = device.Commands[_commandIndex];
                            // BuildCommandFrame always builds a function-03 read, whatever the
                            // command's FunctionCode means.
                            byte[] frame = BuildCommandFrame(device.Address, command.FunctionCode);

                            Console.WriteLine($"轮询发送内容：{BitConverter.ToString(frame).Replace("-", " ")}，发送时间：{DateTime.Now:HH: mm: ss.fff}");
                            // A failed write skips the wait and moves straight on to the next
                            // device.
                            bool sendResult = true;
                            try
                            {
                                _serial.Port.Write(frame, 0, frame.Length);
                            }
                            catch (Exception ex)
                            {
                                Console.WriteLine("轮询发送异常：" + ex.ToString());
                                sendResult = false;
                            }

                            if (sendResult)
                            {
                                //方便UI界面取当前轮询的设备地址
                                putCurrentDeviceIndex?.Invoke(device.Address);

                                // 等待响应的超时时间使用command.TimeoutMs
                                bool received = await WaitForResponseAsync(command.TimeoutMs);

                                // Timed-out devices are flagged through isTimeOut and are still
                                // polled on the next round.
                                if (!received)
                                {
                                    Console.WriteLine($"超时: 设备{device.Address:X2} 指令{command.Name} {DateTime.Now:HH: mm: ss.fff}");
                                    device.isTimeOut = true;
                                }
                                else
                                {
                                    device.isTimeOut = false;
                                    command.LastTime = DateTime.Now;
                                    // After a reply the loop waits another TimeoutMs before the
                                    // next device, so each answered device takes its reply time
                                    // plus TimeoutMs.
                                    await Task.Delay(command.TimeoutMs);
                                }
                            }
                            // Advances even after a timeout or failed write, so one silent device
                            // does not stall the round.
                            await MoveNextAsync();
                        }
                    }
                    catch (Exception ex)
                    {
                        Console.WriteLine("轮询线程异常：" + ex.ToString());
                    }
                    finally
                    {
                        // However the loop ends, polling counts as stopped and may start again.
                        _running = false;
                    }
                }, _cts.Token);
            }
        }

        /// <summary>
        /// 关闭轮询方法（同步）
        /// </summary>
        public void StopPolling()
        {
            // Blocks the caller until the polling task has ended.
            Task oldTask = null;
            // 加锁修改运行状态并获取当前任务
            lock (_lock)
            {
                // Nothing to stop when polling is not running and there is no task.
                if (!_running && _pollingTask == null)
                    return;
                _running = false;
                // Cancelling the token ends the loop at its next condition check, while _running =
                // false also ends any WaitForResponseAsync early.
                _cts?.Cancel();
                oldTask = _pollingTask;
            }

            // 等待旧任务结束
            if (oldTask != null && !oldTask.IsCompleted)
            {
                try
                {
                    // The task catches its own exceptions; Wait rethrows anything else wrapped in
                    // AggregateException, which is logged here.
                    oldTask.Wait(); // 同步阻塞等待任务结束
                }
                catch (Exception ex)
                {
                    Console.WriteLine("原关闭轮询方法-等待就任务退出时异常" + ex?.ToString());
                }
            }

            // 清理资源
            lock (_lock)
            {
                // Clearing the task and token source lets StartPolling run again.
                _pollingTask = null;
                _cts = null;
            }

            // Detaches the receive handler, so frames arriving later are not buffered until it is
            // bound again.
            if (_isDataReceivedHandlerBound)
            {
                _serial.DataReceived -= OnSerialDataReceived;
                _isDataReceivedHandlerBound = false;
            }

            Console.WriteLine("原停止轮询方法 -轮询已完全停止");
        }

        /// <summary>
        /// 关闭轮询方法（异步）
        /// </summary>
        public async Task StopPollingAsync()
        {
            // Same sequence as StopPolling but awaits the task instead of blocking.
            Task oldTask;

            // 加锁修改运行状态并获取当前任务
            lock (_lock)
            {
                if (!_running && _pollingTask == null)
                    return;
                _running = false;
                _cts?.Cancel();
                oldTask = _pollingTask;
            }

            // 无锁等待旧任务结束
            try
            {
                if (oldTask != null)
                    await oldTask;
            }
            catch (Exception ex)
            {
                Console.WriteLine("等待就任务退出时异常" + ex?.ToString());
            }

            // 清理资源
            lock (_lock)
            {
                _pollingTask = null;
                _cts = null;
            }

            if (_isDataReceivedHandlerBound)
            {
                _serial.DataReceived -= OnSerialDataReceived;
                _isDataReceivedHandlerBound = false;
            }

            Console.WriteLine("轮询已完全停止");
        }



        /// <summary>
        /// 轮询过程状态，首先调用轮询设备列表，再调用命令集合
        /// </summary>
        private async Task MoveNextAsync()
        {
            // 先设备轮询，后下位机/读数据设置，完成一套命令之后，轮询不同的设备
            _deviceIndex++; //先让设备状态自增1
            // e.g. with 3 devices, index 2 becomes 3 and wraps to 0, which also advances the
            // command index.
            if (_deviceIndex >= _devices.Count)
            {
                _deviceIndex = 0;
                _commandIndex++;

                // 记录当前轮询一轮所用时间
                end = DateTimeOffset.UtcNow.ToUnixTimeMilliseconds();
                // 设备间隔时间（ms）
                long duration = end - start;
                // Pads each full round to 1000 ms: a round of 650 ms waits another 350 ms, and a
                // round of 1000 ms or more waits nothing.
                int deviceInterval = 1000;
                //计算轮询间隔时间和实际执行时间差，补充延迟时间
                if (duration < deviceInterval)
                {
                    await Task.Delay((int)(deviceInterval - duration));
                }

                // The wrap bound is the first device's command count, shared by all devices.
                if (_commandIndex >= _devices[0].Commands.Count)
                {
                    _commandIndex = 0;
                }
            }
        }

        /// <summary>
        /// 添加接收数据的回调方法，解析帧数据（按设备分包）
        /// </summary>
        public void OnSerialDataReceived(byte[] response)
        {
            // The whole handler runs under _lock, so buffer changes and the response flag never
            // interleave with WaitForResponseAsync or setting-command bookkeeping.
            lock (_lock)
            {
                // Bytes go to the buffer of the currently polled device; a late reply from an
                // earlier device lands here and is dropped by the address check below.
                byte address = _devices[_deviceIndex].Address;
                var buffer = _deviceBuffers[address];
                buffer.AddRange(response);

                // 尝试解析所有完整帧
                while (TryExtractFrame(buffer, out byte[] frame))
                {
                    // 1. 如果在等待设置响应，校验帧后完成 TCS
                    if (_isSetting
                        && _settingResponseTcs != null
                        && !_settingResponseTcs.Task.IsCompleted
                        )
                    {
                        // Frames are first revalidated by TryParseResponse, which also yields the
                        // payload used below.
                        if (ModbusResponseParser.TryParseResponse(frame, out byte parsedAddr, out byte[] data))
                        {
                            // A 06 echo succeeds when address, function and register low byte
                            // match the frame that was sent.
                            if (frame[1] == 0x06 && frame[1] == sendTypeBytes[1] && frame[0] == sendTypeBytes[0] && frame[3] == sendTypeBytes[2])
                            {
                                _settingResponseTcs.SetResult(true);
                            }
                            else if(frame[1] == 0x03 && frame[1] == sendTypeBytes[1] && frame[0] == sendTypeBytes[0])
                            {
                                // For 03 reads of registers 0x0A or 0x0B, payload 00 01 completes
                                // with true and 00 00 with false; any other payload leaves the
                                // wait running until timeout.
                                if(sendTypeBytes[2] == 0x0a || sendTypeBytes[2] == 0x0b)
                                {
                                    if(data.Length>=2)
                                    {
                                        if (data[0] == 0x00 && data[1] == 0x01)
                                            _settingResponseTcs.SetResult(true);
                                        else if(data[0] == 0x00 && data[1] == 0x00)
                                            _settingResponseTcs.SetResult(false);
                                    }
                                    
                                }
                            }
                          
                        }
                    }
                    // 2. 否则按轮询响应处理
                    else 
                    {
                        // While polling, only a frame whose address equals the polled device is
                        // flagged and raised.
                        if (_running)
                        {
                            Console.WriteLine("当前发送的设备地址：" + address.ToString());
                            Console.WriteLine("当前接收到的设备地址：" + frame[0].ToString());

                            if (address == frame[0])
                            {
                                _lastResponseReceived = true;
                                Console.WriteLine("开启轮询时-提取完整且格式正确的报文：" + BitConverter.ToString(frame).Replace("-", " "));
                                PutDataReceived?.Invoke(frame);
                            }
                        }
                        else
                        {
                            // When polling is stopped, every extracted frame is flagged and raised
                            // regardless of address.
                            _lastResponseReceived = true;
                            Console.WriteLine("关闭轮询时-提取完整且格式正确的报文：" + BitConverter.ToString(frame).Replace("-", " "));
                            PutDataReceived?.Invoke(frame);
                        }
                    }
                }
                
            }
        }

        /// <summary>
        /// 增加_running状态检查，超时计数使用_running驱动
        /// </summary>
        /// <param name="timeoutMs"></param>
        /// <returns></returns>
        private async Task<bool> WaitForResponseAsync(int timeoutMs)
        {
            int waited = 0;
            // Checks every 20 ms, e.g. a 500 ms timeout allows up to 25 checks; a cleared _running
            // ends the wait early with false.
            while (waited < timeoutMs && _running)
            {
                var flag = false;
                lock (_lock)
                {
                    if (_lastResponseReceived)
                    {
                        // Clearing the flag makes one reply satisfy exactly one wait.
                        _lastResponseReceived = false;
                        flag = true;
                    }
                }
                if (flag) return true;
                await Task.Delay(20);
                waited += 20;
            }

            return false;
        }

        /// <summary>
        /// 生成命令帧
        /// </summary>
        /// <param name="addr">设备地址</param>
        /// <param name="funcCode">Modbus功能码</param>
        /// <returns>字节数组</returns>
        private byte[] BuildCommandFrame(byte addr, byte funcCode)
        {
            byte[] frame = new byte[8];
            frame[0] = addr;
            // Always function 03 (read holding registers): funcCode becomes the register low byte,
            // and the count is 12 registers for funcCode 0x01, otherwise 1; e.g. address 1 with
            // funcCode 1 gives 01 03 00 01 00 0C plus CRC.
            frame[1] = 0x03;
            frame[2] = 0x00;
            frame[3] = funcCode;
            frame[4] = 0x00;
            frame[5] = funcCode == 0x01 ? (byte)0x0C : (byte)0x01;
            AddCRC(frame); // 添加CRC校验
            return frame;
        }

        /// <summary>
        /// 生成CRC校验码
        /// </summary>
        /// <param name="data">字节数组</param>
        private void AddCRC(byte[] data)
        {
            // Same CRC-16 as ModbusResponseParser.ComputeCRC, computed over every byte except the
            // last two.
            ushort crc = 0xFFFF;
            for (int i = 0; i < data.Length - 2; i++)
            {
                crc ^= data[i];
                for (int j = 0; j < 8; j++)
                    crc = (ushort)((crc & 1) != 0 ? (crc >> 1) ^ 0xA001 : (crc >> 1));
            }
            // The CRC is stored low byte first, as Modbus RTU requires.
            data[data.Length - 2] = (byte)(crc & 0xFF);
            data[data.Length - 1] = (byte)((crc >> 8) & 0xFF);
        }

        /// <summary>
        /// 同步发送数据方法，发送后不验证结果（发送写对应寄存器）
        /// </summary>
        /// 
        /// <returns></returns>
        public bool SendData(byte addr, byte funcCode, byte[] data,byte type= 0x06)
        {
            // Rejects address 0.
            if (addr < 0x01 || addr > 0xFF) return false;
            // data must be exactly the two value bytes.
            if (data.Length != 2) return false;
            // Sends only while polling is stopped; true means the write did not throw, not that
            // the device answered.
            if (!_running)
            {
                byte[] sendData = new byte[8];
                sendData[0] = addr;
                sendData[1] = type;
                sendData[2] = 0x00;
                sendData[3] = funcCode;
                sendData[4] = data[0];
                sendData[5] = data[1];
                AddCRC(sendData); // 添加CRC校验
                try
                {
                    _serial.Port.Write(sendData, 0, sendData.Length);
                    return true;
                }
                catch (Exception)
                {
                    return false;
                }
            }
            return false;
        }

        /// <summary>
        /// 异步发送数据方法
        /// </summary>
        /// <returns></returns>
        public async Task<bool> SendSettingCommandAsync(byte addr, byte funcCode, byte[] data, byte type = 0x06,  int timeoutMs = 1000)
        {
            bool result = false;
            lock (_lock)
            {
                // Claiming _isSetting under the lock lets only one setting command run at a time;
                // a closed port fails at once.
                if (_isSetting || !_serial.IsOpen) return false;
                _isSetting = true;
            }

            // 彻底停止轮询
            await StopPollingAsync();

            // 准备响应等待
            _settingResponseTcs = new TaskCompletionSource<bool>();

            // StopPollingAsync detached the handler, so it is attached again to catch the reply.
            BindDataReceivedHandler();

            byte[] sendData = new byte[8];
            sendData[0] = addr;
            sendData[1] = type;
            sendData[2] = 0x00;
            sendData[3] = funcCode;
            sendData[4] = data[0];
            sendData[5] = data[1];
            AddCRC(sendData);

            //发送数据
            sendTypeBytes = new byte[] { addr, type, funcCode };

            try
            {
                // Send order matters: sendTypeBytes and the TaskCompletionSource are set before
                // writing, so an early reply can already be matched.
                _serial.Port.Write(sendData, 0, sendData.Length);

                // 等待响应或超时
                var completed = await Task.WhenAny(_settingResponseTcs.Task, Task.Delay(timeoutMs));
                // The handler is detached after the reply or the timeout, whichever comes first.
                UnbindDataReceivedHandler();
                // True only if the reply finished first and carried true; e.g. a matching 06 echo
                // gives true, while 1000 ms without one gives false.
                result = completed == _settingResponseTcs.Task && _settingResponseTcs.Task.Result;

            }
            catch (Exception ex)
            {
                Console.WriteLine("发送失败：" + ex.Message);
            }
            finally
            {
                lock (_lock)
                {
                    // The flag is cleared even after a failed write; polling is not restarted
                    // here.
                    _isSetting = false;
                }
            }
            return result;
        }

        /// <summary>
        /// Cuts at most one frame from the front of buffer per call and removes it; leftover bytes
        /// stay for the next call.
        /// </summary>
        private bool TryExtractFrame(List<byte> buffer, out byte[] frame)
        {
            Console.WriteLine($"TryExtractFrame:{BitConverter.ToString(buffer.ToArray()).Replace("-", " ")},时间：{DateTime.Now:HH: mm: ss.fff}");

            frame = null;
            // Fewer than five bytes cannot be any handled frame, so the caller waits for more
            // data.
            if (buffer.Count < 5)
                return false;

            byte func  = buffer[1];
            int frameLength = 0;

            if (func == 0x03)
            {
                if (buffer.Count < 3) return false;

                byte len = buffer[2];
                // e.g. a byte count of 4 gives a 9-byte frame.
                frameLength = 3 + len + 2;   // addr + func + len + data + CRC
            }
            else if (func == 0x06)
            {
                frameLength = 8;            // addr + func + reg + data(2) + CRC(2)
            }
            else
            {
                // 错误功能码、异常帧处理
                buffer.Clear();
                // Any other function code, exception replies included, has just emptied the whole
                // buffer, so bytes behind it are lost too.
                return false;
            }

            // An incomplete frame stays in the buffer until more bytes arrive.
            if (buffer.Count < frameLength)
                return false;

            // 提取完整帧
            frame = buffer.Take(frameLength).ToArray();

            // 校验 CRC
            ushort crc = ModbusResponseParser.ComputeCRC(frame, frameLength - 2);
            // The received CRC is read low byte first.
            ushort frameCrc = (ushort)(frame[frameLength - 2] | (frame[frameLength - 1] << 8));
            if (crc != frameCrc)
            {
                // On a CRC mismatch, one byte is dropped and the rest of the buffer is tried again.
                buffer.RemoveAt(0);
                return TryExtractFrame(buffer, out frame);
            }

            // 成功提取一帧，清理缓冲
            buffer.RemoveRange(0, frameLength);
            // Only the extracted frame is removed; the caller loops to cut any further frames.
            return true;
        }

        /// <summary>
        /// Attaching is guarded by the flag under the lock, so repeated calls attach the handler
        /// only once.
        /// </summary>
        public void BindDataReceivedHandler()
        {
             lock (_lock) { 
                    if (!_isDataReceivedHandlerBound)
                    { 
                            Console.WriteLine("临时绑定");
                            _serial.DataReceived += OnSerialDataReceived;
                            _isDataReceivedHandlerBound = true; 
                    } 
            } 
        }

        /// <summary>
        /// Detaching is likewise a no-op when the handler is not attached.
        /// </summary>
        public void UnbindDataReceivedHandler()
        {
            lock (_lock)
            {
                if (_isDataReceivedHandlerBound)
                {
                    Console.WriteLine("临时解绑");
                    _serial.DataReceived -= OnSerialDataReceived;
                    _isDataReceivedHandlerBound = false;
                }
            } 
        }
    }  
}
