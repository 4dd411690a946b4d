/*
 * Plain data for one polling command: its name, the byte it sends, a reply timeout and the time of
 * the latest reply.
 */
using System;

namespace FENDARIA
{
    /// <summary>
    /// 轮询命令：FunctionCode 作为寄存器低字节发送
    /// </summary>
    public class DeviceCommand
    {
        public string Name { get; set; }
        public byte FunctionCode { get; set; }
        public int TimeoutMs { get; set; }
        // 最近一次收到回复的时间
        public DateTime LastTime { get; set; }
    }
}
