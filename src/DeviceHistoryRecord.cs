using System;

namespace FENDARIA
{
    /// <summary>
    /// 历史记录：Unit 为 0 表示 mA，其他表示 A
    /// </summary>
    public class DeviceHistoryRecord
    {
        public DateTime Timestamp { get; set; }
        public byte Address { get; set; }
        public double RValue { get; set; }
        public double IValue { get; set; }
        public int Unit { get; set; }
    }
}
