/*
 * Checks the Modbus RTU CRC on a known frame, and that TryParseResponse accepts a good 03 reply,
 * giving its address and data bytes, while refusing a bad CRC or length. WithCrc builds test
 * frames by filling the last two bytes with the CRC, low byte first; PollingManagerTests uses it
 * too.
 */
using FENDARIA;
using Xunit;

namespace FENDARIA.Tests
{
    public class ModbusResponseParserTests
    {
        [Fact]
        public void ComputeCRC_GivesTheModbusCrcOfAKnownFrame()
        {
            // Read one holding register at 0 of slave 1: the CRC on the wire is 84 0A.
            byte[] frame = { 0x01, 0x03, 0x00, 0x00, 0x00, 0x01 };
            // Low byte 84 goes first on the wire, so the 16-bit value is 0x0A84.
            Assert.Equal(0x0A84, ModbusResponseParser.ComputeCRC(frame, frame.Length));
        }

        [Fact]
        public void TryParseResponse_ReadsThe03ReplyData()
        {
            // Byte count 4, then four data bytes; the two trailing zeros are the CRC slots that
            // WithCrc fills.
            byte[] reply = WithCrc(0x02, 0x03, 0x04, 0x00, 0xC9, 0x00, 0xCA, 0, 0);
            Assert.True(ModbusResponseParser.TryParseResponse(reply, out byte address, out byte[] data));
            Assert.Equal(2, address);
            // The data leaves out the address, function, byte count and CRC.
            Assert.Equal(new byte[] { 0x00, 0xC9, 0x00, 0xCA }, data);
        }

        [Fact]
        public void TryParseResponse_RefusesAWrongCrcAndAWrongLength()
        {
            byte[] reply = WithCrc(0x01, 0x03, 0x02, 0x00, 0x65, 0, 0);
            reply[6] ^= 0xFF;
            Assert.False(ModbusResponseParser.TryParseResponse(reply, out _, out _));
            byte[] echo = WithCrc(0x01, 0x06, 0x00, 0x0A, 0x00, 0x01, 0, 0);
            // Changing a value byte after the CRC was computed makes the 06 echo fail its check.
            echo[5] = 0x02;
            Assert.False(ModbusResponseParser.TryParseResponse(echo, out _, out _));
            // The byte count says 4, but only 2 data bytes follow a valid CRC.
            byte[] shortReply = WithCrc(0x01, 0x03, 0x04, 0x00, 0x65, 0, 0);
            Assert.False(ModbusResponseParser.TryParseResponse(shortReply, out _, out _));
            // Five bytes are too short for a whole 06 frame.
            Assert.False(ModbusResponseParser.TryParseResponse(new byte[] { 0x01, 0x06, 0x00, 0x0A, 0x00 }, out _, out _));
        }

        internal static byte[] WithCrc(params byte[] frame)
        {
            // The CRC covers all but the last two bytes, which the caller passes as placeholders.
            ushort crc = ModbusResponseParser.ComputeCRC(frame, frame.Length - 2);
            frame[frame.Length - 2] = (byte)crc;
            frame[frame.Length - 1] = (byte)(crc >> 8);
            return frame;
        }
    }
}
