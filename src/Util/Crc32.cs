using System;
using System.Text;

namespace TT.Util
{
    /// <summary>
    /// This is the reflected CRC-32 with an initial value of all ones and a final complement; the
    /// CRC of "123456789" is 0xCBF43926.
    /// </summary>
    public class Crc32
    {
        #region Constants
        private const uint CRC32_POLY = 0xEDB88320;
        private const uint CRC32_INIT = 0xFFFFFFFF;
        #endregion Constants

        #region Private Fields
        /// <summary>
        /// Internal differing computed CRC
        /// </summary>
        private uint crc;

        /// <summary>
        /// Array of bytes for conversion
        /// </summary>
        private byte[] bytes;

        #endregion Private Fields
    
        #region Constructors
        
        /// <summary>
        /// Default Constructor
        /// </summary>
        public Crc32()
        {
            crc = CRC32_INIT;

            // form a byte representation of the crc
            bytes = new byte[8];

            // The static table is filled lazily by the first instance. Two threads constructing at
            // the same time can both build it, which gives identical results.
            if (table == null)
            {
                table = new uint[256];

                uint acc = 0;
                // This is the official polynomial used by
                // CRC-32 in PKZip, WinZip and Ethernet.

                // 256 values representing ASCII character codes.
                for (uint i = 0; i < table.Length; i++)
                {
                    // Start at character code.
                    acc = i;

                    // The distinct CRC table for each character is
                    // produced by starting with the character code,
                    // then using a simple algorithm to alter it.
                    // The last value of 'acc' is the CRC code
                    // to use for that character.

                    // Eight times for each character...
                    for (int j = 8; j > 0; j--)
                    {
                    // ...check whether the number is odd.

                        // If it is...
                        if ((acc & 1) == 1)
                        {
                            // ...shift the bits and XOR them with a
                            // magic number.
                            acc = ((acc >> 1) ^ CRC32_POLY);
                        }
                        else
                        {
                            // Otherwise just shift the bits.
                            acc >>= 1;
                        }
                    }

                    // Store the CRC sum for this byte/character.
                    table[i] = acc;
                }
            }        
        }
		#endregion Constructors

		#region Public Methods
		/// <summary>
		/// Add a byte to the running CRC.
		/// </summary>
		public void AddByte(byte aByte)
		{
			bytes[0]=aByte;
			AddBytes(bytes, 0, 1);
		}

		/// <summary>
		/// Add a short (2 bytes) to the running CRC.
		/// </summary>
		public void AddShort(short aShort)
		{
			// GetBytes uses the machine's byte order, little-endian on Windows, so values hash in
			// that order.
			bytes=BitConverter.GetBytes(aShort);
			AddBytes(bytes, 0, 2);
		}

		/// <summary>
		/// Add an int (4 bytes) to the running CRC.
		/// </summary>
		public void AddInt(int anInt)
		{
			// Replaces the buffer; the 8-byte array from the constructor is then no longer used.
			bytes=BitConverter.GetBytes(anInt);
			AddBytes(bytes, 0, 4);
		}

		/// <summary>
		/// Add an float (4 bytes) to the running CRC.
		/// </summary>
		public void AddFloat(float aFloat)
		{
			bytes=BitConverter.GetBytes(aFloat);
			AddBytes(bytes, 0, 4);
		}

		/// <summary>
		/// Add an double (8 bytes) to the running CRC.
		/// </summary>
		public void AddDouble(double aDouble)
		{
			bytes=BitConverter.GetBytes(aDouble);
			AddBytes(bytes, 0, 8);
		}


		/// <summary>
		/// Return the CRC32 value
		/// </summary>
		public uint GetCrc32()
		{
			// the CRC value is the 1's complement of the running CRC
			return ~crc;
		}

		#endregion Public Methods

		#region Internal Helper Methods
		/// <summary>
		/// Update a running CRC with the bytes buf[start..start+len-1]--the CRC
		/// should be initialized to all 1's, and the transmitted value
		/// is the 1's complement of the final running CRC.
		/// </summary>
		private void AddBytes(byte[] bytes, int start, int len)
		{
			// The loop stops at the end of the buffer, so a len that is too large cannot overrun
			// it.
			for (int i=start; i<start+len && i<bytes.Length; i++)
			{
				// The lowest CRC byte is combined with the input byte to pick the table entry, as
				// the reflected form requires.
				byte index = (byte)((crc & 0xFF) ^ bytes[i]);
				crc = (uint)((crc >> 8) ^ table[index]);
			}
		}
        #endregion Helper Methods
        
        #region Private Static Fields
        /// <summary>
        /// Static table for CRC computation
        /// </summary>
        private static uint[] table = null;
        #endregion Private Fields
    }
}
