using System.Collections.Concurrent;
using System.Collections.Generic;
using System.Linq;
using System.Threading;
using System.Threading.Tasks;
using FENDARIA;
using Xunit;

namespace FENDARIA.Tests
{
    public class PollingManagerTests
    {
        /// <summary>
        /// One read command per device with a 300 ms timeout, so a silent device is flagged
        /// quickly.
        /// </summary>
        private static List<Device> Devices(params byte[] addresses) =>
            addresses.Select(a => new Device { Address = a, Commands = { new DeviceCommand { Name = "read", FunctionCode = 0x01, TimeoutMs = 300 } } }).ToList();

        [Fact]
        public void SerialManager_OpensReceivesAndCloses()
        {
            using (var pair = new PtyPair())
            {
                var serial = new SerialManager(pair.Near, 9600);
                var statuses = new List<bool>();
                var received = new ConcurrentQueue<byte>();
                // Open and Close raise the status on this thread, so a plain list is enough;
                // DataReceived runs on the read thread, hence the concurrent queue.
                serial.PortStatusChanged += statuses.Add;
                serial.DataReceived += chunk => { foreach (byte b in chunk) received.Enqueue(b); };
                serial.Open();
                using (var far = pair.OpenFar())
                {
                    far.Write(new byte[] { 1, 2, 3 }, 0, 3);
                    // The bytes may come in more than one chunk, so the count is awaited.
                    Assert.True(PtyPair.Until(() => received.Count == 3, 2000));
                    Assert.Equal(new byte[] { 1, 2, 3 }, received.ToArray());
                }
                serial.Close();
                Assert.False(serial.IsOpen);
                Assert.Equal(new[] { true, false }, statuses);
            }
        }

        [Fact]
        public void Polling_GoesRoundTheDevicesAndFlagsTheSilentOne()
        {
            using (var pair = new PtyPair())
            {
                pair.StartStandIn();
                var serial = new SerialManager(pair.Near, 9600);
                serial.Open();
                var devices = Devices(1, 2, 3);
                var polling = new PollingManager(serial, devices);
                var frames = new ConcurrentQueue<byte[]>();
                var polled = new ConcurrentQueue<int>();
                polling.PutDataReceived += frames.Enqueue;
                polling.putCurrentDeviceIndex += polled.Enqueue;

                polling.StartPolling();
                // Waits until device 3 is flagged as timed out and at least two replies have come
                // in.
                Assert.True(PtyPair.Until(() => devices[2].isTimeOut && frames.Count >= 2, 10000));
                polling.StopPolling();

                // Register r of device a holds a x 100 + r; the poll reads 12 registers from 1.
                var first = frames.First(f => f[0] == 1);
                Assert.True(ModbusResponseParser.TryParseResponse(first, out _, out byte[] data));
                Assert.Equal(24, data.Length);
                // The data starts at register 1, so the first pair is 101 = 1 x 100 + 1 and the
                // last pair, bytes 22 and 23, is 112.
                Assert.Equal(101, data[0] << 8 | data[1]);
                Assert.Equal(112, data[22] << 8 | data[23]);
                // f[3] and f[4] hold device 2's first data word: 201.
                Assert.Contains(frames, f => f[0] == 2 && (f[3] << 8 | f[4]) == 201);
                // The first three reports follow the device order: 1, 2, 3.
                Assert.Equal(new[] { 1, 2, 3 }, polled.Take(3));
                Assert.False(devices[0].isTimeOut);
                Assert.NotEqual(default, devices[0].Commands[0].LastTime);

                // Stopped, the handler is unbound: device 1's echo of a write is not forwarded.
                int count = frames.Count;
                Assert.True(polling.SendData(1, 0x0A, new byte[] { 0x00, 0x01 }));
                Thread.Sleep(500);
                Assert.Equal(count, frames.Count);
                serial.Close();
            }
        }

        [Fact]
        public async Task SendSettingCommandAsync_StopsPollingAndWaitsForTheReply()
        {
            using (var pair = new PtyPair())
            {
                pair.StartStandIn();
                var serial = new SerialManager(pair.Near, 9600);
                serial.Open();
                var polling = new PollingManager(serial, Devices(1, 2));
                polling.StartPolling();

                // Returns true on device 1's echo, and polling is left stopped afterwards.
                Assert.True(await polling.SendSettingCommandAsync(1, 0x0A, new byte[] { 0x00, 0x01 }));
                Assert.False(polling.IsRunning);
                // Type 03 on 0x0A reads the flag back: 00 01 is true, 00 00 false.
                Assert.True(await polling.SendSettingCommandAsync(1, 0x0A, new byte[] { 0x00, 0x01 }, 0x03));
                Assert.True(await polling.SendSettingCommandAsync(1, 0x0A, new byte[] { 0x00, 0x00 }));
                Assert.False(await polling.SendSettingCommandAsync(1, 0x0A, new byte[] { 0x00, 0x01 }, 0x03));
                // No device 3 on the line: no echo comes in time.
                Assert.False(await polling.SendSettingCommandAsync(3, 0x0A, new byte[] { 0x00, 0x01 }, 0x06, 300));
                serial.Close();
            }
        }

        [Fact]
        public void SendData_WritesOnlyWhileStopped()
        {
            using (var pair = new PtyPair())
            using (var far = pair.OpenFar())
            {
                var serial = new SerialManager(pair.Near, 9600);
                serial.Open();
                var polling = new PollingManager(serial, Devices(1));

                Assert.True(polling.SendData(1, 0x0A, new byte[] { 0x00, 0x05 }));
                // Address, 06, register 00 0A, value 00 05, then the CRC low byte first: eight
                // bytes.
                Assert.Equal(ModbusResponseParserTests.WithCrc(0x01, 0x06, 0x00, 0x0A, 0x00, 0x05, 0, 0), PtyPair.Read(far, 8));
                // Address 0 is refused.
                Assert.False(polling.SendData(0, 0x0A, new byte[] { 0x00, 0x05 }));
                // A three-byte value is refused; the two-byte value above was accepted.
                Assert.False(polling.SendData(1, 0x0A, new byte[] { 0x00, 0x05, 0x00 }));

                polling.StartPolling();
                // While polling runs, SendData refuses to write.
                Assert.False(polling.SendData(1, 0x0A, new byte[] { 0x00, 0x05 }));
                polling.StopPolling();

                // A port closed under the loop ends it; once the port is open again, writes go out.
                polling.StartPolling();
                serial.Close();
                Assert.True(PtyPair.Until(() => !polling.IsRunning, 3000));
                serial.Open();
                // Writes succeed again once the port is reopened.
                Assert.True(polling.SendData(1, 0x0A, new byte[] { 0x00, 0x05 }));
                serial.Close();
            }
        }

        [Fact]
        public void BoundHandler_ForwardsEveryWholeFrameWhileStopped()
        {
            using (var pair = new PtyPair())
            using (var far = pair.OpenFar())
            {
                var serial = new SerialManager(pair.Near, 9600);
                serial.Open();
                var polling = new PollingManager(serial, Devices(1));
                var frames = new ConcurrentQueue<byte[]>();
                polling.PutDataReceived += frames.Enqueue;
                // Binding without StartPolling makes the handler collect frames from the port.
                polling.BindDataReceivedHandler();

                // From another address too, split over two chunks.
                byte[] reply = ModbusResponseParserTests.WithCrc(0x02, 0x03, 0x02, 0x00, 0xC9, 0, 0);
                far.Write(reply, 0, 3);
                Thread.Sleep(200);
                far.Write(reply, 3, 4);
                Assert.True(PtyPair.Until(() => frames.Count == 1, 2000));
                // The two chunks come out as one frame, byte for byte, even though address 2 is
                // not in the device list.
                Assert.Equal(reply, frames.Single());

                // A wrong CRC is dropped and the next good frame still comes through.
                byte[] bad = ModbusResponseParserTests.WithCrc(0x01, 0x03, 0x02, 0x00, 0x65, 0, 0);
                bad[6] ^= 0xFF;
                far.Write(bad, 0, bad.Length);
                Thread.Sleep(200);
                far.Write(reply, 0, reply.Length);
                Assert.True(PtyPair.Until(() => frames.Count == 2, 2000));

                polling.UnbindDataReceivedHandler();
                far.Write(reply, 0, reply.Length);
                // After unbinding, replies are no longer forwarded; the sleep leaves the read
                // thread time to deliver one if it were going to.
                Thread.Sleep(300);
                Assert.Equal(2, frames.Count);
                serial.Close();
            }
        }
    }
}
