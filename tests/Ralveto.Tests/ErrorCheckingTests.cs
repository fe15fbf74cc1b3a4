/*
 * Checks both checksum classes against the nine ASCII digits, then shows that CRC16ccitt reads
 * only the offset and count it is given, that a message followed by its CRC checks to zero, and
 * which arguments it refuses.
 */
using System;
using System.Text;
using Ralveto.Drivers.Grabbers.ErrorChecking;
using Xunit;

namespace Ralveto.Tests
{
    public class ErrorCheckingTests
    {
        static readonly byte[] Check = Encoding.ASCII.GetBytes("123456789");

        // The standard check values of CRC-16/CCITT (initial 0xFFFF) and of the 8-bit checksum (polynomial 0x07).
        [Fact]
        public void ChecksumsGiveTheStandardCheckValues()
        {
            Assert.Equal(0x29B1, new CRC16ccitt().ComputeChecksum(Check, 0, Check.Length));
#pragma warning disable 612
            Assert.Equal(0xF4, new CheckSumProcessor().ComputeChecksum(Check, 0, Check.Length));
#pragma warning restore 612
        }

        [Fact]
        public void CrcCoversOnlyTheGivenRange()
        {
            var crc = new CRC16ccitt();
            var message = Encoding.ASCII.GetBytes("xx123456789\0\0");
            ushort value = crc.ComputeChecksum(message, 2, 9);
            Assert.Equal(0x29B1, value);
            // With the CRC appended high byte first, the whole message checks to zero.
            message[11] = (byte)(value >> 8);
            message[12] = (byte)value;
            Assert.Equal(0, crc.ComputeChecksum(message, 2, 11));
            // A zero count at the end of the array reads no byte, so the initial value 0xFFFF
            // comes back unchanged.
            Assert.Equal(0xFFFF, crc.ComputeChecksum(message, message.Length, 0));

            Assert.Throws<ArgumentNullException>(() => crc.ComputeChecksum(null, 0, 0));
            Assert.Throws<ArgumentException>(() => crc.ComputeChecksum(message, -1, 1));
            // Offset 10 plus count 4 is 14, which runs past the 13-byte message.
            Assert.Throws<ArgumentException>(() => crc.ComputeChecksum(message, 10, 4));
        }
    }
}
