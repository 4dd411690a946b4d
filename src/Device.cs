/*
 * A slave on the serial line: its address, the commands sent to it and a flag the poller sets.
 */
using System.Collections.Generic;

namespace FENDARIA
{
    /// <summary>
    /// 轮询设备：从站地址及其轮询命令
    /// </summary>
    public class Device
    {
        public byte Address { get; set; }
        public List<DeviceCommand> Commands { get; set; } = new List<DeviceCommand>();
        // 最近一次轮询是否超时
        public bool isTimeOut { get; set; }
    }
}
