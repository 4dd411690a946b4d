/*
 * Checks and unpacks Modbus RTU reply frames. ComputeCRC gives the CRC-16 that PollingManager also
 * uses when cutting frames from its receive buffers. TryParseResponse validates length and CRC for
 * function 03 and 06 replies and returns only the payload bytes.
 */
using System;

namespace FENDARIA
{
    class ModbusResponseParser
    {
        /// <summary>
        /// 通过CRC校验方式，计算数据帧中CRC16位校验码
        /// </summary>
        /// <param name="data"></param>
        /// <param name="length"></param>
        /// <returns></returns>
        public static ushort ComputeCRC(byte[] data, int length)
        {
            // Standard Modbus CRC-16: start at 0xFFFF and use the reflected polynomial 0xA001.
            // Only the first length bytes are covered, so callers pass the frame length minus the
            // two CRC bytes.
            ushort crc = 0xFFFF;
            for (int i = 0; i < length; i++)
            {
                crc ^= data[i];
                for (int j = 0; j < 8; j++)
                {
                    if ((crc & 0x0001) != 0)
                        crc = (ushort)((crc >> 1) ^ 0xA001);
                    else
                        crc >>= 1;
                }
            }
            return crc;
        }
        /// <summary>
        /// 供后续解析来电数据使用
        /// </summary>
        /// <param name="response"></param>
        /// <param name="address"></param>
        /// <param name="data"></param>
        /// <returns></returns>
        public static bool TryParseResponse(byte[] response, out byte address, out byte[] data)
        {
            address = 0;
            data = null;
            // Five bytes is the shortest frame handled: address, function, one byte, and two CRC
            // bytes.
            if (response.Length < 5)
            {
                Console.WriteLine("数据长度不足，无法解析。");
                return false;
            }

            // address is set before the function check, so on later failures the out value still
            // holds the first byte.
            address = response[0]; // 从站地址

            //读取功能码  03
            if (response[1] == 0x03)
            {
                byte dataLength = response[2];                  // 数据长度
                // e.g. a byte count of 4 gives 3 + 4 + 2 = 9 bytes; any other length is rejected.
                int expectedFrameLength = 3 + dataLength + 2;   // 地址+功能码+数据长度+数据+CRC

                if (response.Length != expectedFrameLength)
                {
                    Console.WriteLine($"帧长度不正确，期望{expectedFrameLength}字节，实际{response.Length}字节");
                    return false;
                }

                ushort calculatedCRC = ComputeCRC(response, expectedFrameLength - 2);
                // The CRC is sent low byte first, so the last byte is shifted into the high half.
                ushort receivedCRC = (ushort)(response[expectedFrameLength - 2] | (response[expectedFrameLength - 1] << 8));

                if (calculatedCRC != receivedCRC)
                {
                    Console.WriteLine("CRC 校验失败！");
                    return false;
                }

                // data holds only the register bytes, without header or CRC.
                data = new byte[dataLength];
                Array.Copy(response, 3, data, 0, dataLength);
                return true;
            }
            //读取功能码  06
            else if (response[1] == 6)
            {
                // The echo is always 8 bytes long.
                if (response.Length != 8)
                {
                    return false;
                }
                //获取CRC
                ushort calculatedCRC = ComputeCRC(response, 6);
                // A 06 echo has register in bytes 2 and 3 and the written value in bytes 4 and 5,
                // which become data.
                ushort receivedCRC = (ushort)(response[response.Length - 2] | (response[response.Length - 1] << 8));

                if (calculatedCRC != receivedCRC)
                {
                    return false;
                }
                //初始化数据
                data = new byte[2];
                //截取2个字节的当前值
                Array.Copy(response, 4, data, 0, 2);
                return true;
            }
            // Any other function code, exception replies included, returns false.
            return false;
        }
    }
}
