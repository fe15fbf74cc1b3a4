namespace Ralveto.Drivers.Grabbers.ErrorChecking
{
    /// <summary>
    /// Implements a 16bit CRC as described in CCITT, started at 0xFFFF (not at 0 as in XModem).
    /// </summary>
    /// <remarks>http://www.thw.de/SharedDocs/Downloads/DE/Technik/FF/Pruefungsferfahren/CRC-CCITT.pdf?__blob=publicationFile&v=3 </remarks>
    public class CRC16ccitt
    {
        /// <summary>
        /// Generator polynomial in normal (MSB-first) form.
        /// </summary>
        const ushort genpoly = 0x1021; // x^16 + x^12 + x^5 + 1
        static ushort[] _lookup;

        /// <summary>
        /// Builds a 256-entry table: entry i is the CRC remainder of byte i shifted into the high
        /// byte, processed bit by bit.
        /// </summary>
        static CRC16ccitt()
        {
            _lookup = new ushort[256];
            for (int i = 0; i < _lookup.Length; i++)
            {
                int c = (i << 8);
                for (int j = 0; j < 8; j++)
                {
                    // The cast discards bit 16 shifted out before the XOR, keeping c within 16
                    // bits.
                    if ((c & 0x8000) != 0)
                        c = (ushort) ((c << 1)) ^ genpoly;
                    else
                        c = c << 1;
                }
                _lookup[i] = (ushort) c;
            }
        }

        /// <summary>
        /// Computes the CRC-CCITT checksum, starting from 0xFFFF.
        /// </summary>
        /// <param name="msg">Array with bytes to verify.</param>
        /// <param name="offset">Offset within array for the first byte.</param>
        /// <param name="count">Number of elements from the offset to included in the checksum.</param>
        /// <remarks>You must ensure that the [offset, count] range is valid to the byte-array supplied.</remarks>
        public ushort ComputeChecksum(byte[] msg, int offset, int count)
        {
            if (msg == null)
                throw new System.ArgumentNullException("The msg parameter cannot be null.");
            // offset equal to Length is allowed, giving an empty range when count is 0.
            if (offset < 0 || offset > msg.Length)
                throw new System.ArgumentException("The offset provided is not in the msg array range.");
            // Zero or negative count skips this check and yields the initial value unchanged.
            if (count > 0 && offset + count > msg.Length)
                throw new System.ArgumentException("The offset + count goes outside the msg array range.");

            // Initial value 0xFFFF, no final XOR; the string "123456789" gives 0x29B1.
            ushort crc = 0xFFFF;
            
            for (int i = offset; i < offset + count; i++)
                crc = (ushort)((crc << 8) ^ _lookup[(crc >> 8) ^ msg[i]]);

            return crc;
        }
    }

    /// <summary>
    /// Implements a 8bit CheckSum.
    /// </summary>
    [System.Obsolete]
    public class CheckSumProcessor
    {
        const byte genpoly = 0x07; // x^8 + x^2 + x^1 + 1
        static byte[] _lookup;

        /// <summary>
        /// Same table construction as the 16-bit CRC, for an 8-bit register.
        /// </summary>
        static CheckSumProcessor()
        {
            _lookup = new byte[256];
            for (int i = 0; i < 256; i++)
            {
                int c = i;
                for (int j = 0; j < 8; j++)
                {
                    if ((c & 0x80) != 0)
                        c = (byte)((c << 1) ^ genpoly);
                    else
                        c = c << 1;
                }
                _lookup[i] = (byte) c;
            }
        }

        /// <summary>
        /// Computes the CheckSum of the specified byte range.
        /// </summary>
        /// <param name="msg">Array with bytes to verify.</param>
        /// <param name="offset">Offset within array for the first byte.</param>
        /// <param name="count">Number of elements from the offset to included in the checksum.</param>
        /// <remarks>You must ensure that the [offset, count] range is valid to the byte-array supplied.</remarks>
        [System.Obsolete]
        public byte ComputeChecksum(byte[] msg, int offset, int count)
        {
            if (msg == null)
                throw new System.ArgumentNullException("The msg parameter cannot be null.");
            if (offset < 0 || offset > msg.Length)
                throw new System.ArgumentException("The offset provided is not in the msg array range.");
            if (count > 0 && offset + count > msg.Length)
                throw new System.ArgumentException("The offset + count goes outside the msg array range.");
            
            // Starts at zero; an empty range returns 0.
            byte crc = 0;
            
            for (int i = offset; i < offset + count; i++)
                crc = _lookup[crc ^ msg[i]];

            return crc;
        }
    }
}
